#pragma warning disable 1591
namespace SqlInterface
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Reflection;
	
	
	/// <summary>
	/// Data context of the CallerTHipPro database. GetServerDate and GetRemoteDate both read the
	/// server's local time through GETDATE.
	/// </summary>
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="CallerTHipPro")]
	public partial class CallerDataContext : System.Data.Linq.DataContext
	{
		
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
		public CallerDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public System.Data.Linq.Table<TH_Caller> TH_Callers
		{
			get
			{
				return this.GetTable<TH_Caller>();
			}
		}
		
		public System.Data.Linq.Table<TH_CallHistory> TH_CallHistories
		{
			get
			{
				return this.GetTable<TH_CallHistory>();
			}
		}
		
		public System.Data.Linq.Table<TH_PhoneNumber> TH_PhoneNumbers
		{
			get
			{
				return this.GetTable<TH_PhoneNumber>();
			}
		}
		
		public System.Data.Linq.Table<TH_PhoneType> TH_PhoneTypes
		{
			get
			{
				return this.GetTable<TH_PhoneType>();
			}
		}
		
		public System.Data.Linq.Table<TH_SmTwitterUser> TH_SmTwitterUsers
		{
			get
			{
				return this.GetTable<TH_SmTwitterUser>();
			}
		}
		
		public System.Data.Linq.Table<TH_SocialMedia> TH_SocialMedias
		{
			get
			{
				return this.GetTable<TH_SocialMedia>();
			}
		}
		
		public System.Data.Linq.Table<TH_SocialMediaAccount> TH_SocialMediaAccounts
		{
			get
			{
				return this.GetTable<TH_SocialMediaAccount>();
			}
		}
		
		public System.Data.Linq.Table<TH_History> TH_Histories
		{
			get
			{
				return this.GetTable<TH_History>();
			}
		}
		
		public System.Data.Linq.Table<TH_ShowProfile> TH_ShowProfiles
		{
			get
			{
				return this.GetTable<TH_ShowProfile>();
			}
		}
		
		public System.Data.Linq.Table<TH_Layouts> TH_Layouts
		{
			get
			{
				return this.GetTable<TH_Layouts>();
			}
		}
		
		public System.Data.Linq.Table<TH_CallOut> TH_CallOuts
		{
			get
			{
				return this.GetTable<TH_CallOut>();
			}
		}
		
		public System.Data.Linq.Table<TH_SQLQuery> TH_SQLQueries
		{
			get
			{
				return this.GetTable<TH_SQLQuery>();
			}
		}
		
		public System.Data.Linq.Table<TH_PreselectedLine> TH_PreselectedLines
		{
			get
			{
				return this.GetTable<TH_PreselectedLine>();
			}
		}
		
		public System.Data.Linq.Table<TH_ContentFilter> TH_ContentFilters
		{
			get
			{
				return this.GetTable<TH_ContentFilter>();
			}
		}
		
		public System.Data.Linq.Table<TH_Competition> TH_Competitions
		{
			get
			{
				return this.GetTable<TH_Competition>();
			}
		}
		
		public System.Data.Linq.Table<TH_Supervisor> TH_Supervisors
		{
			get
			{
				return this.GetTable<TH_Supervisor>();
			}
		}
		
		public System.Data.Linq.Table<TH_WebRTC> TH_WebRTCs
		{
			get
			{
				return this.GetTable<TH_WebRTC>();
			}
		}
		
		public System.Data.Linq.Table<TH_Message> TH_Messages
		{
			get
			{
				return this.GetTable<TH_Message>();
			}
		}
		
		public System.Data.Linq.Table<TH_Country> TH_Countries
		{
			get
			{
				return this.GetTable<TH_Country>();
			}
		}
		
		public System.Data.Linq.Table<TH_City> TH_Cities
		{
			get
			{
				return this.GetTable<TH_City>();
			}
		}
		
		public System.Data.Linq.Table<TH_CallerFlag> TH_CallerFlags
		{
			get
			{
				return this.GetTable<TH_CallerFlag>();
			}
		}
		
		public System.Data.Linq.Table<TH_Group> TH_Groups
		{
			get
			{
				return this.GetTable<TH_Group>();
			}
		}
		
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="IS_MEMBER", IsComposable=true)]
		[return: global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")]
		public System.Nullable<int> IsMember(string role)
		{
			return ((System.Nullable<int>)(this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), role).ReturnValue));
		}
		
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="GETDATE", IsComposable=true)]
		[return: global::System.Data.Linq.Mapping.ParameterAttribute(DbType="DateTime")]
		public System.Nullable<System.DateTime> GetServerDate()
		{
			return ((System.Nullable<System.DateTime>)(this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod()))).ReturnValue));
		}
		
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="GETDATE", IsComposable=true)]
		[return: global::System.Data.Linq.Mapping.ParameterAttribute(DbType="DateTime")]
		public System.Nullable<System.DateTime> GetRemoteDate()
		{
			return ((System.Nullable<System.DateTime>)(this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod()))).ReturnValue));
		}
	}
}
#pragma warning restore 1591
