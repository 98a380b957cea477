/*
 * Maps one message row so LINQ to SQL can read, insert and update it, with change notification
 * that its change tracker relies on. Each mapped property keeps its value in a private field named
 * in its Storage setting. Its setter does nothing when the new value equals the current one.
 * Otherwise it raises PropertyChanging, stores the value, then raises PropertyChanged with the
 * property name. A DataContext listens to PropertyChanging to copy the original values before the
 * first edit, so an edit after attaching is later written out as an UPDATE.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

/// <summary>
/// Maps a row of dbo.TH_Message, one message received from or sent to a client.
/// </summary>
[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_Message")]
public class TH_Message : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// One instance is shared by every object of this class and every property, so raising
    /// PropertyChanging allocates nothing; its empty property name tells a listener only that
    /// something on this object is about to change.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    /// <summary>
    /// LINQ to SQL writes these fields directly through each column's Storage name when it loads
    /// rows, so loading raises no events; code in this class should go through the properties, or
    /// edits will not be tracked.
    /// </summary>
    private int _ID;
    private System.Nullable<int> _CallerID;
    private string _ClientNumber;
    private string _ClientName;
    private string _MessageID;
    private string _MessageType;
    private string _TextMessage;
    private string _MediaId;
    private string _MediaUrl;
    private string _MimeType;
    private string _FileName;
    private string _Caption;
    /// <summary>
    /// Stays null until a value is set or loaded; a null here is written as SQL NULL.
    /// </summary>
    private System.Data.Linq.Binary _MediaData;
    private System.Nullable<System.DateTime> _DateCreated;
    private System.Nullable<bool> _Replied;
    private string _ReplyText;
    private string _ReactionEmoji;
    private string _ReplyToMessageId;
    /// <summary>
    /// These three fields map to NOT NULL bit columns and start false, so a new row inserts false
    /// for each unless a caller sets them first.
    /// </summary>
    private bool _IsRead;
    private bool _IsFavourite;
    private bool _IsNoted;
    private string _BusinessNumber;
    /// <summary>
    /// Leaves every field at its default: ID is 0, nullable fields and strings are null, flags are
    /// false.
    /// </summary>
    public TH_Message() {
    }

    /// <summary>
    /// SQL Server assigns this identity, so LINQ to SQL leaves it out of the INSERT and reads the
    /// new value back into _ID after SubmitChanges; before that a new object still has ID 0.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
    public int ID {
        get {
            return this._ID;
        }
        set {
            // The guard makes a repeated assignment a no-op: setting ID to 5 when it is already 5
            // raises no events and does not mark the object changed.
            if ((this._ID != value)) {
                // PropertyChanging must fire before the field is overwritten so a listening
                // DataContext can still copy the old value; swapping these two lines would lose
                // the original.
                this.SendPropertyChanging();
                this._ID = value;
                this.SendPropertyChanged("ID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallerID", DbType="Int")]
    public System.Nullable<int> CallerID {
        get {
            return this._CallerID;
        }
        set {
            // Lifted comparison on int?: null against null counts as equal and raises nothing,
            // while null against 7, or 7 against null, counts as different and raises both events.
            if ((this._CallerID != value)) {
                this.SendPropertyChanging();
                this._CallerID = value;
                this.SendPropertyChanged("CallerID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ClientNumber", DbType="NVarChar(20)")]
    public string ClientNumber {
        get {
            return this._ClientNumber;
        }
        set {
            // String != compares contents, so assigning a different string instance with the same
            // text raises no events.
            if ((this._ClientNumber != value)) {
                this.SendPropertyChanging();
                this._ClientNumber = value;
                this.SendPropertyChanged("ClientNumber");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ClientName", DbType="NVarChar(50)")]
    public string ClientName {
        get {
            return this._ClientName;
        }
        set {
            if ((this._ClientName != value)) {
                this.SendPropertyChanging();
                this._ClientName = value;
                this.SendPropertyChanged("ClientName");
            }
        }
    }

    /// <summary>
    /// Unlike the other text columns, this one is declared NOT NULL with CanBeNull=false, so a row
    /// must have a MessageID before it is inserted.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageID", DbType="NVarChar(150) NOT NULL", CanBeNull=false)]
    public string MessageID {
        get {
            return this._MessageID;
        }
        set {
            if ((this._MessageID != value)) {
                this.SendPropertyChanging();
                this._MessageID = value;
                this.SendPropertyChanged("MessageID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MessageType", DbType="NVarChar(50)")]
    public string MessageType {
        get {
            return this._MessageType;
        }
        set {
            if ((this._MessageType != value)) {
                this.SendPropertyChanging();
                this._MessageType = value;
                this.SendPropertyChanged("MessageType");
            }
        }
    }

    /// <summary>
    /// The declared lengths are not checked here; a string longer than the column (more than 200
    /// characters here) is passed to the database unchanged.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TextMessage", DbType="NVarChar(200)")]
    public string TextMessage {
        get {
            return this._TextMessage;
        }
        set {
            if ((this._TextMessage != value)) {
                this.SendPropertyChanging();
                this._TextMessage = value;
                this.SendPropertyChanged("TextMessage");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MediaId", DbType="NVarChar(250)")]
    public string MediaId {
        get {
            return this._MediaId;
        }
        set {
            if ((this._MediaId != value)) {
                this.SendPropertyChanging();
                this._MediaId = value;
                this.SendPropertyChanged("MediaId");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MediaUrl", DbType="NVarChar(500)")]
    public string MediaUrl {
        get {
            return this._MediaUrl;
        }
        set {
            if ((this._MediaUrl != value)) {
                this.SendPropertyChanging();
                this._MediaUrl = value;
                this.SendPropertyChanged("MediaUrl");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MimeType", DbType="NVarChar(250)")]
    public string MimeType {
        get {
            return this._MimeType;
        }
        set {
            if ((this._MimeType != value)) {
                this.SendPropertyChanging();
                this._MimeType = value;
                this.SendPropertyChanged("MimeType");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FileName", DbType="NVarChar(250)")]
    public string FileName {
        get {
            return this._FileName;
        }
        set {
            if ((this._FileName != value)) {
                this.SendPropertyChanging();
                this._FileName = value;
                this.SendPropertyChanged("FileName");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Caption", DbType="NVarChar(250)")]
    public string Caption {
        get {
            return this._Caption;
        }
        set {
            if ((this._Caption != value)) {
                this.SendPropertyChanging();
                this._Caption = value;
                this.SendPropertyChanged("Caption");
            }
        }
    }

    /// <summary>
    /// UpdateCheck.Never leaves this column out of the WHERE clause LINQ to SQL builds for UPDATE
    /// and DELETE; every other column, with no version column mapped, is still compared to its
    /// original value.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MediaData", DbType="VarBinary(MAX)", UpdateCheck=UpdateCheck.Never)]
    public System.Data.Linq.Binary MediaData {
        get {
            return this._MediaData;
        }
        set {
            // Uses Binary's equality operator; setting null when the field is already null raises
            // nothing.
            if ((this._MediaData != value)) {
                this.SendPropertyChanging();
                this._MediaData = value;
                this.SendPropertyChanged("MediaData");
            }
        }
    }

    /// <summary>
    /// Plain DateTime2 has seven fractional digits, matching DateTime's 100-nanosecond ticks, so a
    /// stored value reads back without rounding.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateCreated", DbType="DateTime2")]
    public System.Nullable<System.DateTime> DateCreated {
        get {
            return this._DateCreated;
        }
        set {
            if ((this._DateCreated != value)) {
                this.SendPropertyChanging();
                this._DateCreated = value;
                this.SendPropertyChanged("DateCreated");
            }
        }
    }

    /// <summary>
    /// Three states: null, false and true; a test such as Replied == true treats null the same as
    /// false.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Replied", DbType="Bit")]
    public System.Nullable<bool> Replied {
        get {
            return this._Replied;
        }
        set {
            if ((this._Replied != value)) {
                this.SendPropertyChanging();
                this._Replied = value;
                this.SendPropertyChanged("Replied");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReplyText", DbType="NVarChar(500)")]
    public string ReplyText {
        get {
            return this._ReplyText;
        }
        set {
            if ((this._ReplyText != value)) {
                this.SendPropertyChanging();
                this._ReplyText = value;
                this.SendPropertyChanged("ReplyText");
            }
        }
    }

    /// <summary>
    /// NVarChar(10) counts UTF-16 code units, not visible characters: an emoji outside the Basic
    /// Multilingual Plane takes 2 units, so a flag made of two such code points takes 4 of the 10.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReactionEmoji", DbType="NVarChar(10)")]
    public string ReactionEmoji {
        get {
            return this._ReactionEmoji;
        }
        set {
            if ((this._ReactionEmoji != value)) {
                this.SendPropertyChanging();
                this._ReactionEmoji = value;
                this.SendPropertyChanged("ReactionEmoji");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReplyToMessageId", DbType="NVarChar(150)")]
    public string ReplyToMessageId {
        get {
            return this._ReplyToMessageId;
        }
        set {
            if ((this._ReplyToMessageId != value)) {
                this.SendPropertyChanging();
                this._ReplyToMessageId = value;
                this.SendPropertyChanged("ReplyToMessageId");
            }
        }
    }

    /// <summary>
    /// Non-nullable bool, so a row loaded from this NOT NULL column never leaves it unset.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsRead", DbType="Bit NOT NULL")]
    public bool IsRead {
        get {
            return this._IsRead;
        }
        set {
            if ((this._IsRead != value)) {
                this.SendPropertyChanging();
                this._IsRead = value;
                this.SendPropertyChanged("IsRead");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsFavourite", DbType="Bit NOT NULL")]
    public bool IsFavourite {
        get {
            return this._IsFavourite;
        }
        set {
            if ((this._IsFavourite != value)) {
                this.SendPropertyChanging();
                this._IsFavourite = value;
                this.SendPropertyChanged("IsFavourite");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsNoted", DbType="Bit NOT NULL")]
    public bool IsNoted {
        get {
            return this._IsNoted;
        }
        set {
            if ((this._IsNoted != value)) {
                this.SendPropertyChanging();
                this._IsNoted = value;
                this.SendPropertyChanged("IsNoted");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BusinessNumber", DbType="NVarChar(20)")]
    public string BusinessNumber {
        get {
            return this._BusinessNumber;
        }
        set {
            if ((this._BusinessNumber != value)) {
                this.SendPropertyChanging();
                this._BusinessNumber = value;
                this.SendPropertyChanged("BusinessNumber");
            }
        }
    }

    /// <summary>
    /// Subscribed to by a DataContext when it tracks this object; with no subscriber the setters
    /// still store values but nothing records the change.
    /// </summary>
    public event PropertyChangingEventHandler PropertyChanging;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises with the shared empty-name arguments; virtual so a derived class can add work before
    /// each change.
    /// </summary>
    protected virtual void SendPropertyChanging() {
        if ((this.PropertyChanging != null)) {
            this.PropertyChanging(this, emptyChangingEventArgs);
        }
    }

    /// <summary>
    /// Builds new arguments on each call carrying the property name, so a listener can tell which
    /// member changed.
    /// </summary>
    protected virtual void SendPropertyChanged(String propertyName) {
        if ((this.PropertyChanged != null)) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
