/*
 * Maps rows of a table named after the class, since the Table attribute gives no name, onto
 * TH_ContentFilter objects for LINQ to SQL. Each setter skips equal values, then raises
 * PropertyChanging, assigns its field and raises PropertyChanged, so a tracking DataContext can
 * record original values before they change. No column sets UpdateCheck, so by default each
 * column's original value is compared when the row is updated or deleted.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;


namespace SqlInterface {

	[Table()]
	public class TH_ContentFilter : INotifyPropertyChanging, INotifyPropertyChanged {

		private int _ID;

		private string _Title;

		private string _LoginName;

		private System.Data.Linq.Binary _PasswordHash;

		public TH_ContentFilter()
		{
		}

		/// <summary>
		/// The field is _ID but the property and its change event use FilterID. The database
		/// generates the value, which is read back after insert.
		/// </summary>
		[Column(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int FilterID
		{
			get
			{
				return this._ID;
			}
			set
			{
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("FilterID");
				}
			}
		}

		/// <summary>
		/// CanBeNull=false marks the column as required in the mapping, but the setter itself still
		/// accepts null.
		/// </summary>
		[Column(Storage="_Title", DbType="NVarChar(25)", CanBeNull=false)]
		public string Title
		{
			get
			{
				return this._Title;
			}
			set
			{
				if ((this._Title != value))
				{
					this.SendPropertyChanging();
					this._Title = value;
					this.SendPropertyChanged("Title");
				}
			}
		}

		[Column(Storage="_LoginName", DbType="NVarChar(16)")]
		public string LoginName
		{
			get
			{
				return this._LoginName;
			}
			set
			{
				if ((this._LoginName != value))
				{
					this.SendPropertyChanging();
					this._LoginName = value;
					this.SendPropertyChanged("LoginName");
				}
			}
		}

		/// <summary>
		/// Mapped to a fixed 32-byte binary column; the setter does not check the length of the
		/// Binary it is given.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PasswordHash", DbType="BINARY(32)", CanBeNull=true)]
		public System.Data.Linq.Binary PasswordHash
		{
			get
			{
				return this._PasswordHash;
			}
			set
			{
				if ((this._PasswordHash != value))
				{
					this.SendPropertyChanging();
					this._PasswordHash = value;
					this.SendPropertyChanged("PasswordHash");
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

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
	}
}
#pragma warning restore 1591
