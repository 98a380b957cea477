/*
 * Maps one row of the dbo.TH_Layouts table onto an object with thirteen column properties: an
 * identity key, a layout number, and per-field display settings for name, caption, visibility,
 * type, font, position, size and tab order. Each setter follows the same guarded sequence as
 * TH_CallOut: compare, Changing hook, PropertyChanging, write, PropertyChanged with the name,
 * Changed hook. Nothing happens on an assignment that leaves the value equal. The protected Send
 * methods raise both events, and the partial hooks let another declaration react to creation or to
 * any single property change.
 */
#pragma warning disable 1591

namespace SqlInterface
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_Layouts")]
	public partial class TH_Layouts : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared for every PropertyChanging notification; its empty property name tells listeners
		/// only that this object is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Identity primary key set by the database on insert and read back then; a new object
		/// holds 0 until it is inserted.
		/// </summary>
		private int _ID;
		
		/// <summary>
		/// Only ID carries key or generation flags in the mapping, so this value is written as set
		/// and is not read back after insert.
		/// </summary>
		private int _LayoutID;
		
		private string _FieldName;
		
		private string _FieldCaption;
		
		/// <summary>
		/// Three states are possible: true, false, or null when the Bit column holds NULL.
		/// </summary>
		private System.Nullable<bool> _FieldVisible;
		
		private System.Nullable<byte> _FieldType;
		
		private System.Nullable<byte> _FieldFontSize;
		
		/// <summary>
		/// Top, left, width and height are nullable ints, so any of them can be absent
		/// independently of the others.
		/// </summary>
		private System.Nullable<int> _FieldTop;
		
		private System.Nullable<int> _FieldLeft;
		
		private System.Nullable<int> _FieldWidth;
		
		private System.Nullable<int> _FieldHeight;
		
		private System.Nullable<short> _FieldTabIndex;
		
		private string _FieldFontName;
		
		#region Extensibility Method Definitions
		/// <summary>
		/// Hooks with no implementing body are dropped by C# along with every call to them, so
		/// unimplemented ones cost nothing.
		/// </summary>
		partial void OnCreated();
		partial void OnIDChanging(int value);
		partial void OnIDChanged();
		partial void OnLayoutIDChanging(int value);
		partial void OnLayoutIDChanged();
		partial void OnFieldNameChanging(string value);
		partial void OnFieldNameChanged();
		partial void OnFieldCaptionChanging(string value);
		partial void OnFieldCaptionChanged();
		partial void OnFieldVisibleChanging(System.Nullable<bool> value);
		partial void OnFieldVisibleChanged();
		partial void OnFieldTypeChanging(System.Nullable<byte> value);
		partial void OnFieldTypeChanged();
		partial void OnFieldFontSizeChanging(System.Nullable<byte> value);
		partial void OnFieldFontSizeChanged();
		partial void OnFieldTopChanging(System.Nullable<int> value);
		partial void OnFieldTopChanged();
		partial void OnFieldLeftChanging(System.Nullable<int> value);
		partial void OnFieldLeftChanged();
		partial void OnFieldWidthChanging(System.Nullable<int> value);
		partial void OnFieldWidthChanged();
		partial void OnFieldHeightChanging(System.Nullable<int> value);
		partial void OnFieldHeightChanged();
		partial void OnFieldTabIndexChanging(System.Nullable<short> value);
		partial void OnFieldTabIndexChanged();
		partial void OnFieldFontNameChanging(string value);
		partial void OnFieldFontNameChanged();
		#endregion
		
		public TH_Layouts()
		{
			// Field initializers have already run, so an OnCreated body sees zero for ID and
			// LayoutID and null for every other column.
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// Setting ID from 5 to 5 skips everything; from 5 to 6 runs both hooks and both
				// events in order.
				if ((this._ID != value))
				{
					// Runs before the write, so the hook sees the old value in the field and the
					// new one in its argument.
					this.OnIDChanging(value);
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		
		/// <summary>
		/// Non-nullable int, so an object created in code starts at 0 here until assigned.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LayoutID", DbType="Int")]
		public int LayoutID
		{
			get
			{
				return this._LayoutID;
			}
			set
			{
				if ((this._LayoutID != value))
				{
					this.OnLayoutIDChanging(value);
					this.SendPropertyChanging();
					this._LayoutID = value;
					this.SendPropertyChanged("LayoutID");
					this.OnLayoutIDChanged();
				}
			}
		}
		
		/// <summary>
		/// Longest text column in this mapping; the setter enforces no length, the 255 limit is
		/// declared only on the column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldName", DbType="NVarChar(255)")]
		public string FieldName
		{
			get
			{
				return this._FieldName;
			}
			set
			{
				if ((this._FieldName != value))
				{
					this.OnFieldNameChanging(value);
					this.SendPropertyChanging();
					this._FieldName = value;
					this.SendPropertyChanged("FieldName");
					this.OnFieldNameChanged();
				}
			}
		}
		
		/// <summary>
		/// The 75-character limit is declared on the column, not checked by the setter.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldCaption", DbType="NVarChar(75)")]
		public string FieldCaption
		{
			get
			{
				return this._FieldCaption;
			}
			set
			{
				if ((this._FieldCaption != value))
				{
					this.OnFieldCaptionChanging(value);
					this.SendPropertyChanging();
					this._FieldCaption = value;
					this.SendPropertyChanged("FieldCaption");
					this.OnFieldCaptionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldVisible", DbType="Bit")]
		public System.Nullable<bool> FieldVisible
		{
			get
			{
				return this._FieldVisible;
			}
			set
			{
				// Lifted comparison on bool?: null to false counts as a change and raises events,
				// null to null does not.
				if ((this._FieldVisible != value))
				{
					this.OnFieldVisibleChanging(value);
					this.SendPropertyChanging();
					this._FieldVisible = value;
					this.SendPropertyChanged("FieldVisible");
					this.OnFieldVisibleChanged();
				}
			}
		}
		
		/// <summary>
		/// Stored as TinyInt, so non-null values lie between 0 and 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldType", DbType="TinyInt")]
		public System.Nullable<byte> FieldType
		{
			get
			{
				return this._FieldType;
			}
			set
			{
				if ((this._FieldType != value))
				{
					this.OnFieldTypeChanging(value);
					this.SendPropertyChanging();
					this._FieldType = value;
					this.SendPropertyChanged("FieldType");
					this.OnFieldTypeChanged();
				}
			}
		}
		
		/// <summary>
		/// Also TinyInt, so a non-null font size is limited to 0 through 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldFontSize", DbType="TinyInt")]
		public System.Nullable<byte> FieldFontSize
		{
			get
			{
				return this._FieldFontSize;
			}
			set
			{
				if ((this._FieldFontSize != value))
				{
					this.OnFieldFontSizeChanging(value);
					this.SendPropertyChanging();
					this._FieldFontSize = value;
					this.SendPropertyChanged("FieldFontSize");
					this.OnFieldFontSizeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldTop", DbType="Int")]
		public System.Nullable<int> FieldTop
		{
			get
			{
				return this._FieldTop;
			}
			set
			{
				if ((this._FieldTop != value))
				{
					this.OnFieldTopChanging(value);
					this.SendPropertyChanging();
					this._FieldTop = value;
					this.SendPropertyChanged("FieldTop");
					this.OnFieldTopChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldLeft", DbType="Int")]
		public System.Nullable<int> FieldLeft
		{
			get
			{
				return this._FieldLeft;
			}
			set
			{
				if ((this._FieldLeft != value))
				{
					this.OnFieldLeftChanging(value);
					this.SendPropertyChanging();
					this._FieldLeft = value;
					this.SendPropertyChanged("FieldLeft");
					this.OnFieldLeftChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldWidth", DbType="Int")]
		public System.Nullable<int> FieldWidth
		{
			get
			{
				return this._FieldWidth;
			}
			set
			{
				if ((this._FieldWidth != value))
				{
					this.OnFieldWidthChanging(value);
					this.SendPropertyChanging();
					this._FieldWidth = value;
					this.SendPropertyChanged("FieldWidth");
					this.OnFieldWidthChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldHeight", DbType="Int")]
		public System.Nullable<int> FieldHeight
		{
			get
			{
				return this._FieldHeight;
			}
			set
			{
				if ((this._FieldHeight != value))
				{
					this.OnFieldHeightChanging(value);
					this.SendPropertyChanging();
					this._FieldHeight = value;
					this.SendPropertyChanged("FieldHeight");
					this.OnFieldHeightChanged();
				}
			}
		}
		
		/// <summary>
		/// SmallInt, so a non-null tab index spans -32768 to 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldTabIndex", DbType="SmallInt")]
		public System.Nullable<short> FieldTabIndex
		{
			get
			{
				return this._FieldTabIndex;
			}
			set
			{
				if ((this._FieldTabIndex != value))
				{
					this.OnFieldTabIndexChanging(value);
					this.SendPropertyChanging();
					this._FieldTabIndex = value;
					this.SendPropertyChanged("FieldTabIndex");
					this.OnFieldTabIndexChanged();
				}
			}
		}
		
		/// <summary>
		/// The font name limit of 50 characters is declared on the column only.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldFontName", DbType="NVarChar(50)")]
		public string FieldFontName
		{
			get
			{
				return this._FieldFontName;
			}
			set
			{
				if ((this._FieldFontName != value))
				{
					this.OnFieldFontNameChanging(value);
					this.SendPropertyChanging();
					this._FieldFontName = value;
					this.SendPropertyChanged("FieldFontName");
					this.OnFieldFontNameChanged();
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Called from every setter just before the field is written; without subscribers it does
		/// nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Called after the write with the property's name, so subscribers can read the new value
		/// from the property named in the arguments.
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
#pragma warning restore 1591
