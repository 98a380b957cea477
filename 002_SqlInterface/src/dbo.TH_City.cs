/*
 * Maps rows of dbo.TH_City to objects for LINQ to SQL: a database-assigned key, a city name and a
 * nullable area code reference. The setters notify listeners only when a value actually changes.
 */
namespace SqlInterface
{
	using System.Data.Linq.Mapping;
	using System.Data.Linq;
	using System.ComponentModel;
	using System;

	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_City")]
	public class TH_City : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared argument object with an empty name serves every PropertyChanging call, so a
		/// change does not allocate new arguments.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _CityID;
		private string _City;
		private System.Nullable<int> _AreaCodeID;
		public TH_City()
		{
		}

		/// <summary>
		/// CityID is the identity key. It stays 0 on a new object until the insert, and then
		/// AutoSync.OnInsert copies in the value the database assigned.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CityID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int CityID
		{
			get
			{
				return this._CityID;
			}
			set
			{
				if ((this._CityID != value))
				{
					this.SendPropertyChanging();
					this._CityID = value;
					this.SendPropertyChanged("CityID");
				}
			}
		}

		/// <summary>
		/// The column holds up to 150 characters. The string comparison in the setter is by value,
		/// so assigning equal text raises no events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_City", DbType="NVarChar(150)")]
		public string City
		{
			get
			{
				return this._City;
			}
			set
			{
				if ((this._City != value))
				{
					this.SendPropertyChanging();
					this._City = value;
					this.SendPropertyChanged("City");
				}
			}
		}

		/// <summary>
		/// AreaCodeID has no association declared, so a value set here is not checked against any
		/// other table.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AreaCodeID", DbType="Int")]
		public System.Nullable<int> AreaCodeID
		{
			get
			{
				return this._AreaCodeID;
			}
			set
			{
				if ((this._AreaCodeID != value))
				{
					this.SendPropertyChanging();
					this._AreaCodeID = value;
					this.SendPropertyChanged("AreaCodeID");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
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
	}
}
