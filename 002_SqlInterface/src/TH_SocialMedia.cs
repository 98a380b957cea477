/*
 * Maps one stored social media message for LINQ to SQL, with a database-generated key, the message
 * identity, author and text, a status byte and two creation times. Setters follow one pattern:
 * skip an equal value, else raise PropertyChanging, store, raise PropertyChanged. That ordering
 * lets a tracking DataContext copy original values before the first edit and later write only
 * changed columns.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

/// <summary>
/// Maps a row of dbo.TH_SocialMedia, one stored social media message.
/// </summary>
[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_SocialMedia")]
public class TH_SocialMedia : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// A single shared instance with an empty name, so raising PropertyChanging costs no allocation
    /// and names no member.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    private int _ID;
    private System.Nullable<int> _ApplicationType;
    private System.Nullable<int> _ApplicationID;
    private string _MessageID;
    private System.Nullable<System.DateTime> _MessageCreatedAt;
    private string _MessageText;
    private string _MessageSource;
    private string _UserID;
    private System.Nullable<byte> _Status;
    private System.Nullable<System.DateTime> _OriginalMessageCreatedAt;
    private string _RetweetUserID;
    /// <summary>
    /// Fields start at defaults: ID 0, every nullable and string field null.
    /// </summary>
    public TH_SocialMedia() {
    }

    /// <summary>
    /// Generated by SQL Server and read back into _ID after insert; the INSERT does not send it, so
    /// a value set here beforehand is not stored.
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
    /// ApplicationType and ApplicationID are plain nullable ints; no association to another table
    /// is mapped here.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplicationType", DbType="Int")]
    public System.Nullable<int> ApplicationType {
        get {
            return this._ApplicationType;
        }
        set {
            if ((this._ApplicationType != value)) {
                this.SendPropertyChanging();
                this._ApplicationType = value;
                this.SendPropertyChanged("ApplicationType");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplicationID", DbType="Int")]
    public System.Nullable<int> ApplicationID {
        get {
            return this._ApplicationID;
        }
        set {
            if ((this._ApplicationID != value)) {
                this.SendPropertyChanging();
                this._ApplicationID = value;
                this.SendPropertyChanged("ApplicationID");
            }
        }
    }

    /// <summary>
    /// Nullable and limited to 30 characters, unlike the NOT NULL MessageID of TH_Message; the
    /// mapping itself does not enforce the length.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageID", DbType="NVarChar(30)")]
    public string MessageID {
        get {
            return this._MessageID;
        }
        set {
            // Compares string contents, so reassigning equal text raises nothing.
            if ((this._MessageID != value)) {
                this.SendPropertyChanging();
                this._MessageID = value;
                this.SendPropertyChanged("MessageID");
            }
        }
    }

    /// <summary>
    /// DateTime2(0) stores whole seconds; 09:00:00.4 is stored as 09:00:00 and 09:00:00.5 as
    /// 09:00:01, so the value read back can differ from the one set.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageCreatedAt", DbType="DateTime2(0)")]
    public System.Nullable<System.DateTime> MessageCreatedAt {
        get {
            return this._MessageCreatedAt;
        }
        set {
            if ((this._MessageCreatedAt != value)) {
                this.SendPropertyChanging();
                this._MessageCreatedAt = value;
                this.SendPropertyChanged("MessageCreatedAt");
            }
        }
    }

    /// <summary>
    /// UpdateCheck.Never keeps this NVarChar(MAX) column out of the WHERE clause of UPDATE and
    /// DELETE, so only the other columns are compared against their original values for conflict
    /// detection.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageText", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
    public string MessageText {
        get {
            return this._MessageText;
        }
        set {
            if ((this._MessageText != value)) {
                this.SendPropertyChanging();
                this._MessageText = value;
                this.SendPropertyChanged("MessageText");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageSource", DbType="NVarChar(255)")]
    public string MessageSource {
        get {
            return this._MessageSource;
        }
        set {
            if ((this._MessageSource != value)) {
                this.SendPropertyChanging();
                this._MessageSource = value;
                this.SendPropertyChanged("MessageSource");
            }
        }
    }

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
    /// TinyInt as byte?: values 0 to 255, or null.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="TinyInt")]
    public System.Nullable<byte> Status {
        get {
            return this._Status;
        }
        set {
            if ((this._Status != value)) {
                this.SendPropertyChanging();
                this._Status = value;
                this.SendPropertyChanged("Status");
            }
        }
    }

    /// <summary>
    /// Same whole-second storage as MessageCreatedAt.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OriginalMessageCreatedAt", DbType="DateTime2(0)")]
    public System.Nullable<System.DateTime> OriginalMessageCreatedAt {
        get {
            return this._OriginalMessageCreatedAt;
        }
        set {
            if ((this._OriginalMessageCreatedAt != value)) {
                this.SendPropertyChanging();
                this._OriginalMessageCreatedAt = value;
                this.SendPropertyChanged("OriginalMessageCreatedAt");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RetweetUserID", DbType="NVarChar(20)")]
    public string RetweetUserID {
        get {
            return this._RetweetUserID;
        }
        set {
            if ((this._RetweetUserID != value)) {
                this.SendPropertyChanging();
                this._RetweetUserID = value;
                this.SendPropertyChanged("RetweetUserID");
            }
        }
    }

    public event PropertyChangingEventHandler PropertyChanging;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Fires before the field is written; a DataContext listening here copies the original values
    /// the first time it sees this object change.
    /// </summary>
    protected virtual void SendPropertyChanging() {
        if ((this.PropertyChanging != null)) {
            this.PropertyChanging(this, emptyChangingEventArgs);
        }
    }

    /// <summary>
    /// Creates new arguments carrying the property name on each call.
    /// </summary>
    protected virtual void SendPropertyChanged(String propertyName) {
        if ((this.PropertyChanged != null)) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
