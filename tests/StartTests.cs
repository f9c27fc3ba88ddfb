/*
 * Checks how the provider starts up: tables and the schema version on a first start, and an
 * upgrade on a later start only when the stored schema version differs. It also checks the
 * defaults for an empty name and description, and how variables are stored per application or
 * globally.
 */
using System;
using System.Collections.Specialized;
using System.Data.Common;
using Telerik.Versioning.Data.Resources;
using Xunit;

namespace Telerik.Versioning.Data.Tests
{
	public class StartTests
	{
		/// <summary>
		/// The five tables a first start is expected to create.
		/// </summary>
		private static readonly string[] Tables = { "sf_VersionItem", "sf_VrsTxtData", "sf_VrsBinData", "sf_VrsLockedItems", "sf_VrsVariables" };

		[Fact]
		public void FirstStartCreatesTablesAndSchemaVersionLaterStartsUpgradeOnlyAStaleSchema()
		{
			DefaultProvider provider = Host.NewDatabase();
			foreach (string table in Tables)
			{
				Assert.NotNull(Host.Scalar("SELECT COUNT(*) FROM [" + table + "]"));
			}
			// The expected schema version is the Build part of the provider assembly's version.
			string schema = typeof(DefaultProvider).Assembly.GetName().Version.Build.ToString();
			Assert.Equal(schema, provider.GetVariable("VrsSchemaVersion", true));

			Host.Scalar("DROP TABLE [sf_VrsBinData]");
			Host.Start("/tests");
			// The stored schema version still matches, so the start does not recreate the dropped
			// table.
			Assert.ThrowsAny<DbException>(() => Host.Scalar("SELECT COUNT(*) FROM [sf_VrsBinData]"));

			provider.SetVariable("VrsSchemaVersion", "stale", true);
			Host.Start("/tests");
			// A stale schema version makes the start recreate the table, empty, and store the
			// current version again.
			Assert.Equal(0L, Convert.ToInt64(Host.Scalar("SELECT COUNT(*) FROM [sf_VrsBinData]")));
			Assert.Equal(schema, provider.GetVariable("VrsSchemaVersion", true));
		}

		[Fact]
		public void EmptyNameAndDescriptionTakeTheDefaults()
		{
			Host.NewDatabase();
			NameValueCollection config = new NameValueCollection();
			config.Add("connectionStringName", "Versioning");
			config.Add("description", "");
			DefaultProvider provider = new DefaultProvider();
			// An empty name and description are replaced by defaults, and the application defaults
			// to "/".
			provider.Initialize("", config);
			Assert.Equal("DefaultVersionigProvider", provider.Name);
			Assert.Equal(Messages.DefaultProviderDescription, provider.Description);
			Assert.Equal("/", provider.Application);
		}

		[Fact]
		public void VariablesArePerApplicationUnlessGlobal()
		{
			DefaultProvider provider = Host.NewDatabase();
			provider.SetVariable("color", "red");
			provider.SetVariable("color", "blue");
			provider.SetVariable("shared", "yes", true);
			Assert.Equal("blue", provider.GetVariable("color"));
			// A missing variable reads as an empty string, not null.
			Assert.Equal("", provider.GetVariable("missing"));

			DefaultProvider other = Host.Start("/other");
			Assert.Equal("", other.GetVariable("color"));
			Assert.Equal("yes", other.GetVariable("shared", true));
			// A global variable is not visible through the per-application lookup.
			Assert.Equal("", other.GetVariable("shared"));
			// Global variables are stored with '_' as their application.
			Assert.Equal("yes", Host.Scalar("SELECT [Value] FROM [sf_VrsVariables] WHERE [Application] = '_' AND [Name] = 'shared'"));
		}
	}
}
