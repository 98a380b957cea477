/*
 * Maps a row with a generated key and three optional one-byte values so LINQ to SQL can read and
 * write it. Every setter ignores an equal value, otherwise raises PropertyChanging, stores the
 * value and raises PropertyChanged, which lets a DataContext track edits.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

/// <summary>
/// Maps a row of dbo.TH_SQLQuery.
/// </summary>
[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_SQLQuery")]
public class TH_SQLQuery : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// Shared by all instances; the empty name means a listener is told only that this object is
    /// about to change.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    private int _SQLID;
    private System.Nullable<byte> _Type;
    private System.Nullable<byte> _Access;
    private System.Nullable<byte> _Rights;
    /// <summary>
    /// Leaves SQLID at 0 and the three byte columns null until loaded or set.
    /// </summary>
    public TH_SQLQuery() {
    }

    /// <summary>
    /// SQL Server generates this key on insert; LINQ to SQL omits it from the INSERT and reads the
    /// new value back after SubmitChanges.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SQLID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
    public int SQLID {
        get {
            return this._SQLID;
        }
        set {
            if ((this._SQLID != value)) {
                this.SendPropertyChanging();
                this._SQLID = value;
                this.SendPropertyChanged("SQLID");
            }
        }
    }

    /// <summary>
    /// TinyInt maps to byte, so values run from 0 to 255; an int such as 300 will not convert to
    /// byte without an explicit cast.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Type", DbType="TinyInt")]
    public System.Nullable<byte> Type {
        get {
            return this._Type;
        }
        set {
            // null against null counts as equal, so clearing an already null value raises no
            // events.
            if ((this._Type != value)) {
                this.SendPropertyChanging();
                this._Type = value;
                this.SendPropertyChanged("Type");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Access", DbType="TinyInt")]
    public System.Nullable<byte> Access {
        get {
            return this._Access;
        }
        set {
            if ((this._Access != value)) {
                this.SendPropertyChanging();
                this._Access = value;
                this.SendPropertyChanged("Access");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Rights", DbType="TinyInt")]
    public System.Nullable<byte> Rights {
        get {
            return this._Rights;
        }
        set {
            if ((this._Rights != value)) {
                this.SendPropertyChanging();
                this._Rights = value;
                this.SendPropertyChanged("Rights");
            }
        }
    }

    public event PropertyChangingEventHandler PropertyChanging;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Called before each field write so a listening DataContext can copy the original values
    /// first.
    /// </summary>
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
