/*
 * Maps each row of dbo.TH_PhoneType to an object with an identity key, a name of up to 20
 * characters and four optional integer columns. Each property reads and writes its private field,
 * and loading from a query fills those fields without calling the setters. A setter given a
 * different value raises PropertyChanging before the store and PropertyChanged after it; an equal
 * value does nothing. No association property here links this class to TH_PhoneNumber, though both
 * carry a PhoneTypeID column.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_PhoneType")]
public class TH_PhoneType : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// A single static instance with an empty name is reused for every PropertyChanging raise, so
    /// listeners learn only that something on the object will change.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    private int _PhoneTypeID;
    private string _PhoneType;
    private System.Nullable<int> _ConnectionType;
    private System.Nullable<int> _CodecParameter;
    private System.Nullable<int> _DataRate;
    private System.Nullable<int> _CodecFeature;
    public TH_PhoneType() {
    }
    /// <summary>
    /// Key filled by the database at insert and read back into _PhoneTypeID by AutoSync.OnInsert; a
    /// new object reports 0 until it is saved.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PhoneTypeID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
    public int PhoneTypeID {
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
    
    /// <summary>
    /// NVarChar(20) limits this name to 20 characters in the database; the setter itself does not
    /// check length.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PhoneType", DbType="NVarChar(20)")]
    public string PhoneType {
        get {
            return this._PhoneType;
        }
        set {
            if ((this._PhoneType != value)) {
                this.SendPropertyChanging();
                this._PhoneType = value;
                this.SendPropertyChanged("PhoneType");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ConnectionType", DbType="Int")]
    public System.Nullable<int> ConnectionType {
        get {
            return this._ConnectionType;
        }
        set {
            // Null and a value compare unequal, so clearing 7 to null raises both events, while
            // null to null raises neither.
            if ((this._ConnectionType != value)) {
                this.SendPropertyChanging();
                this._ConnectionType = value;
                this.SendPropertyChanged("ConnectionType");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CodecParameter", DbType="Int")]
    public System.Nullable<int> CodecParameter {
        get {
            return this._CodecParameter;
        }
        set {
            if ((this._CodecParameter != value)) {
                this.SendPropertyChanging();
                this._CodecParameter = value;
                this.SendPropertyChanged("CodecParameter");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DataRate", DbType="Int")]
    public System.Nullable<int> DataRate {
        get {
            return this._DataRate;
        }
        set {
            if ((this._DataRate != value)) {
                this.SendPropertyChanging();
                this._DataRate = value;
                this.SendPropertyChanged("DataRate");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CodecFeature", DbType="Int")]
    public System.Nullable<int> CodecFeature {
        get {
            return this._CodecFeature;
        }
        set {
            if ((this._CodecFeature != value)) {
                this.SendPropertyChanging();
                this._CodecFeature = value;
                this.SendPropertyChanged("CodecFeature");
            }
        }
    }

    public event PropertyChangingEventHandler PropertyChanging;
    
    public event PropertyChangedEventHandler PropertyChanged;
    
    /// <summary>
    /// Raised before the field changes, so a listener can still read the old value; does nothing
    /// when no handler is attached.
    /// </summary>
    protected virtual void SendPropertyChanging() {
        if ((this.PropertyChanging != null)) {
            this.PropertyChanging(this, emptyChangingEventArgs);
        }
    }
    
    /// <summary>
    /// Allocates fresh event args on every call, carrying the property's name, unlike the shared
    /// empty-name args used for PropertyChanging.
    /// </summary>
    protected virtual void SendPropertyChanged(String propertyName) {
        if ((this.PropertyChanged != null)) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
