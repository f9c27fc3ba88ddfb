// Stand-in for the Nolics ORMapper, which can't be had: persistent objects, their keys, states,
// links and relations, how they are read from and written to a row, and how they are loaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
	/// <summary>
	/// New: constructed; NewPersistent: created in a transaction, not stored yet; Persistent: loaded
	/// or stored; Deleted: marked for deletion in a transaction.
	/// </summary>
	public enum OdbObjectStates { New, NewPersistent, Persistent, Deleted }

	public interface IOdbView
	{
		OdbDataProvider Provider { get; }
		ObDataCache Cache { get; }
		IOdbView LoadDSData(OdbSerializationLoad serInfo);
		void LoadedDSData(GroupLoader loader);
		void SaveDSData(OdbSerializationSave serInfo);
		void Attach(OdbDataProvider provider, ObDataCache cache);
	}

	public interface IOdbClass : IOdbView
	{
		OdbObjectStates CurrentState { get; }
		Transaction CurrentTransaction { get; }
		ObKey GetPrimaryKey();
		ObKey GetForeignKey(int index);
		ObKey GetForeignKey(Type keyType);
		void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache);
		void Delete();
		void Undelete();
		void BeginCommit();
		void Join(Transaction tran);
		void Leave(Transaction tran, bool undo);
	}

	public interface IOdbEventCreate
	{
		void CreateObject(OdbDataProvider provider);
	}

	public interface IOdbEventDelete
	{
		void DeleteObject();
	}

	public interface IOdbEventVerify
	{
		void VerifyObject();
	}

	public sealed class ObDataCache
	{
		public static readonly ObDataCache Current = new ObDataCache();
	}

	/// <summary>
	/// Handed to the rows of a query, so that they load their links and relations with them.
	/// </summary>
	public sealed class GroupLoader
	{
	}

	public class LengthException : Exception
	{
		public LengthException(string field, uint maxLength)
			: base(String.Format(CultureInfo.InvariantCulture, "{0} is longer than {1} characters.", field, maxLength))
		{
		}
	}

	/// <summary>
	/// A primary or foreign key; a null key (any part unset) equals only another null key.
	/// </summary>
	public abstract class ObKey
	{
		private readonly OdbDataProvider provider;
		private readonly bool isNull;

		protected ObKey(OdbDataProvider provider)
		{
			this.provider = provider;
		}

		protected ObKey(ObKey key)
		{
			provider = key.provider;
			isNull = key.isNull;
		}

		protected ObKey(OdbDataProvider provider, DBNull value)
		{
			this.provider = provider;
			isNull = true;
		}

		internal OdbDataProvider Provider
		{
			get { return provider; }
		}

		internal bool IsNull
		{
			get { return isNull; }
		}

		public abstract object[] Keys();

		protected abstract bool KeysEqual(ObKey key);

		protected abstract int KeysHash();

		protected static int AddHash(int hash, int next)
		{
			return unchecked(hash * 31 + next);
		}

		public override bool Equals(object obj)
		{
			ObKey key = obj as ObKey;
			if (key == null || key.GetType() != GetType() || key.isNull != isNull) return false;
			return isNull || KeysEqual(key);
		}

		public override int GetHashCode()
		{
			return isNull ? 0 : KeysHash();
		}
	}

	internal sealed class Column
	{
		public string Name;
		public PropertyInfo Property;
		public ValueAttribute Value;
	}

	/// <summary>
	/// The table of a persistent class: its value properties as columns, the key ones by Ordinal.
	/// </summary>
	internal sealed class ClassMap
	{
		private static readonly Dictionary<Type, ClassMap> maps = new Dictionary<Type, ClassMap>();

		public readonly string Table;
		public readonly List<Column> Columns = new List<Column>();
		public readonly List<Column> Keys;

		private ClassMap(Type type)
		{
			Table = ((NObjectAttribute)Attribute.GetCustomAttribute(type, typeof(NObjectAttribute))).TableName;
			SortedList<int, Column> keys = new SortedList<int, Column>();
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				ValueAttribute value = (ValueAttribute)Attribute.GetCustomAttribute(property, typeof(ValueAttribute));
				if (value == null) continue;
				Column column = new Column { Name = value.FieldName ?? property.Name, Property = property, Value = value };
				Columns.Add(column);
				NControlPropertyAttribute key = (NControlPropertyAttribute)Attribute.GetCustomAttribute(property, typeof(NControlPropertyAttribute));
				if (key != null) keys.Add(key.Ordinal, column);
			}
			Keys = new List<Column>(keys.Values);
		}

		public static ClassMap Get(Type type)
		{
			lock (maps)
			{
				ClassMap map;
				if (!maps.TryGetValue(type, out map)) maps[type] = map = new ClassMap(type);
				return map;
			}
		}

		public Column Find(string property)
		{
			return Columns.Find(delegate(Column column) { return column.Property.Name == property; });
		}
	}

	/// <summary>
	/// The values that a query or an object hands over by column name; the last one set wins.
	/// </summary>
	public class OdbQuerySerialization
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		internal readonly Dictionary<string, object> Originals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public void SetValue(string name, object owner, object value, object original, Type type)
		{
			Values[name] = ToType(value, type);
			Originals[name] = ToType(original, type);
		}

		private static object ToType(object value, Type type)
		{
			if (value == null || value is DBNull) return null;
			return type.IsPrimitive && value is IConvertible ? Convert.ChangeType(value, type, CultureInfo.InvariantCulture) : value;
		}
	}

	public class OdbSerializationSave : OdbQuerySerialization
	{
	}

	/// <summary>
	/// One row as read from the database; a database NULL reads as null.
	/// </summary>
	public class OdbSerializationLoad
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		internal readonly OdbDataProvider Provider;

		internal OdbSerializationLoad(IDataRecord record, OdbDataProvider provider)
		{
			Provider = provider;
			for (int i = 0; i < record.FieldCount; i++)
			{
				values[record.GetName(i)] = record.IsDBNull(i) ? null : record.GetValue(i);
			}
		}

		public object GetValue(string name, bool original)
		{
			object value;
			values.TryGetValue(name, out value);
			return value;
		}
	}

	public static class OdbClassHelper
	{
		public static void ContructClass(IOdbClass obj)
		{
		}

		public static void CheckAssign(IOdbClass obj, string property, object oldValue, object newValue)
		{
		}

		public static void CheckCPAssign(IOdbClass obj, string property, object oldValue, object newValue)
		{
		}

		public static void CheckLinkAssign(IOdbClass obj, string property, object link, object newValue)
		{
		}

		public static void UpdateFK(IOdbClass obj, Type keyType)
		{
		}

		public static void PropertyChanged(PropertyChangedEventHandler handler, object sender, string property)
		{
			if (handler != null) handler(sender, new PropertyChangedEventArgs(property));
		}

		public static void BeginLoadClass(IOdbView obj, OdbSerializationLoad serInfo)
		{
		}

		public static IOdbView EndLoadClass(IOdbView obj, OdbSerializationLoad serInfo, ref OdbObjectStates state, ref Transaction tran, ref OdbDataProvider provider, ref ObDataCache cache)
		{
			state = OdbObjectStates.Persistent;
			tran = null;
			provider = serInfo.Provider;
			cache = ObDataCache.Current;
			return obj;
		}

		public static void SaveClass(IOdbView obj, OdbSerializationSave serInfo)
		{
		}

		public static void CreateClass(IOdbClass obj, Transaction tran, OdbDataProvider provider, ObDataCache cache, ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
		{
			objProvider = provider;
			objCache = cache;
			state = OdbObjectStates.NewPersistent;
			tran.Join(obj);
			IOdbEventCreate created = obj as IOdbEventCreate;
			if (created != null) created.CreateObject(provider);
		}

		public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
		{
			if (state == OdbObjectStates.Deleted) state = OdbObjectStates.Persistent;
		}

		public static void AttachProvider(IOdbView obj, OdbDataProvider provider, ObDataCache cache, ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
		{
			objProvider = provider;
			objCache = cache;
		}

		/// <summary>
		/// Fires DeleteObject while the object is still in its transaction; an object never stored
		/// then just leaves it, any other is marked Deleted.
		/// </summary>
		public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
		{
			Transaction tran = obj.CurrentTransaction;
			if (tran == null) throw new InvalidOperationException("An object is deleted only inside a transaction.");
			IOdbEventDelete deleted = obj as IOdbEventDelete;
			if (deleted != null) deleted.DeleteObject();
			if (state == OdbObjectStates.NewPersistent)
			{
				tran.Leave(obj);
			}
			else
			{
				state = OdbObjectStates.Deleted;
			}
		}

		public static void VerifyClass(IOdbClass obj)
		{
			IOdbEventVerify verified = obj as IOdbEventVerify;
			if (verified != null) verified.VerifyObject();
		}

		public static void JoinTransaction(IOdbClass obj, Transaction tran, ref Transaction objTran, ref OdbObjectStates state)
		{
			if (objTran != null && objTran != tran) throw new InvalidOperationException("The object is already in another transaction.");
			objTran = tran;
		}

		public static void LeaveTransaction(IOdbClass obj, Transaction tran, bool undo, ref Transaction objTran, ref OdbObjectStates state)
		{
			objTran = null;
			if (undo)
			{
				if (state == OdbObjectStates.Deleted) state = OdbObjectStates.Persistent;
			}
			else if (state == OdbObjectStates.NewPersistent)
			{
				state = OdbObjectStates.Persistent;
			}
			else if (state == OdbObjectStates.Deleted)
			{
				state = OdbObjectStates.New;
			}
		}
	}

	public static class OdbClass
	{
		/// <summary>
		/// The stored object with the template's primary key, or null.
		/// </summary>
		public static IOdbClass LoadByPrimaryKey(IOdbClass template, OdbDataProvider provider, ObDataCache cache)
		{
			return Load(template.GetType(), template.GetPrimaryKey(), provider);
		}

		internal static IOdbClass Load(Type type, ObKey key, OdbDataProvider provider)
		{
			if (key.IsNull) return null;
			List<string> tests = ClassMap.Get(type).Keys.ConvertAll(delegate(Column column) { return "[" + column.Name + "] ="; });
			List<IOdbView> rows = OdbDataProvider.Use(provider).Load(type, tests, key.Keys(), null, 0, 1, null);
			return rows.Count == 0 ? null : (IOdbClass)rows[0];
		}
	}

	/// <summary>
	/// The object a link points to, loaded once for its key; a key with no row is looked up again.
	/// </summary>
	public struct LinkToValue<T> where T : class, IOdbClass
	{
		private T value;
		private ObKey key;

		public T Value
		{
			get { return value; }
		}

		public void Resolve(ObKey key, object owner)
		{
			if (value != null && key.Equals(this.key)) return;
			this.key = key;
			value = (T)OdbClass.Load(typeof(T), key, key.Provider ?? ((IOdbView)owner).Provider);
		}

		public void ResolveNull()
		{
			Unresolve();
		}

		public void Unresolve()
		{
			value = null;
			key = null;
		}
	}

	/// <summary>
	/// The children of a parent: the objects whose link fields hold the parent's key.
	/// </summary>
	public class Relation<T> : IEnumerable<T> where T : class, IOdbClass
	{
		private readonly IOdbClass parent;
		private readonly string linkProperty;
		private List<T> items = new List<T>();
		private bool loaded;
		private ObKey key;

		public Relation(IOdbClass parent, string linkProperty, bool fLoaded)
		{
			this.parent = parent;
			this.linkProperty = linkProperty;
			loaded = fLoaded;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public T this[int index]
		{
			get { return items[index]; }
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void DoAutoRefresh(ObKey fk)
		{
			if (!loaded || !fk.Equals(key)) Load(fk);
		}

		public void LoadRelation2(GroupLoader loader, ObKey fk, object options)
		{
			if (loader != null) Load(fk);
		}

		/// <summary>
		/// Refuses to delete the parent while children remain, where the link's constraint is enabled.
		/// </summary>
		public void CheckDelete(ObKey fk, string linkProperty)
		{
			if (Link(linkProperty).Constraint != ConstraintModes.Enabled) return;
			DoAutoRefresh(fk);
			if (Count > 0) throw new InvalidOperationException(typeof(T).Name + " rows still link to this object.");
		}

		private static LinkToAttribute Link(string property)
		{
			return (LinkToAttribute)Attribute.GetCustomAttribute(typeof(T).GetProperty(property), typeof(LinkToAttribute));
		}

		private void Load(ObKey fk)
		{
			key = fk;
			loaded = true;
			items = new List<T>();
			if (fk.IsNull) return;
			ClassMap map = ClassMap.Get(typeof(T));
			List<string> tests = new List<string>();
			foreach (string field in Link(linkProperty).LinkFields.Split(','))
			{
				tests.Add("[" + map.Find(field.Trim()).Name + "] =");
			}
			foreach (IOdbView row in OdbDataProvider.Use(fk.Provider ?? parent.Provider).Load(typeof(T), tests, fk.Keys(), null, 0, 0, null))
			{
				items.Add((T)row);
			}
		}
	}

	public static class DataConnection
	{
		internal static readonly List<ClassMap> Classes = new List<ClassMap>();

		/// <summary>
		/// Registers the assembly's persistent classes, whose tables Upgrade creates.
		/// </summary>
		public static void Initialize(bool option, Assembly assembly)
		{
			lock (Classes)
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (!type.IsDefined(typeof(NObjectAttribute), false)) continue;
					ClassMap map = ClassMap.Get(type);
					if (!Classes.Contains(map)) Classes.Add(map);
				}
			}
		}
	}
}
