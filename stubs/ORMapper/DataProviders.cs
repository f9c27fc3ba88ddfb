// Stand-in for the Nolics ORMapper, which can't be had: the data providers. They hand SQL to
// ADO.NET through DbProviderFactories; one SQL text ([names], @parameters, SQL Server column
// types) serves SQLite and SQL Server alike.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Nolics.ORMapper.DataProviders;

namespace Nolics.ORMapper.Base
{
	public abstract class OdbDataProvider
	{
		/// <summary>
		/// The provider of loads and queries that name none: the last one the host made.
		/// </summary>
		internal static OdbDataProvider Default;

		public abstract Connection GetConnection();

		public abstract void ReleaseConnection(Connection con);

		internal static OdbDataProvider Use(OdbDataProvider provider)
		{
			if (provider == null && Default == null) throw new InvalidOperationException("No data provider has been set up.");
			return provider ?? Default;
		}

		/// <summary>
		/// Creates each missing table of the registered classes, and adds each missing column.
		/// </summary>
		public virtual void Upgrade()
		{
			Connection con = GetConnection();
			try
			{
				foreach (ClassMap map in DataConnection.Classes)
				{
					List<string> existing = ColumnsOf(con, map.Table);
					if (existing == null)
					{
						List<string> columns = map.Columns.ConvertAll(delegate(Column column) { return "[" + column.Name + "] " + column.Value.SqlType; });
						List<string> keys = map.Keys.ConvertAll(delegate(Column column) { return "[" + column.Name + "]"; });
						Execute(con, "CREATE TABLE [" + map.Table + "] (" + String.Join(", ", columns.ToArray()) + ", PRIMARY KEY (" + String.Join(", ", keys.ToArray()) + "))", new object[0]);
						continue;
					}
					foreach (Column column in map.Columns)
					{
						if (!existing.Exists(delegate(string name) { return String.Equals(name, column.Name, StringComparison.OrdinalIgnoreCase); }))
						{
							Execute(con, "ALTER TABLE [" + map.Table + "] ADD [" + column.Name + "] " + column.Value.SqlType, new object[0]);
						}
					}
				}
			}
			finally
			{
				ReleaseConnection(con);
			}
		}

		private static List<string> ColumnsOf(Connection con, string table)
		{
			try
			{
				using (IDbCommand cmd = Command(con, "SELECT * FROM [" + table + "] WHERE 1=0", new object[0]))
				using (IDataReader reader = cmd.ExecuteReader())
				{
					List<string> names = new List<string>();
					for (int i = 0; i < reader.FieldCount; i++) names.Add(reader.GetName(i));
					return names;
				}
			}
			catch (DbException)
			{
				return null;
			}
		}

		/// <summary>
		/// Loads the rows of a type's table that pass every test ("[column] =" and the like, each
		/// followed by its value), skipping the first rows and keeping at most max (0: all).
		/// </summary>
		internal List<IOdbView> Load(Type type, IList<string> tests, IList<object> values, string orderBy, int from, int max, GroupLoader loader)
		{
			StringBuilder sql = new StringBuilder("SELECT * FROM [" + ClassMap.Get(type).Table + "]");
			for (int i = 0; i < tests.Count; i++)
			{
				sql.Append(i == 0 ? " WHERE " : " AND ").Append(tests[i]).Append(" @p").Append(i);
			}
			if (!String.IsNullOrEmpty(orderBy)) sql.Append(" ORDER BY ").Append(orderBy);
			List<IOdbView> rows = new List<IOdbView>();
			Connection con = GetConnection();
			try
			{
				using (IDbCommand cmd = Command(con, sql.ToString(), values))
				using (IDataReader reader = cmd.ExecuteReader())
				{
					for (int n = 0; (max <= 0 || rows.Count < max) && reader.Read(); n++)
					{
						if (n < from) continue;
						IOdbView row = (IOdbView)Activator.CreateInstance(type);
						rows.Add(row.LoadDSData(new OdbSerializationLoad(reader, this)));
					}
				}
			}
			finally
			{
				ReleaseConnection(con);
			}
			foreach (IOdbView row in rows)
			{
				row.LoadedDSData(loader);
			}
			return rows;
		}

		/// <summary>
		/// Inserts the created objects, updates the stored ones and deletes the deleted ones by
		/// their original keys, in one database transaction.
		/// </summary>
		internal void Write(IList<IOdbClass> objects)
		{
			Connection con = GetConnection();
			try
			{
				con.BeginTransaction();
				foreach (OdbObjectStates state in new OdbObjectStates[] { OdbObjectStates.NewPersistent, OdbObjectStates.Persistent, OdbObjectStates.Deleted })
				{
					foreach (IOdbClass obj in objects)
					{
						if (obj.CurrentState == state) Write(con, obj, state);
					}
				}
				con.Commit();
			}
			finally
			{
				con.EndTransaction();
				ReleaseConnection(con);
			}
		}

		private static void Write(Connection con, IOdbClass obj, OdbObjectStates state)
		{
			ClassMap map = ClassMap.Get(obj.GetType());
			OdbSerializationSave row = new OdbSerializationSave();
			obj.SaveDSData(row);
			foreach (Column column in map.Columns)
			{
				object stamp = state == OdbObjectStates.Deleted ? null : column.Value.WriteStamp();
				if (stamp == null) continue;
				column.Property.SetValue(obj, stamp, null);
				row.Values[column.Name] = stamp;
			}
			List<object> values = new List<object>();
			List<string> names = new List<string>(row.Values.Keys);
			string sql;
			if (state == OdbObjectStates.NewPersistent)
			{
				List<string> parameters = names.ConvertAll(delegate(string name) { return Parameter(values, row.Values[name]); });
				sql = "INSERT INTO [" + map.Table + "] ([" + String.Join("], [", names.ToArray()) + "]) VALUES (" + String.Join(", ", parameters.ToArray()) + ")";
			}
			else
			{
				sql = "DELETE FROM [" + map.Table + "]";
				if (state == OdbObjectStates.Persistent)
				{
					List<string> sets = names.ConvertAll(delegate(string name) { return "[" + name + "] = " + Parameter(values, row.Values[name]); });
					sql = "UPDATE [" + map.Table + "] SET " + String.Join(", ", sets.ToArray());
				}
				List<string> keys = map.Keys.ConvertAll(delegate(Column key) { return "[" + key.Name + "] = " + Parameter(values, row.Originals[key.Name]); });
				sql += " WHERE " + String.Join(" AND ", keys.ToArray());
			}
			Execute(con, sql, values);
		}

		private static string Parameter(List<object> values, object value)
		{
			values.Add(value);
			return "@p" + (values.Count - 1);
		}

		private static void Execute(Connection con, string sql, IList<object> values)
		{
			using (IDbCommand cmd = Command(con, sql, values))
			{
				cmd.ExecuteNonQuery();
			}
		}

		private static IDbCommand Command(Connection con, string sql, IList<object> values)
		{
			IDbCommand cmd = con.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < values.Count; i++)
			{
				IDbDataParameter parameter = cmd.CreateParameter();
				parameter.ParameterName = "@p" + i;
				parameter.Value = values[i] ?? DBNull.Value;
				cmd.Parameters.Add(parameter);
			}
			return cmd;
		}
	}
}

namespace Nolics.ORMapper.DataProviders
{
	using Nolics.ORMapper.Base;

	/// <summary>
	/// An open database connection; commands it creates join its open transaction.
	/// </summary>
	public class Connection
	{
		private readonly IDbConnection connection;
		private IDbTransaction transaction;

		internal Connection(IDbConnection connection)
		{
			this.connection = connection;
		}

		public IDbCommand CreateCommand()
		{
			IDbCommand cmd = connection.CreateCommand();
			cmd.Transaction = transaction;
			return cmd;
		}

		public void BeginTransaction()
		{
			transaction = connection.BeginTransaction();
		}

		public void Commit()
		{
			transaction.Commit();
			transaction = null;
		}

		/// <summary>
		/// Rolls back what was not committed.
		/// </summary>
		public void EndTransaction()
		{
			if (transaction != null) transaction.Rollback();
			transaction = null;
		}

		internal void Close()
		{
			connection.Close();
		}
	}

	public class SQLDataProvider : OdbDataProvider
	{
		private readonly DbProviderFactory factory;
		private readonly string connectionString;

		public SQLDataProvider(string providerName, string connectionString)
		{
			factory = DbProviderFactories.GetFactory(providerName);
			this.connectionString = connectionString;
		}

		public override Connection GetConnection()
		{
			DbConnection connection = factory.CreateConnection();
			connection.ConnectionString = connectionString;
			connection.Open();
			return new Connection(connection);
		}

		public override void ReleaseConnection(Connection con)
		{
			con.Close();
		}
	}

	public class SqlServer2000Provider : SQLDataProvider
	{
		public SqlServer2000Provider(string connectionString)
			: base("System.Data.SqlClient", connectionString)
		{
		}
	}

	public class SqlServer2005Provider : SQLDataProvider
	{
		public SqlServer2005Provider(string connectionString)
			: base("System.Data.SqlClient", connectionString)
		{
		}
	}
}
