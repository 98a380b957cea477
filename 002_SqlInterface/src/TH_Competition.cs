/*
 * Maps each row of the dbo.TH_Competition table onto an object that LINQ to SQL can query, track
 * and write back. Each column has a private backing field, named in its Column attribute's
 * Storage, and a public property whose setter reports changes. A setter compares first, then
 * raises PropertyChanging, assigns the field and raises PropertyChanged. The change tracker relies
 * on that order to record the old value before it is overwritten. Every column sets
 * UpdateCheck.Never, so concurrency conflicts are detected through the rowversion column alone.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;


namespace SqlInterface {

	/// <summary>
	/// The Name gives the schema-qualified table; without it LINQ to SQL would use the class name.
	/// </summary>
	[Table(Name="dbo.TH_Competition")]
	public class TH_Competition : INotifyPropertyChanging, INotifyPropertyChanged {
		
		/// <summary>
		/// LINQ to SQL writes loaded column values straight into these fields through each Storage
		/// name, so materializing a row does not run the setters or raise change events.
		/// </summary>
		private int _CompetitionID;
		
		private string _Description;
		
		private string _Prize;
		
		private System.Nullable<decimal> _PrizeValue;
		
		private System.Nullable<short> _PrizeQuantity;
		
		private System.Nullable<short> _CountAvailable;
		
		private string _RadioProgram;
		
		private string _ResponsiblePerson;
		
		private System.Nullable<short> _CompetitionStatus;
		
		private string _Location;
		
		private System.Nullable<System.DateTime> _EventDate;
		
		private System.Nullable<byte> _StudioID;
		
		private System.Nullable<bool> _StudioWideActivated;
		
		private System.Nullable<int> _LayoutID;
		
		private System.Nullable<int> _FilterID;

		private System.Nullable<System.DateTime> _LastChange;

		private System.Nullable<bool> _AutoContingent;
		
		private System.Nullable<bool> _Event;

		private System.Nullable<byte> _PrizesPerWinner;

		/// <summary>
		/// Holds the row version, which the server changes on every update; it is compared on
		/// update and delete to detect that another writer changed the row.
		/// </summary>
		private System.Data.Linq.Binary _SSMA_TimeStamp;
		
		/// <summary>
		/// LINQ to SQL needs a parameterless constructor to create an instance for each row it
		/// reads. Every field starts at its default, so nullable columns are null and CompetitionID
		/// is 0 until an insert syncs it.
		/// </summary>
		public TH_Competition()
		{
		}

		/// <summary>
		/// The identity value comes from the database, so it is left out of INSERT statements and
		/// read back into _CompetitionID after the insert. As the primary key it is also what the
		/// DataContext uses to keep one object per row.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompetitionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int CompetitionID
		{
			get
			{
				return this._CompetitionID;
			}
			set
			{
				if ((this._CompetitionID != value))
				{
					// Raised before the assignment so a listening DataContext can capture the
					// entity's original values while they are still intact. If it came after the
					// assignment, the tracker would record the new value as the original and miss
					// the change.
					this.SendPropertyChanging();
					this._CompetitionID = value;
					// The string must match the property's own name, since bound listeners look
					// the property up by it.
					this.SendPropertyChanged("CompetitionID");
				}
			}
		}
		
		/// <summary>
		/// The 500-character limit exists only in the mapping; the setter accepts any string, and a
		/// longer value is first met by the database on submit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="NVarChar(500)", UpdateCheck=UpdateCheck.Never)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				if ((this._Description != value))
				{
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Prize", DbType="NVarChar(150)", UpdateCheck=UpdateCheck.Never)]
		public string Prize
		{
			get
			{
				return this._Prize;
			}
			set
			{
				if ((this._Prize != value))
				{
					this.SendPropertyChanging();
					this._Prize = value;
					this.SendPropertyChanged("Prize");
				}
			}
		}
		
		/// <summary>
		/// Money maps to decimal, so amounts keep exact decimal digits; the Money column itself
		/// keeps four places after the point.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrizeValue", DbType="Money", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<decimal> PrizeValue
		{
			get
			{
				return this._PrizeValue;
			}
			set
			{
				// Lifted comparison treats null against null as equal and null against a value as
				// unequal. Setting null over null, or 5 over 5, therefore raises no events and
				// leaves the entity unmodified.
				if ((this._PrizeValue != value))
				{
					this.SendPropertyChanging();
					this._PrizeValue = value;
					this.SendPropertyChanged("PrizeValue");
				}
			}
		}
		
		/// <summary>
		/// SmallInt maps to short, so the C# type already limits values to -32768 through 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrizeQuantity", DbType="SmallInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<short> PrizeQuantity
		{
			get
			{
				return this._PrizeQuantity;
			}
			set
			{
				if ((this._PrizeQuantity != value))
				{
					this.SendPropertyChanging();
					this._PrizeQuantity = value;
					this.SendPropertyChanged("PrizeQuantity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CountAvailable", DbType="SmallInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<short> CountAvailable
		{
			get
			{
				return this._CountAvailable;
			}
			set
			{
				if ((this._CountAvailable != value))
				{
					this.SendPropertyChanging();
					this._CountAvailable = value;
					this.SendPropertyChanged("CountAvailable");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RadioProgram", DbType="NVarChar(150)", UpdateCheck=UpdateCheck.Never)]
		public string RadioProgram
		{
			get
			{
				return this._RadioProgram;
			}
			set
			{
				if ((this._RadioProgram != value))
				{
					this.SendPropertyChanging();
					this._RadioProgram = value;
					this.SendPropertyChanged("RadioProgram");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResponsiblePerson", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string ResponsiblePerson
		{
			get
			{
				return this._ResponsiblePerson;
			}
			set
			{
				if ((this._ResponsiblePerson != value))
				{
					this.SendPropertyChanging();
					this._ResponsiblePerson = value;
					this.SendPropertyChanged("ResponsiblePerson");
				}
			}
		}

		[Column(Storage="_CompetitionStatus", DbType="SmallInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<short> CompetitionStatus
		{
			get
			{
				return this._CompetitionStatus;
			}
			set
			{
				if ((this._CompetitionStatus != value))
				{
					this.SendPropertyChanging();
					this._CompetitionStatus = value;
					this.SendPropertyChanged("CompetitionStatus");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Location", DbType="NVarChar(150)", UpdateCheck=UpdateCheck.Never)]
		public string Location
		{
			get
			{
				return this._Location;
			}
			set
			{
				if ((this._Location != value))
				{
					this.SendPropertyChanging();
					this._Location = value;
					this.SendPropertyChanged("Location");
				}
			}
		}
		
		/// <summary>
		/// DateTime2 covers the full DateTime range down to year 1, so even DateTime.MinValue can
		/// be stored, which the older datetime type would reject.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventDate", DbType="DateTime2", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> EventDate
		{
			get
			{
				return this._EventDate;
			}
			set
			{
				if ((this._EventDate != value))
				{
					this.SendPropertyChanging();
					this._EventDate = value;
					this.SendPropertyChanged("EventDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StudioID", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<byte> StudioID
		{
			get
			{
				return this._StudioID;
			}
			set
			{
				if ((this._StudioID != value))
				{
					this.SendPropertyChanging();
					this._StudioID = value;
					this.SendPropertyChanged("StudioID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StudioWideActivated", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> StudioWideActivated
		{
			get
			{
				return this._StudioWideActivated;
			}
			set
			{
				if ((this._StudioWideActivated != value))
				{
					this.SendPropertyChanging();
					this._StudioWideActivated = value;
					this.SendPropertyChanged("StudioWideActivated");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LayoutID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> LayoutID
		{
			get
			{
				return this._LayoutID;
			}
			set
			{
				if ((this._LayoutID != value))
				{
					this.SendPropertyChanging();
					this._LayoutID = value;
					this.SendPropertyChanged("LayoutID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FilterID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastChange", DbType="DateTime2", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> LastChange
		{
			get
			{
				return this._LastChange;
			}
			set
			{
				if ((this._LastChange != value))
				{
					this.SendPropertyChanging();
					this._LastChange = value;
					this.SendPropertyChanged("LastChange");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AutoContingent", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> AutoContingent
		{
			get
			{
				return this._AutoContingent;
			}
			set
			{
				if ((this._AutoContingent != value))
				{
					this.SendPropertyChanging();
					this._AutoContingent = value;
					this.SendPropertyChanged("AutoContingent");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Event", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Event
		{
			get
			{
				return this._Event;
			}
			set
			{
				if ((this._Event != value))
				{
					this.SendPropertyChanging();
					this._Event = value;
					this.SendPropertyChanged("Event");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrizesPerWinner", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<byte> PrizesPerWinner
		{
			get
			{
				return this._PrizesPerWinner;
			}
			set
			{
				if ((this._PrizesPerWinner != value))
				{
					this.SendPropertyChanging();
					this._PrizesPerWinner = value;
					this.SendPropertyChanged("PrizesPerWinner");
				}
			}
		}
		
		/// <summary>
		/// AutoSync.Always reloads the version after every insert and update. IsVersion makes it
		/// the value checked in the WHERE clause of updates and deletes, so a mismatch surfaces as
		/// a ChangeConflictException on SubmitChanges instead of a silent overwrite.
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

		/// <summary>
		/// A tracking DataContext subscribes here, which lets it defer copying original values
		/// until a property is about to change.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Checks for subscribers first, because invoking an event that has no handlers would throw
		/// a NullReferenceException.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				// The same static args object is passed for every property, so no allocation
				// happens per change, and handlers cannot tell from it which property is changing.
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Static field initializers run before the type is first used, so this is ready before any
		/// setter runs even though it is declared last.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
	}
}
#pragma warning restore 1591
