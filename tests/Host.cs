/*
 * Gives each test a fresh SQLite file in a shared temporary folder, a signed-in user and a newly
 * initialized DefaultProvider. It also offers helpers to build version data, read items back and
 * query the file directly. NewDatabase runs the steps in a fixed order: create the folder, set it
 * as DataDirectory, delete the old file, sign in, then start the provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telerik.Versioning.Data.Tests
{
	/// <summary>
	/// Does the host's part: a fresh SQLite file, a signed-in user and a provider started from its
	/// settings.
	/// </summary>
	internal static class Host
	{
		public static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US");
		public static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");
		private static readonly string directory = Path.Combine(Path.GetTempPath(), "versioning-tests");

		public static DefaultProvider NewDatabase()
		{
			Directory.CreateDirectory(directory);
			AppDomain.CurrentDomain.SetData("DataDirectory", directory);
			// File.Delete does nothing when the file is absent but throws if the folder is
			// missing, so CreateDirectory must run first.
			File.Delete(Path.Combine(directory, "versioning.db"));
			// The provider records this name as the modifier of the items it creates.
			SignIn("tester");
			return Start("/tests");
		}

		public static DefaultProvider Start(string application)
		{
			NameValueCollection config = new NameValueCollection();
			config.Add("connectionStringName", "Versioning");
			config.Add("applicationName", application);
			DefaultProvider provider = new DefaultProvider();
			provider.Initialize("Versioning", config);
			return provider;
		}

		public static void SignIn(string user)
		{
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(user), new string[0]);
		}

		public static IVersionData[] Data(params object[] pairs)
		{
			IVersionData[] data = new IVersionData[pairs.Length / 2];
			// Keys and values alternate. Integer division drops an odd trailing argument, so three
			// arguments give one entry, and a key that is not a string fails the cast.
			for (int i = 0; i < data.Length; i++) data[i] = new VersionData((string)pairs[2 * i], pairs[2 * i + 1]);
			return data;
		}

		public static object ValueOf(IVersionItem item, string key)
		{
			foreach (IVersionData data in item.Data)
			{
				// The first match wins. A null result means either that the key is absent or that
				// the stored value is null.
				if (data.Key == key) return data.Data;
			}
			return null;
		}

		public static int[] Versions(IEnumerable items)
		{
			List<int> versions = new List<int>();
			foreach (IVersionItem item in items) versions.Add(item.Version);
			return versions.ToArray();
		}

		public static object Scalar(string sql)
		{
			DbProviderFactory factory = DbProviderFactories.GetFactory("Mono.Data.Sqlite");
			using (IDbConnection connection = factory.CreateConnection())
			{
				// Opens the same file that NewDatabase deletes, without the provider, so tests can
				// count raw rows.
				connection.ConnectionString = "Data Source=" + Path.Combine(directory, "versioning.db");
				connection.Open();
				using (IDbCommand cmd = connection.CreateCommand())
				{
					cmd.CommandText = sql;
					return cmd.ExecuteScalar();
				}
			}
		}
	}
}
