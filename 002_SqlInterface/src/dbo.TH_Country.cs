/*
 * Maps rows of dbo.TH_Country to objects for LINQ to SQL: an identity key, a country name, a
 * required code and a short form. The setters notify listeners before and after each real change.
 */
namespace SqlInterface
{
	using System.Data.Linq.Mapping;
	using System.Data.Linq;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_Country")]
	public class TH_Country : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _CountryCodeID;
		private string _Country;
		private string _CountryCode;
		private string _CountryShort;
		public TH_Country()
		{
		}

		/// <summary>
		/// Despite its name, CountryCodeID is the identity primary key, not the code text. It reads
		/// 0 until the insert fills it back in.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CountryCodeID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int CountryCodeID
		{
			get
			{
				return this._CountryCodeID;
			}
			set
			{
				if ((this._CountryCodeID != value))
				{
					this.SendPropertyChanging();
					this._CountryCodeID = value;
					this.SendPropertyChanged("CountryCodeID");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Country", DbType="NVarChar(100)")]
		public string Country
		{
			get
			{
				return this._Country;
			}
			set
			{
				if ((this._Country != value))
				{
					this.SendPropertyChanging();
					this._Country = value;
					this.SendPropertyChanged("Country");
				}
			}
		}

		/// <summary>
		/// This is the only NOT NULL text column, and CanBeNull=false marks it as required. A null
		/// CountryCode makes the insert or update fail when changes are submitted, and the value
		/// holds at most 10 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CountryCode", DbType="NVarChar(10) NOT NULL", CanBeNull=false)]
		public string CountryCode
		{
			get
			{
				return this._CountryCode;
			}
			set
			{
				if ((this._CountryCode != value))
				{
					this.SendPropertyChanging();
					this._CountryCode = value;
					this.SendPropertyChanged("CountryCode");
				}
			}
		}

		/// <summary>
		/// The column holds up to 5 characters and, unlike CountryCode, may be null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CountryShort", DbType="NVarChar(5)")]
		public string CountryShort
		{
			get
			{
				return this._CountryShort;
			}
			set
			{
				if ((this._CountryShort != value))
				{
					this.SendPropertyChanging();
					this._CountryShort = value;
					this.SendPropertyChanged("CountryShort");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Called before each write, so that the data context can keep the original values.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Called after the write with the property's name. Each call allocates new event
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
