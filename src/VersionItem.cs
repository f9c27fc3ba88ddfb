/*
 * Maps one versioned item row, keyed by application, ID, culture and version number, to an object
 * the mapper can load, save, roll back and delete. It also packs the item's key/value payload into
 * child text and binary rows. Reading Data or NonBinaryData turns those child rows back into typed
 * values once and caches the array. A non-null Data array is written back by VerifyObject through
 * SetData, GetTextKey, GetBinaryKey and DeleteKey inside the item's current transaction. The
 * Locked flag is cached in a nullable field and stored in a separate LockedLink row that shares
 * the item's Application and ID. Each mapped column keeps a current and an original copy, so
 * leaving a transaction either commits the new values or restores the old ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using Telerik.DataAccess;
using Telerik.DataAccess.CustomTypes;
using Nolics.ORMapper.Base;
using Telerik.Versioning.Data.Resources;



namespace Telerik.Versioning.Data
{
	/// <summary>
	/// Class that represents the VersionItem object.
	/// </summary>
	[NObject(TableName="sf_VersionItem")]
	[DataSource()]
	public class VersionItem : IVersionItem, IOdbEventCreate, IOdbEventDelete, IOdbEventVerify, IOdbClass, IOdbView, INotifyPropertyChanged
	{
        /// <summary>
        /// Gets or sets the culture for this item.
        /// </summary>
        public CultureInfo Culture
        {
            // Builds the culture from the stored CultureID, read as an LCID; an ID that names no
            // known culture makes GetCultureInfo throw.
            get
            {
                return CultureInfo.GetCultureInfo(this.CultureID);
            }
            // Only the LCID is kept, so setting en-US writes CultureID 1033 through the CultureID
            // setter and its key-assignment check; a null culture throws when LCID is read.
            set
            {
                this.CultureID = value.LCID;
            }
        }

        /// <summary>
        /// Cached lock flag. Null means it was neither read from the link nor set locally. The
        /// Locked setter and CreateObject fill it, and only VerifyObject copies it into a
        /// LockedLink row.
        /// </summary>
        private bool? locked;

        /// <summary>
        /// Gets or sets a value indicating whether version data is locked for editing (becomes not visible in administration user interface).
        /// </summary>
        public bool Locked
        {
            // Without a LockedLnk row this returns the local value, or false if none was set. With
            // a row, the first read copies the link's Locked into the cache. Later reads, and any
            // earlier local assignment, take the cached value over the link.
            get
            {
                if (this.LockedLnk == null)
                {
                    return this.locked ?? false;
                }

                if (!this.locked.HasValue)
                {
                    this.locked = this.LockedLnk.Locked;
                }

                return this.locked.Value;
            }
            // Changes only the cached flag; the LockedLink row is updated when VerifyObject runs
            // for an item that is no longer New.
            set
            {
                this.locked = value;
            }
        }

        /// <summary>
        /// Payload cache, built lazily from child rows or assigned by a caller; while it is
        /// non-null, SetData writes every entry back on the next verify.
        /// </summary>
        IVersionData[] data;

        /// <summary>
        /// Gets or sets data, containing in this version.
        /// </summary>
        public IVersionData[] Data
        {
            // The array is built once and returned as is on later reads, even if child rows
            // change, until Data is assigned again. Text entries come first in relation order,
            // then binary entries.
            get
            {
                if (this.data == null)
                {
                    // Reading Count through TextData and BinaryData runs DoAutoRefresh with this
                    // item's key. The loops then use the _static accessors, which return the same
                    // relation objects without refreshing again.
                    this.data = new VersionData[this.TextData.Count + this.BinaryData.Count];

                    // Starts at -1 because every store pre-increments, so the first entry lands at
                    // index 0.
                    int index = -1;

			        foreach(TextData textData in TextData_static)
			        {
                        object dataValue;
                        // The "as" cast yields null for non-string data. The String case keeps
                        // that null, and the Parse-based cases throw on it.
                        string dataStr = textData.Data as string;
                        
                        // The TypeCode written by SetData picks the parser; for example, an Int32
                        // row holding "42" becomes a boxed int 42.
                        switch (textData.TypeCode)
                        {
                            case TypeCode.String:
                                dataValue = dataStr;
                                break;
                            case TypeCode.Char:
                                dataValue = Char.Parse(dataStr);
                                break;
                            case TypeCode.Boolean:
                                dataValue = Boolean.Parse(dataStr);
                                break;
                            case TypeCode.Byte:
                                dataValue = Byte.Parse(dataStr);
                                break;
                            case TypeCode.SByte:
                                dataValue = SByte.Parse(dataStr);
                                break;
                            case TypeCode.Int16:
                                dataValue = Int16.Parse(dataStr);
                                break;
                            case TypeCode.Int32:
                                dataValue = Int32.Parse(dataStr);
                                break;
                            case TypeCode.Int64:
                                dataValue = Int64.Parse(dataStr);
                                break;
                            case TypeCode.UInt16:
                                dataValue = UInt16.Parse(dataStr);
                                break;
                            case TypeCode.UInt32:
                                dataValue = UInt32.Parse(dataStr);
                                break;
                            case TypeCode.UInt64:
                                dataValue = UInt64.Parse(dataStr);
                                break;
                            // Floating and decimal values use the invariant culture on both write
                            // and read, so "1.5" parses the same whatever the current culture is.
                            case TypeCode.Single:
                                dataValue = Single.Parse(dataStr, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case TypeCode.Double:
                                dataValue = Double.Parse(dataStr, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case TypeCode.Decimal:
                                dataValue = Decimal.Parse(dataStr, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            // Dates are stored as the decimal text of DateTime.ToBinary of a UTC
                            // value. FromBinary restores the UTC value, and ToLocalTime hands back
                            // local time.
                            case TypeCode.DateTime:
                                Int64 dt = Int64.Parse(dataStr);
                                dataValue = DateTime.FromBinary(dt).ToLocalTime();
                                break;
                            // An Empty code yields a null value for that key.
                            case TypeCode.Empty:
                                dataValue = null;
                                break;
                            // In text rows, Object only ever means Guid, because SetData writes
                            // Guids as text and sends other objects to binary rows.
                            case TypeCode.Object:
                                dataValue = new Guid(dataStr);
                                break;
                            // Any other code, such as DBNull, throws ArgumentException with the
                            // code's name.
                            default:
                                throw new ArgumentException(string.Format(Messages.UnsupportedTypeCode, textData.TypeCode.ToString()));
                        }

                        // Text entries carry their HasDynamicLinks flag; binary entries use the
                        // two-argument VersionData constructor.
                        this.data[++index] = new VersionData(textData.Key, dataValue, textData.HasDynamicLinks);
			        }

                    foreach (BinaryData binaryData in BinaryData_static)
                    {
                        object binaryDataValue = null;

                        // Serialized rows hold BinaryFormatter output. If the
                        // SerializationFormatter permission is not granted, the entry's value
                        // stays null instead of throwing.
                        if (binaryData.Serialized)
                        {
                            SecurityPermission serializePermission = new SecurityPermission(SecurityPermissionFlag.SerializationFormatter);
                            if (SecurityManager.IsGranted(serializePermission))
                            {
                                using (System.IO.Stream stream = new System.IO.MemoryStream((Byte[])(binaryData.Data)))
                                {
                                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                    binaryDataValue = formatter.Deserialize(stream);
                                }
                            }
                        }
                        else
                        {
                            // Unserialized binary rows are returned as stored, which SetData fills
                            // only from byte arrays.
                            binaryDataValue = binaryData.Data;
                        }

                        this.data[++index] = new VersionData(binaryData.Key, binaryDataValue);
                    }
                }

                return this.data;
            }
            set
            {
                this.data = value;
            }
        }

        /// <summary>
        /// A separate cache from data, holding text rows only. SetData never reads it, so assigning
        /// it writes nothing back.
        /// </summary>
        IVersionData[] nonBinaryData;

        /// <summary>
        /// Gets or sets nonBinaryData, containing in this version.
        /// </summary>
        public IVersionData[] NonBinaryData
        {
            // Same text conversion as Data, with length TextData.Count and no binary entries. It
            // is built independently, so reading both properties parses the text rows twice.
            get
            {
                if (this.nonBinaryData == null)
                {
                    this.nonBinaryData = new VersionData[this.TextData.Count];

                    int index = -1;

			        foreach(TextData textData in TextData_static)
			        {
                        object dataValue;
                        string dataStr = textData.Data as string;
                        
                        switch (textData.TypeCode)
                        {
                            case TypeCode.String:
                                dataValue = dataStr;
                                break;
                            case TypeCode.Char:
                                dataValue = Char.Parse(dataStr);
                                break;
                            case TypeCode.Boolean:
                                dataValue = Boolean.Parse(dataStr);
                                break;
                            case TypeCode.Byte:
                                dataValue = Byte.Parse(dataStr);
                                break;
                            case TypeCode.SByte:
                                dataValue = SByte.Parse(dataStr);
                                break;
                            case TypeCode.Int16:
                                dataValue = Int16.Parse(dataStr);
                                break;
                            case TypeCode.Int32:
                                dataValue = Int32.Parse(dataStr);
                                break;
                            case TypeCode.Int64:
                                dataValue = Int64.Parse(dataStr);
                                break;
                            case TypeCode.UInt16:
                                dataValue = UInt16.Parse(dataStr);
                                break;
                            case TypeCode.UInt32:
                                dataValue = UInt32.Parse(dataStr);
                                break;
                            case TypeCode.UInt64:
                                dataValue = UInt64.Parse(dataStr);
                                break;
                            case TypeCode.Single:
                                dataValue = Single.Parse(dataStr, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case TypeCode.Double:
                                dataValue = Double.Parse(dataStr, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case TypeCode.Decimal:
                                dataValue = Decimal.Parse(dataStr, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case TypeCode.DateTime:
                                Int64 dt = Int64.Parse(dataStr);
                                dataValue = DateTime.FromBinary(dt).ToLocalTime();
                                break;
                            case TypeCode.Empty:
                                dataValue = null;
                                break;
                            case TypeCode.Object:
                                dataValue = new Guid(dataStr);
                                break;
                            default:
                                throw new ArgumentException(string.Format(Messages.UnsupportedTypeCode, textData.TypeCode.ToString()));
                        }

                        this.nonBinaryData[++index] = new VersionData(textData.Key, dataValue, textData.HasDynamicLinks);
			        }
                }

                return this.nonBinaryData;
            }
            set
            {
                this.nonBinaryData = value;
            }
        }

        #region OdbEvents

        /// <summary>
        /// Executes when object deleting.
        /// </summary>
        public void DeleteObject()
        {
            // Removes all child text and binary rows and the stored lock row in the item's current
            // transaction; the Count checks refresh each relation first.
            Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if(this.TextData.Count > 0)
			{
				// Walks a copied list rather than the relation itself while tran.Delete acts on
				// its members.
				List<TextData> rows = new List<TextData>(TextData_static);
				foreach(TextData row in rows)
				{
					tran.Delete(row);
				}
			}
			if(this.BinaryData.Count > 0)
			{
				List<BinaryData> rows = new List<BinaryData>(BinaryData_static);
				foreach(BinaryData row in rows)
				{
					tran.Delete(row);
				}
			}

            // A LockedLink still in New state is skipped; only a row past the New state is queued
            // for deletion.
            if (this.LockedLnk != null && ((IOdbClass)this.LockedLnk).CurrentState != OdbObjectStates.New)
            {
                tran.Delete(this.LockedLnk);
            }
        }

        /// <summary>
        /// Executes when object creating.
        /// </summary>
        /// <param name="provider">Data provider.</param>
        public void CreateObject(OdbDataProvider provider)
        {
            // New items start locked in the cache. VerifyObject does nothing while the state is
            // New, so only a later verify copies this flag into a LockedLink.
            this.Locked = true;
            // Stamps the creating user as Modifier.
            this.Modifier = Util.GetCurrentUserName();
        }

        /// <summary>
        /// Executes when object updating.
        /// </summary>
        public void VerifyObject()
        {
            // Acts only on items that are not New. It restamps Modifier, writes the cached payload
            // back, then brings the LockedLink row in line with the cached flag.
            IOdbClass odbObj = (IOdbClass)this;

            if (odbObj.CurrentState != OdbObjectStates.New)
            {
                this.Modifier = Util.GetCurrentUserName();

                // Runs before the lock sync and queues all child-row creates, updates and deletes
                // in the current transaction.
                this.SetData();

                LockedLink lockLnk = this.LockedLnk;

                // With no lock row, one is created with this item's Application and ID, which are
                // the link's LinkFields, and registered with the transaction. The cached flag is
                // copied only if it was set; otherwise the new row keeps its own default.
                if (lockLnk == null)
                {
                    lockLnk = new LockedLink();
                    lockLnk.Application = this.Application;
                    lockLnk.ID = this.ID;

                    odbObj.CurrentTransaction.Create(lockLnk, ((IOdbView)odbObj).Provider);

                    if (this.locked.HasValue)
                    {
                        lockLnk.Locked = this.locked.Value;
                    }
                }
                else if (this.locked.HasValue && (lockLnk.Locked != this.locked.Value))
                {
                    // An existing link is joined to the transaction before its flag changes, so
                    // the edit is tracked. This happens only when a local value exists and differs
                    // from the link's.
                    odbObj.CurrentTransaction.Join(lockLnk);
                    lockLnk.Locked = this.locked.Value;
                }
            }
        }

        #endregion OdbEvents

        #region Private

        /// <summary>
        /// Writes each cached Data entry back to child rows, choosing a text row, a binary row or
        /// deletion by the runtime type of the value. It does nothing when Data was never read or
        /// assigned.
        /// </summary>
        private void SetData()
        {
            if (this.data != null)
            {
                foreach (IVersionData item in this.data)
                {
                    // Byte arrays go to a binary row as they are, without serialization.
                    if (item.Data is Byte[])
                    {
                        BinaryData itemData = this.GetBinaryKey(item.Key);
                        itemData.Data = item.Data;
                    }
                    else if (item.Data == null)
                    {
                        // A null value removes every text and binary row with that key instead of
                        // storing an empty entry.
                        this.DeleteKey(item.Key);
                    }
                    else
                    {
                        TextData itemData = null;
                        // The value's TypeCode picks the branch; for example, a boxed long gives
                        // Int64, stored as text and parsed back with Int64.Parse.
                        Type dataType = item.Data.GetType();
                        TypeCode typeCode = Type.GetTypeCode(dataType);

                        switch (typeCode)
                        {
                            // Characters and strings are stored by ToString; a char becomes a
                            // one-character string that Char.Parse reads back.
                            case TypeCode.Char:
                            case TypeCode.String:
                                itemData = this.GetTextKey(item.Key);
                                itemData.Data = item.Data.ToString();
                                break;
                            case TypeCode.Boolean:
                            case TypeCode.SByte:
                            case TypeCode.Byte:
                            case TypeCode.Int16:
                            case TypeCode.UInt16:
                            case TypeCode.Int32:
                            case TypeCode.UInt32:
                            case TypeCode.Int64:
                            case TypeCode.UInt64:
                                // Integers and Booleans are stored by ToString; for example, true
                                // becomes "True", which Boolean.Parse accepts on read.
                                itemData = this.GetTextKey(item.Key);
                                itemData.Data = item.Data.ToString();
                                break;
                            case TypeCode.Single:
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                itemData = this.GetTextKey(item.Key);
                                // Invariant formatting makes the decimal separator '.', matching
                                // the invariant parsing in the Data getter.
                                itemData.Data = Convert.ToString(item.Data, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case TypeCode.DateTime:
                                itemData = this.GetTextKey(item.Key);
                                // The value is converted to UTC before encoding; a value whose
                                // Kind is Unspecified is treated as local time by ToUniversalTime.
                                DateTime dt = ((DateTime)item.Data).ToUniversalTime();
                                // Date minimum value to support SQL Server datetime database column
                                if (dt.Year < SqlDateTime.MinValue.Value.Year)
                                {
                                    // For example, a date in year 1500 is saved as
                                    // DateTime.MinValue. That value also falls below the limit, so
                                    // re-saving it keeps it unchanged.
                                    dt = DateTime.MinValue;
                                }


                                // Stores the Int64 from ToBinary as decimal text, which the reader
                                // turns back with Int64.Parse and FromBinary.
                                itemData.Data = dt.ToBinary().ToString();
                                break;
                            case TypeCode.Object:
                                // A Guid is stored by ToString and rebuilt by new Guid(string)
                                // under the Object code.
                                if (dataType.Equals(typeof(Guid)))
                                {
                                    itemData = this.GetTextKey(item.Key);
                                    itemData.Data = item.Data.ToString();
                                }
                                else if (dataType.IsSerializable)
                                {
                                    // Other serializable objects are written with BinaryFormatter
                                    // into a binary row flagged Serialized. No text row is
                                    // touched, so itemData stays null and no TypeCode is written.
                                    SecurityPermission serializePermission = new SecurityPermission(SecurityPermissionFlag.SerializationFormatter);
                                    if (SecurityManager.IsGranted(serializePermission))
                                    {
                                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                                        {
                                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                            formatter.Serialize(stream, item.Data);

                                            BinaryData binaryData = this.GetBinaryKey(item.Key);
                                            binaryData.Data = stream.ToArray();
                                            binaryData.Serialized = true;
                                        }
                                    }
                                    else
                                    {
                                        // Demand throws a SecurityException when the permission is
                                        // missing, so the save fails instead of dropping the
                                        // value.
                                        serializePermission.Demand();
                                    }
                                }
                                else
                                {
                                    // Objects that are not serializable are rejected with their
                                    // full type name.
                                    throw new ArgumentException(string.Format(Messages.UnsupportedType, dataType.FullName));
                                }
                                break;
                            default:
                                throw new ArgumentException(string.Format(Messages.UnsupportedType, dataType.FullName));
                        }

                        // Only text rows get a TypeCode; the Data getter relies on it to choose
                        // the parser.
                        if (itemData != null)
                        {
                            itemData.TypeCode = typeCode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues deletion of every text and binary row whose key matches, including duplicates; a
        /// key with no rows does nothing.
        /// </summary>
        private void DeleteKey(string key)
        {
            Transaction tran = ((IOdbClass)this).CurrentTransaction;

            for (int i = 0; i < this.TextData.Count; i++)
            {
                if (TextData_static[i].Key == key)
                {
                    tran.Delete(TextData_static[i]);
                }
            }

            for (int i = 0; i < this.BinaryData.Count; i++)
            {
                if (BinaryData_static[i].Key == key)
                {
                    tran.Delete(BinaryData_static[i]);
                }
            }
        }

        /// <summary>
        /// Returns the text row for the key, joined to the current transaction so changes to it are
        /// tracked. If several rows share the key, each is joined and the last match is returned.
        /// </summary>
        private TextData GetTextKey(string key)
        {
            TextData textData = null;
          
            IOdbClass odbObj = this;
            Transaction tran = odbObj.CurrentTransaction;

            for (int i = 0; i < this.TextData.Count; i++)
            {
                if (TextData_static[i].Key == key)
                {
                    textData = TextData_static[i];
                    tran.Join(textData);
                }
            }

            // With no match, a new row is created with this item as Parent and the given key,
            // through the transaction and this item's provider.
            if (textData == null)
            {
                textData = new TextData();
                textData.Parent = this;
                textData.Key = key;
                tran.Create(textData, ((IOdbView)odbObj).Provider);
            }
            
            return textData;
        }

        /// <summary>
        /// Same lookup-or-create as GetTextKey, but over the binary rows.
        /// </summary>
        private BinaryData GetBinaryKey(string key)
        {
            BinaryData binaryData = null;

            IOdbClass odbObj = this;
            Transaction tran = odbObj.CurrentTransaction;

            for (int i = 0; i < this.BinaryData.Count; i++)
            {
                if (BinaryData_static[i].Key == key)
                {
                    binaryData = BinaryData_static[i];
                    tran.Join(binaryData);
                }
            }

            if (binaryData == null)
            {
                binaryData = new BinaryData();
                binaryData.Parent = this;
                binaryData.Key = key;
                tran.Create(binaryData, ((IOdbView)odbObj).Provider);
            }

            return binaryData;
        }

        #endregion Private

        #region Spider Generic Code

		/// <summary>
		/// These four state fields are filled by reference in OdbClassHelper calls such as
		/// EndLoadClass, CreateClass, AttachProvider and JoinTransaction. Outside code reads them
		/// only through the explicit interface members below.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;

		/// <summary>
		/// Constructor.
		/// </summary>
		public VersionItem()
		{
			OdbClassHelper.ContructClass(this);
		}

		OdbDataProvider IOdbView.Provider { get { return nn_provider; }}
		ObDataCache IOdbView.Cache { get { return nn_cache; }}
		OdbObjectStates IOdbClass.CurrentState { get { return nn_state; }}
		Transaction IOdbClass.CurrentTransaction { get { return nn_transaction; }}
		/// <summary>
		/// Each column pairs a _fld__ current value with an _org__ value from load or last commit;
		/// nn_undo copies originals back and nn_committed copies currents over them.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		/// <summary>
		/// Property that represents Application field.
		/// </summary>
		[StringValue(Length=50)]
		[NControlProperty(NControlPropertyTypes.Key)]
		public virtual string Application
		{
			get
			{
				return _fld__Application;
			}

			// Application is a key part and one of LockedLnk's link fields. After a change the
			// resolved link is dropped and the foreign key updated, so the next LockedLnk read
			// resolves against the new pair.
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				_fld__LockedLnk.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__LockedLnk));
			}
		}

		private Guid _fld__ID;
		private Guid _org__ID;
		/// <summary>
		/// Property that represents ID field.
		/// </summary>
		[GuidValue ]
		[NControlProperty(NControlPropertyTypes.Key, Ordinal=1)]
		public virtual Guid ID
		{
			get
			{
				return _fld__ID;
			}

			// ID is the other link field, so it also resets the link and updates the foreign key.
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
				_fld__ID = value;
				FirePropertyChanged("ID");
				_fld__LockedLnk.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__LockedLnk));
			}
		}

		private int _fld__CultureID;
		private int _org__CultureID;
		/// <summary>
		/// Property that represents CultureID field.
		/// </summary>
		[IntegerValue ]
		[NControlProperty(NControlPropertyTypes.Key, Ordinal=2)]
		public virtual int CultureID
		{
			get
			{
				return _fld__CultureID;
			}

			// CultureID is a key part but not a link field, so changing it leaves LockedLnk alone.
			set
			{
				OdbClassHelper.CheckCPAssign(this, "CultureID", _fld__CultureID, value);
				_fld__CultureID = value;
				FirePropertyChanged("CultureID");
			}
		}

		private int _fld__Version;
		private int _org__Version;
		/// <summary>
		/// Property that represents Version field.
		/// </summary>
		[IntegerValue ]
		[NControlProperty(NControlPropertyTypes.Key, Ordinal=3)]
		public virtual int Version
		{
			get
			{
				return _fld__Version;
			}

			// Version is the fourth key part; like CultureID it does not affect the lock link.
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Version", _fld__Version, value);
				_fld__Version = value;
				FirePropertyChanged("Version");
			}
		}

		private string _fld__Label;
		private string _org__Label;
		/// <summary>
		/// Property that represents Label field.
		/// </summary>
		[StringValue(Length=50)]
		[Index("IX_VersionItem_Label")]
		public virtual string Label
		{
			get
			{
				return _fld__Label;
			}

			// Non-key columns go through CheckAssign, while key columns use CheckCPAssign.
			set
			{
				OdbClassHelper.CheckAssign(this, "Label", _fld__Label, value);
				_fld__Label = value;
				FirePropertyChanged("Label");
			}
		}

		private string _fld__Modifier;
		private string _org__Modifier;
		/// <summary>
		/// Property that represents Modifier field.
		/// </summary>
		[StringValue(Length=50)]
		[Index("IX_VersionItem_Modifier")]
		public virtual string Modifier
		{
			get
			{
				return _fld__Modifier;
			}

			set
			{
				OdbClassHelper.CheckAssign(this, "Modifier", _fld__Modifier, value);
				_fld__Modifier = value;
				FirePropertyChanged("Modifier");
			}
		}

		private DateTime _fld__TimeStamp;
		private DateTime _org__TimeStamp;
		/// <summary>
		/// Property that represents TimeStamp field.
		/// </summary>
		[UtcModifiedValue(FieldName="TimeValue")]
		public virtual DateTime TimeStamp
		{
			get
			{
				return _fld__TimeStamp;
			}

			// TimeStamp is mapped to the TimeValue column, and the load and save code uses that
			// name rather than the property name.
			set
			{
				OdbClassHelper.CheckAssign(this, "TimeStamp", _fld__TimeStamp, value);
				_fld__TimeStamp = value;
				FirePropertyChanged("TimeStamp");
			}
		}

		private string _fld__Description;
		private string _org__Description;
		/// <summary>
		/// Property that represents Description field.
		/// </summary>
		[StringValue(Length=256)]
		public virtual string Description
		{
			get
			{
				return _fld__Description;
			}

			set
			{
				OdbClassHelper.CheckAssign(this, "Description", _fld__Description, value);
				_fld__Description = value;
				FirePropertyChanged("Description");
			}
		}

		private Relation__TextData _fld__TextData;
		/// <summary>
		/// Relation "Parent" for class TextData.
		/// </summary>
		[RelationTo(Transient=true, ChildLinkProperty="Parent")]
		public virtual Relation__TextData TextData
		{
			// Every read refreshes the relation with a foreign key built from the current primary
			// key. The relation object is created once and shared with TextData_static.
			get
			{
				if(_fld__TextData == null)
				{
					_fld__TextData = new Relation__TextData(this, "Parent", false);
				}
				_fld__TextData.DoAutoRefresh(new TextData.FK__Parent(((IOdbClass)this).GetPrimaryKey()));
				return _fld__TextData;
			}
		}

		/// <summary>
		/// Static Relation "Parent" for class TextData.
		/// </summary>
		public virtual Relation__TextData TextData_static
		{
			// Returns the same relation object without refreshing, so loops can walk it without a
			// refresh on each access.
			get
			{
				if(_fld__TextData == null)
				{
					_fld__TextData = new Relation__TextData(this, "Parent", false);
				}
				return _fld__TextData;
			}
		}

		private Relation__BinaryData _fld__BinaryData;
		/// <summary>
		/// Relation "Parent" for class BinaryData.
		/// </summary>
		[RelationTo(Transient=true, ChildLinkProperty="Parent")]
		public virtual Relation__BinaryData BinaryData
		{
			// Same refresh-on-read behaviour as TextData, for binary rows.
			get
			{
				if(_fld__BinaryData == null)
				{
					_fld__BinaryData = new Relation__BinaryData(this, "Parent", false);
				}
				_fld__BinaryData.DoAutoRefresh(new BinaryData.FK__Parent(((IOdbClass)this).GetPrimaryKey()));
				return _fld__BinaryData;
			}
		}

		/// <summary>
		/// Static Relation "Parent" for class BinaryData.
		/// </summary>
		public virtual Relation__BinaryData BinaryData_static
		{
			get
			{
				if(_fld__BinaryData == null)
				{
					_fld__BinaryData = new Relation__BinaryData(this, "Parent", false);
				}
				return _fld__BinaryData;
			}
		}

		private LinkToValue<LockedLink> _fld__LockedLnk;
		/// <summary>
		/// Link "LockedLnk" to class LockedLink.
		/// </summary>
		[LinkTo(LinkFields="Application,ID", NonLazy=true, Indexed=true, Constraint=ConstraintModes.Enabled)]
		public virtual LockedLink LockedLnk
		{
			// A null Application or empty ID resolves the link to null. Otherwise it resolves by
			// LockedLink's primary key, Application then ID, through this object's provider.
			get // Link
			{
				if(_fld__Application == null || _fld__ID == new Guid())
				{
					_fld__LockedLnk.ResolveNull();
				}
				else
				{
					_fld__LockedLnk.Resolve(new LockedLink.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ID), (IOdbView)this);
				}
				return _fld__LockedLnk.Value;
			}
			set // Link
			{
				// Null clears Application and sets ID to an empty Guid. Otherwise the first two
				// key values of the linked row are copied in that order. Both paths go through the
				// Application and ID setters, which drop the resolved link.
				OdbClassHelper.CheckLinkAssign(this, "LockedLnk", _fld__LockedLnk, value);
				if (value == null)
				{
					Application = null;
					ID = new Guid();
				}
				else
				{
					object[] linkedKeys = (value as IOdbClass).GetPrimaryKey().Keys();
					Application = (string)linkedKeys[0];
					ID = (Guid)linkedKeys[1];
				}
			}
		}



		/// <summary>
		/// Handler list behind PropertyChanged; the Synchronized add and remove accessors lock on
		/// this instance while they change it.
		/// </summary>
		private PropertyChangedEventHandler propertyChangedHandler;
		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				propertyChangedHandler += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				propertyChangedHandler -= value;
			}
		}


		/// <summary>
		/// Fire property changing.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		public virtual void FirePropertyChanged(string propertyName)
		{
			// Passes the current handler list and property name to OdbClassHelper.PropertyChanged;
			// every mapped setter calls this after storing its value.
			OdbClassHelper.PropertyChanged(propertyChangedHandler, this, propertyName);
		}

		/// <summary>
		/// Get primary key.
		/// </summary>
		/// <returns>Primary key.</returns>
		ObKey IOdbClass.GetPrimaryKey()
		{
			// Any key part at its default gives a null key, whether Application is null, ID is
			// empty, or CultureID or Version is 0. For example, an item still at Version 0 gets a
			// DBNull key, and the child-relation foreign keys are built from it.
			if(_fld__Application == null || _fld__ID == new Guid() || _fld__CultureID == 0 || _fld__Version == 0)
			{
				return new PrimaryKey(nn_provider, System.DBNull.Value);
			}
			return new PrimaryKey (nn_provider, _fld__Application, _fld__ID, _fld__CultureID, _fld__Version);
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// Order matters: BeginLoadClass, then the columns are filled, then EndLoadClass sets
			// the four state fields by reference and returns the resulting view.
			OdbClassHelper.BeginLoadClass (this, serInfo);
			nn_LoadDSData (serInfo);
			return OdbClassHelper.EndLoadClass (this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Get serialized load data.
		/// </summary>
		/// <param name="serInfo">Serialization information.</param>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// Each column is read twice, the current value (false) and the original (true), so
			// undo after load restores what was loaded.
			_fld__Application = (string)serInfo.GetValue("Application", false);
			_org__Application = (string)serInfo.GetValue("Application", true);
			_fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
			_org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			_fld__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", false));
			_org__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", true));
			_fld__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", false));
			_org__Version = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Version", true));
			_fld__Label = (string)serInfo.GetValue("Label", false);
			_org__Label = (string)serInfo.GetValue("Label", true);
			_fld__Modifier = (string)serInfo.GetValue("Modifier", false);
			_org__Modifier = (string)serInfo.GetValue("Modifier", true);
			_fld__TimeStamp = UtcModifiedValueAttribute.ValueFromDS(serInfo.GetValue("TimeValue", false));
			_org__TimeStamp = UtcModifiedValueAttribute.ValueFromDS(serInfo.GetValue("TimeValue", true));
			_fld__Description = (string)serInfo.GetValue("Description", false);
			_org__Description = (string)serInfo.GetValue("Description", true);
			// Both relations are rebuilt with fLoaded false, and the link is unresolved, so
			// nothing from an earlier load is reused.
			_fld__TextData = new Relation__TextData(this, "Parent", false);
			_fld__BinaryData = new Relation__BinaryData(this, "Parent", false);
			_fld__LockedLnk.Unresolve();
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData (loader);
		}

		/// <summary>
		/// Postload serialized data.
		/// </summary>
		/// <param name="loader">Group loader.</param>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// Loads child rows for this item's primary key through the group loader, and preloads
			// the lock link when it belongs to the same group.
			TextData_static.LoadRelation2(loader, new TextData.FK__Parent(((IOdbClass)this).GetPrimaryKey()), null);
			BinaryData_static.LoadRelation2(loader, new BinaryData.FK__Parent(((IOdbClass)this).GetPrimaryKey()), null);
			if(LinkToAttribute.LoadedInGroup(loader, null))
			{
				LinkToAttribute.PreloadLink(LockedLnk);
			}
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{	
			// SaveClass runs first, then the column values are written.
			OdbClassHelper.SaveClass (this, serInfo);
			nn_SaveDSData (serInfo);
		}

		/// <summary>
		/// Serialize data.
		/// </summary>
		/// <param name="serInfo">Serialization information.</param>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Each column is written with its current and original value and its CLR type; the
			// TimeStamp pair goes under TimeValue.
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(Guid));
			serInfo.SetValue("CultureID", this, IntegerValueAttribute.ValueToDS(_fld__CultureID), IntegerValueAttribute.ValueToDS(_org__CultureID), typeof(int));
			serInfo.SetValue("Version", this, IntegerValueAttribute.ValueToDS(_fld__Version), IntegerValueAttribute.ValueToDS(_org__Version), typeof(int));
			serInfo.SetValue("Label", this, _fld__Label, _org__Label, typeof(string));
			serInfo.SetValue("Modifier", this, _fld__Modifier, _org__Modifier, typeof(string));
			serInfo.SetValue("TimeValue", this, UtcModifiedValueAttribute.ValueToDS(_fld__TimeStamp), UtcModifiedValueAttribute.ValueToDS(_org__TimeStamp), typeof(DateTime));
			serInfo.SetValue("Description", this, _fld__Description, _org__Description, typeof(string));
		}

		/// <summary>
		/// Create object in transaction.
		/// </summary>
		/// <param name="tran">Transaction.</param>
		/// <param name="provider">Data provider.</param>
		/// <param name="cache">Data cache.</param>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// Takes the current values as originals before registering, so a later undo returns to
			// the values at creation.
			nn_committed();
			OdbClassHelper.CreateClass (this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass (this, ref nn_state);
		}

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider (this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Delete object.
		/// </summary>
		public virtual void Delete()
		{
			// The child-row CheckDelete calls run before DeleteClass updates the state.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass (this, ref nn_state);
		}

		/// <summary>
		/// Delete links to object.
		/// </summary>
		protected virtual void nn_DeleteObject()
		{
			TextData.CheckDelete(new TextData.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
			BinaryData.CheckDelete(new BinaryData.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
		}

		void IOdbClass.BeginCommit()
		{
			// Runs OdbClassHelper.VerifyClass and then the length checks below at the start of a
			// commit.
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		/// <summary>
		/// Verify data.
		/// </summary>
		protected virtual void nn_verifyData()
		{
			// Limits match the StringValue lengths; for example, a 51-character Label throws
			// LengthException("Label", 50). Null strings pass, and the Guid, integer and date
			// columns are not checked.
			if(Application != null && Application.Length > 50)
			{
				throw new LengthException("Application", 50);
			}
			if(Label != null && Label.Length > 50)
			{
				throw new LengthException("Label", 50);
			}
			if(Modifier != null && Modifier.Length > 50)
			{
				throw new LengthException("Modifier", 50);
			}
			if(Description != null && Description.Length > 256)
			{
				throw new LengthException("Description", 256);
			}
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction (this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			// After leaving, undo restores the originals and a commit copies the current values
			// over them.
			OdbClassHelper.LeaveTransaction (this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
			{
				nn_undo();
			}
			else
			{
				nn_committed();
			}
		}

		/// <summary>
		/// Roll back data.
		/// </summary>
		protected virtual void nn_undo()
		{
			_fld__Application = _org__Application;
			_fld__ID = _org__ID;
			_fld__CultureID = _org__CultureID;
			_fld__Version = _org__Version;
			_fld__Label = _org__Label;
			_fld__Modifier = _org__Modifier;
			_fld__TimeStamp = _org__TimeStamp;
			_fld__Description = _org__Description;
			// The link is unresolved because Application or ID may have gone back to older values;
			// the child relations are left as they are.
			_fld__LockedLnk.Unresolve();
		}

		/// <summary>
		/// Commit data.
		/// </summary>
		protected virtual void nn_committed()
		{
			_org__Application = _fld__Application;
			_org__ID = _fld__ID;
			_org__CultureID = _fld__CultureID;
			_org__Version = _fld__Version;
			_org__Label = _fld__Label;
			_org__Modifier = _fld__Modifier;
			_org__TimeStamp = _fld__TimeStamp;
			_org__Description = _fld__Description;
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
		/// Get foreign key.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>Object key.</returns>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Index 0 is the only foreign key, the LockedLnk link, with a DBNull key when either
			// link field is at its default; any other index returns null.
			if(index == 0)
			{
				if(_fld__Application == null || _fld__ID == new Guid())
				{
					return new FK__LockedLnk(((IOdbView)this).Provider, System.DBNull.Value);
				}
				return new FK__LockedLnk (((IOdbView)this).Provider, _fld__Application, _fld__ID);
			}
			return null;
		}

		/// <summary>
		/// Get foreign key.
		/// </summary>
		/// <param name="keyType">Key Type.</param>
		/// <returns>Object key.</returns>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			// Type-based lookup of the same LockedLnk key; any other type returns null.
			if(keyType == typeof(FK__LockedLnk))
			{
				if(_fld__Application == null || _fld__ID == new Guid())
				{
					return new FK__LockedLnk(((IOdbView)this).Provider, System.DBNull.Value);
				}
				return new FK__LockedLnk (((IOdbView)this).Provider, _fld__Application, _fld__ID);
			}
			return null;
		}

		/// <summary>
		/// Primary key.
		/// </summary>		
		public class PrimaryKey : ObKey
		{
			/// <summary>
			/// Key parts in the order Application, ID, CultureID, Version; Keys() returns them in
			/// that order, and the ObKey constructor reads them back by position.
			/// </summary>
			private string f__Application;
			private Guid f__ID;
			private int f__CultureID;
			private int f__Version;


			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="p__Application">Property Application.</param>
			/// <param name="p__ID">Property ID.</param>
			/// <param name="p__CultureID">Property CultureID.</param>
			/// <param name="p__Version">Property Version.</param>
			/// <param name="_provider">Data provider.</param>
			public PrimaryKey(OdbDataProvider _provider, string p__Application, Guid p__ID, int p__CultureID, int p__Version) : base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
				f__CultureID = p__CultureID;
				f__Version = p__Version;
			}

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="key">Object key.</param>
			public PrimaryKey(ObKey key) : base(key)
			{
				// Expects at least four key values, in the same order that Keys() produces.
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
				f__CultureID = (int)keys[2];
				f__Version = (int)keys[3];
			}

			/// <summary>
			/// Constructor for Null
			/// </summary>
			/// <param name="_null"></param>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			/// <summary>
			/// Compare object keys
			/// </summary>
			/// <param name="key">Other object key.</param>
			/// <returns>True if keys are equal.</returns>
			protected override bool KeysEqual (ObKey key)
			{
				// Casts the other key to PrimaryKey and requires all four parts to be equal.
				return (f__Application == ((PrimaryKey)key).f__Application) &&
					(f__ID == ((PrimaryKey)key).f__ID) &&
					(f__CultureID == ((PrimaryKey)key).f__CultureID) &&
					(f__Version == ((PrimaryKey)key).f__Version);
			}

			/// <summary>
			/// Calculate hash
			/// </summary>
			/// <returns>Hash.</returns>
			protected override int KeysHash ()
			{
				// Folds the four part hashes with AddHash in key order, so equal keys give equal
				// hashes.
				return AddHash(AddHash(AddHash(
					f__Application.GetHashCode(), 
					f__ID.GetHashCode()), 
					f__CultureID.GetHashCode()), 
					f__Version.GetHashCode());
			}

			/// <summary>
			/// Give an array with the object keys.
			/// </summary>
			/// <returns>Array with keys.</returns>
			public override object[] Keys ()
			{
				object[] keys = new object[4];
				keys[ 0] = f__Application;
				keys[ 1] = f__ID;
				keys[ 2] = f__CultureID;
				keys[ 3] = f__Version;
				return keys;
			}
		}
		
		
		/// <summary>
		/// Relation for object TextData.
		/// </summary>
		public class Relation__TextData : Relation<TextData>
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="parent">Parent object</param>
			/// <param name="linkProperty">Link property.</param>
			/// <param name="fLoaded">True if loaded.</param>
			public Relation__TextData(IOdbClass parent, string linkProperty, bool fLoaded) : base(parent, linkProperty, fLoaded)
			{
			}
		}
		
		/// <summary>
		/// Relation for object BinaryData.
		/// </summary>
		public class Relation__BinaryData : Relation<BinaryData>
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="parent">Parent object</param>
			/// <param name="linkProperty">Link property.</param>
			/// <param name="fLoaded">True if loaded.</param>
			public Relation__BinaryData(IOdbClass parent, string linkProperty, bool fLoaded) : base(parent, linkProperty, fLoaded)
			{
			}
		}
		

		/// <summary>
		/// Foreign key to class LockedLink.
		/// </summary>		
		public class FK__LockedLnk : ObKey
		{
			/// <summary>
			/// Two-part key, Application then ID, matching LockedLnk's LinkFields and the order the
			/// LockedLnk setter reads.
			/// </summary>
			private string f__Application;
			private Guid f__ID;

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="p__Application">Property LockedLnk.Application.</param>
			/// <param name="p__ID">Property LockedLnk.ID.</param>
			/// <param name="_provider">Data provider.</param>
			public FK__LockedLnk(OdbDataProvider _provider, string p__Application, Guid p__ID) : base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
			}

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="key">Object key.</param>
			public FK__LockedLnk(ObKey key) : base(key)
			{
				// Expects at least two key values, Application then ID.
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
			}

			/// <summary>
			/// Constructor for a null foreign key.
			/// </summary>
			/// <param name="_null">For constructing a null object key.</param>
			public FK__LockedLnk(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}
			/// <summary>
			/// Compare object keys
			/// </summary>
			/// <param name="key">Other object key.</param>
			/// <returns>True if keys are equal.</returns>
			protected override bool KeysEqual (ObKey key)
			{
				// Casts the other key to FK__LockedLnk and requires both parts to be equal.
				return (f__Application == ((FK__LockedLnk)key).f__Application) &&
					(f__ID == ((FK__LockedLnk)key).f__ID);
			}

			/// <summary>
			/// Calculate hash
			/// </summary>
			/// <returns>Hash.</returns>
			protected override int KeysHash ()
			{
				// Combines the Application and ID hashes with AddHash in key order.
				return AddHash(
					f__Application.GetHashCode(), 
					f__ID.GetHashCode());
			}

			/// <summary>
			/// Give an array with the object keys.
			/// </summary>
			/// <returns>Array with keys.</returns>
			public override object[] Keys ()
			{
				object[] keys = new object[2];
				keys[ 0] = f__Application;
				keys[ 1] = f__ID;
				return keys;
			}
		}
		#endregion SpiderGenericCode
	}
}
