/*
 * Maps rows of dbo.TH_Competetion to objects for LINQ to SQL. Each setter changes its field only
 * when the value differs, raising PropertyChanging before the write and PropertyChanged after it.
 * All columns carry UpdateCheck.Never and SSMA_TimeStamp is the version column. Updates and
 * deletes therefore detect conflicts through the rowversion only, which is read back after every
 * insert and update.
 */
namespace SqlInterface
{
	using System.Data.Linq.Mapping;
	using System.Data.Linq;
	using System.ComponentModel;
	using System;

	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_Competetion")]
	public class TH_Competetion : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared argument object with an empty name serves every PropertyChanging event, so a
		/// change does not allocate new arguments.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _CompetitionID;
		private string _Description;
		private string _Prize;
		private System.Nullable<decimal> _PrizeValue;
		private System.Nullable<short> _PrizeQuantity;
		private System.Nullable<short> _CountAvailable;
		private string _RadioProgram;
		private string _ResponsiblePerson;
		private System.Nullable<bool> _Hide;
		private System.Data.Linq.Binary _SSMA_TimeStamp;
		public TH_Competetion()
		{
		}

		/// <summary>
		/// CompetitionID is the database-assigned identity key. It is copied into the field after
		/// the insert and reads 0 before that.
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
					this.SendPropertyChanging();
					this._CompetitionID = value;
					this.SendPropertyChanged("CompetitionID");
				}
			}
		}

		/// <summary>
		/// The column holds up to 255 characters. Longer text is not cut here, and it fails when
		/// the row is written.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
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
		/// Money maps to decimal, and the column keeps four decimal places. A finer fraction does
		/// not survive a save, while the field here still holds it.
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
				if ((this._PrizeValue != value))
				{
					this.SendPropertyChanging();
					this._PrizeValue = value;
					this.SendPropertyChanged("PrizeValue");
				}
			}
		}

		/// <summary>
		/// SmallInt maps to short, so values range from -32768 to 32767. Nothing here ties
		/// CountAvailable to PrizeQuantity, so either can be set to any value without regard to the
		/// other.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResponsiblePerson", DbType="NVarChar(150)", UpdateCheck=UpdateCheck.Never)]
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

		/// <summary>
		/// Hide is a nullable bit, so besides true and false it may be null. A test such as Hide ==
		/// true treats null the same as false.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Hide", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Hide
		{
			get
			{
				return this._Hide;
			}
			set
			{
				if ((this._Hide != value))
				{
					this.SendPropertyChanging();
					this._Hide = value;
					this.SendPropertyChanged("Hide");
				}
			}
		}

		/// <summary>
		/// The database sets a new rowversion on each write, and AutoSync.Always copies it back. If
		/// this value no longer matches the row, an update raises a change conflict rather than
		/// overwriting someone else's change.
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
		/// This runs before the field write so that the data context can keep the original values.
		/// It is virtual, so an override changes the notification for every property.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Raises PropertyChanged with the name the setter passed in. Each call allocates new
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
