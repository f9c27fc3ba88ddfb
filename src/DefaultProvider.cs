/*
 * Stores versioned items and named variables for one application through an object-relational
 * mapper, keyed by application, ID, culture and version number. Create, get, save, roll back,
 * commit and delete calls all query or change rows of one version table, wrapping each change in a
 * mapper transaction that is committed before returning. Items returned by the latest-version
 * lookup are already attached to a transaction, which the delete and commit paths then use or
 * leave. Initialize must run first: it sets the application name and data provider that every
 * other method uses, and upgrades the database schema when its stored schema version differs from
 * the assembly's build number.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.Globalization;
using System.Reflection;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

namespace Telerik.Versioning.Data
{
	public class DefaultProvider : VersioningProvider
	{
		/// <summary>
		/// Application name read from the configuration in Initialize; every query and new row is
		/// scoped to it.
		/// </summary>
		private string app;

		/// <summary>
		/// Mapper data provider set in Initialize; a saved item must belong to this exact instance.
		/// </summary>
		private OdbDataProvider odbProvider;

		public override string Application
		{
			get { return this.app; }
		}

		public override void SetVariable(string name, string value)
		{
			SetVariable(name, value, false) ;
		}

		/// <summary>
		/// Variables are keyed by application and name; global ones share the application key "_"
		/// across all applications. The row is created when missing, otherwise joined and updated,
		/// so repeated calls overwrite the value.
		/// </summary>
		public override void SetVariable(string name, string value, bool @global)
		{
			Transaction trans = new Transaction() ;
			Variable variable = new Variable() ;
			variable.Application = @global ? "_" : this.app ;
			variable.Name = name ;
			Variable existing = (Variable)OdbClass.LoadByPrimaryKey(variable, this.odbProvider, ObDataCache.Current) ;
			if(existing == null)
			{
				existing = variable ;
				trans.Create(existing, this.odbProvider) ;
			}
			else
			{
				trans.Join(existing) ;
			}
			existing.Value = value ;
			trans.Commit() ;
		}

		public override string GetVariable(string name)
		{
			return GetVariable(name, false) ;
		}

		/// <summary>
		/// A variable that was never set reads as an empty string, not null.
		/// </summary>
		public override string GetVariable(string name, bool @global)
		{
			Variable variable = new Variable() ;
			variable.Application = @global ? "_" : this.app ;
			variable.Name = name ;
			Variable existing = (Variable)OdbClass.LoadByPrimaryKey(variable, this.odbProvider, ObDataCache.Current) ;
			if(existing != null)
			{
				return existing.Value ;
			}
			return String.Empty ;
		}
		


		#region IVersioningProvider
		public override IVersionItem CreateItem(Guid id)
		{
			return CreateItem(id, null, null) ;
		}

		public override IVersionItem CreateItem(Guid id, CultureInfo culture, IVersionData[] data)
		{
			return CreateItem(id, culture, data, false) ;
		}

		/// <summary>
		/// The new row's version is one above the highest stored for this ID and culture, so the
		/// first item gets version 1 (GetVersion returns 0). With save false the transaction is
		/// left open, and SaveItem later commits it through the item's current transaction.
		/// </summary>
		public override IVersionItem CreateItem(Guid id, CultureInfo culture, IVersionData[] data, bool save)
		{
			// A null culture is stored as the invariant culture, as in most other methods here.
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			int version = this.GetVersion(id, culture) ;
			Transaction trans = new Transaction() ;
			VersionItem item = new VersionItem() ;
			item.Application = this.Application ;
			item.ID = id ;
			item.CultureID = culture.LCID ;
			item.Version = version + 1 ;
			trans.Create(item, this.odbProvider) ;
			item.Data = data ;
			item.Modifier = Telerik.Versioning.Data.Util.GetCurrentUserName();
			if(save) trans.Commit() ;
			return item ;
		}


		/// <summary>
		/// Reuses the item's open transaction when it has one, so an item from CreateItem with save
		/// false is committed there. Otherwise a new transaction creates rows still marked new and
		/// joins existing ones.
		/// </summary>
		public override void SaveItem(IVersionItem item)
		{
			if(item == null) throw new ArgumentNullException("item");
			IOdbClass odbItem = item as IOdbClass ;
			if(!object.ReferenceEquals(odbItem.Provider, this.odbProvider))
			{
				throw new InvalidOperationException(Telerik.Versioning.Data.Resources.Messages.ItemBelongsToOtherProvider) ;
			}
			Transaction trans = odbItem.CurrentTransaction ;
			if(trans == null)
			{
				trans = new Transaction() ;
				if(odbItem.CurrentState == OdbObjectStates.NewPersistent)
				{
					trans.Create(odbItem, this.odbProvider) ;
				}
				else
				{
					trans.Join(odbItem) ;
				}
			}
			trans.Commit();
		}


		/// <summary>
		/// GetItems returns this version and all newer ones, newest first. The loop stops one short
		/// of the end, so the last entry, the requested version itself, is kept. Example: versions
		/// 1 to 5, rollback to 3 gives the list 5, 4, 3 with ct 2, so 5 and 4 are deleted.
		/// </summary>
		public override void RollbackItem(Guid id, CultureInfo culture, int version)
		{
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			Transaction trans = new Transaction() ;
			IList items = this.GetItems(id, culture, version) ;
			for(int ct = items.Count - 1, i = 0 ; i < ct ; i++)
			{
				IOdbClass item = (IOdbClass)items[i] ;
				if(item.CurrentTransaction != null)
				{
					item.CurrentTransaction.Leave(item) ;
				}
				trans.Delete(item) ;
			}
			trans.Commit() ;
		}

		public override void DeleteLastVersion(Guid id, CultureInfo culture)
		{
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			// GetItem attaches the item to a transaction, which the commit below relies on.
			VersionItem item = (VersionItem)this.GetItem(id, culture) ;
			if(item != null)
			{
				// The lock is cleared before deleting the latest version.
				if(item.Locked) item.Locked = false ;
				item.Delete() ;
				((IOdbClass)item).CurrentTransaction.Commit() ;
			}			
		}



		/// <summary>
		/// This method deletes (removes permanently) all versions which belong to a given %item. 
		/// </summary>
		/// <param name="id">The id of the %item.</param>
		public override void DeleteItem(Guid id)
		{
			// Items are taken out of any transaction they already belong to, so the single new
			// transaction deletes them all in one commit.
			Transaction trans = new Transaction() ;
			IList items = this.GetItems(id) ;
			foreach(IOdbClass item in items)
			{
				if(item.CurrentTransaction != null)
				{
					item.CurrentTransaction.Leave(item) ;
				}
				trans.Delete(item) ;
			}
			trans.Commit() ;
		}


		/// <summary>
		/// Deletes the given version and every newer one for this ID and culture; GetItems supplies
		/// the invariant culture when none is given.
		/// </summary>
		public override void DeleteItem(Guid id, CultureInfo culture, int version)
		{
			Transaction trans = new Transaction() ;
			IList items = this.GetItems(id, culture, version) ;
			foreach(IOdbClass item in items)
			{
				if(item.CurrentTransaction != null)
				{
					item.CurrentTransaction.Leave(item) ;
				}
				trans.Delete(item) ;
			}
			trans.Commit();
		}

		public override void DeleteItem(IVersionItem item)
		{
			if(item == null) throw new ArgumentNullException("item") ;
			Transaction trans = ((IOdbClass)item).CurrentTransaction ;
			if(trans == null) trans = new Transaction() ;
			// The passed item and all newer versions of it are deleted together in the item's own
			// transaction when it has one.
			IList items = this.GetItems(item.ID, item.Culture, item.Version) ;
			foreach(VersionItem i in items)
			{
				trans.Delete(i) ;
			}
			trans.Commit() ;
		}

		/// <summary>
		/// Only the latest version is copied, and a locked item cannot get a new version. Each data
		/// entry is copied, so edits to the new version leave the old one unchanged.
		/// </summary>
		public override IVersionItem GetNewVersion(Guid id, CultureInfo culture)
		{
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			IVersionItem item = this.GetItem(id, culture) ;
			if(item == null)
			{
				throw new ArgumentException(Telerik.Versioning.Data.Resources.Messages.ItemHasNotBeenCreated) ;
			}
			if(item.Locked)
			{
				throw new InvalidOperationException(String.Format(Telerik.Versioning.Data.Resources.Messages.CannotCreateItemLocked, item.GetType().Name)) ;
			}

			Transaction trans = new Transaction() ;			
			VersionItem vItem = new VersionItem() ;
			vItem.Application = this.Application ;
			vItem.ID = id ;
			vItem.CultureID = culture.LCID ;
			vItem.Version = item.Version + 1 ;
			trans.Create(vItem, this.odbProvider) ;

			IVersionData[] data = new IVersionData[item.Data.Length] ;
			for(int i = 0 ; i < item.Data.Length ; i++)
			{
				data[i] = item.Data[i].Copy() ;
			}
			vItem.Data = data ;
			trans.Commit() ;
			return vItem ;
		}




		/// <summary>
		/// Folds the latest version into the one before it. For versions 1, 2 and 3, the data of 3
		/// is copied into 2 and version 3 is deleted, so 2 becomes the latest. Version 1 has
		/// nothing to fold into, so it is only unlocked.
		/// </summary>
		public override void CommitChanges(Guid id, CultureInfo culture)
		{
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			IVersionItem item = this.GetItem(id, culture) ;
			if(item == null)
			{
				throw new ArgumentException(Telerik.Versioning.Data.Resources.Messages.ItemHasNotBeenCreated) ;
			}
			if(item.Version == 1)
			{
				if(item.Locked)
				{
					item.Locked = false ;
					((IOdbClass)item).CurrentTransaction.Commit();
				}
				return ;
			}
				
				
			IVersionData[] data = new IVersionData[item.Data.Length] ;
			int i = 0 ;
			for(i = 0 ; i < item.Data.Length ; i++)
			{
				data[i] = item.Data[i].Copy() ;
			}

			IVersionItem prevItem = this.GetItem(id, culture, item.Version - 1) ;
			// The latest item is deleted and the previous one updated in the same transaction, so
			// both changes commit together.
			Transaction trans = ((IOdbClass)item).CurrentTransaction ;
			if(trans == null) trans = new Transaction() ;
			trans.Delete((IOdbClass)item) ;
			// The previous version, loaded by key, may already belong to another transaction; it
			// is moved into this one before its data is replaced.
			if(((IOdbClass)prevItem).CurrentTransaction != null)
			{
				((IOdbClass)prevItem).CurrentTransaction.Leave((IOdbClass)prevItem) ;
			}
			trans.Join((IOdbClass)prevItem) ;
			prevItem.Data = data ;
			trans.Commit();
		}

		/// <summary>
		/// Returns the latest version only when exactly one row matches, otherwise null. The
		/// culture filter is set only for a non-null culture. A returned item is joined to a new
		/// transaction if it has none, so callers can commit changes through CurrentTransaction.
		/// </summary>
		public override IVersionItem GetItem(Guid id, CultureInfo culture)
		{
			LastVersion query = new LastVersion() ;
			query.Provider = this.odbProvider ;
			query.Application = this.app ;
			query.ID = id ;
			if(culture != null) query.CultureID = culture.LCID ;
			query.LoadAll() ;
			if(query.Count == 1)
			{
				VersionItem item = query[0] ;
				if(((IOdbClass)item).CurrentTransaction == null)
				{
					new Transaction().Join(item) ;
				}
				return item ;
			}
			return null;
		}

		/// <summary>
		/// Loads one exact version by primary key, or null if absent; unlike the latest-version
		/// lookup it does not attach a transaction.
		/// </summary>
		public override IVersionItem GetItem(Guid id, CultureInfo culture, int version)
		{
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			VersionItem item = new VersionItem() ;
			item.Application = this.app ;
			item.ID = id ;
			item.CultureID = culture.LCID ;
			item.Version = version ;
			item = (VersionItem)OdbClass.LoadByPrimaryKey(item, this.odbProvider, ObDataCache.Current) ;
			return item ;
		}


		public override IList GetItems(Guid id)
		{
			VersionItems items = new VersionItems() ;
			items.Provider = this.odbProvider ;
			items.Application = this.app ;
			items.ID = id ;
			items.LoadAll() ;
			return items ;			
		}

		public override IList GetItems(Guid id, CultureInfo culture)
		{
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			VersionItems items = new VersionItems() ;
			items.Provider = this.odbProvider ;
			items.Application = this.app ;
			items.ID = id ;
			items.CultureID = culture.LCID ;
			items.LoadAll() ;
			return items ;			
		}

		/// <summary>
		/// Returns the given version and all later ones, newest first; rollback and delete depend
		/// on this order.
		/// </summary>
		public override IList GetItems(Guid id, CultureInfo culture, int version)
		{
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			VersionsQuery items = new VersionsQuery() ;
			items.Provider = this.odbProvider ;
			items.AndCondition("Application", QueryCondition.Equal, app) ;
			items.AndCondition("ID", QueryCondition.Equal, id) ;
			items.AndCondition("CultureID", QueryCondition.Equal, culture.LCID) ;
			items.AndCondition("Version", QueryCondition.GreaterOrEqual, version) ;
			items.OrderBy = "Version DESC" ;
			items.LoadAll() ;
			return items ;
		}

		
		/// <summary>
		/// count always receives the total before paging. max 0 means up to the end. Example: 10
		/// rows, from 3 and max 4 return indices 3 to 6 with count 10. With both 0 the full list is
		/// returned.
		/// </summary>
		public override IList GetItems(Guid id, CultureInfo culture, int from, int max, ref int count)
		{
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			VersionItems items = new VersionItems() ;
			items.Provider = this.odbProvider ;
			items.Application = this.app ;
			items.ID = id ;
			items.CultureID = culture.LCID ;
			items.LoadAll() ;
			count = items.Count ;
			if(max > 0 || from > 0)
			{				
				VersionItems retVal = new VersionItems() ;
				retVal.Provider = this.odbProvider ;
				if(max == 0) max = items.Count ;
				for(int i = from ; i < (from + max) && i < items.Count; )
				{
					retVal.Add(items[i++]) ;
				}
				items = retVal ;
			}
			return items ;
		}

		/// <summary>
		/// Sorted newest first, Load(1, 0) reads only the top row, so the result is the highest
		/// version, or 0 when none exists.
		/// </summary>
		public override int GetVersion(Guid id, CultureInfo culture)
		{
			if(culture == null) culture = CultureInfo.InvariantCulture ;
			VersionsQuery items = new VersionsQuery() ;
			items.Provider = this.odbProvider ;
			items.AndCondition("Application", QueryCondition.Equal, this.app) ;
			items.AndCondition("ID", QueryCondition.Equal, id) ;
			items.AndCondition("CultureID", QueryCondition.Equal, culture.LCID) ;
			items.OrderBy = "Version DESC" ;
			items.Load(1, 0) ;
			if(items.Count == 1)
			{
				return items[0].Version ;
			}
			return 0 ;
		}

		/// <summary>
		/// Gets a collection of the available cultures for a specified ID.
		/// </summary>
		/// <param name="id">The item id.</param>
		/// <returns></returns>
		public override IList<CultureInfo> GetCultures(Guid id)
		{
			VersionsQuery query = new VersionsQuery() ;
			query.Provider = this.odbProvider ;	
			query.AndCondition("Application", QueryCondition.Equal, this.app) ;
			query.AndCondition("ID", QueryCondition.Equal, id) ;
			// Every culture of an item starts at version 1, so one version-1 row per culture lists
			// each culture once.
			query.AndCondition("Version", QueryCondition.Equal, 1) ;
			query.LoadAll() ;
			List<CultureInfo> cultures = new List<CultureInfo>(query.Count) ;
			foreach(VersionItem item in query)
			{
				cultures.Add(item.Culture) ;
			}
			return cultures ;
		}

		public override void Initialize(string name, NameValueCollection config)
		{
			// The lock keeps concurrent Initialize calls on this instance from interleaving the
			// schema check and upgrade.
			lock(this)
			{
				if(String.IsNullOrEmpty(name)) name = "DefaultVersionigProvider" ;
				if(String.IsNullOrEmpty(config["description"]))
				{
					config.Remove("description") ;
					config.Add("description", Telerik.Versioning.Data.Resources.Messages.DefaultProviderDescription) ;
				}
			 
				this.app = Telerik.ApplicationHelper.GetApplication(config) ;

				Assembly assembly = Assembly.GetExecutingAssembly() ;
				DataConnection.Initialize(false, assembly) ;
				this.odbProvider = Telerik.DataAccess.NolicsHelper.SetConnection(config["connectionStringName"], name) ;

				// The stored schema version is compared with the assembly's build number. A
				// missing value, unparsable text or any failure to read it, such as an absent
				// table, forces an upgrade.
				bool needUpgrade = false;
				try
				{
					string val = GetVariable("VrsSchemaVersion", true);
					needUpgrade = String.IsNullOrEmpty(val)
						|| Int32.Parse(val) != assembly.GetName().Version.Build;
				}
				catch
				{
					needUpgrade = true;
				}

				if (needUpgrade)
				{
					// Upgrading needs unrestricted security permission; without it, initialization
					// stops instead of running against an old schema.
					if (!System.Security.SecurityManager.IsGranted(new System.Security.Permissions.SecurityPermission(System.Security.Permissions.PermissionState.Unrestricted)))
						throw new InvalidOperationException("Database needs to be upgraded");
					bool updateNullable = false;
                    
					// The column checks and renames run only for SQL Server providers. Elsewhere
					// updateNullable stays false, so the later SQL cast is never reached.
					if (this.odbProvider is SqlServer2000Provider || this.odbProvider is SqlServer2005Provider)
					{
						SQLDataProvider sqlodb = this.odbProvider as SQLDataProvider;
						Connection con = sqlodb.GetConnection();
						try
						{
							System.Data.IDbCommand cmd = con.CreateCommand();
							// A column still named Key in the text data table is renamed to
							// KeyValue in its own committed transaction.
							cmd.CommandText = "SELECT count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='sf_VrsTxtData' AND COLUMN_NAME='Key'";
							int keys = (int)cmd.ExecuteScalar();
							if (keys > 0)
							{
								con.BeginTransaction();
								try
								{
									cmd.Dispose();
									cmd = con.CreateCommand();
									cmd.CommandText = "sp_rename 'sf_VrsTxtData.[Key]', 'KeyValue'";
									cmd.ExecuteNonQuery();
									con.Commit();
								}
								finally
								{
									con.EndTransaction();
								}
							}
							cmd.Dispose();


							cmd = con.CreateCommand();
							cmd.CommandText = "SELECT count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='sf_VrsBinData' AND COLUMN_NAME='Key'";
							keys = (int)cmd.ExecuteScalar();
							if (keys > 0)
							{
								con.BeginTransaction();
								try
								{
									cmd.Dispose();
									cmd = con.CreateCommand();
									cmd.CommandText = "sp_rename 'sf_VrsBinData.[Key]', 'KeyValue'";
									cmd.ExecuteNonQuery();
									con.Commit();
								}
								finally
								{
									con.EndTransaction();
								}
							}
							cmd.Dispose();




							cmd = con.CreateCommand();
							cmd.CommandText = "SELECT count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='sf_VersionItem' AND COLUMN_NAME='CultureID'";
							// A missing CultureID column means the rows predate culture support;
							// the flag is recorded before Upgrade adds the column.
							updateNullable = (int)cmd.ExecuteScalar() == 0;
							cmd.Dispose();
						}
						finally
						{
							sqlodb.ReleaseConnection(con);
						}
					}

					// The mapper's Upgrade runs after the checks above, so it neither adds KeyValue
					// beside the column being renamed nor hides a missing CultureID.
					this.odbProvider.Upgrade();

					if (updateNullable)
					{
						SQLDataProvider sqlodb = this.odbProvider as SQLDataProvider;
						Connection con = sqlodb.GetConnection();
						try
						{
							System.Data.IDbCommand cmd = con.CreateCommand();
							// 127 is the LCID of the invariant culture, so existing rows become
							// the culture that methods here use when none is given.
							cmd.CommandText = "UPDATE sf_VersionItem SET CultureID = 127";
							cmd.ExecuteNonQuery();
							cmd.Dispose();

							cmd = con.CreateCommand();
							cmd.CommandText = "UPDATE sf_VrsTxtData SET CultureID = 127";
							cmd.ExecuteNonQuery();
							cmd.Dispose();

							cmd = con.CreateCommand();
							cmd.CommandText = "UPDATE sf_VrsBinData SET CultureID = 127";
							cmd.ExecuteNonQuery();
							cmd.Dispose();
						}
						finally
						{
							sqlodb.ReleaseConnection(con);
						}
					}

					// The build number is saved as a global variable, so the next Initialize skips
					// the upgrade.
					this.SetVariable("VrsSchemaVersion", assembly.GetName().Version.Build.ToString(), true);
				}

				base.Initialize(name, config);
			}
		}

		
		#endregion
	}

}
