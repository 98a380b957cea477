/*
 * Maps one row of the dbo.TH_Caller table to a LINQ to SQL entity: each private field holds one
 * column's value, and each public property exposes it through a column attribute that names that
 * field as storage and gives the database type. A setter that gets a value different from the
 * stored one raises PropertyChanging, then assigns the field, then raises PropertyChanged with the
 * property's name. An equal value raises nothing. A DataContext that tracks the object relies on
 * that order to notice the change and write it on SubmitChanges. CallerID and SSMA_TimeStamp are
 * produced by the database and read back: the first after an insert, the second after every insert
 * and update.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace SqlInterface
{
	/// <summary>
	/// Binds the class to dbo.TH_Caller. With attribute mapping, LINQ to SQL reads and writes only
	/// members that carry a column attribute, so a new property added without one is neither loaded
	/// nor saved.
	/// </summary>
	[Table(Name="dbo.TH_Caller")]
	public class TH_Caller : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared argument object with an empty property name serves every PropertyChanging
		/// event, so no object is allocated per change. Because of this, a listener cannot tell
		/// from the changing event which property is about to change; the name arrives only with
		/// PropertyChanged.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Stays 0 on a new object until the row is inserted, when the identity value assigned by
		/// the database is copied back here.
		/// </summary>
		private int _CallerID;
		
		private string _LastName;
		
		private string _FirstName;
		
		/// <summary>
		/// Nullable, so a NULL TinyInt column reads as null rather than 0. A stored value is a byte
		/// from 0 to 255.
		/// </summary>
		private System.Nullable<byte> _Gender;
		
		private System.Nullable<System.DateTime> _Birthday;
		
		/// <summary>
		/// Held apart from _Birthday, and nothing in the class computes one from the other, so
		/// setting Birthday leaves Age unchanged.
		/// </summary>
		private System.Nullable<short> _Age;
		
		private string _Title;
		
		private string _Job;
		
		private System.Nullable<bool> _VIP;
		
		private System.Nullable<bool> _DataPrivacy;
		
		/// <summary>
		/// No code here links this flag to _BlockedEndDateTime; setting Blocked to false leaves the
		/// end time as it was.
		/// </summary>
		private System.Nullable<bool> _Blocked;
		
		private System.Nullable<System.DateTime> _BlockedEndDateTime;
		
		private System.Nullable<System.DateTime> _LastChange;
		
		private string _Street;
		
		private System.Nullable<int> _ZIPID;
		
		private System.Nullable<int> _CityID;
		
		private string _Email;
		
		private string _Facebook;
		
		private string _Twitter;
		
		private string _URL;
		
		/// <summary>
		/// Set independently of _LockedBy; the class neither checks nor clears the pair together.
		/// </summary>
		private System.Nullable<System.DateTime> _LockedUntil;
		
		private string _LockedBy;
		
		private string _Remark;
		
		private System.Nullable<int> _IDExtern;
		
		private string _GUIDextern;
		
		private System.Nullable<System.DateTime> _LastChangeExtern;
		
		private string _Field0;
		
		private string _Field1;
		
		private string _Field2;
		
		private string _Field3;
		
		private string _Field4;
		
		private System.Nullable<bool> _Field5;
		
		private System.Nullable<bool> _Field6;
		
		private System.Nullable<bool> _Field7;
		
		private System.Nullable<bool> _Field8;
		
		private System.Nullable<bool> _Field9;
		
		private string _Remark2;
		
		private string _District;
		
		private System.Nullable<bool> _Anonym;
		
		private string _BankAccount;
		
		private string _BIC;
		
		private string _BankName;
		
		private System.Nullable<int> _CountryCodeID;
		
		private System.Nullable<int> _KeywordID;
		
		private string _UserField0;
		
		private string _UserField1;
		
		private string _UserField2;
		
		private string _UserField3;
		
		private string _UserField4;
		
		/// <summary>
		/// Null on a new object until the first insert reads the row version back.
		/// </summary>
		private System.Data.Linq.Binary _SSMA_TimeStamp;
		
		private System.Nullable<int> _FilterID;
		
		/// <summary>
		/// Leaves every field at its default: CallerID is 0, and strings and nullable columns are
		/// null. No events fire, because the setters are not used.
		/// </summary>
		public TH_Caller()
		{
		}
		
		/// <summary>
		/// IsDbGenerated keeps this column out of the INSERT, and AutoSync.OnInsert copies the
		/// identity the database assigns into _CallerID after SubmitChanges inserts the row, so a
		/// value set before the insert is not sent. As the primary key, it identifies the row in
		/// UPDATE and DELETE statements and in the DataContext identity cache.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallerID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int CallerID
		{
			get
			{
				return this._CallerID;
			}
			set
			{
				// Skipping equal values means that assigning the current value again raises no
				// events, so the tracker records no change for it.
				if ((this._CallerID != value))
				{
					// Raised before the assignment so the change tracker can capture the original
					// values while the field still holds the old one. Moving it after the
					// assignment would let the tracker miss the old value.
					this.SendPropertyChanging();
					this._CallerID = value;
					// The string must match the property name exactly, because listeners such as
					// data bindings look the property up by this name.
					this.SendPropertyChanged("CallerID");
				}
			}
		}
		
		/// <summary>
		/// The setter accepts null or a string of any length. The 50-character NVarChar limit
		/// applies only in the database, when the row is written.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastName", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string LastName
		{
			get
			{
				return this._LastName;
			}
			set
			{
				if ((this._LastName != value))
				{
					this.SendPropertyChanging();
					this._LastName = value;
					this.SendPropertyChanged("LastName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FirstName", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string FirstName
		{
			get
			{
				return this._FirstName;
			}
			set
			{
				if ((this._FirstName != value))
				{
					this.SendPropertyChanging();
					this._FirstName = value;
					this.SendPropertyChanged("FirstName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Gender", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<byte> Gender
		{
			get
			{
				return this._Gender;
			}
			set
			{
				// The lifted != on nullable values treats null and null as equal, and null against
				// any value as unequal. Changing from null to 0 raises both events; null to null
				// raises none.
				if ((this._Gender != value))
				{
					this.SendPropertyChanging();
					this._Gender = value;
					this.SendPropertyChanged("Gender");
				}
			}
		}
		
		/// <summary>
		/// DateTime2(0) keeps no fractional seconds, so a value written with milliseconds comes
		/// back with the fraction rounded away.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Birthday", DbType="DateTime2(0)", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> Birthday
		{
			get
			{
				return this._Birthday;
			}
			set
			{
				if ((this._Birthday != value))
				{
					this.SendPropertyChanging();
					this._Birthday = value;
					this.SendPropertyChanged("Birthday");
				}
			}
		}
		
		/// <summary>
		/// SmallInt maps to short, so a stored value lies between -32768 and 32767. The setter adds
		/// no range check beyond the type.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Age", DbType="SmallInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<short> Age
		{
			get
			{
				return this._Age;
			}
			set
			{
				if ((this._Age != value))
				{
					this.SendPropertyChanging();
					this._Age = value;
					this.SendPropertyChanged("Age");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Title", DbType="NVarChar(30)", UpdateCheck=UpdateCheck.Never)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Job", DbType="NVarChar(75)", UpdateCheck=UpdateCheck.Never)]
		public string Job
		{
			get
			{
				return this._Job;
			}
			set
			{
				if ((this._Job != value))
				{
					this.SendPropertyChanging();
					this._Job = value;
					this.SendPropertyChanged("Job");
				}
			}
		}
		
		/// <summary>
		/// Bit maps to bool?, giving three states: true, false, and null for a NULL column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VIP", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> VIP
		{
			get
			{
				return this._VIP;
			}
			set
			{
				if ((this._VIP != value))
				{
					this.SendPropertyChanging();
					this._VIP = value;
					this.SendPropertyChanged("VIP");
				}
			}
		}
		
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Blocked", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Blocked
		{
			get
			{
				return this._Blocked;
			}
			set
			{
				if ((this._Blocked != value))
				{
					this.SendPropertyChanging();
					this._Blocked = value;
					this.SendPropertyChanged("Blocked");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BlockedEndDateTime", DbType="DateTime2(0)", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> BlockedEndDateTime
		{
			get
			{
				return this._BlockedEndDateTime;
			}
			set
			{
				if ((this._BlockedEndDateTime != value))
				{
					this.SendPropertyChanging();
					this._BlockedEndDateTime = value;
					this.SendPropertyChanged("BlockedEndDateTime");
				}
			}
		}
		
		/// <summary>
		/// Stored only as assigned. Nothing in this class updates it when other properties change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastChange", DbType="DateTime2(0)", UpdateCheck=UpdateCheck.Never)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Street", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Street
		{
			get
			{
				return this._Street;
			}
			set
			{
				if ((this._Street != value))
				{
					this.SendPropertyChanging();
					this._Street = value;
					this.SendPropertyChanged("Street");
				}
			}
		}
		
		/// <summary>
		/// Holds a plain id. The class declares no association, so no related row is loaded through
		/// it; the same holds for CityID, CountryCodeID and KeywordID.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ZIPID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> ZIPID
		{
			get
			{
				return this._ZIPID;
			}
			set
			{
				if ((this._ZIPID != value))
				{
					this.SendPropertyChanging();
					this._ZIPID = value;
					this.SendPropertyChanged("ZIPID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CityID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> CityID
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
		/// Has no format check, so any string or null fits as far as the 255-character column
		/// allows.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Email", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Email
		{
			get
			{
				return this._Email;
			}
			set
			{
				if ((this._Email != value))
				{
					this.SendPropertyChanging();
					this._Email = value;
					this.SendPropertyChanged("Email");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Facebook", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Facebook
		{
			get
			{
				return this._Facebook;
			}
			set
			{
				if ((this._Facebook != value))
				{
					this.SendPropertyChanging();
					this._Facebook = value;
					this.SendPropertyChanged("Facebook");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Twitter", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Twitter
		{
			get
			{
				return this._Twitter;
			}
			set
			{
				if ((this._Twitter != value))
				{
					this.SendPropertyChanging();
					this._Twitter = value;
					this.SendPropertyChanged("Twitter");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_URL", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string URL
		{
			get
			{
				return this._URL;
			}
			set
			{
				if ((this._URL != value))
				{
					this.SendPropertyChanging();
					this._URL = value;
					this.SendPropertyChanged("URL");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LockedUntil", DbType="DateTime2(0)", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> LockedUntil
		{
			get
			{
				return this._LockedUntil;
			}
			set
			{
				if ((this._LockedUntil != value))
				{
					this.SendPropertyChanging();
					this._LockedUntil = value;
					this.SendPropertyChanged("LockedUntil");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LockedBy", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string LockedBy
		{
			get
			{
				return this._LockedBy;
			}
			set
			{
				if ((this._LockedBy != value))
				{
					this.SendPropertyChanging();
					this._LockedBy = value;
					this.SendPropertyChanged("LockedBy");
				}
			}
		}
		
		/// <summary>
		/// Limited to 50 characters in the database, while Remark2 allows 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Remark", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string Remark
		{
			get
			{
				return this._Remark;
			}
			set
			{
				if ((this._Remark != value))
				{
					this.SendPropertyChanging();
					this._Remark = value;
					this.SendPropertyChanged("Remark");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IDExtern", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> IDExtern
		{
			get
			{
				return this._IDExtern;
			}
			set
			{
				if ((this._IDExtern != value))
				{
					this.SendPropertyChanging();
					this._IDExtern = value;
					this.SendPropertyChanged("IDExtern");
				}
			}
		}
		
		/// <summary>
		/// The only VarChar column in the class, so its text is stored as non-Unicode, unlike the
		/// NVarChar columns.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GUIDextern", DbType="VarChar(36)", UpdateCheck=UpdateCheck.Never)]
		public string GUIDextern
		{
			get
			{
				return this._GUIDextern;
			}
			set
			{
				if ((this._GUIDextern != value))
				{
					this.SendPropertyChanging();
					this._GUIDextern = value;
					this.SendPropertyChanged("GUIDextern");
				}
			}
		}
		
		/// <summary>
		/// Kept apart from LastChange; neither is set from the other here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastChangeExtern", DbType="DateTime2(0)", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> LastChangeExtern
		{
			get
			{
				return this._LastChangeExtern;
			}
			set
			{
				if ((this._LastChangeExtern != value))
				{
					this.SendPropertyChanging();
					this._LastChangeExtern = value;
					this.SendPropertyChanged("LastChangeExtern");
				}
			}
		}
		
		/// <summary>
		/// Field0 to Field4 share the NVarChar(255) type, and Field5 to Field9 are nullable Bit
		/// columns. Each is stored independently.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field0", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Field0
		{
			get
			{
				return this._Field0;
			}
			set
			{
				if ((this._Field0 != value))
				{
					this.SendPropertyChanging();
					this._Field0 = value;
					this.SendPropertyChanged("Field0");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field1", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Field1
		{
			get
			{
				return this._Field1;
			}
			set
			{
				if ((this._Field1 != value))
				{
					this.SendPropertyChanging();
					this._Field1 = value;
					this.SendPropertyChanged("Field1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field2", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Field2
		{
			get
			{
				return this._Field2;
			}
			set
			{
				if ((this._Field2 != value))
				{
					this.SendPropertyChanging();
					this._Field2 = value;
					this.SendPropertyChanged("Field2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field3", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Field3
		{
			get
			{
				return this._Field3;
			}
			set
			{
				if ((this._Field3 != value))
				{
					this.SendPropertyChanging();
					this._Field3 = value;
					this.SendPropertyChanged("Field3");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field4", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Field4
		{
			get
			{
				return this._Field4;
			}
			set
			{
				if ((this._Field4 != value))
				{
					this.SendPropertyChanging();
					this._Field4 = value;
					this.SendPropertyChanged("Field4");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field5", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Field5
		{
			get
			{
				return this._Field5;
			}
			set
			{
				if ((this._Field5 != value))
				{
					this.SendPropertyChanging();
					this._Field5 = value;
					this.SendPropertyChanged("Field5");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field6", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Field6
		{
			get
			{
				return this._Field6;
			}
			set
			{
				if ((this._Field6 != value))
				{
					this.SendPropertyChanging();
					this._Field6 = value;
					this.SendPropertyChanged("Field6");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field7", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Field7
		{
			get
			{
				return this._Field7;
			}
			set
			{
				if ((this._Field7 != value))
				{
					this.SendPropertyChanging();
					this._Field7 = value;
					this.SendPropertyChanged("Field7");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field8", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Field8
		{
			get
			{
				return this._Field8;
			}
			set
			{
				if ((this._Field8 != value))
				{
					this.SendPropertyChanging();
					this._Field8 = value;
					this.SendPropertyChanged("Field8");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Field9", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Field9
		{
			get
			{
				return this._Field9;
			}
			set
			{
				if ((this._Field9 != value))
				{
					this.SendPropertyChanging();
					this._Field9 = value;
					this.SendPropertyChanged("Field9");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Remark2", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string Remark2
		{
			get
			{
				return this._Remark2;
			}
			set
			{
				if ((this._Remark2 != value))
				{
					this.SendPropertyChanging();
					this._Remark2 = value;
					this.SendPropertyChanged("Remark2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_District", DbType="NVarChar(100)", UpdateCheck=UpdateCheck.Never)]
		public string District
		{
			get
			{
				return this._District;
			}
			set
			{
				if ((this._District != value))
				{
					this.SendPropertyChanging();
					this._District = value;
					this.SendPropertyChanged("District");
				}
			}
		}
		
		/// <summary>
		/// Setting it does not clear or mask LastName, FirstName or any other field; the class
		/// treats every column independently.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Anonym", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> Anonym
		{
			get
			{
				return this._Anonym;
			}
			set
			{
				if ((this._Anonym != value))
				{
					this.SendPropertyChanging();
					this._Anonym = value;
					this.SendPropertyChanged("Anonym");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BankAccount", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string BankAccount
		{
			get
			{
				return this._BankAccount;
			}
			set
			{
				if ((this._BankAccount != value))
				{
					this.SendPropertyChanging();
					this._BankAccount = value;
					this.SendPropertyChanged("BankAccount");
				}
			}
		}
		
		/// <summary>
		/// Stored as entered, with no format check; only the 15-character column limit applies at
		/// the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BIC", DbType="NVarChar(15)", UpdateCheck=UpdateCheck.Never)]
		public string BIC
		{
			get
			{
				return this._BIC;
			}
			set
			{
				if ((this._BIC != value))
				{
					this.SendPropertyChanging();
					this._BIC = value;
					this.SendPropertyChanged("BIC");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BankName", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string BankName
		{
			get
			{
				return this._BankName;
			}
			set
			{
				if ((this._BankName != value))
				{
					this.SendPropertyChanging();
					this._BankName = value;
					this.SendPropertyChanged("BankName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CountryCodeID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> CountryCodeID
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_KeywordID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> KeywordID
		{
			get
			{
				return this._KeywordID;
			}
			set
			{
				if ((this._KeywordID != value))
				{
					this.SendPropertyChanging();
					this._KeywordID = value;
					this.SendPropertyChanged("KeywordID");
				}
			}
		}
		
		/// <summary>
		/// UserField0 to UserField4 repeat the NVarChar(255) pattern of Field0 to Field4 and are
		/// stored separately from them.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserField0", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string UserField0
		{
			get
			{
				return this._UserField0;
			}
			set
			{
				if ((this._UserField0 != value))
				{
					this.SendPropertyChanging();
					this._UserField0 = value;
					this.SendPropertyChanged("UserField0");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserField1", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string UserField1
		{
			get
			{
				return this._UserField1;
			}
			set
			{
				if ((this._UserField1 != value))
				{
					this.SendPropertyChanging();
					this._UserField1 = value;
					this.SendPropertyChanged("UserField1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserField2", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string UserField2
		{
			get
			{
				return this._UserField2;
			}
			set
			{
				if ((this._UserField2 != value))
				{
					this.SendPropertyChanging();
					this._UserField2 = value;
					this.SendPropertyChanged("UserField2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserField3", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string UserField3
		{
			get
			{
				return this._UserField3;
			}
			set
			{
				if ((this._UserField3 != value))
				{
					this.SendPropertyChanging();
					this._UserField3 = value;
					this.SendPropertyChanged("UserField3");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserField4", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
		public string UserField4
		{
			get
			{
				return this._UserField4;
			}
			set
			{
				if ((this._UserField4 != value))
				{
					this.SendPropertyChanging();
					this._UserField4 = value;
					this.SendPropertyChanged("UserField4");
				}
			}
		}
		
		/// <summary>
		/// IsVersion makes this rowversion the concurrency token. On update and delete, LINQ to SQL
		/// adds the value read earlier to the WHERE clause. If another writer changed the row in
		/// between, no row matches and SubmitChanges raises a ChangeConflictException.
		/// AutoSync.Always reads the new value back after every insert and update, so the next
		/// update compares against the current version.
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
				// LINQ to SQL assigns this property when it loads or refreshes the row. A value
				// assigned by other code is not written, because the column is produced by the
				// database.
				if ((this._SSMA_TimeStamp != value))
				{
					this.SendPropertyChanging();
					this._SSMA_TimeStamp = value;
					this.SendPropertyChanged("SSMA_TimeStamp");
				}
			}
		}
		
		/// <summary>
		/// The only column without UpdateCheck.Never, so it keeps the attribute's default
		/// update-check setting.
		/// </summary>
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
		
		/// <summary>
		/// Fired with the shared empty-name argument before any field changes. A DataContext
		/// subscribes to it when it tracks this object.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		/// <summary>
		/// Fired after the field holds the new value, carrying the property's name.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual, so a subclass can add work before each change. An override that does not call
		/// the base stops PropertyChanging listeners, change tracking included, from being told.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			// With no subscriber, such as an object not attached to any DataContext, the call does
			// nothing.
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Virtual like SendPropertyChanging. Every setter calls it after assigning, passing its
		/// own property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// Allocates a new argument object on each call because, unlike the changing event,
				// it carries the property name.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
