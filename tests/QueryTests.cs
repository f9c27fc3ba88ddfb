/*
 * Runs the query classes against a database holding two English versions and one German version of
 * one item. The queries are called through GetResults and also as objects given a Provider and an
 * ID, and the toolbox items must create the query classes they name.
 */
using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
using Xunit;

namespace Telerik.Versioning.Data.Tests
{
	public class QueryTests
	{
		[Fact]
		public void QueriesFindTheLastOrAllMatchingVersions()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Guid.NewGuid();
			provider.CreateItem(id, Host.English, null, true);
			provider.CreateItem(id, Host.English, null, true);
			provider.CreateItem(id, Host.German, null, true);
			int english = Host.English.LCID;

			Assert.Equal(new[] { 2 }, Host.Versions(LastVersion.GetResults("/tests", null, id, english)));
			// VersionItems returns English versions newest first and filters by modifier and
			// application path.
			Assert.Equal(new[] { 2, 1 }, Host.Versions(VersionItems.GetResults("/tests", "tester", id, english)));
			Assert.Empty(VersionItems.GetResults("/tests", "nobody", id, english));
			Assert.Empty(VersionItems.GetResults("/other", null, id, english));

			// The provider comes from a loaded item, so these queries read the same database
			// rather than the default provider.
			OdbDataProvider data = ((IOdbView)provider.GetItem(id, Host.English)).Provider;
			VersionItems all = new VersionItems();
			all.Provider = data;
			all.ID = id;
			all.LoadAll();
			// With only ID set, the other conditions are left out, so the German version 1 is
			// listed as well.
			Assert.Equal(new[] { 2, 1, 1 }, Host.Versions(all));
			LastVersion last = new LastVersion();
			last.Provider = data;
			last.ID = id;
			last.LoadAll();
			Assert.Equal(new[] { 2 }, Host.Versions(last));
		}

		[Fact]
		public void ToolboxItemsCreateTheQueriesTheyName()
		{
			// With no designer host, CreateComponentsCore creates the _TB class, asks it for
			// ActualType and creates that type with Activator.
			Assert.IsType<LastVersion>(Assert.Single(new QueryToolBoxItem(typeof(LastVersion_TB)).CreateComponents()));
			Assert.IsType<VersionItems>(Assert.Single(new QueryToolBoxItem(typeof(VersionItems_TB)).CreateComponents()));
		}
	}
}
