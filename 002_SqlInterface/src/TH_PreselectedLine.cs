/*
 * Maps each row of dbo.TH_PreselectedLine to one object: an identity ListID, a SystemIndex, a
 * name, date and description, then sixteen optional integer columns Channel1 to Channel16 and
 * sixteen optional text columns Channel1Number to Channel16Number. Each of the 37 properties
 * follows the same pattern: the getter returns its private field, and the setter, only when the
 * new value differs, raises PropertyChanging, stores the value and raises PropertyChanged with its
 * own name. LINQ to SQL uses the Storage field names to fill an object from a query without going
 * through the setters, and listens to PropertyChanging to learn that an object it tracks has been
 * edited.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_PreselectedLine")]
public class TH_PreselectedLine : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// A single static instance, created once for the type, is passed on every PropertyChanging
    /// raise; its empty name tells a listener only that some property of this object is about to
    /// change.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

    /// <summary>
    /// Backs ListID; it holds 0 on a new object until the database assigns the key at insert.
    /// </summary>
    private int _ListID;

    /// <summary>
    /// Plain int rather than int?, so it can never hold null; a new object carries 0 here until a
    /// caller sets it.
    /// </summary>
    private int _SystemIndex;

    /// <summary>
    /// Backs ListName, which the database limits to 100 characters.
    /// </summary>
    private string _ListName;

    /// <summary>
    /// Nullable, so a list can have no date; the setter treats null and a date as different and
    /// raises events on either transition.
    /// </summary>
    private System.Nullable<System.DateTime> _ListDate;

    private string _ListDescription;

    /// <summary>
    /// Sixteen fixed channel slots, Channel1 to Channel16, each in its own nullable field rather
    /// than a collection, so this class offers no way to loop over them by index; null means the
    /// slot holds no value.
    /// </summary>
    private System.Nullable<int> _Channel1;

    private System.Nullable<int> _Channel2;

    private System.Nullable<int> _Channel3;

    private System.Nullable<int> _Channel4;

    private System.Nullable<int> _Channel5;

    private System.Nullable<int> _Channel6;

    private System.Nullable<int> _Channel7;

    private System.Nullable<int> _Channel8;

    private System.Nullable<int> _Channel9;

    private System.Nullable<int> _Channel10;

    private System.Nullable<int> _Channel11;

    private System.Nullable<int> _Channel12;

    private System.Nullable<int> _Channel13;

    private System.Nullable<int> _Channel14;

    private System.Nullable<int> _Channel15;

    private System.Nullable<int> _Channel16;

    /// <summary>
    /// Text companions of the channel slots, each up to 50 characters in the database; nothing in
    /// this class keeps _ChannelNNumber consistent with _ChannelN, so a caller may set one without
    /// the other.
    /// </summary>
    private string _Channel1Number;

    private string _Channel2Number;

    private string _Channel3Number;

    private string _Channel4Number;

    private string _Channel5Number;

    private string _Channel6Number;

    private string _Channel7Number;

    private string _Channel8Number;

    private string _Channel9Number;

    private string _Channel10Number;

    private string _Channel11Number;

    private string _Channel12Number;

    private string _Channel13Number;

    private string _Channel14Number;

    private string _Channel15Number;

    private string _Channel16Number;

    /// <summary>
    /// Leaves every field at its default: ListID and SystemIndex at 0, and all strings, the date
    /// and all sixteen channel values at null.
    /// </summary>
    public TH_PreselectedLine() {
    }

    /// <summary>
    /// The database assigns the key on insert and AutoSync.OnInsert reads it back into _ListID
    /// after submission, so code must not rely on ListID before the row is saved.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ListID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
    public int ListID {
        get {
            return this._ListID;
        }
        set {
            // Writing 0 over 0 returns without raising either event, so reassigning an unchanged
            // value leaves listeners unnotified.
            if ((this._ListID != value)) {
                this.SendPropertyChanging();
                this._ListID = value;
                this.SendPropertyChanged("ListID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SystemIndex", DbType = "Int")]
    public int SystemIndex {
        get {
            return this._SystemIndex;
        }
        set {
            // With _SystemIndex at 2, assigning 2 does nothing; assigning 3 raises
            // PropertyChanging, stores 3, then raises PropertyChanged("SystemIndex").
            if ((this._SystemIndex != value)) {
                this.SendPropertyChanging();
                this._SystemIndex = value;
                this.SendPropertyChanged("SystemIndex");
            }
        }
    }

    /// <summary>
    /// NVarChar(100) allows up to 100 characters; the setter accepts any length, and only the
    /// column limits it.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ListName", DbType = "NVarChar(100)")]
    public string ListName {
        get {
            return this._ListName;
        }
        set {
            // String inequality compares characters, so assigning an equal but separate string,
            // such as a re-read "Morning", raises nothing.
            if ((this._ListName != value)) {
                this.SendPropertyChanging();
                this._ListName = value;
                this.SendPropertyChanged("ListName");
            }
        }
    }

    /// <summary>
    /// DateTime2(0) keeps no fractional seconds, so a value such as 10:15:30.750 does not come back
    /// with its .750 after a save and reload.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ListDate", DbType = "DateTime2(0)")]
    public System.Nullable<System.DateTime> ListDate {
        get {
            return this._ListDate;
        }
        set {
            // Lifted comparison on DateTime?: null to null is no change, while null to a date, a
            // date to null or one date to another each raises both events.
            if ((this._ListDate != value)) {
                this.SendPropertyChanging();
                this._ListDate = value;
                this.SendPropertyChanged("ListDate");
            }
        }
    }

    /// <summary>
    /// Up to 255 characters in the database; null is allowed because the column is not declared NOT
    /// NULL.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ListDescription", DbType = "NVarChar(255)")]
    public string ListDescription {
        get {
            return this._ListDescription;
        }
        set {
            if ((this._ListDescription != value)) {
                this.SendPropertyChanging();
                this._ListDescription = value;
                this.SendPropertyChanged("ListDescription");
            }
        }
    }

    /// <summary>
    /// First of the sixteen channel slots; every slot uses the same guarded setter, so changing
    /// Channel1 from null to 4 raises PropertyChanging, stores 4, then raises
    /// PropertyChanged("Channel1").
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel1", DbType = "Int")]
    public System.Nullable<int> Channel1 {
        get {
            return this._Channel1;
        }
        set {
            if ((this._Channel1 != value)) {
                this.SendPropertyChanging();
                this._Channel1 = value;
                this.SendPropertyChanged("Channel1");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel2", DbType = "Int")]
    public System.Nullable<int> Channel2 {
        get {
            return this._Channel2;
        }
        set {
            if ((this._Channel2 != value)) {
                this.SendPropertyChanging();
                this._Channel2 = value;
                this.SendPropertyChanged("Channel2");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel3", DbType = "Int")]
    public System.Nullable<int> Channel3 {
        get {
            return this._Channel3;
        }
        set {
            if ((this._Channel3 != value)) {
                this.SendPropertyChanging();
                this._Channel3 = value;
                this.SendPropertyChanged("Channel3");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel4", DbType = "Int")]
    public System.Nullable<int> Channel4 {
        get {
            return this._Channel4;
        }
        set {
            if ((this._Channel4 != value)) {
                this.SendPropertyChanging();
                this._Channel4 = value;
                this.SendPropertyChanged("Channel4");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel5", DbType = "Int")]
    public System.Nullable<int> Channel5 {
        get {
            return this._Channel5;
        }
        set {
            if ((this._Channel5 != value)) {
                this.SendPropertyChanging();
                this._Channel5 = value;
                this.SendPropertyChanged("Channel5");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel6", DbType = "Int")]
    public System.Nullable<int> Channel6 {
        get {
            return this._Channel6;
        }
        set {
            if ((this._Channel6 != value)) {
                this.SendPropertyChanging();
                this._Channel6 = value;
                this.SendPropertyChanged("Channel6");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel7", DbType = "Int")]
    public System.Nullable<int> Channel7 {
        get {
            return this._Channel7;
        }
        set {
            if ((this._Channel7 != value)) {
                this.SendPropertyChanging();
                this._Channel7 = value;
                this.SendPropertyChanged("Channel7");
            }
        }
    }

    /// <summary>
    /// Channel8 is independent of Channel7 and Channel9: no property here checks order, gaps or
    /// duplicates, so the same value may appear in several slots.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel8", DbType = "Int")]
    public System.Nullable<int> Channel8 {
        get {
            return this._Channel8;
        }
        set {
            if ((this._Channel8 != value)) {
                this.SendPropertyChanging();
                this._Channel8 = value;
                this.SendPropertyChanged("Channel8");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel9", DbType = "Int")]
    public System.Nullable<int> Channel9 {
        get {
            return this._Channel9;
        }
        set {
            if ((this._Channel9 != value)) {
                this.SendPropertyChanging();
                this._Channel9 = value;
                this.SendPropertyChanged("Channel9");
            }
        }
    }

    /// <summary>
    /// Nullable like every slot, so reading Channel10 on an unset list gives null; check HasValue
    /// or use ?? before doing arithmetic with it.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel10", DbType = "Int")]
    public System.Nullable<int> Channel10 {
        get {
            return this._Channel10;
        }
        set {
            if ((this._Channel10 != value)) {
                this.SendPropertyChanging();
                this._Channel10 = value;
                this.SendPropertyChanged("Channel10");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel11", DbType = "Int")]
    public System.Nullable<int> Channel11 {
        get {
            return this._Channel11;
        }
        set {
            if ((this._Channel11 != value)) {
                this.SendPropertyChanging();
                this._Channel11 = value;
                this.SendPropertyChanged("Channel11");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel12", DbType = "Int")]
    public System.Nullable<int> Channel12 {
        get {
            return this._Channel12;
        }
        set {
            if ((this._Channel12 != value)) {
                this.SendPropertyChanging();
                this._Channel12 = value;
                this.SendPropertyChanged("Channel12");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel13", DbType = "Int")]
    public System.Nullable<int> Channel13 {
        get {
            return this._Channel13;
        }
        set {
            if ((this._Channel13 != value)) {
                this.SendPropertyChanging();
                this._Channel13 = value;
                this.SendPropertyChanged("Channel13");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel14", DbType = "Int")]
    public System.Nullable<int> Channel14 {
        get {
            return this._Channel14;
        }
        set {
            if ((this._Channel14 != value)) {
                this.SendPropertyChanging();
                this._Channel14 = value;
                this.SendPropertyChanged("Channel14");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel15", DbType = "Int")]
    public System.Nullable<int> Channel15 {
        get {
            return this._Channel15;
        }
        set {
            if ((this._Channel15 != value)) {
                this.SendPropertyChanging();
                this._Channel15 = value;
                this.SendPropertyChanged("Channel15");
            }
        }
    }

    /// <summary>
    /// Last slot; a seventeenth would need its own field, mapped property and table column, since
    /// nothing here is index-based.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel16", DbType = "Int")]
    public System.Nullable<int> Channel16 {
        get {
            return this._Channel16;
        }
        set {
            // Each name passed to SendPropertyChanged is a string literal, so renaming a property
            // without updating its string would report the old name to listeners.
            if ((this._Channel16 != value)) {
                this.SendPropertyChanging();
                this._Channel16 = value;
                this.SendPropertyChanged("Channel16");
            }
        }
    }

    /// <summary>
    /// Pairs with Channel1 only by name; the two are separate columns, and either can be null,
    /// empty or set without the other.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel1Number", DbType = "NVarChar(50)")]
    public string Channel1Number {
        get {
            return this._Channel1Number;
        }
        set {
            if ((this._Channel1Number != value)) {
                this.SendPropertyChanging();
                this._Channel1Number = value;
                this.SendPropertyChanged("Channel1Number");
            }
        }
    }

    /// <summary>
    /// Channel2Number through Channel15Number repeat this shape: an NVarChar(50) column, a string
    /// field and a guarded setter that passes its own name.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel2Number", DbType = "NVarChar(50)")]
    public string Channel2Number {
        get {
            return this._Channel2Number;
        }
        set {
            if ((this._Channel2Number != value)) {
                this.SendPropertyChanging();
                this._Channel2Number = value;
                this.SendPropertyChanged("Channel2Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel3Number", DbType = "NVarChar(50)")]
    public string Channel3Number {
        get {
            return this._Channel3Number;
        }
        set {
            if ((this._Channel3Number != value)) {
                this.SendPropertyChanging();
                this._Channel3Number = value;
                this.SendPropertyChanged("Channel3Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel4Number", DbType = "NVarChar(50)")]
    public string Channel4Number {
        get {
            return this._Channel4Number;
        }
        set {
            if ((this._Channel4Number != value)) {
                this.SendPropertyChanging();
                this._Channel4Number = value;
                this.SendPropertyChanged("Channel4Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel5Number", DbType = "NVarChar(50)")]
    public string Channel5Number {
        get {
            return this._Channel5Number;
        }
        set {
            if ((this._Channel5Number != value)) {
                this.SendPropertyChanging();
                this._Channel5Number = value;
                this.SendPropertyChanged("Channel5Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel6Number", DbType = "NVarChar(50)")]
    public string Channel6Number {
        get {
            return this._Channel6Number;
        }
        set {
            if ((this._Channel6Number != value)) {
                this.SendPropertyChanging();
                this._Channel6Number = value;
                this.SendPropertyChanged("Channel6Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel7Number", DbType = "NVarChar(50)")]
    public string Channel7Number {
        get {
            return this._Channel7Number;
        }
        set {
            if ((this._Channel7Number != value)) {
                this.SendPropertyChanging();
                this._Channel7Number = value;
                this.SendPropertyChanged("Channel7Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel8Number", DbType = "NVarChar(50)")]
    public string Channel8Number {
        get {
            return this._Channel8Number;
        }
        set {
            if ((this._Channel8Number != value)) {
                this.SendPropertyChanging();
                this._Channel8Number = value;
                this.SendPropertyChanged("Channel8Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel9Number", DbType = "NVarChar(50)")]
    public string Channel9Number {
        get {
            return this._Channel9Number;
        }
        set {
            if ((this._Channel9Number != value)) {
                this.SendPropertyChanging();
                this._Channel9Number = value;
                this.SendPropertyChanged("Channel9Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel10Number", DbType = "NVarChar(50)")]
    public string Channel10Number {
        get {
            return this._Channel10Number;
        }
        set {
            if ((this._Channel10Number != value)) {
                this.SendPropertyChanging();
                this._Channel10Number = value;
                this.SendPropertyChanged("Channel10Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel11Number", DbType = "NVarChar(50)")]
    public string Channel11Number {
        get {
            return this._Channel11Number;
        }
        set {
            if ((this._Channel11Number != value)) {
                this.SendPropertyChanging();
                this._Channel11Number = value;
                this.SendPropertyChanged("Channel11Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel12Number", DbType = "NVarChar(50)")]
    public string Channel12Number {
        get {
            return this._Channel12Number;
        }
        set {
            if ((this._Channel12Number != value)) {
                this.SendPropertyChanging();
                this._Channel12Number = value;
                this.SendPropertyChanged("Channel12Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel13Number", DbType = "NVarChar(50)")]
    public string Channel13Number {
        get {
            return this._Channel13Number;
        }
        set {
            if ((this._Channel13Number != value)) {
                this.SendPropertyChanging();
                this._Channel13Number = value;
                this.SendPropertyChanged("Channel13Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel14Number", DbType = "NVarChar(50)")]
    public string Channel14Number {
        get {
            return this._Channel14Number;
        }
        set {
            if ((this._Channel14Number != value)) {
                this.SendPropertyChanging();
                this._Channel14Number = value;
                this.SendPropertyChanged("Channel14Number");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel15Number", DbType = "NVarChar(50)")]
    public string Channel15Number {
        get {
            return this._Channel15Number;
        }
        set {
            if ((this._Channel15Number != value)) {
                this.SendPropertyChanging();
                this._Channel15Number = value;
                this.SendPropertyChanged("Channel15Number");
            }
        }
    }

    /// <summary>
    /// Last of the number columns, limited to 50 characters like the other fifteen.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Channel16Number", DbType = "NVarChar(50)")]
    public string Channel16Number {
        get {
            return this._Channel16Number;
        }
        set {
            if ((this._Channel16Number != value)) {
                this.SendPropertyChanging();
                this._Channel16Number = value;
                this.SendPropertyChanged("Channel16Number");
            }
        }
    }


    /// <summary>
    /// Raised with the empty-name args before any field changes, so a handler can still read the
    /// old value from the object.
    /// </summary>
    public event PropertyChangingEventHandler PropertyChanging;

    /// <summary>
    /// Raised after the store with the changed property's name, for example "ListName".
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Does nothing when no handler is subscribed; it is virtual, so a subclass can intercept or
    /// extend the notification.
    /// </summary>
    protected virtual void SendPropertyChanging() {
        if ((this.PropertyChanging != null)) {
            this.PropertyChanging(this, emptyChangingEventArgs);
        }
    }

    /// <summary>
    /// Creates a new PropertyChangedEventArgs on each call, unlike the shared args used for
    /// PropertyChanging.
    /// </summary>
    protected virtual void SendPropertyChanged(String propertyName) {
        if ((this.PropertyChanged != null)) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
