/*
 * Maps rows of dbo.TH_CallerFlags to objects for LINQ to SQL. Each setter follows the same
 * pattern: compare, raise PropertyChanging, write the field, raise PropertyChanged. Every column
 * is marked UpdateCheck.Never and SSMA_TimeStamp is the version column, so conflict detection on
 * update and delete rests on that rowversion alone.
 */
namespace SqlInterface
{
	using System.Data.Linq.Mapping;
	using System.Data.Linq;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// The class name is singular, while the mapped table is dbo.TH_CallerFlags. Queries name the
	/// class, and the generated SQL names the table.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_CallerFlags")]
	public class TH_CallerFlag : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _FlagID;
		private System.Nullable<int> _CallerID;
		private System.Nullable<bool> _Marker1;
		private System.Nullable<bool> _Marker2;
		private System.Nullable<short> _MarkerState;
		private System.Data.Linq.Binary _SSMA_TimeStamp;
		public TH_CallerFlag()
		{
		}

		/// <summary>
		/// FlagID is the identity key. AutoSync.OnInsert copies it into the field after
		/// SubmitChanges inserts the row, and until then it stays 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlagID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int FlagID
		{
			get
			{
				return this._FlagID;
			}
			set
			{
				if ((this._FlagID != value))
				{
					this.SendPropertyChanging();
					this._FlagID = value;
					this.SendPropertyChanged("FlagID");
				}
			}
		}

		/// <summary>
		/// CallerID is a plain nullable integer with no association declared here, so any integer
		/// or null is accepted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallerID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> CallerID
		{
			get
			{
				return this._CallerID;
			}
			set
			{
				if ((this._CallerID != value))
				{
					this.SendPropertyChanging();
					this._CallerID = value;
					this.SendPropertyChanged("CallerID");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Marker1", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Marker1
		{
			get
			{
				return this._Marker1;
			}
			set
			{
				if ((this._Marker1 != value))
				{
					this.SendPropertyChanging();
					this._Marker1 = value;
					this.SendPropertyChanged("Marker1");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Marker2", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Marker2
		{
			get
			{
				return this._Marker2;
			}
			set
			{
				if ((this._Marker2 != value))
				{
					this.SendPropertyChanging();
					this._Marker2 = value;
					this.SendPropertyChanged("Marker2");
				}
			}
		}

		/// <summary>
		/// SmallInt maps to short, so values range from -32768 to 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MarkerState", DbType="SmallInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<short> MarkerState
		{
			get
			{
				return this._MarkerState;
			}
			set
			{
				if ((this._MarkerState != value))
				{
					this.SendPropertyChanging();
					this._MarkerState = value;
					this.SendPropertyChanged("MarkerState");
				}
			}
		}

		/// <summary>
		/// The database writes a new rowversion on every insert and update, and AutoSync.Always
		/// reads it back each time. If the stored rowversion no longer matches this value, an
		/// update raises a change conflict instead of overwriting the row.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SSMA_TimeStamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary SSMA_TimeStamp
		{
			get
			{
				return this._SSMA_TimeStamp;
			}
			set
			{
				if ((this._SSMA_TimeStamp != value))
				{
					this.SendPropertyChanging();
					this._SSMA_TimeStamp = value;
					this.SendPropertyChanged("SSMA_TimeStamp");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// This must run before a field changes, so that the data context can copy the original
		/// values first.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Raised after the write, carrying the property name. Each call allocates new event
		/// arguments.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
