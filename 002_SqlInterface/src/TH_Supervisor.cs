/*
 * Maps each row of dbo.TH_Supervisor onto a TH_Supervisor object that LINQ to SQL can track.
 * Setters skip equal values, then raise PropertyChanging, store the field and raise
 * PropertyChanged, so a DataContext can snapshot original values before the first edit. The key is
 * database-generated and read back on insert. The other columns use the default update check, so
 * their original values are compared on update and delete.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;


namespace SqlInterface {
	
	[Table(Name="dbo.TH_Supervisor")]
	public class TH_Supervisor : INotifyPropertyChanging, INotifyPropertyChanged {
		
		private int _SupervisorID;
		
		private System.Nullable<int> _CompetitionID;

		private string _SupervisorName;

		private string _OnSiteFunction;

		public TH_Supervisor()
		{
		}

		/// <summary>
		/// Excluded from INSERT statements and filled from the database after the insert, so any
		/// value set beforehand is replaced.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SupervisorID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int SupervisorID
		{
			get
			{
				return this._SupervisorID;
			}
			set
			{
				if ((this._SupervisorID != value))
				{
					this.SendPropertyChanging();
					this._SupervisorID = value;
					this.SendPropertyChanged("SupervisorID");
				}
			}
		}
		
		/// <summary>
		/// A plain nullable int with no association declared in this class, so nothing here loads
		/// or checks the competition it refers to.
		/// </summary>
		[Column(Storage="_CompetitionID", DbType="Int")]
		public System.Nullable<int> CompetitionID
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
		/// The 100-character limit is only in the mapping; the setter accepts longer strings.
		/// </summary>
		[Column(Storage="_SupervisorName", DbType="nvarchar(100)")]
		public string SupervisorName
		{
			get
			{
				return this._SupervisorName;
			}
			set
			{
				if ((this._SupervisorName != value))
				{
					this.SendPropertyChanging();
					this._SupervisorName = value;
					this.SendPropertyChanged("SupervisorName");
				}
			}
		}

		[Column(Storage="_OnSiteFunction", DbType="nvarchar(100)")]
		public string OnSiteFunction
		{
			get
			{
				return this._OnSiteFunction;
			}
			set
			{
				if ((this._OnSiteFunction != value))
				{
					this.SendPropertyChanging();
					this._OnSiteFunction = value;
					this.SendPropertyChanged("OnSiteFunction");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised before each assignment so the tracker sees the old value; the null check skips
		/// the call when no one is subscribed.
		/// </summary>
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

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
	}
}
#pragma warning restore 1591
