// Stand-in for the Nolics ORMapper, which can't be had: queries over a persistent class, typed
// lists of the rows they load, and the designer's toolbox item that creates them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
	public class Query : Component
	{
		/// <summary>
		/// The query class that the designer creates for this one.
		/// </summary>
		public virtual Type ActualType()
		{
			return GetType();
		}
	}

	/// <summary>
	/// The rows a query loaded, newest load only; a query with no Provider uses the default one.
	/// </summary>
	public abstract class QueryBase<T> : Query, IList, IEnumerable<T> where T : class, IOdbView
	{
		private List<T> items = new List<T>();

		public OdbDataProvider Provider { get; set; }

		public int Count
		{
			get { return items.Count; }
		}

		public T this[int index]
		{
			get { return items[index]; }
		}

		public void Add(T item)
		{
			items.Add(item);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal static string Test(string field, QueryCondition condition)
		{
			return "[" + field + "] " + (condition == QueryCondition.GreaterOrEqual ? ">=" : "=");
		}

		internal void Fill(IList<string> tests, IList<object> values, string orderBy, int from, int max)
		{
			items = OdbDataProvider.Use(Provider).Load(typeof(T), tests, values, orderBy, from, max, new GroupLoader()).ConvertAll(delegate(IOdbView row) { return (T)row; });
		}

		object IList.this[int index]
		{
			get { return items[index]; }
			set { ((IList)items)[index] = value; }
		}

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		bool IList.IsReadOnly
		{
			get { return false; }
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}

		int IList.Add(object value)
		{
			return ((IList)items).Add(value);
		}

		void IList.Clear()
		{
			items.Clear();
		}

		bool IList.Contains(object value)
		{
			return ((IList)items).Contains(value);
		}

		int IList.IndexOf(object value)
		{
			return ((IList)items).IndexOf(value);
		}

		void IList.Insert(int index, object value)
		{
			((IList)items).Insert(index, value);
		}

		void IList.Remove(object value)
		{
			((IList)items).Remove(value);
		}

		void IList.RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((IList)items).CopyTo(array, index);
		}
	}

	/// <summary>
	/// A query named by [QueryProcedure]: its [QueryCondition] properties filter the rows by the
	/// values nn_SaveQueryData hands over, an optional one not when its value is null.
	/// </summary>
	public abstract class QueryProcedure<T> : QueryBase<T> where T : class, IOdbView
	{
		protected virtual void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
		}

		public void LoadAll()
		{
			OdbQuerySerialization serInfo = new OdbQuerySerialization();
			nn_SaveQueryData(serInfo);
			List<string> tests = new List<string>();
			List<object> values = new List<object>();
			foreach (PropertyInfo property in GetType().GetProperties())
			{
				QueryConditionAttribute condition = (QueryConditionAttribute)Attribute.GetCustomAttribute(property, typeof(QueryConditionAttribute));
				if (condition == null) continue;
				object value;
				serInfo.Values.TryGetValue(condition.ConditionField, out value);
				if (value == null && condition.Optional) continue;
				tests.Add(Test(condition.ConditionField, condition.Condition));
				values.Add(value);
			}
			QueryProcedureAttribute procedure = (QueryProcedureAttribute)Attribute.GetCustomAttribute(GetType(), typeof(QueryProcedureAttribute));
			Fill(tests, values, procedure.OrderBy, 0, procedure.MaxRows);
		}
	}
}

namespace Nolics.ORMapper.Dynamic
{
	using Nolics.ORMapper.Base;

	/// <summary>
	/// A query built in code from conditions joined by AND.
	/// </summary>
	public class DynamicQuery<T> : QueryBase<T> where T : class, IOdbView
	{
		private readonly List<string> tests = new List<string>();
		private readonly List<object> values = new List<object>();

		public string OrderBy { get; set; }

		public void AndCondition(string field, QueryCondition condition, object value)
		{
			tests.Add(Test(field, condition));
			values.Add(value);
		}

		public void LoadAll()
		{
			Load(0, 0);
		}

		public void Load(int max, int from)
		{
			Fill(tests, values, OrderBy, from, max);
		}
	}
}

namespace Nolics.ORMapper.ActiveQuery
{
	/// <summary>
	/// TextData's files import this namespace and call nothing in it.
	/// </summary>
	internal static class Namespace
	{
	}
}

namespace Nolics.ORMapper.Base.Designer
{
	/// <summary>
	/// Creates the query that its toolbox class's ActualType() names.
	/// </summary>
	public class QueryToolBoxItem : ToolboxItem
	{
		public QueryToolBoxItem(Type toolType)
			: base(toolType)
		{
		}

		protected override IComponent[] CreateComponentsCore(IDesignerHost host)
		{
			Query tool = (Query)Activator.CreateInstance(Type.GetType(TypeName + ", " + AssemblyName.FullName, true));
			Type query = tool.ActualType();
			return new IComponent[] { host != null ? host.CreateComponent(query) : (IComponent)Activator.CreateInstance(query) };
		}
	}
}
