/*
 * A persisted record whose key is an application name plus a GUID, carrying a lock flag. Each
 * mapped field has a current copy (_fld__) and an original copy (_org__). Loading fills both
 * copies from the serialized row, and saving hands both back. Create and a committing Leave copy
 * current values into the originals, while an undoing Leave copies the originals back. Provider,
 * cache, transaction and state are set only by OdbClassHelper calls that take them by ref.
 */
using System;
using System.Data;
using Nolics.ORMapper.Base;

namespace Telerik.Versioning.Data
{
	[DataSource()]
	[NObject(TableName="sf_VrsLockedItems")]
	public class LockedLink : IOdbClass, IOdbView, System.ComponentModel.INotifyPropertyChanged
	{
		#region Constructor

		public LockedLink()
		{
			OdbClassHelper.ContructClass( this );
		}

		#endregion // Constructor
		
		#region NIMPL_INTERFACE

		private OdbDataProvider		nn_provider;
		private ObDataCache			nn_cache;
		private Transaction			nn_transaction;
		private OdbObjectStates		nn_state;

		OdbDataProvider IOdbView.Provider		
		{ get { return nn_provider; } }
		ObDataCache IOdbView.Cache
		{ get { return nn_cache; } }

		OdbObjectStates IOdbClass.CurrentState
		{ get { return nn_state; } }
		Transaction IOdbClass.CurrentTransaction
		{ get { return nn_transaction; } }

		#endregion // NIMPL_INTERFACE
		#region Field Application

		private string _fld__Application;
		/// <summary>
		/// Holds the value as last loaded or committed. nn_undo restores from it and nn_committed
		/// overwrites it.
		/// </summary>
		private string _org__Application;

		[StringValue( Length = 50, FieldName="LnkApp" )]
		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		public virtual string Application
		{
			set
			{
				// The check runs before the assignment. If it throws, the field keeps its old
				// value and no change event fires. Key properties use CheckCPAssign, while Locked
				// uses CheckAssign.
				OdbClassHelper.CheckCPAssign( this, "Application", _fld__Application, value );
				_fld__Application = value;
				FirePropertyChanged( "Application" );
			}
			get
			{
				return _fld__Application;
			}
		}
		#endregion // Field Application
		#region Field ID

		private System.Guid _fld__ID;
		private System.Guid _org__ID;

		[GuidValue(FieldName="LinkID")]
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=1)]
		public virtual System.Guid ID
		{
			set
			{
				OdbClassHelper.CheckCPAssign( this, "ID", _fld__ID, value );
				_fld__ID = value;
				FirePropertyChanged( "ID" );
			}
			get
			{
				return _fld__ID;
			}
		}
		#endregion // Field ID
		#region Field Locked

		private bool _fld__Locked;
		private bool _org__Locked;

		[BooleanValue()]
		public virtual bool Locked
		{
			set
			{
				OdbClassHelper.CheckAssign( this, "Locked", _fld__Locked, value );
				_fld__Locked = value;
				FirePropertyChanged( "Locked" );
			}
			get
			{
				return _fld__Locked;
			}
		}
		#endregion // Field Locked
		#region IOdbClass Members

		#region PropertyChanged + FirePropertyChanged

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public virtual void FirePropertyChanged( string propertyName )
		{
			OdbClassHelper.PropertyChanged( this.PropertyChanged, this, propertyName );
		}

		#endregion // PropertyChanged + FirePropertyChanged

		ObKey IOdbClass.GetPrimaryKey()
		{
			// If either key part is missing, the result is a DBNull key. For example, Application
			// "A" with ID Guid.Empty yields no real key.
			if( _fld__Application == null || _fld__ID == Guid.Empty )
				return new PrimaryKey( nn_provider, DBNull.Value );
			return new PrimaryKey( nn_provider, _fld__Application, _fld__ID );
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass( this, serInfo );
			nn_LoadDSData( serInfo );
			// EndLoadClass gets the four state fields by ref, so it can set state, transaction,
			// provider and cache after the values are read. Its return value becomes the loaded
			// view.
			return OdbClassHelper.EndLoadClass( this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache );
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			_fld__Application = (string)serInfo.GetValue("LnkApp", false);
			// The false flag fills the current field and the true flag fills the original, so each
			// pair starts from the stored row.
			_org__Application = (string)serInfo.GetValue("LnkApp", true);
			_fld__ID = GuidValueAttribute.ValueFromDS( serInfo.GetValue("LinkID", false) );
			_org__ID = GuidValueAttribute.ValueFromDS( serInfo.GetValue("LinkID", true) );
			_fld__Locked = BooleanValueAttribute.ValueFromDS( serInfo.GetValue("Locked", false) );
			_org__Locked = BooleanValueAttribute.ValueFromDS( serInfo.GetValue("Locked", true) );
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData( loader );
		}

		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass( this, serInfo );
			nn_SaveDSData( serInfo );
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("LnkApp", this, _fld__Application, _org__Application, typeof(System.String) );
			// Each column is written with both its current and original value, converted through
			// the attribute helpers matching the field's mapping.
			serInfo.SetValue("LinkID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(System.Guid) );
			serInfo.SetValue("Locked", this, BooleanValueAttribute.SaveAsBool(_fld__Locked), BooleanValueAttribute.SaveAsBool(_org__Locked), typeof(System.Boolean) );
		}

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// The current values become the originals before registration, so a later undo returns
			// to the values held at creation.
			nn_committed();
			OdbClassHelper.CreateClass( this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache );
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass( this, ref nn_state );
		}
		
		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider( this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache );
		}

		public virtual void Delete()
		{
			nn_DeleteObject();
			OdbClassHelper.DeleteClass( this, ref nn_state );
		}

		protected virtual void nn_DeleteObject()
		{
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass( this );
			nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			// This repeats the 50-character limit declared on the Application mapping. A null
			// Application passes this check.
			if( this.Application != null && this.Application.Length > 50 )
				throw new LengthException( "Application", 50 );
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction( this, tran, ref nn_transaction, ref nn_state );
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction( this, tran, undo, ref nn_transaction, ref nn_state );
			// The helper runs first. Then the fields are rolled back to the originals or
			// snapshotted as new originals, depending on undo.
			if( undo )
				nn_undo();
			else
				nn_committed();
		}

		protected virtual void nn_undo()
		{
			_fld__Application = _org__Application;
			_fld__ID = _org__ID;
			_fld__Locked = _org__Locked;
		}

		protected virtual void nn_committed()
		{
			_org__Application = _fld__Application;
			_org__ID = _fld__ID;
			_org__Locked = _fld__Locked;
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey( index );
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey( keyType );
		}

		/// <summary>
		/// No foreign keys are defined, so every index or type lookup returns null unless a
		/// subclass overrides it.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			return null;
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			return null;
		}

		#endregion // IOdbClass Members
		#region PrimaryKey Class

		public class PrimaryKey : ObKey
		{
			private string f__Application;
			private System.Guid f__ID;

			public PrimaryKey(OdbDataProvider _provider, string p__Application, System.Guid p__ID) : base( _provider )
			{
				f__Application = p__Application;
				f__ID = p__ID;
			}

			/// <summary>
			/// The key's Keys() must return the application at index 0 and the GUID at index 1, the
			/// same order Keys() below produces. Otherwise the casts throw.
			/// </summary>
			public PrimaryKey(ObKey key) : base( key )
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (System.Guid)keys[1];
			}

			/// <summary>
			/// The key fields stay at their defaults, a null string and Guid.Empty.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base( _provider, _null )
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				// The argument is cast to PrimaryKey. Application is compared by string value and
				// ID by GUID value.
				return f__Application == ((PrimaryKey)key).f__Application && f__ID == ((PrimaryKey)key).f__ID;
			}

			protected override int KeysHash()
			{
				return AddHash( f__Application.GetHashCode(), f__ID.GetHashCode() );
			}

			public override object[] Keys()
			{
				// The order here, application then ID, is the order the ObKey constructor above
				// reads back.
				object[] keys = new object[2];
				keys[0] = f__Application;
				keys[1] = f__ID;
				return keys;
			}
		}

		#endregion // PrimaryKey Class
	}
}
