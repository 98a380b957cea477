/*
 * LINQ to SQL entity for one group membership row, with a generated key and a nullable caller id.
 * Each setter acts only on a real change: it raises PropertyChanging before it stores the value
 * and PropertyChanged after. That is how an attached DataContext learns which rows and columns to
 * write on SubmitChanges.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

/// <summary>
/// Maps a row of dbo.TH_Group, the membership of a caller in a group.
/// </summary>
[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_Group")]
public class TH_Group : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// A single empty-named args object is shared by every instance, so a change notification needs
    /// no allocation.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    private int _GroupID;
    private System.Nullable<int> _CallerID;
    public TH_Group() {
    }

    /// <summary>
    /// The identity key is left out of the INSERT, and AutoSync.OnInsert copies the generated value
    /// back after SubmitChanges; until then a new row reads 0.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
    public int GroupID {
        get {
            return this._GroupID;
        }
        set {
            // Assigning the current value raises no events, so the row is not marked as changed.
            if ((this._GroupID != value)) {
                this.SendPropertyChanging();
                this._GroupID = value;
                this.SendPropertyChanged("GroupID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CallerID", DbType="Int")]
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

    public event PropertyChangingEventHandler PropertyChanging;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Always sends the shared args, so handlers cannot tell which property is about to change.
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
