/*
 * Tests DefaultProvider's version store end to end. Each test calls Host.NewDatabase, so it starts
 * from an empty file with the user "tester" signed in. It then creates, saves, commits, lists and
 * deletes versions and checks the results through the provider or raw SQL counts. Versions are
 * numbered per item and culture. Items created with the locking flag are stored at once, and a
 * locked last version blocks starting a new one. The Item helper seeds locked English and German
 * versions whose titles record culture and number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Nolics.ORMapper.Base;
using Telerik.Versioning.Data.Resources;
using Xunit;

namespace Telerik.Versioning.Data.Tests
{
	public class ItemTests
	{
		private static Guid Item(DefaultProvider provider, int englishVersions, int germanVersions)
		{
			Guid id = Guid.NewGuid();
			// With the flag true each call stores and locks a new version, so (2, 1) yields
			// English versions 1 and 2 titled "en 1" and "en 2", plus German version 1.
			for (int i = 1; i <= englishVersions; i++) provider.CreateItem(id, Host.English, Host.Data("title", "en " + i), true);
			for (int i = 1; i <= germanVersions; i++) provider.CreateItem(id, Host.German, Host.Data("title", "de " + i), true);
			return id;
		}

		[Fact]
		public void CreateItemNumbersVersionsPerCultureAndStoresWithSave()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Guid.NewGuid();
			VersionItem first = (VersionItem)provider.CreateItem(id, Host.English, Host.Data("title", "One"), true);
			Assert.Equal(1, first.Version);
			Assert.Equal("tester", first.Modifier);
			Assert.True(first.Locked);
			// Null data still gets a version. German numbering starts again at 1, which shows the
			// counter is kept per culture.
			Assert.Equal(2, provider.CreateItem(id, Host.English, null, true).Version);
			Assert.Equal(1, provider.CreateItem(id, Host.German, null, true).Version);
			// The one-argument overload uses the invariant culture and still returns a locked
			// item.
			IVersionItem waiting = provider.CreateItem(Guid.NewGuid());
			Assert.Equal(CultureInfo.InvariantCulture, waiting.Culture);
			Assert.True(waiting.Locked);

			VersionItem stored = (VersionItem)provider.GetItem(id, Host.English, 1);
			Assert.Equal("One", Host.ValueOf(stored, "title"));
			Assert.Equal("tester", stored.Modifier);
			Assert.True(stored.Locked);
		}

		[Fact]
		public void SaveItemCommitsACreatedItemAndChangesAfterGetItem()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Guid.NewGuid();
			IVersionItem created = provider.CreateItem(id, Host.English, Host.Data("title", "Draft"));
			// Without the flag, nothing is stored until SaveItem, so the highest version is still
			// 0.
			Assert.Equal(0, provider.GetVersion(id, Host.English));
			provider.SaveItem(created);
			Assert.Equal("Draft", Host.ValueOf(provider.GetItem(id, Host.English, 1), "title"));

			VersionItem item = (VersionItem)provider.GetItem(id, Host.English);
			item.Label = "Final";
			item.Description = "Reviewed";
			item.Data = Host.Data("title", "Done");
			provider.SaveItem(item);
			VersionItem stored = (VersionItem)provider.GetItem(id, Host.English, 1);
			Assert.Equal("Final", stored.Label);
			Assert.Equal("Reviewed", stored.Description);
			Assert.Equal("Done", Host.ValueOf(stored, "title"));
		}

		[Fact]
		public void SaveItemRefusesNullAndItemsOfAnotherProvider()
		{
			DefaultProvider provider = Host.NewDatabase();
			IVersionItem item = provider.CreateItem(Guid.NewGuid(), Host.English, null);
			Assert.Throws<ArgumentNullException>(() => provider.SaveItem(null));
			// A second provider is expected to refuse the item even though it has the same
			// application name.
			InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => Host.Start("/tests").SaveItem(item));
			Assert.Equal(Messages.ItemBelongsToOtherProvider, error.Message);
		}

		[Fact]
		public void AnItemThatFailsVerificationIsNotStoredAndCanBeSavedOnceMended()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Guid.NewGuid();
			VersionItem item = (VersionItem)provider.CreateItem(id, Host.English, Host.Data("title", "Long"));
			// A 51-character label is expected to fail the length check.
			item.Label = new string('x', 51);
			Assert.Throws<LengthException>(() => provider.SaveItem(item));
			Assert.Equal(0, provider.GetVersion(id, Host.English));
			// The data table is empty, so the failed save wrote neither the version nor its data
			// rows.
			Assert.Equal(0L, Convert.ToInt64(Host.Scalar("SELECT COUNT(*) FROM [sf_VrsTxtData]")));

			// The same rejected object is expected to save once the label is shortened, and it
			// keeps its original data.
			item.Label = "Short";
			provider.SaveItem(item);
			Assert.Equal("Short", ((VersionItem)provider.GetItem(id, Host.English)).Label);
			Assert.Equal("Long", Host.ValueOf(provider.GetItem(id, Host.English), "title"));
		}

		[Fact]
		public void GetItemGivesTheLastVersionOrTheOneAskedFor()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Item(provider, 2, 1);
			Assert.Equal("en 2", Host.ValueOf(provider.GetItem(id, Host.English), "title"));
			Assert.Equal("en 1", Host.ValueOf(provider.GetItem(id, Host.English, 1), "title"));
			// A null culture is expected to return English version 2 for this item.
			IVersionItem any = provider.GetItem(id, null);
			Assert.Equal(2, any.Version);
			Assert.Equal(Host.English, any.Culture);
			Assert.Null(provider.GetItem(id, Host.English, 3));
			Assert.Null(provider.GetItem(Guid.NewGuid(), Host.English));
		}

		[Fact]
		public void GetItemsListsVersionsNewestFirstAndPages()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Item(provider, 3, 1);
			// The trailing 1 is the German version. Within English, versions come newest first.
			Assert.Equal(new[] { 3, 2, 1, 1 }, Host.Versions(provider.GetItems(id)));
			Assert.Equal(new[] { 3, 2, 1 }, Host.Versions(provider.GetItems(id, Host.English)));
			// A limit of 2 keeps only the two newest versions.
			Assert.Equal(new[] { 3, 2 }, Host.Versions(provider.GetItems(id, Host.English, 2)));
			int count = 0;
			// With 3, 2, 1 stored, the arguments 1 and 1 give just version 2, which fits skipping
			// one and taking one. The count is set to all three English versions.
			Assert.Equal(new[] { 2 }, Host.Versions(provider.GetItems(id, Host.English, 1, 1, ref count)));
			Assert.Equal(3, count);
			// A second number of 0 returns every version after the first one skipped, here 2 and
			// 1.
			Assert.Equal(new[] { 2, 1 }, Host.Versions(provider.GetItems(id, Host.English, 1, 0, ref count)));
			// Paging past the end gives an empty list, but the count still reports 3.
			Assert.Empty(provider.GetItems(id, Host.English, 5, 2, ref count));
			Assert.Equal(3, count);
		}

		[Fact]
		public void GetVersionGivesTheHighestOrZero()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Item(provider, 2, 0);
			Assert.Equal(2, provider.GetVersion(id, Host.English));
			Assert.Equal(0, provider.GetVersion(id, Host.German));
		}

		[Fact]
		public void GetNewVersionStoresCopiesOfTheLastVersionsData()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Guid.NewGuid();
			provider.CreateItem(id, Host.English, Host.Data("title", "One", "count", 5), true);
			// Unlocks version 1. GetNewVersion refuses a locked last version, as the next test
			// shows.
			provider.CommitChanges(id, Host.English);
			IVersionItem next = provider.GetNewVersion(id, Host.English);
			Assert.Equal(2, next.Version);
			IVersionItem stored = provider.GetItem(id, Host.English, 2);
			Assert.Equal("One", Host.ValueOf(stored, "title"));
			// The number comes back as the int 5, so value types survive the copy.
			Assert.Equal(5, Host.ValueOf(stored, "count"));
			Assert.True(stored.Locked);
		}

		[Fact]
		public void GetNewVersionAndCommitChangesRefuseAnItemNotCreatedOrLocked()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid missing = Guid.NewGuid();
			Assert.Equal(Messages.ItemHasNotBeenCreated, Assert.Throws<ArgumentException>(() => provider.GetNewVersion(missing, Host.English)).Message);
			Assert.Equal(Messages.ItemHasNotBeenCreated, Assert.Throws<ArgumentException>(() => provider.CommitChanges(missing, Host.English)).Message);
			Guid id = Item(provider, 1, 0);
			InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => provider.GetNewVersion(id, Host.English));
			// The locked-item message names the item type through the format placeholder.
			Assert.Equal(String.Format(Messages.CannotCreateItemLocked, typeof(VersionItem).Name), error.Message);
		}

		[Fact]
		public void CommitChangesUnlocksTheFirstVersionAndFoldsALaterOneIntoItsPredecessor()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Item(provider, 1, 0);
			provider.CommitChanges(id, Host.English);
			Assert.False(provider.GetItem(id, Host.English).Locked);
			// The first commit only unlocks the item and keeps the version number.
			Assert.Equal(1, provider.GetVersion(id, Host.English));

			provider.GetNewVersion(id, Host.English);
			IVersionItem draft = provider.GetItem(id, Host.English);
			draft.Data = Host.Data("title", "edited", "extra", true);
			provider.SaveItem(draft);
			// Committing version 2 folds it into version 1. The number drops back to 1 and the
			// edited data, including the new "extra" key, replaces the old.
			provider.CommitChanges(id, Host.English);
			Assert.Equal(1, provider.GetVersion(id, Host.English));
			IVersionItem committed = provider.GetItem(id, Host.English);
			Assert.Equal("edited", Host.ValueOf(committed, "title"));
			Assert.Equal(true, Host.ValueOf(committed, "extra"));
			Assert.False(committed.Locked);
		}

		[Fact]
		public void RollbackItemDeletesTheVersionsAboveTheOneGiven()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Item(provider, 4, 0);
			// Of versions 1 to 4, only 1 and 2 remain.
			provider.RollbackItem(id, Host.English, 2);
			Assert.Equal(new[] { 2, 1 }, Host.Versions(provider.GetItems(id, Host.English)));
		}

		[Fact]
		public void DeleteLastVersionDeletesEvenALockedOne()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Item(provider, 2, 0);
			Assert.True(provider.GetItem(id, Host.English).Locked);
			provider.DeleteLastVersion(id, Host.English);
			Assert.Equal(1, provider.GetVersion(id, Host.English));
		}

		[Fact]
		public void DeleteItemDeletesVersionsWithTheirDataAndLockRows()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Item(provider, 3, 0);
			provider.DeleteItem(id, Host.English, 2);
			// From versions 1 to 3, deleting at version 2 leaves only version 1.
			Assert.Equal(new[] { 1 }, Host.Versions(provider.GetItems(id)));
			// One data row is left, belonging to version 1's title.
			Assert.Equal(1L, Convert.ToInt64(Host.Scalar("SELECT COUNT(*) FROM [sf_VrsTxtData]")));
			provider.DeleteItem(provider.GetItem(id, Host.English));
			Assert.Empty(provider.GetItems(id));

			Guid other = Item(provider, 2, 1);
			// The whole-item overload removes every culture, all data rows and all lock rows.
			provider.DeleteItem(other);
			Assert.Empty(provider.GetItems(other));
			Assert.Equal(0L, Convert.ToInt64(Host.Scalar("SELECT COUNT(*) FROM [sf_VrsTxtData]")));
			Assert.Equal(0L, Convert.ToInt64(Host.Scalar("SELECT COUNT(*) FROM [sf_VrsLockedItems]")));
		}

		[Fact]
		public void GetCulturesListsEachCultureWithAFirstVersion()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Item(provider, 2, 1);
			IList<CultureInfo> cultures = provider.GetCultures(id);
			// English has two versions but is listed once, so each culture appears a single time.
			Assert.Equal(2, cultures.Count);
			Assert.Contains(Host.English, cultures);
			Assert.Contains(Host.German, cultures);
		}
	}
}
