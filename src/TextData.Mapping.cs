/*
 * Maps a text value of a versioned item to a database row keyed by five values: application, item
 * id, culture id, version and key. The first four also link the row to a parent VersionItem. Each
 * column-backed field keeps a current copy (_fld__) and a saved copy (_org__). Loading fills both
 * copies, saving writes both, undo copies saved over current, and commit copies current over
 * saved. Transaction, creation, deletion and attach steps go through OdbClassHelper, which gets
 * the provider, cache, transaction and state fields by reference.
 */
using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Dynamic;
using Nolics.ORMapper.ActiveQuery;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;

namespace Telerik.Versioning.Data 
{
	public partial class TextData : IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// Value key over all five identifying fields, always in the order Application, ItemID,
		/// CultureID, Version, Key. Equality, hashing, Keys() and the copying constructor all rely
		/// on that order.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private string f__Application; 
			private System.Guid f__ItemID; 
			private int f__CultureID; 
			private int f__Version; 
			private string f__Key; 

			public PrimaryKey(OdbDataProvider _provider, string p__Application, System.Guid p__ItemID, int p__CultureID, int p__Version, string p__Key) 
				: base(_provider)
			{
				f__Application = p__Application;
				f__ItemID = p__ItemID;
				f__CultureID = p__CultureID;
				f__Version = p__Version;
				f__Key = p__Key;
			}

			/// <summary>
			/// Copies another key by position, so the source must hold at least five values of
			/// these types in this order; otherwise the casts or the indexing throw.
			/// </summary>
			public PrimaryKey(ObKey key) 
				: base(key)
			{
				object[] fields = key.Keys();
				f__Application = (string)fields[0];
				f__ItemID = (System.Guid)fields[1];
				f__CultureID = (int)fields[2];
				f__Version = (int)fields[3];
				f__Key = (string)fields[4];
			}

			/// <summary>
			/// Null key: the fields keep their defaults (null strings, Guid.Empty, 0). It is
			/// returned when any part of the identity is unset.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) 
				: base(_provider, _null)
			{
			}

			/// <summary>
			/// The argument is cast to PrimaryKey, so passing any other ObKey subtype throws
			/// InvalidCastException. Strings compare by value, and two nulls compare equal.
			/// </summary>
			protected override bool KeysEqual(ObKey key)
			{
				return f__Application == ((PrimaryKey)key).f__Application &&
					f__ItemID == ((PrimaryKey)key).f__ItemID &&
					f__CultureID == ((PrimaryKey)key).f__CultureID &&
					f__Version == ((PrimaryKey)key).f__Version &&
					f__Key == ((PrimaryKey)key).f__Key;
			}

			protected override int KeysHash()
			{
				// Folds the five hashes left to right through AddHash. It needs Application and
				// Key to be non-null, because GetHashCode is called on them directly.
				return AddHash(AddHash(AddHash(AddHash(f__Application.GetHashCode(), f__ItemID.GetHashCode()), f__CultureID.GetHashCode()), f__Version.GetHashCode()), f__Key.GetHashCode());
			}

			public override object[] Keys()
			{
				// A new array is built on each call, so a caller may change it without altering
				// the key.
				object[] fields = new object[5];
				fields[0] = f__Application;
				fields[1] = f__ItemID;
				fields[2] = f__CultureID;
				fields[3] = f__Version;
				fields[4] = f__Key;
				return fields;
			}
		} // class PK


		/// <summary>
		/// Four-field key naming the parent VersionItem. It matches PrimaryKey without Key, and
		/// uses the same field order in equality, hashing and Keys().
		/// </summary>
		public class FK__Parent : ObKey
		{
			private string f__Application; 
			private System.Guid f__ItemID; 
			private int f__CultureID; 
			private int f__Version; 

			public FK__Parent(OdbDataProvider _provider, string p__Application, System.Guid p__ItemID, int p__CultureID, int p__Version) 
				: base(_provider)
			{
				f__Application = p__Application;
				f__ItemID = p__ItemID;
				f__CultureID = p__CultureID;
				f__Version = p__Version;
			}

			/// <summary>
			/// Reads the first four values by position, so a source with more values, such as a
			/// TextData PrimaryKey, also works; one with fewer throws.
			/// </summary>
			public FK__Parent(ObKey key) 
				: base(key)
			{
				object[] fields = key.Keys();
				f__Application = (string)fields[0];
				f__ItemID = (System.Guid)fields[1];
				f__CultureID = (int)fields[2];
				f__Version = (int)fields[3];
			}

			public FK__Parent(OdbDataProvider _provider, DBNull _null) 
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return f__Application == ((FK__Parent)key).f__Application &&
					f__ItemID == ((FK__Parent)key).f__ItemID &&
					f__CultureID == ((FK__Parent)key).f__CultureID &&
					f__Version == ((FK__Parent)key).f__Version;
			}

			protected override int KeysHash()
			{
				return AddHash(AddHash(AddHash(f__Application.GetHashCode(), f__ItemID.GetHashCode()), f__CultureID.GetHashCode()), f__Version.GetHashCode());
			}

			public override object[] Keys()
			{
				object[] fields = new object[4];
				fields[0] = f__Application;
				fields[1] = f__ItemID;
				fields[2] = f__CultureID;
				fields[3] = f__Version;
				return fields;
			}
		} // class FK__Parent

		
		/// <summary>
		/// Provider, cache, transaction and state are changed only through the ref arguments passed
		/// to OdbClassHelper in Create, Attach, the load path, Undelete, Delete, Join and Leave.
		/// </summary>
		private OdbDataProvider nn_provider = null;

		private ObDataCache nn_cache = null;

		private Transaction nn_transaction = null;

		private OdbObjectStates nn_state = 0;

		/// <summary>
		/// Setup is left to OdbClassHelper.ContructClass. The nn_ fields stay null and 0 until
		/// Create, Attach or a load fills them.
		/// </summary>
		public TextData()
		{
			OdbClassHelper.ContructClass(this);
		}

		/// <summary>
		/// Explicit interface members give read-only access to the nn_ state, so normal callers of
		/// TextData do not see it.
		/// </summary>
		OdbDataProvider IOdbView.Provider
		{
			get { return nn_provider; }
		}

		ObDataCache IOdbView.Cache
		{
			get { return nn_cache; }
		}

		OdbObjectStates IOdbClass.CurrentState
		{
			get { return nn_state; }
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get { return nn_transaction; }
		}

		/// <summary>
		/// Application
		/// </summary>
		[StringValueAttribute(Length=50)]
		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		public virtual string Application 
		{
			get { return _fld__Application; }
			set
			{
				// The check runs before the store, so if it throws, the old value stays and no
				// event fires.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				// Application is one of the four parent link fields, so the cached VersionItem is
				// dropped and FK__Parent is recomputed. The next Parent read then looks the parent
				// up again.
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=1)]
		[GuidValueAttribute]
		public virtual System.Guid ItemID 
		{
			get { return _fld__ItemID; }
			set
			{
				// Same order as Application: check, store, notify, drop the cached parent, refresh
				// the parent foreign key.
				OdbClassHelper.CheckCPAssign(this, "ItemID", _fld__ItemID, value);
				_fld__ItemID = value;
				FirePropertyChanged("ItemID");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		[IntegerValueAttribute]
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=2)]
		public virtual int CultureID 
		{
			get { return _fld__CultureID; }
			set
			{
				// CultureID is a parent link field, so its setter also drops the cached parent and
				// refreshes FK__Parent.
				OdbClassHelper.CheckCPAssign(this, "CultureID", _fld__CultureID, value);
				_fld__CultureID = value;
				FirePropertyChanged("CultureID");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=3)]
		[IntegerValueAttribute]
		public virtual int Version 
		{
			get { return _fld__Version; }
			set
			{
				// Version is the last parent link field and follows the same check, store, notify
				// and refresh steps.
				OdbClassHelper.CheckCPAssign(this, "Version", _fld__Version, value);
				_fld__Version = value;
				FirePropertyChanged("Version");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		/// <summary>
		/// Key is stored in the KeyValue column. It is not part of the parent link, so its setter
		/// skips Unresolve and UpdateFK.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=4)]
		[StringValueAttribute(FieldName="KeyValue", Length=50)]
		public virtual string Key 
		{
			get { return _fld__Key; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Key", _fld__Key, value);
				_fld__Key = value;
				FirePropertyChanged("Key");
			}
		}
		[LinkTo(LinkFields="Application,ItemID,CultureID,Version", Indexed=true, Constraint=ConstraintModes.NoConstraint)]
		public virtual VersionItem Parent 
		{
			get
			{
				// Any unset link field (null Application, empty Guid, zero CultureID or Version)
				// means there is no parent. For example, CultureID 0 gives ResolveNull even when
				// the other three are set. Otherwise a VersionItem.PrimaryKey is built from the
				// four fields on every read.
				if (_fld__Application == null 
					|| _fld__ItemID == Guid.Empty 
					|| _fld__CultureID == 0 
					|| _fld__Version == 0)
				{
					_fld__Parent.ResolveNull();
				}
				else
					_fld__Parent.Resolve(new VersionItem.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ItemID, _fld__CultureID, _fld__Version), this);
				return (VersionItem)_fld__Parent.Value;
			}
			set
			{
				// Null clears the four link fields to the values the getter treats as unset. A
				// non-null parent has its key values copied by position. Each assignment goes
				// through a property setter, so each one fires PropertyChanged and refreshes
				// FK__Parent. Key is left untouched.
				OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
				if (value == null)
				{
						Application = null;
						ItemID = Guid.Empty;
						CultureID = 0;
						Version = 0;
				}
				else
				{
					// The parent's primary key must list Application, ItemID, CultureID and
					// Version first, with these types, or the casts below throw.
					object[] fields = ((IOdbClass)value).GetPrimaryKey().Keys();
						Application = (string)fields[0];
						ItemID = (System.Guid)fields[1];
						CultureID = (int)fields[2];
						Version = (int)fields[3];
				}
			}
		}
		/// <summary>
		/// Private store for the text value, reached from outside through Data in the other part of
		/// this class. It uses CheckAssign rather than CheckCPAssign and touches no link.
		/// </summary>
		[StringValueAttribute]
		private string DataImpl 
		{
			get { return _fld__DataImpl; }
			set
			{
				OdbClassHelper.CheckAssign(this, "DataImpl", _fld__DataImpl, value);
				_fld__DataImpl = value;
				FirePropertyChanged("DataImpl");
			}
		}
		[BooleanValueAttribute]
		public virtual bool HasDynamicLinks 
		{
			get { return _fld__HasDynamicLinks; }
			set
			{
				OdbClassHelper.CheckAssign(this, "HasDynamicLinks", _fld__HasDynamicLinks, value);
				_fld__HasDynamicLinks = value;
				FirePropertyChanged("HasDynamicLinks");
			}
		}
		/// <summary>
		/// The enum is saved as its int value in nn_SaveDSData and cast back on load.
		/// </summary>
		[EnumValueAttribute]
		public virtual TypeCode TypeCode 
		{
			get { return _fld__TypeCode; }
			set
			{
				OdbClassHelper.CheckAssign(this, "TypeCode", _fld__TypeCode, value);
				_fld__TypeCode = value;
				FirePropertyChanged("TypeCode");
			}
		}


		/// <summary>
		/// Old backing field for Application
		/// </summary>
		private string _org__Application; 

		/// <summary>
		/// Backing field for Application
		/// </summary>
		private string _fld__Application; 

		/// <summary>
		/// Old backing field for ItemID
		/// </summary>
		private System.Guid _org__ItemID; 

		/// <summary>
		/// Backing field for ItemID
		/// </summary>
		private System.Guid _fld__ItemID; 

		/// <summary>
		/// Old backing field for CultureID
		/// </summary>
		private int _org__CultureID; 

		/// <summary>
		/// Backing field for CultureID
		/// </summary>
		private int _fld__CultureID; 

		/// <summary>
		/// Old backing field for Version
		/// </summary>
		private int _org__Version; 

		/// <summary>
		/// Backing field for Version
		/// </summary>
		private int _fld__Version; 

		/// <summary>
		/// Old backing field for Key
		/// </summary>
		private string _org__Key; 

		/// <summary>
		/// Backing field for Key
		/// </summary>
		private string _fld__Key; 

		/// <summary>
		/// Backing field for Parent
		/// </summary>
		private LinkToValue<VersionItem> _fld__Parent; // Parent

		/// <summary>
		/// Old backing field for DataImpl
		/// </summary>
		private string _org__DataImpl; 

		/// <summary>
		/// Backing field for DataImpl
		/// </summary>
		private string _fld__DataImpl; 

		/// <summary>
		/// Old backing field for HasDynamicLinks
		/// </summary>
		private bool _org__HasDynamicLinks; 

		/// <summary>
		/// Backing field for HasDynamicLinks
		/// </summary>
		private bool _fld__HasDynamicLinks; 

		/// <summary>
		/// Old backing field for TypeCode
		/// </summary>
		private System.TypeCode _org__TypeCode; 

		/// <summary>
		/// Backing field for TypeCode
		/// </summary>
		private System.TypeCode _fld__TypeCode; 

		private PropertyChangedEventHandler propertyChangedHandler; 

		public event PropertyChangedEventHandler PropertyChanged 
		{
			// Synchronized locks the instance for add and remove, so concurrent subscriptions do
			// not overwrite each other's combined delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { propertyChangedHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { propertyChangedHandler -= value; }
		}

		/// <summary>
		/// Every setter in this class routes its notification through here. The handler field is
		/// read at call time and is null when nothing is subscribed.
		/// </summary>
		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(propertyChangedHandler, this, propertyName);
		}

		/// <summary>
		/// Uses the same unset test as Parent, plus a null Key check. An empty-string Key counts as
		/// set, but a zero Version gives the null key.
		/// </summary>
		ObKey IOdbClass.GetPrimaryKey()
		{
			if (_fld__Application == null 
				|| _fld__ItemID == Guid.Empty 
				|| _fld__CultureID == 0 
				|| _fld__Version == 0 
				|| _fld__Key == null)
				return new PrimaryKey(nn_provider, DBNull.Value);

			return new PrimaryKey(nn_provider, _fld__Application, _fld__ItemID, _fld__CultureID, _fld__Version, _fld__Key);
		}

		/// <summary>
		/// Order matters: BeginLoadClass, then the field copy, then EndLoadClass, which updates
		/// state, transaction, provider and cache by reference and supplies the returned view.
		/// </summary>
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Each column is read twice: the call with false fills the _fld__ copy and the call with
		/// true fills the _org__ copy. Key comes from KeyValue.
		/// </summary>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			_fld__Application = (string)serInfo.GetValue("Application", false);
			_org__Application = (string)serInfo.GetValue("Application", true);
			_fld__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", false));
			_org__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", true));
			_fld__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", false));
			_org__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", true));
			_fld__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", false));
			_org__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", true));
			_fld__Key = (string)serInfo.GetValue("KeyValue", false);
			_org__Key = (string)serInfo.GetValue("KeyValue", true);
			// Parent has no column of its own. Dropping the cached value makes the next read
			// resolve it from the freshly loaded link fields.
			_fld__Parent.Unresolve();
			// Field: Parent
			_fld__DataImpl = (string)serInfo.GetValue("DataImpl", false);
			_org__DataImpl = (string)serInfo.GetValue("DataImpl", true);
			_fld__HasDynamicLinks = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("HasDynamicLinks", false));
			_org__HasDynamicLinks = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("HasDynamicLinks", true));
			_fld__TypeCode = (TypeCode)EnumValueAttribute.ValueFromDS(serInfo.GetValue("TypeCode", false));
			_org__TypeCode = (TypeCode)EnumValueAttribute.ValueFromDS(serInfo.GetValue("TypeCode", true));
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		/// <summary>
		/// When LoadedInGroup reports a match, reading Parent resolves the link through its getter,
		/// and the result is passed to PreloadLink.
		/// </summary>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			if (LinkToAttribute.LoadedInGroup(loader, null))
			{
				LinkToAttribute.PreloadLink(Parent);
			}
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		/// <summary>
		/// Writes current and saved values with their declared type. Key is written as KeyValue,
		/// TypeCode as int, and the bool through SaveAsBool. Parent is not written, since its four
		/// fields already are.
		/// </summary>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("ItemID", this, GuidValueAttribute.ValueToDS(_fld__ItemID), GuidValueAttribute.ValueToDS(_org__ItemID), typeof(System.Guid));
			serInfo.SetValue("CultureID", this, IntegerValueAttribute.ValueToDS(_fld__CultureID), IntegerValueAttribute.ValueToDS(_org__CultureID), typeof(int));
			serInfo.SetValue("Version", this, IntegerValueAttribute.ValueToDS(_fld__Version), IntegerValueAttribute.ValueToDS(_org__Version), typeof(int));
			serInfo.SetValue("KeyValue", this, _fld__Key, _org__Key, typeof(string));
			serInfo.SetValue("DataImpl", this, _fld__DataImpl, _org__DataImpl, typeof(string));
			serInfo.SetValue("HasDynamicLinks", this, BooleanValueAttribute.SaveAsBool(_fld__HasDynamicLinks), BooleanValueAttribute.SaveAsBool(_org__HasDynamicLinks), typeof(bool));
			serInfo.SetValue("TypeCode", this, (int)_fld__TypeCode, (int)_org__TypeCode, typeof(int));
		}

		/// <summary>
		/// Committing first makes the saved copies equal the current values before CreateClass
		/// registers the object.
		/// </summary>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// The virtual nn_DeleteObject hook runs before DeleteClass changes the state. It is empty
		/// here.
		/// </summary>
		public virtual void Delete()
		{
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
		}

		/// <summary>
		/// OdbClassHelper.VerifyClass runs first, then the length checks in nn_verifyData.
		/// </summary>
		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			// The limit of 50 matches StringValueAttribute Length=50. A 51-character Key throws
			// LengthException("Key", 50), while null values pass. DataImpl has no limit checked
			// here.
			if (Application != null && Application.Length > 50)
			{
				throw new LengthException("Application", 50);
			}
			if (Key != null && Key.Length > 50)
			{
				throw new LengthException("Key", 50);
			}
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		/// <summary>
		/// The helper updates transaction and state first. Then undo restores the saved copies, or
		/// commit makes the current values the new saved copies.
		/// </summary>
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
				nn_undo();
			else
				nn_committed();
		}

		/// <summary>
		/// Writes the fields directly, so no PropertyChanged events fire and UpdateFK is not
		/// called. The parent is unresolved because its link fields may have changed.
		/// </summary>
		protected virtual void nn_undo()
		{
			_fld__Application = _org__Application;
			_fld__ItemID = _org__ItemID;
			_fld__CultureID = _org__CultureID;
			_fld__Version = _org__Version;
			_fld__Key = _org__Key;
			_fld__Parent.Unresolve();
			_fld__DataImpl = _org__DataImpl;
			_fld__HasDynamicLinks = _org__HasDynamicLinks;
			_fld__TypeCode = _org__TypeCode;
		}

		/// <summary>
		/// Parent has no saved copy; it is always derived from the four link fields.
		/// </summary>
		protected virtual void nn_committed()
		{
			_org__Application = _fld__Application;
			_org__ItemID = _fld__ItemID;
			_org__CultureID = _fld__CultureID;
			_org__Version = _fld__Version;
			_org__Key = _fld__Key;
			_org__DataImpl = _fld__DataImpl;
			_org__HasDynamicLinks = _fld__HasDynamicLinks;
			_org__TypeCode = _fld__TypeCode;
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// Index 0 is the only foreign key; any other index returns null. The unset rule matches
		/// the Parent getter, giving a null FK__Parent.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			switch (index)
			{
				case 0:
					if (_fld__Application == null 
						|| _fld__ItemID == Guid.Empty 
						|| _fld__CultureID == 0 
						|| _fld__Version == 0)
						return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);

					return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ItemID, _fld__CultureID, _fld__Version);
				default:
					return null;
			} // switch
		}

		/// <summary>
		/// Only typeof(FK__Parent) is recognised; any other type returns null.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__Parent))
			{
				if (_fld__Application == null 
					|| _fld__ItemID == Guid.Empty 
					|| _fld__CultureID == 0 
					|| _fld__Version == 0)
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);

				return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ItemID, _fld__CultureID, _fld__Version);
			}
			return null;
		}
	} // class TextData
} // ns Telerik.Versioning.Data
