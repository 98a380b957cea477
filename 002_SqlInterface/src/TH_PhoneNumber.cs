/*
 * Maps each row of the dbo.TH_PhoneNumber table to one object whose five properties are backed by
 * private fields named in each Storage setting. LINQ to SQL fills those fields directly when
 * loading, so a query raises no events. A setter acts only when the new value differs: it raises
 * PropertyChanging, stores the value, then raises PropertyChanged with the property's name.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_PhoneNumber")]
public class TH_PhoneNumber : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// One shared instance serves every PropertyChanging raise, so that event never says which
    /// property is about to change; its name is String.Empty.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    private int _PhoneNumberID;
    private System.Nullable<int> _CallerID;
    private string _PhoneNumber;
    private System.Nullable<int> _PhoneTypeID;
    private string _FormattedPhoneNumber;
    public TH_PhoneNumber() {
    }
    /// <summary>
    /// The database assigns this identity key on insert, and AutoSync.OnInsert copies it back into
    /// _PhoneNumberID after the row is submitted, so a new object holds 0 until then.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PhoneNumberID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
    public int PhoneNumberID {
        get {
            return this._PhoneNumberID;
        }
        set {
            // Assigning the value already held, such as 5 over 5, skips both events, so listeners
            // hear nothing.
            if ((this._PhoneNumberID != value)) {
                this.SendPropertyChanging();
                this._PhoneNumberID = value;
                this.SendPropertyChanged("PhoneNumberID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallerID", DbType="Int")]
    public System.Nullable<int> CallerID {
        get {
            return this._CallerID;
        }
        set {
            // Lifted comparison on int?: null against null counts as equal, while null against 3
            // counts as a change and raises both events.
            if ((this._CallerID != value)) {
                this.SendPropertyChanging();
                this._CallerID = value;
                this.SendPropertyChanged("CallerID");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PhoneNumber", DbType="NVarChar(50)")]
    public string PhoneNumber {
        get {
            return this._PhoneNumber;
        }
        set {
            // String != compares contents, so a separate string with the same characters raises no
            // events; the column holds at most 50 characters.
            if ((this._PhoneNumber != value)) {
                this.SendPropertyChanging();
                this._PhoneNumber = value;
                this.SendPropertyChanged("PhoneNumber");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PhoneTypeID", DbType="Int")]
    public System.Nullable<int> PhoneTypeID {
        get {
            return this._PhoneTypeID;
        }
        set {
            if ((this._PhoneTypeID != value)) {
                this.SendPropertyChanging();
                this._PhoneTypeID = value;
                this.SendPropertyChanged("PhoneTypeID");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FormattedPhoneNumber", DbType="NVarChar(50)")]
    public string FormattedPhoneNumber {
        get {
            return this._FormattedPhoneNumber;
        }
        set {
            if ((this._FormattedPhoneNumber != value)) {
                this.SendPropertyChanging();
                this._FormattedPhoneNumber = value;
                this.SendPropertyChanged("FormattedPhoneNumber");
            }
        }
    }

    public event PropertyChangingEventHandler PropertyChanging;
    
    public event PropertyChangedEventHandler PropertyChanged;
    
    protected virtual void SendPropertyChanging() {
        if ((this.PropertyChanging != null)) {
            this.PropertyChanging(this, emptyChangingEventArgs);
        }
    }
    
    protected virtual void SendPropertyChanged(String propertyName) {
        if ((this.PropertyChanged != null)) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
