/*
 * Each test starts its own database through Host.NewDatabase and checks how the provider stores
 * item data. Typed values should come back with their type and value, a value of an unsupported
 * type should be refused with nothing stored, and text holding a dynamic link should be flagged.
 * The tests also check that the lock is one row per item across languages and that each save
 * stamps the time and the user.
 */
using System;
using System.Collections.Generic;
using Telerik.Versioning.Data.Resources;
using Xunit;

namespace Telerik.Versioning.Data.Tests
{
	public class DataTests
	{
		/// <summary>
		/// An empty class that the provider is expected to refuse as a data value.
		/// </summary>
		private class Unsupported
		{
		}

		[Fact]
		public void TypedDataComesBackWithItsTypeAndValue()
		{
			DefaultProvider provider = Host.NewDatabase();
			// Eighteen values, stored under keys k0 to k17; k16 is the byte array and k17 is the
			// list.
			object[] values = {
				"text", 'c', true, (byte)1, (sbyte)-1, (short)-2, (ushort)2, -3, 3u, -4L, 4UL, 1.5f, 2.2, 3.75m,
				new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local), Guid.NewGuid(), new byte[] { 1, 2, 3 }, new List<string> { "a", "b" } };
			List<IVersionData> data = new List<IVersionData>();
			for (int i = 0; i < values.Length; i++) data.Add(new VersionData("k" + i, values[i]));
			Guid id = Guid.NewGuid();
			provider.CreateItem(id, Host.English, data.ToArray(), true);

			VersionItem stored = (VersionItem)provider.GetItem(id, Host.English);
			for (int i = 0; i < values.Length; i++)
			{
				object value = Host.ValueOf(stored, "k" + i);
				// IsType checks the exact type, so a short that comes back as an int fails here.
				Assert.IsType(values[i].GetType(), value);
				Assert.Equal(values[i], value);
			}
			// The byte array k16 and the list k17 are expected to be left out, so 18 - 2 = 16
			// entries remain.
			Assert.Equal(values.Length - 2, stored.NonBinaryData.Length);
			Assert.DoesNotContain(stored.NonBinaryData, d => d.Data is byte[] || d.Key == "k17");

			// Host.Data takes key and value pairs, so Data becomes two entries, k0 and k16, whose
			// values are null.
			stored.Data = Host.Data("k0", null, "k16", null);
			provider.SaveItem(stored);
			IVersionItem reread = provider.GetItem(id, Host.English);
			// After the save, 16 entries are expected back, two fewer than the 18 first stored,
			// and k0 is expected to have no value.
			Assert.Equal(values.Length - 2, reread.Data.Length);
			Assert.Null(Host.ValueOf(reread, "k0"));
		}

		[Fact]
		public void AnUnsupportedTypeIsRefusedAndNothingStored()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Guid.NewGuid();
			// Assert.Throws needs exactly ArgumentException, not a subclass, and the message must
			// carry the type's full name.
			ArgumentException error = Assert.Throws<ArgumentException>(() => provider.CreateItem(id, Host.English, Host.Data("x", new Unsupported()), true));
			Assert.Equal(String.Format(Messages.UnsupportedType, typeof(Unsupported).FullName), error.Message);
			// Version 0 means no version of the item was stored.
			Assert.Equal(0, provider.GetVersion(id, Host.English));
		}

		[Fact]
		public void ContentWithADynamicLinkIsFlagged()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid linked = Guid.NewGuid();
			Guid plain = Guid.NewGuid();
			// Only this href starts with "[Pages]" followed by a Guid; the other item's href is a
			// plain relative address.
			provider.CreateItem(linked, Host.English, Host.Data("Content", "<a href=\"[Pages]" + Guid.NewGuid() + "\">home</a>"), true);
			provider.CreateItem(plain, Host.English, Host.Data("Content", "<a href=\"/home.aspx\">home</a>"), true);
			Assert.True(provider.GetItem(linked, Host.English).Data[0].HasDynamicLinks);
			Assert.False(provider.GetItem(plain, Host.English).Data[0].HasDynamicLinks);
			// Exactly one text row has the flag set, the linked item's.
			Assert.Equal(1L, Convert.ToInt64(Host.Scalar("SELECT COUNT(*) FROM [sf_VrsTxtData] WHERE [HasDynamicLinks] = 1")));
		}

		[Fact]
		public void TheLockIsOneRowPerItemSetOnCreateAndNewVersionClearedOnCommit()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Guid.NewGuid();
			// The same id is created in two languages, yet one lock row is expected for both.
			provider.CreateItem(id, Host.English, null, true);
			provider.CreateItem(id, Host.German, null, true);
			Assert.Equal(1L, Convert.ToInt64(Host.Scalar("SELECT COUNT(*) FROM [sf_VrsLockedItems]")));
			Assert.True(Convert.ToBoolean(Host.Scalar("SELECT [Locked] FROM [sf_VrsLockedItems]")));

			provider.CommitChanges(id, Host.English);
			Assert.False(Convert.ToBoolean(Host.Scalar("SELECT [Locked] FROM [sf_VrsLockedItems]")));
			// Committing in English also unlocks the German version, as the lock belongs to the
			// item.
			Assert.False(provider.GetItem(id, Host.German).Locked);

			provider.GetNewVersion(id, Host.English);
			Assert.True(Convert.ToBoolean(Host.Scalar("SELECT [Locked] FROM [sf_VrsLockedItems]")));
		}

		[Fact]
		public void EachSaveStampsTheTimeAndTheUser()
		{
			DefaultProvider provider = Host.NewDatabase();
			Guid id = Guid.NewGuid();
			// One second of slack on each side allows for clock resolution.
			DateTime before = DateTime.UtcNow.AddSeconds(-1);
			provider.CreateItem(id, Host.English, null, true);
			VersionItem item = (VersionItem)provider.GetItem(id, Host.English);
			Assert.Equal(DateTimeKind.Utc, item.TimeStamp.Kind);
			Assert.InRange(item.TimeStamp, before, DateTime.UtcNow.AddSeconds(1));
			Assert.Equal("tester", item.Modifier);

			// After signing in as "editor", the next save is expected to record that user.
			Host.SignIn("editor");
			item.Label = "edited";
			provider.SaveItem(item);
			VersionItem saved = (VersionItem)provider.GetItem(id, Host.English);
			Assert.Equal("editor", saved.Modifier);
			Assert.InRange(saved.TimeStamp, item.TimeStamp.AddSeconds(-1), DateTime.UtcNow.AddSeconds(1));
		}
	}
}
