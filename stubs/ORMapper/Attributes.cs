// Stand-in for the Nolics ORMapper, which can't be had: the attributes that map a persistent
// class to its table and a query to its conditions, with the value conversions the classes call.
using System;

namespace Nolics.ORMapper.Base
{
	public enum NControlPropertyTypes { Key, PrimaryKey }

	public enum ConstraintModes { None, NoConstraint, Enabled }

	public enum QueryCondition { Match, Equal, GreaterOrEqual }

	[AttributeUsage(AttributeTargets.Class)]
	public class NObjectAttribute : Attribute
	{
		public string TableName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DataSourceAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property as a column, named FieldName or else after the property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public abstract class ValueAttribute : Attribute
	{
		public string FieldName { get; set; }

		public bool Nullable { get; set; }

		internal abstract string SqlType { get; }

		/// <summary>
		/// The value each insert or update writes in place of the object's, or null to write the object's.
		/// </summary>
		internal virtual object WriteStamp()
		{
			return null;
		}
	}

	public class StringValueAttribute : ValueAttribute
	{
		public int Length { get; set; }

		internal override string SqlType
		{
			get { return Length > 0 ? "NVARCHAR(" + Length + ")" : "NTEXT"; }
		}
	}

	public class GuidValueAttribute : ValueAttribute
	{
		internal override string SqlType
		{
			get { return "UNIQUEIDENTIFIER"; }
		}

		public static Guid ValueFromDS(object value)
		{
			if (value == null) return Guid.Empty;
			if (value is Guid) return (Guid)value;
			return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
		}

		public static object ValueToDS(Guid value)
		{
			return value;
		}
	}

	public class IntegerValueAttribute : ValueAttribute
	{
		internal override string SqlType
		{
			get { return "INT"; }
		}

		public static int ValueFromDS(object value)
		{
			return value == null ? 0 : Convert.ToInt32(value);
		}

		public static object ValueToDS(int? value)
		{
			return value;
		}
	}

	public class BooleanValueAttribute : ValueAttribute
	{
		internal override string SqlType
		{
			get { return "BIT"; }
		}

		public static bool ValueFromDS(object value)
		{
			return value != null && Convert.ToBoolean(value);
		}

		public static object SaveAsBool(bool value)
		{
			return value;
		}
	}

	public class BinaryValueAttribute : ValueAttribute
	{
		internal override string SqlType
		{
			get { return "IMAGE"; }
		}
	}

	public class EnumValueAttribute : ValueAttribute
	{
		internal override string SqlType
		{
			get { return "INT"; }
		}

		public static int ValueFromDS(object value)
		{
			return value == null ? 0 : Convert.ToInt32(value);
		}
	}

	/// <summary>
	/// Marks a key column; Ordinal gives its place in the key.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class NControlPropertyAttribute : Attribute
	{
		public NControlPropertyAttribute(NControlPropertyTypes type)
		{
		}

		public int Ordinal { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class IndexAttribute : Attribute
	{
		public IndexAttribute(string name)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class RelationToAttribute : Attribute
	{
		public bool Transient { get; set; }

		public string ChildLinkProperty { get; set; }
	}

	/// <summary>
	/// A link to another class: LinkFields names the properties that hold the linked key.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class LinkToAttribute : Attribute
	{
		public string LinkFields { get; set; }

		public bool NonLazy { get; set; }

		public bool Indexed { get; set; }

		public ConstraintModes Constraint { get; set; }

		public static bool LoadedInGroup(GroupLoader loader, object link)
		{
			return loader != null;
		}

		/// <summary>
		/// Reading the link to pass it here has already loaded it.
		/// </summary>
		public static void PreloadLink(object link)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class QueryProcedureAttribute : Attribute
	{
		public QueryProcedureAttribute(string name)
		{
		}

		public string ProcedureName { get; set; }

		public string OrderBy { get; set; }

		public int MaxRows { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class QueryConditionAttribute : Attribute
	{
		public QueryConditionAttribute(QueryCondition condition)
		{
			Condition = condition;
		}

		public QueryCondition Condition { get; private set; }

		public string ConditionField { get; set; }

		public bool Optional { get; set; }
	}
}
