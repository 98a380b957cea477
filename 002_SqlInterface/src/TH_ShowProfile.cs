/*
 * Maps one show row, holding a name, free-text topics, a start time and three optional numeric
 * references, for LINQ to SQL. Each setter returns early on an equal value, otherwise raises
 * PropertyChanging, writes its field and raises PropertyChanged. A tracking DataContext uses the
 * first PropertyChanging to copy original values, which later decide what goes into an UPDATE.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

/// <summary>
/// Maps a row of dbo.TH_ShowProfiles, one show with its studio, layout and colour scheme.
/// </summary>
[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_ShowProfiles")]
public class TH_ShowProfile : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// Shared by all instances; carries an empty property name, so it signals only that some member
    /// is about to change.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    private int _ShowProfileID;
    private string _ShowName;
    private string _ShowTopics;
    private System.Nullable<System.DateTime> _ShowDateTime;
    private System.Nullable<short> _StudioID;
    private System.Nullable<int> _LayoutID;
    private System.Nullable<int> _ShowColourSchemeID;
    /// <summary>
    /// New objects start with ShowProfileID 0 and every other field null.
    /// </summary>
    public TH_ShowProfile() {
    }

    /// <summary>
    /// Identity key filled by the database; after SubmitChanges inserts the row, AutoSync.OnInsert
    /// copies the generated number back into this field.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowProfileID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
    public int ShowProfileID {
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

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowName", DbType="NVarChar(100)")]
    public string ShowName {
        get {
            return this._ShowName;
        }
        set {
            if ((this._ShowName != value)) {
                this.SendPropertyChanging();
                this._ShowName = value;
                this.SendPropertyChanged("ShowName");
            }
        }
    }

    /// <summary>
    /// Left out of the concurrency check on UPDATE and DELETE, so a conflicting change made
    /// elsewhere to this column alone is not detected.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowTopics", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
    public string ShowTopics {
        get {
            return this._ShowTopics;
        }
        set {
            if ((this._ShowTopics != value)) {
                this.SendPropertyChanging();
                this._ShowTopics = value;
                this.SendPropertyChanged("ShowTopics");
            }
        }
    }

    /// <summary>
    /// DateTime2(0) keeps no fractional seconds: a value of 20:15:30.7 is stored as 20:15:31, so
    /// the value read back can differ from the one that was set.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowDateTime", DbType="DateTime2(0)")]
    public System.Nullable<System.DateTime> ShowDateTime {
        get {
            return this._ShowDateTime;
        }
        set {
            if ((this._ShowDateTime != value)) {
                this.SendPropertyChanging();
                this._ShowDateTime = value;
                this.SendPropertyChanged("ShowDateTime");
            }
        }
    }

    /// <summary>
    /// SmallInt maps to short, range -32768 to 32767.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StudioID", DbType="SmallInt")]
    public System.Nullable<short> StudioID {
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
    /// Only a plain number here; no association is mapped, so nothing checks that the referenced
    /// row exists before submit.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LayoutID", DbType="Int")]
    public System.Nullable<int> LayoutID {
        get {
            return this._LayoutID;
        }
        set {
            if ((this._LayoutID != value)) {
                this.SendPropertyChanging();
                this._LayoutID = value;
                this.SendPropertyChanged("LayoutID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowColourSchemeID", DbType="Int")]
    public System.Nullable<int> ShowColourSchemeID {
        get {
            return this._ShowColourSchemeID;
        }
        set {
            if ((this._ShowColourSchemeID != value)) {
                this.SendPropertyChanging();
                this._ShowColourSchemeID = value;
                this.SendPropertyChanged("ShowColourSchemeID");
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

    /// <summary>
    /// Sends the changed property's name in new arguments each time; nothing is raised when no
    /// handler is attached.
    /// </summary>
    protected virtual void SendPropertyChanged(String propertyName) {
        if ((this.PropertyChanged != null)) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
