/*
 * Maps each row of dbo.TH_WebRTC onto a TH_WebRTC object for LINQ to SQL queries and change
 * tracking. Every column has a private field, filled directly through its Storage name when rows
 * load. Each has a public property whose setter ignores equal values and otherwise raises
 * PropertyChanging, assigns and raises PropertyChanged. Two values come from the database: the
 * Guid key, and the ClusterID identity, which is re-read after every insert and update.
 * Description and TalkbackLabel opt out of concurrency checks; the other columns keep the default.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SqlInterface
{
    /// <summary>
    /// The table name includes the dbo schema, so generated SQL targets that schema explicitly.
    /// </summary>
    [Table(Name = "dbo.TH_WebRTC")]
    public class TH_WebRTC : INotifyPropertyChanging, INotifyPropertyChanged
    {

        /// <summary>
        /// ClusterID and StudioIndex are plain value types, so they read 0 rather than null until
        /// set or loaded.
        /// </summary>
        private System.Guid _Id;

        private int _ClusterID;

        private string _Label;

        private string _Description;

        private System.Nullable<System.DateTime> _StartUtc;

        private System.Nullable<System.DateTime> _ExpirationUtc;

        private string _DeviceName;

        private byte _StudioIndex;

        private System.Nullable<int> _CallerID;

        private string _FullName;

        private string _Email;

        private System.Nullable<bool> _VideoSupport;

        private System.Nullable<System.DateTime> _CreatedLtc;

        private System.Nullable<bool> _DualChannelAudioSupport;

        private string _DualChannelAudioChannel1Label;

        private string _DualChannelAudioChannel2Label;

        private string _AdditionalParameters;

        private System.Nullable<int> _TalkbackSupport;

        private string _TalkbackLabel;

        /// <summary>
        /// LINQ to SQL needs this parameterless constructor to create an instance for each row it
        /// reads.
        /// </summary>
        public TH_WebRTC()
        {
        }

        /// <summary>
        /// IsDbGenerated keeps the Guid out of INSERT statements, so a value assigned before
        /// inserting is not sent. As the primary key it identifies the row in update and delete
        /// statements and in the DataContext's identity cache.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Id", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, IsDbGenerated = true)]
        public System.Guid Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// This identity column is not the key. AutoSync.Always re-reads it after every insert and
        /// update, so after SubmitChanges the object holds the server's value, replacing anything a
        /// caller set.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ClusterID", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true)]
        public int ClusterID
        {
            get
            {
                return this._ClusterID;
            }
            set
            {
                if ((this._ClusterID != value))
                {
                    this.SendPropertyChanging();
                    this._ClusterID = value;
                    this.SendPropertyChanged("ClusterID");
                }
            }
        }

        /// <summary>
        /// CanBeNull=false marks Label as required in the mapping only; the setter itself accepts
        /// null.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Label", DbType = "NVarChar(50)", CanBeNull = false)]
        public string Label
        {
            get
            {
                return this._Label;
            }
            set
            {
                if ((this._Label != value))
                {
                    this.SendPropertyChanging();
                    this._Label = value;
                    this.SendPropertyChanged("Label");
                }
            }
        }

        /// <summary>
        /// UpdateCheck.Never leaves this NVarChar(MAX) text out of the concurrency WHERE clause. A
        /// concurrent change to Description alone therefore causes no conflict, and the text is not
        /// sent just for comparison.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Description", DbType = "NVarChar(MAX)", UpdateCheck = UpdateCheck.Never)]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                if ((this._Description != value))
                {
                    this.SendPropertyChanging();
                    this._Description = value;
                    this.SendPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// DateTime2(0) keeps no fractional seconds, so a value such as 10:15:30.7 does not come
        /// back with its .7 after a round trip. The DateTime Kind is not stored, so nothing here
        /// forces the value to be UTC.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_StartUtc", DbType = "DateTime2(0)")]
        public System.Nullable<System.DateTime> StartUtc
        {
            get
            {
                return this._StartUtc;
            }
            set
            {
                if ((this._StartUtc != value))
                {
                    this.SendPropertyChanging();
                    this._StartUtc = value;
                    this.SendPropertyChanged("StartUtc");
                }
            }
        }

        /// <summary>
        /// Nullable, so the column can be left without an expiration; lifted comparison makes null
        /// over null a no-op in the setter.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ExpirationUtc", DbType = "DateTime2(0)")]
        public System.Nullable<System.DateTime> ExpirationUtc
        {
            get
            {
                return this._ExpirationUtc;
            }
            set
            {
                if ((this._ExpirationUtc != value))
                {
                    this.SendPropertyChanging();
                    this._ExpirationUtc = value;
                    this.SendPropertyChanged("ExpirationUtc");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DeviceName", DbType = "NVarChar(50)", CanBeNull = false)]
        public string DeviceName
        {
            get
            {
                return this._DeviceName;
            }
            set
            {
                if ((this._DeviceName != value))
                {
                    this.SendPropertyChanging();
                    this._DeviceName = value;
                    this.SendPropertyChanged("DeviceName");
                }
            }
        }

        /// <summary>
        /// Mapped as byte, so values are 0 to 255 and the property never holds null.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_StudioIndex", DbType = "TinyInt")]
        public byte StudioIndex
        {
            get
            {
                return this._StudioIndex;
            }
            set
            {
                if ((this._StudioIndex != value))
                {
                    this.SendPropertyChanging();
                    this._StudioIndex = value;
                    this.SendPropertyChanged("StudioIndex");
                }
            }
        }

        /// <summary>
        /// Stored as a number only; no association is declared here, so the class does not load a
        /// related record.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_CallerID", DbType = "Int")]
        public System.Nullable<int> CallerID
        {
            get
            {
                return this._CallerID;
            }
            set
            {
                if ((this._CallerID != value))
                {
                    this.SendPropertyChanging();
                    this._CallerID = value;
                    this.SendPropertyChanged("CallerID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FullName", DbType = "NVarChar(50)")]
        public string FullName
        {
            get
            {
                return this._FullName;
            }
            set
            {
                if ((this._FullName != value))
                {
                    this.SendPropertyChanging();
                    this._FullName = value;
                    this.SendPropertyChanged("FullName");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Email", DbType = "NVarChar(50)")]
        public string Email
        {
            get
            {
                return this._Email;
            }
            set
            {
                if ((this._Email != value))
                {
                    this.SendPropertyChanging();
                    this._Email = value;
                    this.SendPropertyChanged("Email");
                }
            }
        }

        /// <summary>
        /// BIT maps to a nullable bool, so the property has three states: true, false, and null for
        /// a NULL column.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_VideoSupport", DbType = "BIT")]
        public System.Nullable<bool> VideoSupport
        {
            get
            {
                return this._VideoSupport;
            }
            set
            {
                if ((this._VideoSupport != value))
                {
                    this.SendPropertyChanging();
                    this._VideoSupport = value;
                    this.SendPropertyChanged("VideoSupport");
                }
            }
        }

        /// <summary>
        /// Also DateTime2(0), so only whole seconds are kept.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_CreatedLtc", DbType = "DateTime2(0)")]
        public System.Nullable<System.DateTime> CreatedLtc
        {
            get
            {
                return this._CreatedLtc;
            }
            set
            {
                if ((this._CreatedLtc != value))
                {
                    this.SendPropertyChanging();
                    this._CreatedLtc = value;
                    this.SendPropertyChanged("CreatedLtc");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DualChannelAudioSupport", DbType = "BIT")]
        public System.Nullable<bool> DualChannelAudioSupport
        {
            get
            {
                return this._DualChannelAudioSupport;
            }
            set
            {
                if ((this._DualChannelAudioSupport != value))
                {
                    this.SendPropertyChanging();
                    this._DualChannelAudioSupport = value;
                    this.SendPropertyChanged("DualChannelAudioSupport");
                }
            }
        }

        /// <summary>
        /// Each channel label is a plain string limited to 50 characters in the mapping; nothing
        /// here ties it to DualChannelAudioSupport being true.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DualChannelAudioChannel1Label", DbType = "nvarchar(50)")]
        public string DualChannelAudioChannel1Label
        {
            get
            {
                return this._DualChannelAudioChannel1Label;
            }
            set
            {
                if ((this._DualChannelAudioChannel1Label != value))
                {
                    this.SendPropertyChanging();
                    this._DualChannelAudioChannel1Label = value;
                    this.SendPropertyChanged("DualChannelAudioChannel1Label");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DualChannelAudioChannel2Label", DbType = "nvarchar(50)")]
        public string DualChannelAudioChannel2Label
        {
            get
            {
                return this._DualChannelAudioChannel2Label;
            }
            set
            {
                if ((this._DualChannelAudioChannel2Label != value))
                {
                    this.SendPropertyChanging();
                    this._DualChannelAudioChannel2Label = value;
                    this.SendPropertyChanged("DualChannelAudioChannel2Label");
                }
            }
        }

        /// <summary>
        /// Unbounded text held as a single string; this class does not parse or validate it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AdditionalParameters", DbType = "nvarchar(max)")]
        public string AdditionalParameters
        {
            get
            {
                return this._AdditionalParameters;
            }
            set
            {
                if ((this._AdditionalParameters != value))
                {
                    this.SendPropertyChanging();
                    this._AdditionalParameters = value;
                    this.SendPropertyChanged("AdditionalParameters");
                }
            }
        }

        /// <summary>
        /// Stored as a nullable int rather than a bit like VideoSupport, so it can carry values
        /// other than on and off.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TalkbackSupport", DbType = "Int", CanBeNull = true)]
        public System.Nullable<int> TalkbackSupport
        {
            get
            {
                return this._TalkbackSupport;
            }
            set
            {
                if ((this._TalkbackSupport != value))
                {
                    this.SendPropertyChanging();
                    this._TalkbackSupport = value;
                    this.SendPropertyChanged("TalkbackSupport");
                }
            }
        }

        /// <summary>
        /// Excluded from concurrency checks like Description, so concurrent edits to the label
        /// alone do not conflict; the mapping limits it to 10 characters.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TalkbackLabel", DbType = "NVarChar(10)", UpdateCheck = UpdateCheck.Never)]
        public string TalkbackLabel
        {
            get
            {
                return this._TalkbackLabel;
            }
            set
            {
                if ((this._TalkbackLabel != value))
                {
                    this.SendPropertyChanging();
                    this._TalkbackLabel = value;
                    this.SendPropertyChanged("TalkbackLabel");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before each assignment so a listening DataContext can copy the original values
        /// first; the null check avoids invoking an event with no subscribers.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                // One static args object serves all properties, so raising this event allocates
                // nothing.
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Reports the changed property by name; the string must match the property name for
        /// bindings to refresh.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Static field initializers run before the type's first use, so this exists before any
        /// setter can call SendPropertyChanging.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
}
#pragma warning restore 1591
