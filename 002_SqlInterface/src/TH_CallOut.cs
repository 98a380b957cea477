#pragma warning disable 1591

namespace SqlInterface
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_CallOut")]
	public partial class TH_CallOut : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging
		/// notification. Listeners learn only that this object is about to change, not which
		/// property, and no arguments object is allocated per assignment.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Identity primary key filled in by the database; AutoSync.OnInsert reads it back after an
		/// insert, so a new object holds 0 until then.
		/// </summary>
		private int _CallOutID;
		
		private int _CallerID;
		
		/// <summary>
		/// Nullable so a NULL in the SmallInt column can round-trip; non-null values span -32768 to
		/// 32767.
		/// </summary>
		private System.Nullable<short> _Position;
		
		private System.Nullable<short> _DisplayPosition;
		
		private string _PartnerName;
		
		private string _Comment;
		
		private System.Nullable<System.DateTime> _Time;
		
		private string _FourWire;
		
		private System.Nullable<byte> _Hybrid;
		
		private System.Nullable<byte> _AudioLine;
		
		private System.Nullable<byte> _Feedback;
		
		private System.Nullable<byte> _SystemIndex;
		
		#region Extensibility Method Definitions
		/// <summary>
		/// C# drops calls to partial methods that have no implementing body, so each hook costs
		/// nothing unless some declaration of the class implements it.
		/// </summary>
		partial void OnCreated();
		partial void OnCallOutIDChanging(int value);
		partial void OnCallOutIDChanged();
		partial void OnCallerIDChanging(int value);
		partial void OnCallerIDChanged();
		partial void OnPositionChanging(System.Nullable<short> value);
		partial void OnPositionChanged();
		partial void OnDisplayPositionChanging(System.Nullable<short> value);
		partial void OnDisplayPositionChanged();
		partial void OnPartnerNameChanging(string value);
		partial void OnPartnerNameChanged();
		partial void OnCommentChanging(string value);
		partial void OnCommentChanged();
		partial void OnTimeChanging(System.Nullable<System.DateTime> value);
		partial void OnTimeChanged();
		partial void OnFourWireChanging(string value);
		partial void OnFourWireChanged();
		partial void OnHybridChanging(System.Nullable<byte> value);
		partial void OnHybridChanged();
		partial void OnAudioLineChanging(System.Nullable<byte> value);
		partial void OnAudioLineChanged();
		partial void OnFeedbackChanging(System.Nullable<byte> value);
		partial void OnFeedbackChanged();
		partial void OnSystemIndexChanging(System.Nullable<byte> value);
		partial void OnSystemIndexChanged();
		#endregion
		
		public TH_CallOut()
		{
			// Runs after the field initializers, so an OnCreated body sees every column at its
			// default: zero for the two ints, null for strings and nullables.
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallOutID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int CallOutID
		{
			get
			{
				return this._CallOutID;
			}
			set
			{
				// The guard means assigning the current value raises no events and calls no hooks;
				// setting CallOutID from 7 to 7 does nothing, while 7 to 8 runs all five steps.
				if ((this._CallOutID != value))
				{
					// The Changing hook runs before PropertyChanging and before the write, so it
					// can compare the old field value with the incoming argument.
					this.OnCallOutIDChanging(value);
					this.SendPropertyChanging();
					this._CallOutID = value;
					this.SendPropertyChanged("CallOutID");
					this.OnCallOutIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallerID", DbType="Int NOT NULL")]
		public int CallerID
		{
			get
			{
				return this._CallerID;
			}
			set
			{
				if ((this._CallerID != value))
				{
					this.OnCallerIDChanging(value);
					this.SendPropertyChanging();
					this._CallerID = value;
					this.SendPropertyChanged("CallerID");
					this.OnCallerIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Position", DbType="SmallInt")]
		public System.Nullable<short> Position
		{
			get
			{
				return this._Position;
			}
			set
			{
				// Lifted comparison on short?: null against null counts as equal and is skipped,
				// null against 3 differs, so clearing a value to null raises events like any other
				// change.
				if ((this._Position != value))
				{
					this.OnPositionChanging(value);
					this.SendPropertyChanging();
					this._Position = value;
					this.SendPropertyChanged("Position");
					this.OnPositionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DisplayPosition", DbType="SmallInt")]
		public System.Nullable<short> DisplayPosition
		{
			get
			{
				return this._DisplayPosition;
			}
			set
			{
				if ((this._DisplayPosition != value))
				{
					this.OnDisplayPositionChanging(value);
					this.SendPropertyChanging();
					this._DisplayPosition = value;
					this.SendPropertyChanged("DisplayPosition");
					this.OnDisplayPositionChanged();
				}
			}
		}
		
		/// <summary>
		/// The setter accepts a string of any length; the 100-character limit is only declared on
		/// the column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PartnerName", DbType="NVarChar(100)")]
		public string PartnerName
		{
			get
			{
				return this._PartnerName;
			}
			set
			{
				// String inequality compares contents, so assigning an equal but distinct string
				// instance raises nothing.
				if ((this._PartnerName != value))
				{
					this.OnPartnerNameChanging(value);
					this.SendPropertyChanging();
					this._PartnerName = value;
					this.SendPropertyChanged("PartnerName");
					this.OnPartnerNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Comment", DbType="NVarChar(150)")]
		public string Comment
		{
			get
			{
				return this._Comment;
			}
			set
			{
				if ((this._Comment != value))
				{
					this.OnCommentChanging(value);
					this.SendPropertyChanging();
					this._Comment = value;
					this.SendPropertyChanged("Comment");
					this.OnCommentChanged();
				}
			}
		}
		
		/// <summary>
		/// DateTime2 spans the full range of .NET DateTime, so any non-null value set here fits the
		/// column type.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Time", DbType="DateTime2")]
		public System.Nullable<System.DateTime> Time
		{
			get
			{
				return this._Time;
			}
			set
			{
				if ((this._Time != value))
				{
					this.OnTimeChanging(value);
					this.SendPropertyChanging();
					this._Time = value;
					this.SendPropertyChanged("Time");
					this.OnTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FourWire", DbType="NVarChar(30)")]
		public string FourWire
		{
			get
			{
				return this._FourWire;
			}
			set
			{
				if ((this._FourWire != value))
				{
					this.OnFourWireChanging(value);
					this.SendPropertyChanging();
					this._FourWire = value;
					this.SendPropertyChanged("FourWire");
					this.OnFourWireChanged();
				}
			}
		}
		
		/// <summary>
		/// Hybrid, AudioLine, Feedback and SystemIndex all map TinyInt to byte?, so non-null values
		/// lie between 0 and 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Hybrid", DbType="TinyInt")]
		public System.Nullable<byte> Hybrid
		{
			get
			{
				return this._Hybrid;
			}
			set
			{
				if ((this._Hybrid != value))
				{
					this.OnHybridChanging(value);
					this.SendPropertyChanging();
					this._Hybrid = value;
					this.SendPropertyChanged("Hybrid");
					this.OnHybridChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AudioLine", DbType="TinyInt")]
		public System.Nullable<byte> AudioLine
		{
			get
			{
				return this._AudioLine;
			}
			set
			{
				if ((this._AudioLine != value))
				{
					this.OnAudioLineChanging(value);
					this.SendPropertyChanging();
					this._AudioLine = value;
					this.SendPropertyChanged("AudioLine");
					this.OnAudioLineChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Feedback", DbType="TinyInt")]
		public System.Nullable<byte> Feedback
		{
			get
			{
				return this._Feedback;
			}
			set
			{
				if ((this._Feedback != value))
				{
					this.OnFeedbackChanging(value);
					this.SendPropertyChanging();
					this._Feedback = value;
					this.SendPropertyChanged("Feedback");
					this.OnFeedbackChanged();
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
					this.OnSystemIndexChanging(value);
					this.SendPropertyChanging();
					this._SystemIndex = value;
					this.SendPropertyChanged("SystemIndex");
					this.OnSystemIndexChanged();
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Called from every setter before the field is written; with no subscriber it does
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
		/// Unlike the changing notification, this builds a new arguments object carrying the
		/// property name, so listeners can tell which column changed.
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
