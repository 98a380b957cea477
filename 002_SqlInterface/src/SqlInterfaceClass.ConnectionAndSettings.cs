/*
 * Manages the SQL Server connection of SqlInterfaceClass and the settings that number formatting
 * and anonymity checks read. ConnectServer builds and stores a connection string.
 * CreateDataContext then replaces the shared _CallerDb context, and the other methods create it on
 * demand when it is null. Most methods catch their errors and report them through SendMsg to
 * SendMsgHandler subscribers; TestConnection(true) is the one that rethrows. The _bDbUpdateFailed
 * flag links UpdateMessageTable to CreateDataContext: after a failed schema update, no new context
 * is built until ConnectServer or UpdateMessageTable clears the flag. SetParameter fills fields
 * from positional string lists, and text helpers decode escaped message strings.
 */
namespace SqlInterface
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Data.SqlClient;
  using System.Reflection;
  using System.Security;
  using System.Resources;

  using GarnovexLogger;

  public partial class SqlInterfaceClass : IDisposable
  {
    /// <summary>
    /// Finalizer path; Dispose(false) does no work, because only the disposing branch releases
    /// _CallerDb.
    /// </summary>
    ~SqlInterfaceClass()
    {
      Dispose(false);
    }

    /// <summary>
    /// With disposing true, disposes the current data context and drops the phone type dictionary
    /// reference. Later calls find both null and do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // free managed resources
        if (_CallerDb != null)
          _CallerDb.Dispose();

        _CallerDb = null;
        if (_dicPhoneType != null)
          _dicPhoneType = null;
      }
    }

    // event signaling
    public event SendMsgEventHandler SendMsgHandler
    {
      // Subscriptions are forwarded to the private _SendMsgHandler event, which SendMsg raises.
      add
      {
        this._SendMsgHandler += value;
      }
      remove
      {
        this._SendMsgHandler -= value;
      }
    }
    /// <summary>
    /// Backing event; it is null while nobody is subscribed, and SendMsg checks for that.
    /// </summary>
    private event SendMsgEventHandler _SendMsgHandler;

    /// <summary>
    /// Runs the managed cleanup in Dispose(bool); the class can be reconnected afterwards, because
    /// CreateDataContext rebuilds _CallerDb from the stored connection string.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }

    // constructor
    public SqlInterfaceClass()
    {
      // Defaults before any SetParameter call. The connection string stays unset, so
      // CreateDataContext returns false until ConnectServer has run.
      _CallerDb = null;

      _nLocalTownId = 0;
      _nHomeCountryCodeId = 0;
      _bDisableNumberFormatting = false;
      // -1 selects no line interface, so GetInternalNumberLength falls to its default branch and
      // GetPbxNumber yields an empty number.
      _nCurrentLineInterface = -1;
      _nPotsIsndInternalNumberLength = 0;
      _nSipInternalNumberLength = 0;
      _dicPhoneType = new Dictionary<int, int>();

      _uSystemIndex = 0; // server is default
      // -1 is also what SetParameter type 3 restores when the studio line bits entry is missing.
      _nStudioLineBits = -1;
      _nStudioId = 0;
      _bCareAboutStudioId = true;

      _nAutoLockTime = 4;
      _bShowClearedInfoAfterAutoLock = false;

      _bRespectAnonymityRequest = true;
      _sAnonymityRequestInfo = "Anonymity requested";

      _bUseContentFilter = false;
      _nContentFilterId = 0;
      _nCurrentShowProfileId = 0;
      _bDbUpdateFailed = false;
    }

    /// <summary>
    /// Raises the event synchronously on the calling thread; without subscribers the message is
    /// silently dropped.
    /// </summary>
    public virtual void SendMsg(int nMsgType, UInt32 uCode, string strMessage)
    {
      if (_SendMsgHandler != null)
      {
        SendMsgEventArgs e = new SendMsgEventArgs(nMsgType, uCode, strMessage);
        this._SendMsgHandler(this, e);
      }
    }

    /// <summary>
    /// e.InnerException is typed Exception, so this recursion goes to the Exception overload. Inner
    /// exceptions are therefore reported first, innermost first, each with code 0. The SqlException
    /// itself follows with its severity class as the code. Example: Number 2714 with class 16 from
    /// "ConnectServer" sends "ConnectServer : &lt;source&gt; : &lt;message&gt;(2714)" with code 16.
    /// </summary>
    public virtual void SendErrorMsg(SqlException e, string strSource)
    {
      if (e == null)
        return;

      SendErrorMsg(e.InnerException, strSource);

      string strMsg = strSource + " : " + e.Source + " : " + e.Message + "(" + e.Number.ToString() + ")";
      SendMsg(0, (UInt32)e.Class, strMsg);
    }

    /// <summary>
    /// Same innermost-first order as the SqlException overload, but the code is always 0 and no
    /// error number is appended.
    /// </summary>
    public virtual void SendErrorMsg(Exception e, string strSource)
    {
      if (e == null)
        return;

      SendErrorMsg(e.InnerException, strSource);

      string strMsg = strSource + " : " + e.Source + " : " + e.Message;
      SendMsg(0, 0, strMsg);
    }

    // database interface public

    protected bool CreateDataContext()
    {
      // No connection string means ConnectServer has never run, so there is nothing to build from.
      if (_sConnectString == null)
        return false;

      try
      {
        // The old context is always disposed and cleared first. After a failed update, or when
        // construction throws, _CallerDb is left null.
        if (_CallerDb != null)
          _CallerDb.Dispose();
        _CallerDb = null;

        // A failed schema update blocks creation; UpdateMessageTable and ConnectServer reset this
        // flag before they call here.
        if (_bDbUpdateFailed == false)
        {
          _CallerDb = new CallerDataContext(_sConnectString);
          _CallerDb.Log = new LogDumper();

          return true;
        }
      }
      catch (SqlException e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }
      catch (System.Exception e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }

      // Reached when the update flag blocks creation or construction threw; the error has already
      // been reported.
      return false;
    }


    // database functions local

    private bool IsAnonymousNumber(string sNumber)
    {
      // Null numbers count as anonymous.
      bool bIsAnonymous = false;

      if (sNumber == null)
      {
        bIsAnonymous = true;
      }
      else
      {
        // Only the part before "@" is judged, so "anonymous@host" is checked as "anonymous".
        int nAdrPos = sNumber.IndexOf("@");
        if (nAdrPos >= 0)
          sNumber = sNumber.Substring(0, nAdrPos);

        string sNumberLwr = sNumber.ToLower();

        try
        {
          // An empty user part also counts; "***" anywhere in the number is enough.
          if (sNumber.Length == 0 || sNumberLwr.Equals("anonymous") || sNumberLwr.Equals("unknown") || sNumberLwr.Contains("***"))
            bIsAnonymous = true;

          // Configured entries were lowercased by SetParameter type 1, so an exact match against
          // the lowercased number is case-insensitive overall.
          if ( bIsAnonymous == false && _slistAnonymousCallSignalling != null && _slistAnonymousCallSignalling.Count > 0)
          {
            foreach (string sSignallingInfo in _slistAnonymousCallSignalling)
            {
              if (sSignallingInfo.Equals(sNumberLwr) == true)
              {
                bIsAnonymous = true;
                break;
              }

            }
          }
        }
        catch (System.Exception e)
        {
          SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
        }
      }

      return bIsAnonymous;
    }


    // database access
    public string BuildConnectString(string sDataSource, string sDatabase, string sUser, string sPassword, string sCustomProperty)
    {
      // sUser, sPassword and sCustomProperty must not be null, because their Length is read.
      // Example: ("srv","db","","","") gives "Data Source=srv; Initial Catalog=db; Integrated
      // Security=True".
      string sConnectString = "Data Source=" + sDataSource + "; Initial Catalog=" + sDatabase + "; ";

      // An empty user or an empty password alone is enough to switch to Windows authentication.
      if (sUser.Length == 0 || sPassword.Length == 0)
      {
        sConnectString += "Integrated Security=True";
      }
      else
      {
        sConnectString += "User ID=" + sUser + "; Password=" + sPassword;
      }

      // The custom property is appended verbatim after "; ", so it may hold several further
      // key=value pairs.
      if (sCustomProperty.Length != 0)
      {
        sConnectString += "; " + sCustomProperty;
      }

      return sConnectString;
    }

    public bool ConnectServer(string sDataSource, string sDatabase, string sUser, string sPassword, string sCustomProperty, ref string sErrorMessage)
    {
      // Stays empty on success, and also when the database merely does not exist; it is only
      // filled from caught exceptions.
      sErrorMessage = "";

      try
      {
        if (_CallerDb != null)
          DisconnectServer();

        _sConnectString = BuildConnectString(sDataSource, sDatabase, sUser, sPassword, sCustomProperty);

        // Cleared before CreateDataContext, otherwise an earlier failed update would block the new
        // connection.
        _bDbUpdateFailed = false;

        if ( CreateDataContext() == true )
        {
          // Runs before DatabaseExists, while the new context is in place.
          DatabaseTableUpdateCheck();

          bool bResult = _CallerDb.DatabaseExists();

          if (bResult == true)
          {
            // With no home country configured, the "DE" entry and its fixed name and prefix are
            // used. Otherwise only the dialling code is refreshed from the stored id.
            if (_nHomeCountryCodeId == 0)
            {
              _nHomeCountryCodeId = GetCountryCodeIdFromName("DE", true);
              _sHomeCountry = "Deutschland";
              _sHomeCountryCode = "+49";
            }
            else
            {
              _sHomeCountryCode = GetCountryCodeFromCountryCodeId(_nHomeCountryCodeId);
            }
          }

          return bResult;
        }
      }
      catch (SqlException e)
      {
        sErrorMessage = e.Source + " : " + e.Message;
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }
      catch (System.Exception e)
      {
        sErrorMessage = e.Source + " : " + e.Message;
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }

      // Only reached after an exception or a failed context creation. The context is dropped only
      // when an update failure was recorded; otherwise a context may stay for a later retry.
      if (_bDbUpdateFailed == true)
      {
        if (_CallerDb != null)
          _CallerDb.Dispose();
        _CallerDb = null;
      }

      return false;
    }

    /// <summary>
    /// Reuses the connection string stored by ConnectServer. _bDbUpdateFailed is not reset here, so
    /// after a failed update CreateDataContext refuses and this returns false.
    /// </summary>
    public bool ReconnectServer()
    {
      try
      {
        if (_CallerDb != null)
          DisconnectServer();

        if (CreateDataContext() == true)
        {
          // The throwing variant is used so that an unreachable server ends in the catch blocks
          // below instead of continuing.
          TestConnection(true);

          DatabaseTableUpdateCheck();

          return _CallerDb.DatabaseExists();
        }
      }
      catch (SqlException e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }
      catch (System.Exception e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }

      if (_bDbUpdateFailed == true)
      {
        if (_CallerDb != null)
          _CallerDb.Dispose();
        _CallerDb = null;
      }
      return false;
    }

    /// <summary>
    /// Leaves the stored connection string in place, so ReconnectServer and the lazy
    /// CreateDataContext calls can reopen later.
    /// </summary>
    public void DisconnectServer()
    {
      try
      {
        if (_CallerDb != null)
          _CallerDb.Dispose();
        _CallerDb = null;
      }
      catch (SqlException e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }
      catch (System.Exception e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }
    }

    public bool UpdateMessageTable()
    {
      // Creating the table with only the identity column, then adding each column separately, lets
      // the same sequence upgrade an existing table one column at a time.
      const string sCreateTableMessage = "CREATE TABLE TH_Message(ID int PRIMARY KEY IDENTITY)";
      bool bResult = false;
      // Cleared first so the CreateDataContext call below is not blocked by an earlier failure.
      _bDbUpdateFailed = false;

      if (_CallerDb == null)
      {
        CreateDataContext();
      }

      try
      {
        // create message table
        try
        {
          _CallerDb.ExecuteCommand(sCreateTableMessage);
        }
        catch (SqlException e)
        {
          switch (e.Number)
          {
            case 2705: // ID column allready exists from sDatabaseTable table (normal behavior)
            case 2714: // table is already create (normal behavior on client application)
              break;

            default:
              // Any other error aborts the whole update through the outer catch.
              throw;
          }
        }

        // add columns to message table

        // Incoming call

        try
        {
          // Every ALTER below ignores only the 2705 "already exists" number handled above. It can
          // therefore be rerun on every connect, and any other error stops the remaining steps.
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD CallerID int");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD ClientNumber NVarChar(20)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD ClientName NVarChar(50)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        // Generic message

        try
        {
          // NOT NULL columns carry a default so they can be added to a table that already holds
          // rows.
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD MessageID NVarChar(150) NOT NULL DEFAULT('')");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD MessageType NVarChar(50)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD TextMessage NVarChar(200)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD MediaId NVarChar(250)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD MediaUrl NVarChar(500)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD MimeType NVarChar(250)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD FileName NVarChar(250)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD Caption NVarChar(250)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD MediaData VarBinary(MAX)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD DateCreated datetime2(7)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD Replied Bit");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD ReplyText NVarChar(500)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD ReactionEmoji NVarChar(10)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD ReplyToMessageId NVarChar(150)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD IsRead Bit NOT NULL DEFAULT(0)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD IsFavourite Bit NOT NULL DEFAULT(0)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD IsNoted Bit NOT NULL DEFAULT(0)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        // additional columns for media message
        try
        {
          _CallerDb.ExecuteCommand("ALTER TABLE TH_Message ADD BusinessNumber NVarChar(20)");
        }
        catch (SqlException e) { if (e.Number != 2705) { throw; } }

        // Success depends on IsNeedUpdateForMessageTable reporting nothing left to do, not merely
        // on the ALTER statements not failing.
        if (IsNeedUpdateForMessageTable() == false)
        {
          bResult = true;
        }
      }
      catch (SqlException e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
        bResult = false;
      }
      catch (System.Exception e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
        bResult = false;
      }

      if (bResult == false)
      {
        // IsMember must return 1 for membership. A null context yields null, so the hint is sent
        // then as well.
        if (_CallerDb?.IsMember("db_owner") != 1)
          SendMsg(0, 0, "Database user has no db_owner right");
      }

      // Feeds CreateDataContext: a false result blocks new contexts until the flag is cleared
      // again.
      _bDbUpdateFailed = !bResult;
      return bResult;
    }

    /// <summary>
    /// False when there is no context, and also when the existence check throws; the error is
    /// reported first.
    /// </summary>
    public bool IsDatabaseOpen()
    {
      if (_CallerDb != null)
      {
        try
        {
          return _CallerDb.DatabaseExists();
        }
        catch (SqlException e)
        {
          SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
        }
        catch (System.Exception e)
        {
          SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
        }
      }

      return false;
    }

    /// <summary>
    /// Returns 0 for null, non-numeric or out-of-range text, e.g. "12x" gives 0, just like "0".
    /// </summary>
    private long atol(string Parameter)
    {
      long uValue = 0;
      if (long.TryParse(Parameter, out uValue) == true)
        return uValue;
      return 0;
    }

    /// <summary>
    /// nType selects a group of settings; the list is read positionally, and each missing trailing
    /// entry falls back to its default. Types 5 and above 6 change nothing. The list is only read,
    /// never replaced.
    /// </summary>
    public void SetParameter(int nType, ref List<string> Parameters)
    {
      Int32 nParameterCount = Parameters.Count;

      Int64 uCountryCodeId = 0;
      switch (nType)
      {
        case 0: // formatting
          _sInHouseCallLabel = nParameterCount > 0 ? Parameters[0] : "";
          _sLocalTown = nParameterCount > 1 ? Parameters[1] : "";
          _sHomeCountry = nParameterCount > 2 ? Parameters[2] : "";
          // Index 3 is the home country code id; 0 or unparsable text falls back to the "DE"
          // entry, but only when the database is reachable.
          uCountryCodeId = nParameterCount > 3 ? atol(Parameters[3]) : 0;
          if (uCountryCodeId == 0 && IsDatabaseOpen() == true)
          {
            uCountryCodeId = GetCountryCodeIdFromName("DE", true);
          }
          _sAreaCodeLocalTown = nParameterCount > 4 ? Parameters[4] : "";
          // A dialling code given at index 5 is taken as is. Otherwise it is looked up from the id
          // when the database is open, and left unchanged when it is not.
          if (nParameterCount > 5)
          {
            _nHomeCountryCodeId = uCountryCodeId;
            _sHomeCountryCode = Parameters[5];
          }
          else
          {
            _nHomeCountryCodeId = uCountryCodeId;
            if (IsDatabaseOpen() == true)
            {
              _sHomeCountryCode = GetCountryCodeFromCountryCodeId(_nHomeCountryCodeId);
            }
          }

          _bDisableNumberFormatting = nParameterCount > 6 ? atol(Parameters[6]) != 0 : false;
          _nLocalTownId = nParameterCount > 7 ? (int)atol(Parameters[7]) : 0;
          // Example: town "Berlin" with id 0 and candidates ["Berlin-Mitte","Berlin"] gives index
          // 1; with no exact name match the first candidate's id is used.
          if ((_nLocalTownId == 0) && (IsDatabaseOpen() == true) && (_sLocalTown != null) && (_sLocalTown.Length > 0))
          {
            // no city id but city name was supplied: figure out id
            List<string> listCityName = new List<string>();
            List<int> listCityId = new List<int>();

            int nCityCount = GetCitiesFromName(_sLocalTown, _nHomeCountryCodeId, ref listCityName, ref listCityId);
            if (nCityCount > 0)
            {
              int nIndex = listCityName.FindIndex(CityName => CityName.CompareTo(_sLocalTown) == 0);
              if (nIndex == -1)
                nIndex = 0;
              _nLocalTownId = listCityId[nIndex];
            }
          }
          break;

        case 1: // anonymous calls
          _slistAnonymousCallSignalling = null;
          if (nParameterCount > 0)
            _slistAnonymousCallSignalling = Parameters[0].ToLower().Split(';').ToList<string>();
          _bRespectAnonymityRequest = nParameterCount > 1 ? atol(Parameters[1]) != 0 : true;
          _sAnonymityRequestInfo = nParameterCount > 2 ? Parameters[2] : "Anonymity requested";
          break;

        case 2: // type of phone
          _nCurrentLineInterface = nParameterCount > 0 ? (int)atol(Parameters[0]) : -1;
          _nPotsIsndInternalNumberLength = nParameterCount > 1 ? (int)atol(Parameters[1]) : 0;
          _sPotsIsdnPbxNumber = nParameterCount > 2 ? Parameters[2] : "";
          _nSipInternalNumberLength = nParameterCount > 3 ? (int)atol(Parameters[3]) : 0;
          _sSipPbxNumber = nParameterCount > 4 ? Parameters[4] : "";
          break;

        case 3: // application setup
          // The cast keeps only the low byte, so 300 becomes 44.
          _uSystemIndex = nParameterCount > 0 ? (byte)atol(Parameters[0]) : (byte)0; // server index

          _nAutoLockTime = nParameterCount > 1 ? (int)atol(Parameters[1]) : 4;
          _bShowClearedInfoAfterAutoLock = nParameterCount > 2 ? atol(Parameters[2]) != 0 : false;

          _nStudioLineBits = nParameterCount > 3 ? (int)atol(Parameters[3]) : -1;  // line range per studio id
          _bUseContentFilter = nParameterCount > 4 ? atol(Parameters[4]) != 0 : false;  // call list filter
          // A missing entry gives 0 rather than 1.
          _nStudioId = nParameterCount > 5 ? (int)atol(Parameters[5]) + 1 : 0; // 0=invalid, 1=first studio, 2=second studio
          _bCareAboutStudioId = nParameterCount > 6 ? atol(Parameters[6]) != 0 : true; // licence for second studio
          break;

        case 4: // device setup
          // Only index 1 is read; index 0 is ignored here.
          _deviceName = nParameterCount > 1 ? Parameters[1] : ""; // device index (0 to n) to create MessageEvent record for generic message
          break;

        case 6: // edit message record
          // Again index 0 is skipped and index 1 carries the value.
          _nCurrentShowProfileId = nParameterCount > 1 ? (int)atol(Parameters[1]) : 0; // currently edited profile record
          break;
      }
    }

    private Int32 GetInternalNumberLength(Int32 nLineInterface)
    {
      Int32 nInternalNumberLength = 0;

      switch (nLineInterface)
      {
        default:
          // Unknown interfaces, including the -1 default, use the longer of the two configured
          // lengths; e.g. POTS/ISDN 3 and SIP 4 give 4.
          nInternalNumberLength = Math.Max(_nPotsIsndInternalNumberLength, _nSipInternalNumberLength);
          break;

        case 0: // POTS
        case 1: // ISDN
          nInternalNumberLength = _nPotsIsndInternalNumberLength;
          break;

        case 6: // SIP
          nInternalNumberLength = _nSipInternalNumberLength;
          break;
      }

      return nInternalNumberLength;
    }

    /// <summary>
    /// The out value is always assigned; the result is true only when the chosen PBX number is
    /// non-empty.
    /// </summary>
    private bool GetPbxNumber(Int32 nLineInterface, out string sPbxNumber)
    {
      switch (nLineInterface)
      {
        default:
          sPbxNumber = "";
          break;

        case 0: // POTS
        case 1: // ISDN
          sPbxNumber = _sPotsIsdnPbxNumber;
          break;

        case 6: // SIP
          sPbxNumber = _sSipPbxNumber;
          break;
      }

      return sPbxNumber.Length > 0;
    }

    /// <summary>
    /// Optionally unescapes first, then percent-encodes with Uri.EscapeDataString and returns the
    /// encoded length; e.g. "a b&amp;c" becomes "a%20b%26c", length 9.
    /// </summary>
    public int UrlEncodeString(string sValue, out string sUrlEncodedString, bool bStringIsEscapedAscii)
    {
      if ( bStringIsEscapedAscii == true )
        sValue = DecodeEncodedNonAsciiCharacters( sValue );
      sUrlEncodedString = Uri.EscapeDataString(sValue);
      return sUrlEncodedString.Length;
    }

    static string PureDecodeEncodedNonAsciiCharacters(string value)
    {
      try
      {
        return Regex.Replace(value, @"\\u(?<Value>[a-fA-F0-9]{4})", x => ((char)(Int32.Parse(x.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber))).ToString());
      }
      catch (System.Exception)
      {
        return value;
      }
    }

    /// <summary>
    /// Drops the surrogate pairs U+D83C U+DF00 to U+DFFF (U+1F300 to U+1F3FF) and chars U+FE00 to
    /// U+FEFF; other chars are kept in order.
    /// </summary>
    static String RemoveSpecialUnicodeCharacters(string str)
    {
      System.Text.StringBuilder buf = new System.Text.StringBuilder(str.Length);
      for (int i = 0; i < str.Length; i++)
      {
        char ch = str[i];
        // ignore this HighSurrogate with an upper LowSurrogate
        if (ch == '\ud83c' && i + 1 < str.Length && str[i + 1] >= '\udf00' && str[i + 1] <= '\udfff')
        {
          // Skips the low surrogate as well, so the whole pair disappears; a lone U+D83C not
          // followed by such a low surrogate is kept.
          i++;
          continue;
        }
        // ignore VariationSelectors
        if (ch >= '\ufe00' && ch <= '\ufeff')
        {
          // Ignore them
          continue;
        }
        buf.Append(ch);
      }
      return buf.ToString();
    }

    public static String DecodeEncodedNonAsciiCharacters(string value)
    {
      // "&amp;" is replaced first, so "&amp;lt;" ends up as "<" rather than staying "&lt;".
      value = value.Replace("&amp;", "&");
      value = value.Replace("&lt;", "<");
      value = value.Replace("&gt;", ">");
      value = value.Replace("&quot;", "\"");
      value = value.Replace("&apos;", "'");
      // These turn the two-character sequences backslash-r, backslash-n and backslash-slash into a
      // carriage return, a line feed and "/".
      value = value.Replace("\\r", "\r");
      value = value.Replace("\\n", "\n");
      value = value.Replace("\\/", "/");
      value = PureDecodeEncodedNonAsciiCharacters(value);
      value = RemoveSpecialUnicodeCharacters(value);
      return value;
    }

    // test access, login and database existance
    public bool TestConnection(bool bThrowException)
    {
      // Creates the context lazily; if that fails as well, the test fails without touching the
      // server.
      if (_CallerDb == null)
      {
        CreateDataContext();
      }

      if (_CallerDb == null)
        return false;

      bool bSuccess = false;
      // The caller's timeout is saved and restored in both finally blocks, so the test never
      // leaves its own limit on the shared context.
      Int32 nTimeout = _CallerDb.CommandTimeout;

      _CallerDb.CommandTimeout = 7;

      if (bThrowException == true)
      {
        // The throwing path raises the limit to 15 seconds, so the 7-second limit applies only to
        // the non-throwing path.
        _CallerDb.CommandTimeout = 15; // at least ten (10) seconds are required
        try
        {
          DateTime? dt = _CallerDb.GetRemoteDate();
          bSuccess = (dt != null && dt.HasValue == true);
        }
        catch (Exception ex)
        {
          SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
          // Rethrown after reporting, which lets ReconnectServer abort through its own catch
          // blocks.
          throw; // handle by caller
        }
        finally
        {
          _CallerDb.CommandTimeout = nTimeout;
        }
      }
      else
      {
        try
        {
          // Non-throwing variant: failures are reported and only turn the result false.
          DateTime? dt = _CallerDb.GetServerDate();
          bSuccess = (dt != null && dt.HasValue == true);
        }
        catch (SqlException e)
        {
          SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
        }
        catch (Exception ex)
        {
          SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
        }
        finally
        {
          _CallerDb.CommandTimeout = nTimeout;
        }
      }

      return bSuccess;
    }

    /// <summary>
    /// Entries are added with Dictionary.Add, so a dictionary passed in with the same keys throws,
    /// and the catch below ends the collection early. The returned count includes any entries the
    /// caller already had.
    /// </summary>
    public int GetDatabaseInternals( ref Dictionary<string, string> databaseInfos)
    {
      if (databaseInfos == null)
        databaseInfos = new Dictionary<string, string>();

      try
      {
        if (_CallerDb == null)
        {
          CreateDataContext();
        }

        string databaseName = _CallerDb.Connection.Database;

        // server space report
        try
        {
          // With @oneresultset = 1, sp_spaceused returns a single row; each non-null property of
          // that row becomes an entry named after the property.
          var spaceInfoResults = _CallerDb.ExecuteQuery<DbSpaceInfo>("sp_spaceused @oneresultset = {0}", 1).FirstOrDefault();

          if (spaceInfoResults != null)
          {
            PropertyInfo[] spaceInfoProperties = spaceInfoResults.GetType().GetProperties();
            foreach (var spaceInfoProperty in spaceInfoProperties)
            {
              object spaceInfoValue = spaceInfoProperty.GetValue(spaceInfoResults, null);
              if (spaceInfoValue != null)
                databaseInfos.Add(spaceInfoProperty.Name, spaceInfoValue.ToString());
            }

            // A database name reported by sp_spaceused replaces the connection's name for the
            // sys.databases query below.
            if (!string.IsNullOrWhiteSpace(spaceInfoResults.database_name))
              databaseName = spaceInfoResults.database_name;
          }
        }
        catch (SqlException e2)
        {
          // A failing space report is recorded as an entry, and the remaining queries still run.
          databaseInfos.Add("sp_spaceused query failed!", e2.Message);
        }

        // Sizes in sys.master_files are counted in 8 KB pages, so size*8/1024 gives MB, e.g. 1280
        // pages give 10 MB. The database name is passed as the {0} parameter.
        var dbQueryResult = _CallerDb.ExecuteQuery<DbSysInfo>("SELECT database_id,\r\n" +
          "CONVERT(VARCHAR(10), DATABASEPROPERTYEX(name, 'status')) AS [Status],\r\n" +
          "state_desc,\r\n" +
          "(SELECT COUNT(1) FROM sys.master_files WHERE DB_NAME(database_id) = DB.name AND type_desc = 'rows') AS DataFiles,\r\n" +
          "(SELECT SUM((size*8)/1024) FROM sys.master_files WHERE DB_NAME(database_id) = DB.name AND type_desc = 'rows') AS [Data_MB],\r\n" +
          "(SELECT COUNT(1) FROM sys.master_files WHERE DB_NAME(database_id) = DB.name AND type_desc = 'log') AS LogFiles,\r\n" +
          "(SELECT SUM((size*8)/1024) FROM sys.master_files WHERE DB_NAME(database_id) = DB.name AND type_desc = 'log') AS [Log_MB],\r\n" +
          "user_access_desc AS [User_access],\r\n" +
          "recovery_model_desc AS [Recovery_model],\r\n" +
          "compatibility_level,\r\n" +
          "CASE compatibility_level\r\n" +
          "WHEN 60 THEN 'SQL Server 6.0'\r\n" +
          "WHEN 65 THEN 'SQL Server 6.5'\r\n" +
          "WHEN 70 THEN 'SQL Server 7.0'\r\n" +
          "WHEN 80 THEN 'SQL Server 2000'\r\n" +
          "WHEN 90 THEN 'SQL Server 2005'\r\n" +
          "WHEN 100 THEN 'SQL Server 2008'\r\n" +
          "WHEN 110 THEN 'SQL Server 2012'\r\n" +
          "WHEN 120 THEN 'SQL Server 2014'\r\n" +
          "WHEN 130 THEN 'SQL Server 2016'\r\n" +
          "WHEN 140 THEN 'SQL Server 2017'\r\n" +
          "WHEN 150 THEN 'SQL Server 2019'\r\n" +
          "WHEN 160 THEN 'SQL Server 2022'\r\n" +
          "ELSE '?'\r\n" +
          "END AS [compatibility_level_label],\r\n" +
          "CONVERT(VARCHAR(20), create_date, 103) + ' ' + CONVERT(VARCHAR(20), create_date, 108) AS [Creation_date],\r\n" +
          "-- last backup\r\n" +
          "ISNULL((SELECT TOP 1\r\n" +
          "CASE TYPE WHEN 'D' THEN 'Full' WHEN 'I' THEN 'Differential' WHEN 'L' THEN 'Transaction log' END + ' - ' +\r\n" +
          "LTRIM(ISNULL(STR(ABS(DATEDIFF(DAY, GETDATE(),Backup_finish_date))) + ' days ago', 'NEVER')) + ' - ' +\r\n" +
          "CONVERT(VARCHAR(20), backup_start_date, 103) + ' ' + CONVERT(VARCHAR(20), backup_start_date, 108) + ' - ' +\r\n" +
          "CONVERT(VARCHAR(20), backup_finish_date, 103) + ' ' + CONVERT(VARCHAR(20), backup_finish_date, 108) +\r\n" +
          "' (' + CAST(DATEDIFF(second, BK.backup_start_date,\r\n" +
          "BK.backup_finish_date) AS VARCHAR(4)) + ' '\r\n" +
          "+ 'seconds)'\r\n" +
          "FROM msdb..backupset BK WHERE BK.database_name = DB.name ORDER BY backup_set_id DESC),'-') AS [Last_backup],\r\n" +
          "CASE WHEN is_fulltext_enabled = 1 THEN 'enabled' ELSE 'disabled' END AS [fulltext],\r\n" +
          "CASE WHEN is_auto_close_on = 1 THEN 'yes' ELSE 'no' END AS [autoclose],\r\n" +
          "page_verify_option_desc AS [page_verify_option],\r\n" +
          "CASE WHEN is_read_only = 1 THEN 'yes' ELSE 'no' END AS [read_only],\r\n" +
          "CASE WHEN is_auto_shrink_on = 1 THEN 'on' ELSE 'off' END AS [autoshrink],\r\n" +
          "CASE WHEN is_auto_create_stats_on = 1 THEN 'on' ELSE 'off' END AS [auto_create_statistics],\r\n" +
          "CASE WHEN is_auto_update_stats_on = 1 THEN 'on' ELSE 'off' END AS [auto_update_statistics],\r\n" +
          "CASE WHEN is_in_standby = 1 THEN 'yes' ELSE 'no' END AS [standby],\r\n" +
          "CASE WHEN is_cleanly_shutdown = 1 THEN 'yes' ELSE 'no' END AS [cleanly_shutdown] FROM sys.databases DB\r\n" +
          "WHERE DB.name = {0}", databaseName).FirstOrDefault();

        PropertyInfo[] dbProperties = dbQueryResult.GetType().GetProperties();
        foreach (var dbProperty in dbProperties)
        {
          object result = dbProperty.GetValue(dbQueryResult, null);
          if(result != null)
            databaseInfos.Add(dbProperty.Name, result.ToString());
        }

        // Each role entry is "yes" only when IsMember returns 1, and "no" otherwise.
        databaseInfos.Add("db_owner", _CallerDb.IsMember("db_owner") == 1 ? "yes" : "no");
        databaseInfos.Add("db_datareader", _CallerDb.IsMember("db_datareader") == 1 ? "yes" : "no");
        databaseInfos.Add("db_denydatareader", _CallerDb.IsMember("db_denydatareader") == 1 ? "yes" : "no");
        databaseInfos.Add("db_datawriter", _CallerDb.IsMember("db_datawriter") == 1 ? "yes" : "no");
        databaseInfos.Add("db_denydatawriter", _CallerDb.IsMember("db_denydatawriter") == 1 ? "yes" : "no");
      }
      catch (SqlException e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }
      catch (System.Exception e)
      {
        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
      }

      return databaseInfos.Count;
    }
  }
}
