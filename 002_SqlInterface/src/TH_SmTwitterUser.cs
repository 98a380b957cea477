/*
 * Maps each row of dbo.TH_SmTwitterUser to an object holding a database identity key, a text
 * UserID, an account creation time, names, a location, an image string and two optional counts. A
 * setter stores into its private field only when the value differs, raising PropertyChanging first
 * and PropertyChanged with the property's name after. Queries fill the fields directly through the
 * Storage names, so loading a row raises no events; only later assignments do.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_SmTwitterUser")]
public class TH_SmTwitterUser : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// Shared by every instance and every PropertyChanging raise; its empty property name means
    /// listeners learn only that this object is about to change.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    private int _ID;
    private string _UserID;
    private System.Nullable<System.DateTime> _UserAccountCreatedAt;
    private string _UserName;
    private string _UserScreenName;
    private string _UserLocation;
    private string _UserImage;
    private System.Nullable<int> _UserFollowers;
    private System.Nullable<int> _UserFollowing;
    public TH_SmTwitterUser() {
    }
    /// <summary>
    /// ID is the table's key: the database assigns it on insert and AutoSync.OnInsert reads it back
    /// into _ID, so a new object reports 0 until it is submitted.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
    public int ID {
        get {
            return this._ID;
        }
        set {
            if ((this._ID != value)) {
                this.SendPropertyChanging();
                this._ID = value;
                this.SendPropertyChanged("ID");
            }
        }
    }
    
    /// <summary>
    /// UserID is a separate text column of up to 20 characters and is not the key; two rows may
    /// carry the same UserID unless the table itself forbids it.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserID", DbType="NVarChar(20)")]
    public string UserID {
        get {
            return this._UserID;
        }
        set {
            if ((this._UserID != value)) {
                this.SendPropertyChanging();
                this._UserID = value;
                this.SendPropertyChanged("UserID");
            }
        }
    }
    
    /// <summary>
    /// DateTime2(0) keeps only whole seconds, so a creation time with milliseconds loses them after
    /// a save and reload.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserAccountCreatedAt", DbType="DateTime2(0)")]
    public System.Nullable<System.DateTime> UserAccountCreatedAt {
        get {
            return this._UserAccountCreatedAt;
        }
        set {
            // Null to null is no change; a date that differs from the stored one by even a single
            // tick still counts as a change and raises both events.
            if ((this._UserAccountCreatedAt != value)) {
                this.SendPropertyChanging();
                this._UserAccountCreatedAt = value;
                this.SendPropertyChanged("UserAccountCreatedAt");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserName", DbType="NVarChar(100)")]
    public string UserName {
        get {
            return this._UserName;
        }
        set {
            if ((this._UserName != value)) {
                this.SendPropertyChanging();
                this._UserName = value;
                this.SendPropertyChanged("UserName");
            }
        }
    }
    
    /// <summary>
    /// Limited to 20 characters in the database, while UserName allows 100; neither setter checks
    /// length.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserScreenName", DbType="NVarChar(20)")]
    public string UserScreenName {
        get {
            return this._UserScreenName;
        }
        set {
            if ((this._UserScreenName != value)) {
                this.SendPropertyChanging();
                this._UserScreenName = value;
                this.SendPropertyChanged("UserScreenName");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserLocation", DbType="NVarChar(50)")]
    public string UserLocation {
        get {
            return this._UserLocation;
        }
        set {
            if ((this._UserLocation != value)) {
                this.SendPropertyChanging();
                this._UserLocation = value;
                this.SendPropertyChanged("UserLocation");
            }
        }
    }
    
    /// <summary>
    /// Stored as text of up to 255 characters; the class neither reads nor checks its contents.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserImage", DbType="NVarChar(255)")]
    public string UserImage {
        get {
            return this._UserImage;
        }
        set {
            if ((this._UserImage != value)) {
                this.SendPropertyChanging();
                this._UserImage = value;
                this.SendPropertyChanged("UserImage");
            }
        }
    }
    
    /// <summary>
    /// Nullable count: null means no count is stored, which differs from 0, so moving from 0 to
    /// null raises both events.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserFollowers", DbType="Int")]
    public System.Nullable<int> UserFollowers {
        get {
            return this._UserFollowers;
        }
        set {
            if ((this._UserFollowers != value)) {
                this.SendPropertyChanging();
                this._UserFollowers = value;
                this.SendPropertyChanged("UserFollowers");
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserFollowing", DbType="Int")]
    public System.Nullable<int> UserFollowing {
        get {
            return this._UserFollowing;
        }
        set {
            if ((this._UserFollowing != value)) {
                this.SendPropertyChanging();
                this._UserFollowing = value;
                this.SendPropertyChanged("UserFollowing");
            }
        }
    }

    public event PropertyChangingEventHandler PropertyChanging;
    
    public event PropertyChangedEventHandler PropertyChanged;
    
    /// <summary>
    /// Called before every field store, so listeners see the object in its old state; skipped when
    /// nobody has subscribed.
    /// </summary>
    protected virtual void SendPropertyChanging() {
        if ((this.PropertyChanging != null)) {
            this.PropertyChanging(this, emptyChangingEventArgs);
        }
    }
    
    /// <summary>
    /// Sends the exact string literal each setter passes, such as "UserFollowing".
    /// </summary>
    protected virtual void SendPropertyChanged(String propertyName) {
        if ((this.PropertyChanged != null)) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
