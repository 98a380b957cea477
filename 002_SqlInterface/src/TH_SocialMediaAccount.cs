/*
 * Maps one account configuration row for LINQ to SQL, keyed by its name rather than its numeric
 * identity. The key column is ApplicationName. ApplicationID is database-generated and re-read
 * after inserts and updates. The other columns are optional text values for authentication
 * settings. Each setter skips an equal value, otherwise raises PropertyChanging, stores the value
 * and raises PropertyChanged, so a tracking DataContext can copy originals before the first edit.
 */
namespace SqlInterface;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

/// <summary>
/// Maps a row of dbo.TH_SocialMediaAccounts. ApplicationName is the key; ApplicationID is an
/// identity that is not the key.
/// </summary>
[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TH_SocialMediaAccounts")]
public class TH_SocialMediaAccount : INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// Shared, empty-named change arguments: one allocation for all instances, and a listener
    /// learns only that the object is about to change.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    private int _ApplicationID;
    private System.Nullable<int> _ApplicationType;
    private string _ApplicationName;
    private string _ConsumerKey;
    private string _ConsumerSecret;
    private string _SignatureMethod;
    private string _Version;
    private string _Token;
    private string _TokenSecret;
    private string _ScreenName;
    private string _AppID;
    private string _Scope;
    private string _AppSecret;
    private string _Redirect;
    /// <summary>
    /// New objects start with ApplicationID 0 and every other field null, including the
    /// ApplicationName key, which must be set before insert.
    /// </summary>
    public TH_SocialMediaAccount() {
    }

    /// <summary>
    /// Generated by the database but not the key; AutoSync.Always makes LINQ to SQL read it back
    /// after both INSERT and UPDATE, so any value set here is replaced by the stored one after
    /// SubmitChanges.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplicationID", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true)]
    public int ApplicationID {
        get {
            return this._ApplicationID;
        }
        set {
            // Equal values are ignored: assigning 0 to a new object raises nothing.
            if ((this._ApplicationID != value)) {
                this.SendPropertyChanging();
                this._ApplicationID = value;
                this.SendPropertyChanged("ApplicationID");
            }
        }
    }

    /// <summary>
    /// Nullable int; null means no value was stored.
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

    /// <summary>
    /// The identity LINQ to SQL uses to track this object; two loads with the same name resolve to
    /// one instance in a DataContext, and changing this value on a tracked object is rejected at
    /// SubmitChanges.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplicationName", DbType="NVarChar(255) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
    public string ApplicationName {
        get {
            return this._ApplicationName;
        }
        set {
            // Compares text, so assigning the same name again raises nothing and leaves the key
            // untouched.
            if ((this._ApplicationName != value)) {
                this.SendPropertyChanging();
                this._ApplicationName = value;
                this.SendPropertyChanged("ApplicationName");
            }
        }
    }

    /// <summary>
    /// These columns are declared as NVarChar(255) or NVarChar(50); the mapping does not check
    /// lengths, so longer text reaches the database unchanged.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ConsumerKey", DbType="NVarChar(255)")]
    public string ConsumerKey {
        get {
            return this._ConsumerKey;
        }
        set {
            if ((this._ConsumerKey != value)) {
                this.SendPropertyChanging();
                this._ConsumerKey = value;
                this.SendPropertyChanged("ConsumerKey");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ConsumerSecret", DbType="NVarChar(255)")]
    public string ConsumerSecret {
        get {
            return this._ConsumerSecret;
        }
        set {
            if ((this._ConsumerSecret != value)) {
                this.SendPropertyChanging();
                this._ConsumerSecret = value;
                this.SendPropertyChanged("ConsumerSecret");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SignatureMethod", DbType="NVarChar(50)")]
    public string SignatureMethod {
        get {
            return this._SignatureMethod;
        }
        set {
            if ((this._SignatureMethod != value)) {
                this.SendPropertyChanging();
                this._SignatureMethod = value;
                this.SendPropertyChanged("SignatureMethod");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Version", DbType="NVarChar(50)")]
    public string Version {
        get {
            return this._Version;
        }
        set {
            if ((this._Version != value)) {
                this.SendPropertyChanging();
                this._Version = value;
                this.SendPropertyChanged("Version");
            }
        }
    }

    /// <summary>
    /// NVarChar(MAX) with UpdateCheck.Never: this column is not compared on UPDATE or DELETE, so a
    /// concurrent change to it alone raises no conflict.
    /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Token", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
    public string Token {
        get {
            return this._Token;
        }
        set {
            if ((this._Token != value)) {
                this.SendPropertyChanging();
                this._Token = value;
                this.SendPropertyChanged("Token");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TokenSecret", DbType="NVarChar(255)")]
    public string TokenSecret {
        get {
            return this._TokenSecret;
        }
        set {
            if ((this._TokenSecret != value)) {
                this.SendPropertyChanging();
                this._TokenSecret = value;
                this.SendPropertyChanged("TokenSecret");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ScreenName", DbType="NVarChar(50)")]
    public string ScreenName {
        get {
            return this._ScreenName;
        }
        set {
            if ((this._ScreenName != value)) {
                this.SendPropertyChanging();
                this._ScreenName = value;
                this.SendPropertyChanged("ScreenName");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AppID", DbType="NVarChar(255)")]
    public string AppID {
        get {
            return this._AppID;
        }
        set {
            if ((this._AppID != value)) {
                this.SendPropertyChanging();
                this._AppID = value;
                this.SendPropertyChanged("AppID");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scope", DbType="NVarChar(255)")]
    public string Scope {
        get {
            return this._Scope;
        }
        set {
            if ((this._Scope != value)) {
                this.SendPropertyChanging();
                this._Scope = value;
                this.SendPropertyChanged("Scope");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AppSecret", DbType="NVarChar(255)")]
    public string AppSecret {
        get {
            return this._AppSecret;
        }
        set {
            if ((this._AppSecret != value)) {
                this.SendPropertyChanging();
                this._AppSecret = value;
                this.SendPropertyChanged("AppSecret");
            }
        }
    }

    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Redirect", DbType="NVarChar(255)")]
    public string Redirect {
        get {
            return this._Redirect;
        }
        set {
            if ((this._Redirect != value)) {
                this.SendPropertyChanging();
                this._Redirect = value;
                this.SendPropertyChanged("Redirect");
            }
        }
    }

    public event PropertyChangingEventHandler PropertyChanging;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raised before each field write; the DataContext relies on this order to copy the old value
    /// first.
    /// </summary>
    protected virtual void SendPropertyChanging() {
        if ((this.PropertyChanging != null)) {
            this.PropertyChanging(this, emptyChangingEventArgs);
        }
    }

    /// <summary>
    /// Passes the changed property's name in new arguments; nothing happens with no handler
    /// attached.
    /// </summary>
    protected virtual void SendPropertyChanged(String propertyName) {
        if ((this.PropertyChanged != null)) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
