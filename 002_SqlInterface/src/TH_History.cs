/*
 * LINQ to SQL entity for one row of the history table, with a nullable property for every column
 * except the identity key and the version column. Each setter compares the new value with the
 * stored one. On a real change it raises PropertyChanging before it writes the field and
 * PropertyChanged after, which is how an attached DataContext learns that the row is modified and
 * which columns belong in the UPDATE. HistoryID and SSMA_TimeStamp are produced by the database
 * and refreshed from it by AutoSync after SubmitChanges.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

/// <summary>
/// Maps a row of dbo.TH_History, one history entry of a caller. Every column uses UpdateCheck.Never,
/// so update conflicts are decided by the rowversion column alone.
/// </summary>
[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_History")]
public class TH_History : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// The args are shared by all instances because PropertyChanging carries no property name here,
    /// so one object serves every change without an allocation.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    /// <summary>
    /// LINQ to SQL fills these fields directly through each column's Storage name when it loads a
    /// row, so loading raises no change events.
    /// </summary>
    private int _HistoryID;
    private System.Nullable<int> _CallerID;
    /// <summary>
    /// DateTime2(0) keeps no fractional seconds, so a value written with milliseconds reads back in
    /// whole seconds.
    /// </summary>
    private System.Nullable<System.DateTime> _EntryDateTime;
    private string _Prize;
    private System.Data.Linq.Binary _SSMA_TimeStamp;
    private System.Nullable<int> _ShowProfileID;
    private string _Topic;
    private System.Nullable<bool> _Noted;
    /// <summary>
    /// The nullable value types mirror nullable SmallInt and TinyInt columns: null means SQL NULL,
    /// which is distinct from 0.
    /// </summary>
    private System.Nullable<short> _NotedState;
    private System.Nullable<byte> _NotedOrder;
    private System.Nullable<int> _NotedPhoneNumberID;
    private System.Nullable<byte> _NotedClientID;
    private System.Nullable<byte> _SystemIndex;
    private System.Nullable<int> _StudioLineBits;
    private string _Accompaniment;
    private System.Nullable<byte> _NoOfTickets;
    private System.Nullable<byte> _StudioID;
    private System.Nullable<System.DateTime> _PrizeSent;
    private string _PrizeSentBy;
    private System.Nullable<int> _WinnerReference;
    public TH_History() {
    }

    /// <summary>
    /// The identity key is left out of the INSERT and copied back by AutoSync.OnInsert, so
    /// HistoryID reads 0 on a new row until SubmitChanges succeeds.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HistoryID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
    public int HistoryID {
        get {
            return this._HistoryID;
        }
        set {
            // Assigning the current value does nothing: no events fire and the context does not
            // mark the row as changed.
            if ((this._HistoryID != value)) {
                // Changing must fire before the field is written, because a tracking DataContext
                // copies the row's original values when it first hears of a change; with the order
                // swapped, the new value would be kept as the original and the UPDATE would miss
                // it.
                this.SendPropertyChanging();
                this._HistoryID = value;
                // The name passed must match the property, so that bound listeners refresh the
                // right value.
                this.SendPropertyChanged("HistoryID");
            }
        }
    }

    /// <summary>
    /// This is a plain nullable Int with no mapped association, so this class does not check the
    /// value against any caller row.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallerID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<int> CallerID {
        get {
            return this._CallerID;
        }
        set {
            if ((this._CallerID != value)) {
                this.SendPropertyChanging();
                this._CallerID = value;
                this.SendPropertyChanged("CallerID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EntryDateTime", DbType="DateTime2(0)", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<System.DateTime> EntryDateTime {
        get {
            return this._EntryDateTime;
        }
        set {
            if ((this._EntryDateTime != value)) {
                this.SendPropertyChanging();
                this._EntryDateTime = value;
                this.SendPropertyChanged("EntryDateTime");
            }
        }
    }

    /// <summary>
    /// The setter does not enforce the 150-character limit of the column; longer text is sent to
    /// the server as it is.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Prize", DbType="NVarChar(150)", UpdateCheck=UpdateCheck.Never)]
    public string Prize {
        get {
            return this._Prize;
        }
        set {
            if ((this._Prize != value)) {
                this.SendPropertyChanging();
                this._Prize = value;
                this.SendPropertyChanged("Prize");
            }
        }
    }

    /// <summary>
    /// As the version column, it joins the key in the WHERE clause of every UPDATE and DELETE. If
    /// another writer saved the row after it was read, no row matches and SubmitChanges throws
    /// ChangeConflictException. AutoSync.Always reloads the new rowversion after each insert and
    /// update, so a later SubmitChanges on the same object compares against the current value.
    /// Example: this object is read with version A, another client saves version B, and this
    /// object's update then finds no row with A and fails.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SSMA_TimeStamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
    public System.Data.Linq.Binary SSMA_TimeStamp {
        get {
            return this._SSMA_TimeStamp;
        }
        set {
            // Binary overloads != to compare byte contents, so a new Binary with equal bytes
            // counts as unchanged.
            if ((this._SSMA_TimeStamp != value)) {
                this.SendPropertyChanging();
                this._SSMA_TimeStamp = value;
                this.SendPropertyChanged("SSMA_TimeStamp");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowProfileID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<int> ShowProfileID {
        get {
            return this._ShowProfileID;
        }
        set {
            if ((this._ShowProfileID != value)) {
                this.SendPropertyChanging();
                this._ShowProfileID = value;
                this.SendPropertyChanged("ShowProfileID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Topic", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
    public string Topic {
        get {
            return this._Topic;
        }
        set {
            if ((this._Topic != value)) {
                this.SendPropertyChanging();
                this._Topic = value;
                this.SendPropertyChanged("Topic");
            }
        }
    }

    /// <summary>
    /// A nullable bool gives three states: true, false and SQL NULL.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Noted", DbType="Bit", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<bool> Noted {
        get {
            return this._Noted;
        }
        set {
            if ((this._Noted != value)) {
                this.SendPropertyChanging();
                this._Noted = value;
                this.SendPropertyChanged("Noted");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NotedState", DbType="SmallInt", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<short> NotedState {
        get {
            return this._NotedState;
        }
        set {
            if ((this._NotedState != value)) {
                this.SendPropertyChanging();
                this._NotedState = value;
                this.SendPropertyChanged("NotedState");
            }
        }
    }

    /// <summary>
    /// TinyInt maps to byte, so only 0 to 255 fit; an unchecked cast of the int 300 stores 44.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NotedOrder", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<byte> NotedOrder {
        get {
            return this._NotedOrder;
        }
        set {
            if ((this._NotedOrder != value)) {
                this.SendPropertyChanging();
                this._NotedOrder = value;
                this.SendPropertyChanged("NotedOrder");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NotedPhoneNumberID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<int> NotedPhoneNumberID {
        get {
            return this._NotedPhoneNumberID;
        }
        set {
            if ((this._NotedPhoneNumberID != value)) {
                this.SendPropertyChanging();
                this._NotedPhoneNumberID = value;
                this.SendPropertyChanged("NotedPhoneNumberID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NotedClientID", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<byte> NotedClientID {
        get {
            return this._NotedClientID;
        }
        set {
            if ((this._NotedClientID != value)) {
                this.SendPropertyChanging();
                this._NotedClientID = value;
                this.SendPropertyChanged("NotedClientID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SystemIndex", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<byte> SystemIndex {
        get {
            return this._SystemIndex;
        }
        set {
            if ((this._SystemIndex != value)) {
                this.SendPropertyChanging();
                this._SystemIndex = value;
                this.SendPropertyChanged("SystemIndex");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StudioLineBits", DbType="Int", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<int> StudioLineBits {
        get {
            return this._StudioLineBits;
        }
        set {
            if ((this._StudioLineBits != value)) {
                this.SendPropertyChanging();
                this._StudioLineBits = value;
                this.SendPropertyChanged("StudioLineBits");
            }
        }
    }

    /// <summary>
    /// NVarChar(255), like Topic; the setter does no length check.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Accompaniment", DbType="NVarChar(255)", UpdateCheck=UpdateCheck.Never)]
    public string Accompaniment {
        get {
            return this._Accompaniment;
        }
        set {
            if ((this._Accompaniment != value)) {
                this.SendPropertyChanging();
                this._Accompaniment = value;
                this.SendPropertyChanged("Accompaniment");
            }
        }
    }

    /// <summary>
    /// NoOfTickets is a TinyInt, so it holds 0 to 255 or null.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NoOfTickets", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<byte> NoOfTickets {
        get {
            return this._NoOfTickets;
        }
        set {
            if ((this._NoOfTickets != value)) {
                this.SendPropertyChanging();
                this._NoOfTickets = value;
                this.SendPropertyChanged("NoOfTickets");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StudioID", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<byte> StudioID {
        get {
            return this._StudioID;
        }
        set {
            if ((this._StudioID != value)) {
                this.SendPropertyChanging();
                this._StudioID = value;
                this.SendPropertyChanged("StudioID");
            }
        }
    }

    /// <summary>
    /// Uses the same whole-second DateTime2(0) storage as EntryDateTime.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrizeSent", DbType="DateTime2(0)", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<System.DateTime> PrizeSent {
        get {
            return this._PrizeSent;
        }
        set {
            if ((this._PrizeSent != value)) {
                this.SendPropertyChanging();
                this._PrizeSent = value;
                this.SendPropertyChanged("PrizeSent");
            }
        }
    }

    /// <summary>
    /// The 100-character limit comes from the column, not from the setter.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrizeSentBy", DbType="NVarChar(100)", UpdateCheck=UpdateCheck.Never)]
    public string PrizeSentBy {
        get {
            return this._PrizeSentBy;
        }
        set {
            if ((this._PrizeSentBy != value)) {
                this.SendPropertyChanging();
                this._PrizeSentBy = value;
                this.SendPropertyChanged("PrizeSentBy");
            }
        }
    }

    /// <summary>
    /// A nullable Int with no mapped association, so LINQ to SQL does not resolve it to another
    /// row.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WinnerReference", DbType="Int", UpdateCheck=UpdateCheck.Never)]
    public System.Nullable<int> WinnerReference {
        get {
            return this._WinnerReference;
        }
        set {
            if ((this._WinnerReference != value)) {
                this.SendPropertyChanging();
                this._WinnerReference = value;
                this.SendPropertyChanged("WinnerReference");
            }
        }
    }

    /// <summary>
    /// Raised by the setters; an attached DataContext uses PropertyChanging to start tracking
    /// changes to this row.
    /// </summary>
    public event PropertyChangingEventHandler PropertyChanging;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Sends the shared empty-named args, so handlers cannot tell which property is about to
    /// change.
    /// </summary>
    protected virtual void SendPropertyChanging() {
        if ((this.PropertyChanging != null)) {
            this.PropertyChanging(this, emptyChangingEventArgs);
        }
    }

    /// <summary>
    /// Creates new args carrying the property name for each change; the method is virtual, so a
    /// subclass can override it to add behavior around the notification.
    /// </summary>
    protected virtual void SendPropertyChanged(String propertyName) {
        if ((this.PropertyChanged != null)) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
