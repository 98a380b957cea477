/*
 * Maps one row of the dbo.TH_CallHistory table to an object for LINQ to SQL. When a row is loaded,
 * the data context fills the private fields directly through each column's Storage name. Changes
 * made in code go through the public setters. Each setter compares the new value with the stored
 * one, and only when they differ does it raise PropertyChanging, write the field and raise
 * PropertyChanged with the property name. The changing event must come before the write, because
 * the data context uses it to copy the original values that it later compares on update.
 */
namespace SqlInterface
{
	using System.Data.Linq.Mapping;
	using System.Data.Linq;
	using System.ComponentModel;
	using System;

	
	/// <summary>
	/// The Table name binds the class to dbo.TH_CallHistory. There is no version column, so an
	/// update's WHERE clause checks the loaded value of every column that keeps the default update
	/// check.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_CallHistory")]
	public class TH_CallHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared argument object with an empty property name serves every PropertyChanging
		/// event, so a change does not allocate new arguments. A listener cannot learn from it
		/// which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// LINQ to SQL reads and writes these fields directly through each column's Storage name,
		/// so loading a row raises no change events.
		/// </summary>
		private int _CallID;
		private System.Nullable<int> _PhoneNumberID;
		private System.Nullable<System.DateTime> _CallStart;
		private System.Nullable<System.DateTime> _CallEnd;
		private System.Nullable<byte> _CallState;
		private System.Nullable<int> _CallerID;
		private string _PhoneNumber;
		private System.Nullable<int> _LineBit;
		private System.Nullable<byte> _SystemIndex;
		private System.Nullable<short> _Cause;
		private string _LineType;
		private System.Nullable<int> _ConnectionType;
		private string _DisplayName;
		private string _CodecParameter;
		private System.Nullable<bool> _DataPrivacy;
		private System.Nullable<int> _FilterID;
		public TH_CallHistory()
		{
		}

		/// <summary>
		/// CallID is the identity key, and the database assigns it. AutoSync.OnInsert copies it
		/// into _CallID after SubmitChanges inserts the row, so on a new object it reads 0 until
		/// then.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int CallID
		{
			get
			{
				return this._CallID;
			}
			set
			{
				if ((this._CallID != value))
				{
					this.SendPropertyChanging();
					this._CallID = value;
					this.SendPropertyChanged("CallID");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PhoneNumberID", DbType="Int")]
		public System.Nullable<int> PhoneNumberID
		{
			get
			{
				return this._PhoneNumberID;
			}
			set
			{
				// This is a lifted nullable comparison: null against null counts as equal and
				// raises nothing, while null to 5 or 5 to null counts as a change.
				if ((this._PhoneNumberID != value))
				{
					this.SendPropertyChanging();
					this._PhoneNumberID = value;
					this.SendPropertyChanged("PhoneNumberID");
				}
			}
		}

		/// <summary>
		/// A DateTime2(0) column keeps no fraction of a second. The field here keeps whatever was
		/// set, because no AutoSync reads the stored value back.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallStart", DbType="DateTime2(0)")]
		public System.Nullable<System.DateTime> CallStart
		{
			get
			{
				return this._CallStart;
			}
			set
			{
				if ((this._CallStart != value))
				{
					this.SendPropertyChanging();
					this._CallStart = value;
					this.SendPropertyChanged("CallStart");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallEnd", DbType="DateTime2(0)")]
		public System.Nullable<System.DateTime> CallEnd
		{
			get
			{
				return this._CallEnd;
			}
			set
			{
				if ((this._CallEnd != value))
				{
					this.SendPropertyChanging();
					this._CallEnd = value;
					this.SendPropertyChanged("CallEnd");
				}
			}
		}

		/// <summary>
		/// TinyInt maps to byte, so a set value ranges from 0 to 255, and null stands for an empty
		/// column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallState", DbType="TinyInt")]
		public System.Nullable<byte> CallState
		{
			get
			{
				return this._CallState;
			}
			set
			{
				if ((this._CallState != value))
				{
					this.SendPropertyChanging();
					this._CallState = value;
					this.SendPropertyChanged("CallState");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallerID", DbType="Int")]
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

		/// <summary>
		/// NVarChar(175) limits the text to 175 characters. The setter does not check the length,
		/// so longer text only fails when the row is written.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PhoneNumber", DbType="NVarChar(175)")]
		public string PhoneNumber
		{
			get
			{
				return this._PhoneNumber;
			}
			set
			{
				if ((this._PhoneNumber != value))
				{
					this.SendPropertyChanging();
					this._PhoneNumber = value;
					this.SendPropertyChanged("PhoneNumber");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LineBit", DbType="Int")]
		public System.Nullable<int> LineBit
		{
			get
			{
				return this._LineBit;
			}
			set
			{
				if ((this._LineBit != value))
				{
					this.SendPropertyChanging();
					this._LineBit = value;
					this.SendPropertyChanged("LineBit");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SystemIndex", DbType="TinyInt")]
		public System.Nullable<byte> SystemIndex
		{
			get
			{
				return this._SystemIndex;
			}
			set
			{
				if ((this._SystemIndex != value))
				{
					this.SendPropertyChanging();
					this._SystemIndex = value;
					this.SendPropertyChanged("SystemIndex");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Cause", DbType="SmallInt")]
		public System.Nullable<short> Cause
		{
			get
			{
				return this._Cause;
			}
			set
			{
				if ((this._Cause != value))
				{
					this.SendPropertyChanging();
					this._Cause = value;
					this.SendPropertyChanged("Cause");
				}
			}
		}

		/// <summary>
		/// NVarChar(1) holds a single character. It is kept as a string so that it can also be
		/// null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LineType", DbType="NVarChar(1)")]
		public string LineType
		{
			get
			{
				return this._LineType;
			}
			set
			{
				if ((this._LineType != value))
				{
					this.SendPropertyChanging();
					this._LineType = value;
					this.SendPropertyChanged("LineType");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ConnectionType", DbType="Int")]
		public System.Nullable<int> ConnectionType
		{
			get
			{
				return this._ConnectionType;
			}
			set
			{
				if ((this._ConnectionType != value))
				{
					this.SendPropertyChanging();
					this._ConnectionType = value;
					this.SendPropertyChanged("ConnectionType");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DisplayName", DbType="NVarChar(50)")]
		public string DisplayName
		{
			get
			{
				return this._DisplayName;
			}
			set
			{
				if ((this._DisplayName != value))
				{
					this.SendPropertyChanging();
					this._DisplayName = value;
					this.SendPropertyChanged("DisplayName");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CodecParameter", DbType="NVarChar(50)")]
		public string CodecParameter
		{
			get
			{
				return this._CodecParameter;
			}
			set
			{
				if ((this._CodecParameter != value))
				{
					this.SendPropertyChanging();
					this._CodecParameter = value;
					this.SendPropertyChanged("CodecParameter");
				}
			}
		}

		/// <summary>
		/// UpdateCheck.Never leaves DataPrivacy out of the conflict check. Unlike the other
		/// columns, a change that someone else made to this column alone does not make an update
		/// fail.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DataPrivacy", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> DataPrivacy
		{
			get
			{
				return this._DataPrivacy;
			}
			set
			{
				if ((this._DataPrivacy != value))
				{
					this.SendPropertyChanging();
					this._DataPrivacy = value;
					this.SendPropertyChanged("DataPrivacy");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FilterID", DbType="Int")]
		public System.Nullable<int> FilterID
		{
			get
			{
				return this._FilterID;
			}
			set
			{
				if ((this._FilterID != value))
				{
					this.SendPropertyChanging();
					this._FilterID = value;
					this.SendPropertyChanged("FilterID");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Every setter calls this before its field changes, because the data context relies on the
		/// call to record the original values first. The method is virtual, so an override here
		/// affects every property.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Called after the write, with the name passed as a string literal by the setter. If that
		/// name no longer matched the property, bound listeners would refresh the wrong member.
		/// Each call allocates new arguments, unlike the changing event.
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
