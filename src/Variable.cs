/*
 * Maps one named string value to a row keyed by application and name, and carries the mapper's
 * object protocol for it. Each column is kept twice: a _fld__ field holds the current value and an
 * _org__ field holds the value as last loaded or committed. Loading fills both copies, saving
 * hands both over, Leave with undo copies the originals back into the current fields, and Create
 * or a successful Leave copies the current values into the originals. BeginCommit enforces the
 * 50-character limit of both key columns.
 */
using System;
using System.Data;
using Nolics.ORMapper.Base;

namespace Telerik.Versioning.Data
{
	[DataSource()]
	[NObject(TableName="sf_VrsVariables")]
	public class Variable : IOdbClass, IOdbView, System.ComponentModel.INotifyPropertyChanged
	{
		#region Constructor

		public Variable()
		{
			OdbClassHelper.ContructClass( this );
		}

		#endregion // Constructor
		
		#region NIMPL_INTERFACE

		/// <summary>
		/// The mapper helpers assign these through ref parameters (EndLoadClass, CreateClass,
		/// AttachProvider, JoinTransaction, LeaveTransaction); the explicit interface properties
		/// below only read them.
		/// </summary>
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
		private string _org__Application;

		/// <summary>
		/// First part of the composite key, at the default Ordinal 0; its setter goes through
		/// CheckCPAssign, the key variant, while Value uses CheckAssign.
		/// </summary>
		[StringValue( Length = 50 )]
		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		public virtual string Application
		{
			set
			{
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
		#region Field Name

		private string _fld__Name;
		private string _org__Name;

		/// <summary>
		/// Second key part at Ordinal 1, so the key order is Application then Name, the same order
		/// PrimaryKey keeps.
		/// </summary>
		[StringValue( Length = 50 )]
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=1)]
		public virtual string Name
		{
			set
			{
				OdbClassHelper.CheckCPAssign( this, "Name", _fld__Name, value );
				_fld__Name = value;
				FirePropertyChanged( "Name" );
			}
			get
			{
				return _fld__Name;
			}
		}
		#endregion // Field Name
		#region Field Value

		private string _fld__Value;
		private string _org__Value;

		/// <summary>
		/// No Length is given, and nn_verifyData does not check this column.
		/// </summary>
		[StringValue()]
		public virtual string Value
		{
			set
			{
				OdbClassHelper.CheckAssign( this, "Value", _fld__Value, value );
				_fld__Value = value;
				FirePropertyChanged( "Value" );
			}
			get
			{
				return _fld__Value;
			}
		}
		#endregion // Field Value
		#region IOdbClass Members

		#region PropertyChanged + FirePropertyChanged

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Each setter calls this after assigning the field, so handlers read the new value.
		/// </summary>
		public virtual void FirePropertyChanged( string propertyName )
		{
			OdbClassHelper.PropertyChanged( this.PropertyChanged, this, propertyName );
		}

		#endregion // PropertyChanged + FirePropertyChanged

		/// <summary>
		/// If either part is null the result is the null key built from DBNull, not a two-part key
		/// holding a null; Application "/" with Name unset gives the null key.
		/// </summary>
		ObKey IOdbClass.GetPrimaryKey()
		{
			if( _fld__Application == null || _fld__Name == null )
				return new PrimaryKey( nn_provider, DBNull.Value );
			return new PrimaryKey( nn_provider, _fld__Application, _fld__Name );
		}

		/// <summary>
		/// BeginLoadClass runs first, then the field copy, then EndLoadClass, which sets state,
		/// transaction, provider and cache through ref and supplies the returned view.
		/// </summary>
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass( this, serInfo );
			nn_LoadDSData( serInfo );
			return OdbClassHelper.EndLoadClass( this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache );
		}

		/// <summary>
		/// Reads each column twice, with original false and true, to fill the current and original
		/// copies; the string casts throw if a column yields a non-null value that is not a string.
		/// </summary>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			_fld__Application = (string)serInfo.GetValue("Application", false);
			_org__Application = (string)serInfo.GetValue("Application", true);
			_fld__Name = (string)serInfo.GetValue("Name", false);
			_org__Name = (string)serInfo.GetValue("Name", true);
			_fld__Value = (string)serInfo.GetValue("Value", false);
			_org__Value = (string)serInfo.GetValue("Value", true);
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData( loader );
		}

		/// <summary>
		/// Hook run after a group load; this class has no links, so it is empty.
		/// </summary>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass( this, serInfo );
			nn_SaveDSData( serInfo );
		}

		/// <summary>
		/// Passes each column's current and original value together with its type, String for all
		/// three.
		/// </summary>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(System.String) );
			serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(System.String) );
			serInfo.SetValue("Value", this, _fld__Value, _org__Value, typeof(System.String) );
		}

		/// <summary>
		/// Makes the current values the originals before the helper call, so a later undo returns
		/// to the values the object was created with.
		/// </summary>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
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

		/// <summary>
		/// The nn_DeleteObject hook runs before the helper changes the state.
		/// </summary>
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

		/// <summary>
		/// Checks only the two key columns; null passes, and a 51-character Name throws
		/// LengthException with "Name" and 50.
		/// </summary>
		protected virtual void nn_verifyData()
		{
			if( this.Application != null && this.Application.Length > 50 )
				throw new LengthException( "Application", 50 );
			if( this.Name != null && this.Name.Length > 50 )
				throw new LengthException( "Name", 50 );
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction( this, tran, ref nn_transaction, ref nn_state );
		}

		/// <summary>
		/// The helper clears the transaction and updates the state first; then undo restores the
		/// current fields from the originals, while a commit makes the current values the new
		/// originals.
		/// </summary>
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction( this, tran, undo, ref nn_transaction, ref nn_state );
			if( undo )
				nn_undo();
			else
				nn_committed();
		}

		protected virtual void nn_undo()
		{
			_fld__Application = _org__Application;
			_fld__Name = _org__Name;
			_fld__Value = _org__Value;
		}

		protected virtual void nn_committed()
		{
			_org__Application = _fld__Application;
			_org__Name = _fld__Name;
			_org__Value = _fld__Value;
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
		/// This class has no links, so both foreign-key lookups return null.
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

		/// <summary>
		/// Two-part key in the order Application, Name; Keys returns them in that order and the
		/// copy constructor reads them back by the same indexes.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private string f__Application;
			private string f__Name;

			public PrimaryKey(OdbDataProvider _provider, string p__Application, string p__Name) : base( _provider )
			{
				f__Application = p__Application;
				f__Name = p__Name;
			}

			/// <summary>
			/// Expects key.Keys() to hold at least two strings; any other shape throws on the index
			/// or the cast.
			/// </summary>
			public PrimaryKey(ObKey key) : base( key )
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__Name = (string)keys[1];
			}

			/// <summary>
			/// Builds the null key, leaving both parts null.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base( _provider, _null )
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return f__Application == ((PrimaryKey)key).f__Application && f__Name == ((PrimaryKey)key).f__Name;
			}

			/// <summary>
			/// Combines the two hashes through AddHash; both parts must be non-null here.
			/// </summary>
			protected override int KeysHash()
			{
				return AddHash( f__Application.GetHashCode(), f__Name.GetHashCode() );
			}

			public override object[] Keys()
			{
				object[] keys = new object[2];
				keys[0] = f__Application;
				keys[1] = f__Name;
				return keys;
			}
		}

		#endregion // PrimaryKey Class
	}
}
