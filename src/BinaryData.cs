/*
 * Maps rows of the sf_VrsBinData table to objects that hold a byte-array payload, using the Nolics
 * OR mapper. Each row is identified by a five-part key: application, item id, culture id, version
 * and key. Every persisted column has two fields: the current value (_fld__) and the original
 * value (_org__). Loading fills both, saving hands both to the serializer, a commit copies current
 * over original, and an undo copies original back. The first four key parts also form a link to a
 * parent VersionItem, so changing any of them drops the cached link and refreshes the foreign key.
 * Transaction, state, provider and cache live in nn_ fields that OdbClassHelper writes through ref
 * parameters.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using System.Data;
using System.Security.Permissions;

namespace Telerik.Versioning.Data
{
    [DataSource]
    [NObject(TableName = "sf_VrsBinData")]
    public class BinaryData : 
        IVersionData, IOdbClass, IOdbView, INotifyPropertyChanged
    {
        /// <summary>
        /// These four fields are assigned only by OdbClassHelper calls that pass them by ref, in
        /// Create, Attach, LoadDSData, Join and Leave. They are read only through the explicit
        /// interface properties below.
        /// </summary>
        private OdbDataProvider nn_provider;
        private ObDataCache nn_cache;
        private Transaction nn_transaction;
        private OdbObjectStates nn_state;
        /// <summary>
        /// Each _fld__ field holds the working value, and its _org__ twin holds the value as last
        /// loaded or committed. nn_undo and nn_committed copy between the pairs, so a new persisted
        /// column needs both fields and a line in each of those methods.
        /// </summary>
        private string _fld__Application;
        private string _org__Application;
        private Guid _fld__ItemID;
        private Guid _org__ItemID;
        private int _fld__CultureID;
        private int _org__CultureID;
        private int _fld__Version;
        private int _org__Version;
        private string _fld__Key;
        private string _org__Key;
        /// <summary>
        /// Parent has no _org__ twin because it is not stored as its own column. It is a cached
        /// link derived from Application, ItemID, CultureID and Version, which is why every change
        /// or restore of those fields calls Unresolve on it.
        /// </summary>
        private LinkToValue<VersionItem> _fld__Parent;
        private byte[] _fld__DataImpl;
        private byte[] _org__DataImpl;
        private bool _fld__Serialized;
        private bool _org__Serialized;

        public BinaryData()
        {
            OdbClassHelper.ContructClass(this);
        }

        /// <summary>
        /// Untyped view of DataImpl. The setter casts its value, so assigning anything other than a
        /// byte array or null throws InvalidCastException.
        /// </summary>
        public object Data 
        {
            get
            {
                return this.DataImpl;
            }
            set
            {
                this.DataImpl = (byte[])value;
            }
        }

        /// <summary>
        /// Always false for this type.
        /// </summary>
        public bool HasDynamicLinks
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only Application, Key and the DataImpl reference are copied, and the byte array itself
        /// is shared rather than cloned. ItemID, CultureID and Version stay at Guid.Empty, 0 and 0,
        /// so the copy has no parent and a null primary key until the caller sets them. Serialized
        /// stays false.
        /// </summary>
        public IVersionData Copy()
        {
            BinaryData data = new BinaryData();
            data.Application = this.Application;
            data.Key = this.Key;            
            data.DataImpl = this.DataImpl;            

            return data;
        }

        OdbDataProvider IOdbView.Provider
        {
            get
            {
                return nn_provider;
            }
        }

        ObDataCache IOdbView.Cache
        {
            get
            {
                return nn_cache;
            }
        }

        OdbObjectStates IOdbClass.CurrentState
        {
            get
            {
                return nn_state;
            }
        }

        Transaction IOdbClass.CurrentTransaction
        {
            get
            {
                return nn_transaction;
            }
        }

        /// <summary>
        /// First primary-key part and first link field. The 50-character limit declared here is
        /// enforced at commit by nn_verifyData.
        /// </summary>
        [NControlProperty(NControlPropertyTypes.PrimaryKey)]
        [StringValue(Length = 50)]
        public virtual string Application
        {
            get
            {
                return _fld__Application;
            }
            set
            {
                // The order of steps is check, store, notify, unresolve the link, then update the
                // foreign key. The field is written before UpdateFK runs, so the foreign key is
                // rebuilt from the new value.
                OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
                _fld__Application = value;
                FirePropertyChanged("Application");
                _fld__Parent.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
            }
        }

        /// <summary>
        /// Second key and link part. Guid.Empty is treated as unset by Parent, GetPrimaryKey and
        /// the foreign-key builders.
        /// </summary>
        [GuidValue]
        [NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
        public virtual Guid ItemID
        {
            get
            {
                return _fld__ItemID;
            }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "ItemID", _fld__ItemID, value);
                _fld__ItemID = value;
                FirePropertyChanged("ItemID");
                _fld__Parent.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
            }
        }

        /// <summary>
        /// Third key and link part. A value of 0 counts as unset, so a row with CultureID 0 never
        /// resolves a parent.
        /// </summary>
        [IntegerValue]
        [NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 2)]
        public virtual int CultureID
        {
            get
            {
                return _fld__CultureID;
            }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "CultureID", _fld__CultureID, value);
                _fld__CultureID = value;
                FirePropertyChanged("CultureID");
                _fld__Parent.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
            }
        }

        /// <summary>
        /// Fourth key and link part. A value of 0 counts as unset, just like CultureID.
        /// </summary>
        [NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 3)]
        [IntegerValue]
        public virtual int Version
        {
            get
            {
                return _fld__Version;
            }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "Version", _fld__Version, value);
                _fld__Version = value;
                FirePropertyChanged("Version");
                _fld__Parent.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
            }
        }

        /// <summary>
        /// Fifth primary-key part, stored in the column KeyValue. It is not among the LinkFields,
        /// so its setter neither unresolves Parent nor updates the foreign key.
        /// </summary>
        [StringValue(Length = 50, FieldName = "KeyValue")]
        [NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 4)]
        public virtual string Key
        {
            get
            {
                return _fld__Key;
            }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "Key", _fld__Key, value);
                _fld__Key = value;
                FirePropertyChanged("Key");
            }
        }

        [LinkTo(LinkFields = "Application,ItemID,CultureID,Version", Indexed = true, Constraint = ConstraintModes.None)]
        public virtual VersionItem Parent
        {
            get
            {
                // If any of the four link fields still holds its default value, the parent
                // resolves to null. For example, Application "x", a non-empty ItemID, CultureID 1
                // and Version 0 gives a null parent.
                if (_fld__Application == null || _fld__ItemID == Guid.Empty || _fld__CultureID == 0 || _fld__Version == 0)
                {
                    _fld__Parent.ResolveNull();
                }
                else
                {
                    _fld__Parent.Resolve(new VersionItem.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ItemID, _fld__CultureID, _fld__Version), this);
                }
                return _fld__Parent.Value;
            }
            set
            {
                // A null value clears all four link fields. A non-null value copies the first four
                // parts of the parent's primary key in order, and that order must match LinkFields
                // above. Each assignment goes through the public setter, so the link is unresolved
                // and the foreign key updated four times.
                OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
                if (value == null)
                {
                    Application = null;
                    ItemID = Guid.Empty;
                    CultureID = 0;
                    Version = 0;
                    return;
                }
                object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
                Application = (string)keys[0];
                ItemID = (Guid)keys[1];
                CultureID = (int)keys[2];
                Version = (int)keys[3];
            }
        }

        /// <summary>
        /// Private backing store for Data, saved as a binary column. It uses CheckAssign rather
        /// than CheckCPAssign because it is not a key part.
        /// </summary>
        [BinaryValue]
        private byte[] DataImpl
        {
            get
            {
                return _fld__DataImpl;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "DataImpl", _fld__DataImpl, value);
                _fld__DataImpl = value;
                FirePropertyChanged("DataImpl");
            }
        }

        /// <summary>
        /// Persisted flag. When saved, it is converted by BooleanValueAttribute.SaveAsBool.
        /// </summary>
        [BooleanValue]
        public virtual bool Serialized
        {
            get
            {
                return _fld__Serialized;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "Serialized", _fld__Serialized, value);
                _fld__Serialized = value;
                FirePropertyChanged("Serialized");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property setter routes its change notification through this method, so an override
        /// can observe all field changes in one place.
        /// </summary>
        public virtual void FirePropertyChanged(string propertyName)
        {
            OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
        }

        ObKey IOdbClass.GetPrimaryKey()
        {
            // A key part left at its default (null, Guid.Empty or 0) yields a DBNull key instead
            // of a partial one. For example, an object with all four link fields set but Key null
            // still has no identity.
            if (_fld__Application == null || _fld__ItemID == Guid.Empty || _fld__CultureID == 0 || _fld__Version == 0 || _fld__Key == null)
            {
                return new PrimaryKey(nn_provider, DBNull.Value);
            }
            return new PrimaryKey(nn_provider, _fld__Application, _fld__ItemID, _fld__CultureID, _fld__Version, _fld__Key);
        }

        IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
        {
            // The steps must run in this order: begin, fill the fields, then end. EndLoadClass
            // sets state, transaction, provider and cache through ref only after the field values
            // are in place.
            OdbClassHelper.BeginLoadClass(this, serInfo);
            nn_LoadDSData(serInfo);
            return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
        }

        protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
        {
            // The flag passed to GetValue selects the version of the value: false reads the
            // current value and true reads the original, and each _fld__/_org__ pair is filled
            // from the matching read. The column names used here must match those in
            // nn_SaveDSData.
            _fld__Application = (string)serInfo.GetValue("Application", false);
            _org__Application = (string)serInfo.GetValue("Application", true);
            _fld__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", false));
            _org__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", true));
            _fld__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", false));
            _org__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", true));
            _fld__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", false));
            _org__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", true));
            // Key is read from the column KeyValue, the FieldName given on the Key property.
            _fld__Key = (string)serInfo.GetValue("KeyValue", false);
            _org__Key = (string)serInfo.GetValue("KeyValue", true);
            // The link fields were just replaced directly, bypassing the setters, so any parent
            // resolved earlier must be dropped.
            _fld__Parent.Unresolve();
            _fld__DataImpl = (byte[])serInfo.GetValue("DataImpl", false);
            _org__DataImpl = (byte[])serInfo.GetValue("DataImpl", true);
            _fld__Serialized = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Serialized", false));
            _org__Serialized = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Serialized", true));
        }

        void IOdbView.LoadedDSData(GroupLoader loader)
        {
            nn_LoadedDSData(loader);
        }

        protected virtual void nn_LoadedDSData(GroupLoader loader)
        {
            // When this row was loaded as part of a group, the parent link is preloaded here
            // instead of being resolved lazily on first access.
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

        protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
        {
            // Each column is written with both its current and original values. Column names and
            // DS conversions must mirror nn_LoadDSData, or a saved row would not reload to the
            // same fields.
            serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
            serInfo.SetValue("ItemID", this, GuidValueAttribute.ValueToDS(_fld__ItemID), GuidValueAttribute.ValueToDS(_org__ItemID), typeof(Guid));
            serInfo.SetValue("CultureID", this, IntegerValueAttribute.ValueToDS(_fld__CultureID), IntegerValueAttribute.ValueToDS(_org__CultureID), typeof(int));
            serInfo.SetValue("Version", this, IntegerValueAttribute.ValueToDS(_fld__Version), IntegerValueAttribute.ValueToDS(_org__Version), typeof(int));
            serInfo.SetValue("KeyValue", this, _fld__Key, _org__Key, typeof(string));
            serInfo.SetValue("DataImpl", this, _fld__DataImpl, _org__DataImpl, typeof(byte[]));
            serInfo.SetValue("Serialized", this, BooleanValueAttribute.SaveAsBool(_fld__Serialized), BooleanValueAttribute.SaveAsBool(_org__Serialized), typeof(bool));
        }

        public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
        {
            // Originals are set equal to the current values before creation, so a later undo
            // returns to the state the object was created with rather than to empty fields.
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

        public virtual void Delete()
        {
            // Runs the overridable hook, which is empty here, before the helper changes the object
            // state.
            nn_DeleteObject();
            OdbClassHelper.DeleteClass(this, ref nn_state);
        }

        protected virtual void nn_DeleteObject()
        {
        }

        void IOdbClass.BeginCommit()
        {
            // The helper verification runs first, then the column length rules.
            OdbClassHelper.VerifyClass(this);
            nn_verifyData();
        }

        protected virtual void nn_verifyData()
        {
            // The limits of 50 match the StringValue lengths. A 51-character Key throws
            // LengthException("Key", 50), while a null Application or Key passes this check.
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

        void IOdbClass.Leave(Transaction tran, bool undo)
        {
            // After the helper leaves the transaction, an undo restores every field from its
            // original; otherwise the current values become the new originals.
            OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
            if (undo)
            {
                nn_undo();
                return;
            }
            nn_committed();
        }

        protected virtual void nn_undo()
        {
            _fld__Application = _org__Application;
            _fld__ItemID = _org__ItemID;
            _fld__CultureID = _org__CultureID;
            _fld__Version = _org__Version;
            _fld__Key = _org__Key;
            // Like the load path, restoring the link fields directly requires dropping the cached
            // parent.
            _fld__Parent.Unresolve();
            _fld__DataImpl = _org__DataImpl;
            _fld__Serialized = _org__Serialized;
        }

        protected virtual void nn_committed()
        {
            _org__Application = _fld__Application;
            _org__ItemID = _fld__ItemID;
            _org__CultureID = _fld__CultureID;
            _org__Version = _fld__Version;
            _org__Key = _fld__Key;
            _org__DataImpl = _fld__DataImpl;
            _org__Serialized = _fld__Serialized;
        }

        ObKey IOdbClass.GetForeignKey(int index)
        {
            return nn_GetForeignKey(index);
        }

        ObKey IOdbClass.GetForeignKey(Type keyType)
        {
            return nn_GetForeignKey(keyType);
        }

        protected virtual ObKey nn_GetForeignKey(int index)
        {
            // Only foreign key index 0 exists, namely FK__Parent. Any other index returns null.
            if (index == 0)
            {
                // The same default-value rule as Parent and GetPrimaryKey applies: one unset link
                // field yields a DBNull foreign key.
                if (_fld__Application == null || _fld__ItemID == Guid.Empty || _fld__CultureID == 0 || _fld__Version == 0)
                {
                    return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
                }
                return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ItemID, _fld__CultureID, _fld__Version);
            }
            return null;
        }

        protected virtual ObKey nn_GetForeignKey(Type keyType)
        {
            // The lookup by type recognises only FK__Parent and returns null for any other key
            // type.
            if (keyType == typeof(FK__Parent))
            {
                if (_fld__Application == null || _fld__ItemID == Guid.Empty || _fld__CultureID == 0 || _fld__Version == 0)
                {
                    return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
                }
                return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ItemID, _fld__CultureID, _fld__Version);
            }
            return null;
        }

        /// <summary>
        /// Primary key of this row, made of five parts in the order Application, ItemID, CultureID,
        /// Version, Key. Keys() and the ObKey constructor rely on the same order.
        /// </summary>
        public class PrimaryKey : ObKey
        {
            private string f__Application;
            private Guid f__ItemID;
            private int f__CultureID;
            private int f__Version;
            private string f__Key;

            public PrimaryKey(OdbDataProvider _provider, string p__Application, Guid p__ItemID, int p__CultureID, int p__Version, string p__Key)
                : base(_provider)
            {
                f__Application = p__Application;
                f__ItemID = p__ItemID;
                f__CultureID = p__CultureID;
                f__Version = p__Version;
                f__Key = p__Key;
            }

            public PrimaryKey(ObKey key)
                : base(key)
            {
                // Parts are read back by position and cast, so the source key must supply at least
                // five values in this order with these types.
                object[] keys = key.Keys();
                f__Application = (string)keys[0];
                f__ItemID = (Guid)keys[1];
                f__CultureID = (int)keys[2];
                f__Version = (int)keys[3];
                f__Key = (string)keys[4];
            }

            public PrimaryKey(OdbDataProvider _provider, DBNull _null)
                : base(_provider, _null)
            {
            }

            /// <summary>
            /// The base class passes the other key in; the cast assumes it is a PrimaryKey. All
            /// five parts must match for the keys to be equal.
            /// </summary>
            protected override bool KeysEqual(ObKey key)
            {
                PrimaryKey other = (PrimaryKey)key;
                return f__Application == other.f__Application && f__ItemID == other.f__ItemID && f__CultureID == other.f__CultureID && f__Version == other.f__Version && f__Key == other.f__Key;
            }

            /// <summary>
            /// Folds the part hashes in order with AddHash, so the same values in the same order
            /// always give the same hash.
            /// </summary>
            protected override int KeysHash()
            {
                return ObKey.AddHash(ObKey.AddHash(ObKey.AddHash(ObKey.AddHash(f__Application.GetHashCode(), f__ItemID.GetHashCode()), f__CultureID.GetHashCode()), f__Version.GetHashCode()), f__Key.GetHashCode());
            }

            public override object[] Keys()
            {
                object[] keys = new object[5];
                keys[0] = f__Application;
                keys[1] = f__ItemID;
                keys[2] = f__CultureID;
                keys[3] = f__Version;
                keys[4] = f__Key;
                return keys;
            }
        }

        /// <summary>
        /// Foreign key to the parent VersionItem, made of four parts in the same order as
        /// LinkFields and as the Parent setter reads from the parent's key.
        /// </summary>
        public class FK__Parent : ObKey
        {
            private string f__Application;
            private Guid f__ItemID;
            private int f__CultureID;
            private int f__Version;

            public FK__Parent(OdbDataProvider _provider, string p__Application, Guid p__ItemID, int p__CultureID, int p__Version)
                : base(_provider)
            {
                f__Application = p__Application;
                f__ItemID = p__ItemID;
                f__CultureID = p__CultureID;
                f__Version = p__Version;
            }

            /// <summary>
            /// Reads positions 0 to 3 only, so a five-part key such as a VersionItem primary key
            /// could be passed here. Any extra parts are ignored.
            /// </summary>
            public FK__Parent(ObKey key)
                : base(key)
            {
                object[] keys = key.Keys();
                f__Application = (string)keys[0];
                f__ItemID = (Guid)keys[1];
                f__CultureID = (int)keys[2];
                f__Version = (int)keys[3];
            }

            public FK__Parent(OdbDataProvider _provider, DBNull _null)
                : base(_provider, _null)
            {
            }

            protected override bool KeysEqual(ObKey key)
            {
                FK__Parent other = (FK__Parent)key;
                // Equality compares the four link parts and ignores Key, so all data rows under
                // one parent share equal foreign keys.
                return f__Application == other.f__Application && f__ItemID == other.f__ItemID && f__CultureID == other.f__CultureID && f__Version == other.f__Version;
            }

            protected override int KeysHash()
            {
                return ObKey.AddHash(ObKey.AddHash(ObKey.AddHash(f__Application.GetHashCode(), f__ItemID.GetHashCode()), f__CultureID.GetHashCode()), f__Version.GetHashCode());
            }

            /// <summary>
            /// Returns the parts in constructor order, so a new FK__Parent(key) built from this
            /// array round-trips to an equal key.
            /// </summary>
            public override object[] Keys()
            {
                object[] keys = new object[4];
                keys[0] = f__Application;
                keys[1] = f__ItemID;
                keys[2] = f__CultureID;
                keys[3] = f__Version;
                return keys;
            }
        }
    }
}
