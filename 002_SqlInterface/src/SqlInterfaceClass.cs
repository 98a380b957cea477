/*
 * Brings the SQL Server schema behind a LINQ to SQL data context up to date before the rest of the
 * class runs queries that depend on the newer columns and tables. DatabaseTableUpdateCheck runs a
 * fixed sequence of probe and update pairs, one pair per table. Each probe runs a mapped query and
 * reads SQL error 207 (and, for two tables, 208) as "needs update". Each updater issues ALTER or
 * CREATE statements that ignore "already exists" errors, re-runs its probe to confirm, and records
 * the outcome in the shared _bDbUpdateFailed flag, which stops the remaining steps. Every entry
 * point creates _CallerDb through CreateDataContext when it is still null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Data.Linq;
using System.Data.SqlClient;

namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {
        #region Common Variables
        private const Int32 TEAMS_CALL_PHONE_TYPEID = 5;
        private const Int32 WHATSAPP_CALL_PHONE_TYPEID = 6;
        private const int CM_CS_TEAMS = 64;
        private const int CM_CS_WHATSAPP = 66;
        /// <summary>
        /// Data context shared by every probe and updater below. Each public method creates it on
        /// first use if it is null, so the methods can be called in any order or on their own.
        /// </summary>
        protected CallerDataContext _CallerDb;
        protected string _sConnectString;
        protected string _sInHouseCallLabel;
        protected Int32 _nLocalTownId;
        protected string _sLocalTown;
        protected string _sAreaCodeLocalTown;
        protected string _sHomeCountry;
        protected Int64 _nHomeCountryCodeId;
        protected string _sHomeCountryCode;
        protected bool _bDisableNumberFormatting;
        protected List<string> _slistAnonymousCallSignalling;
        protected int _nCurrentLineInterface;
        protected int _nPotsIsndInternalNumberLength;
        protected string _sPotsIsdnPbxNumber;
        protected int _nSipInternalNumberLength;
        protected string _sSipPbxNumber;
        protected Dictionary<int, int> _dicPhoneType;
        /// <summary>
        /// Written into TH_CallHistory rows that the call history migration fills in, as their
        /// SystemIndex.
        /// </summary>
        protected Byte _uSystemIndex;
        protected int _nStudioLineBits;
        protected int _nStudioId;
        protected bool _bCareAboutStudioId;
        protected int _nAutoLockTime;
        protected bool _bShowClearedInfoAfterAutoLock;
        protected bool _bRespectAnonymityRequest;
        protected string _sAnonymityRequestInfo;
        protected bool _bUseContentFilter;
        protected int _nContentFilterId;
        protected string _sContentFilterTitle;
        protected Int32 _nCurrentShowProfileId;
        #endregion Common Variables
        #region Database Table Creation/Update
        #region Common Methods
        /// <summary>
        /// Failure flag shared across one DatabaseTableUpdateCheck run. Each UpdateXxx method
        /// clears it on entry and sets it to the negation of its own result on exit. The driver
        /// tests it before every later step, so one failed update skips all the steps after it.
        /// </summary>
        private bool _bDbUpdateFailed = false;
        private string _deviceName;
        private const int WhatsAppConnectionType = 66;
        private const int TeamsConnectionType = 64;
        private const int McsWhatsAppItemCallerId = -536870912;
        /// <summary>
        /// Checks the database tables for needed updates and updates the database table before this program can execute correct SQL commands
        /// </summary>
        /// <returns>true if a database has been updated</returns>
        public bool DatabaseTableUpdateCheck()
        {
            // Reports whether any table was changed, not whether all steps succeeded. After a run,
            // failure is visible only through _bDbUpdateFailed.
            bool bDbHasBeenUpdated = false;
            // Cleared first so that a failure left over from an earlier run, or from a direct call
            // to an updater, does not block this run.
            _bDbUpdateFailed = false;
            // Check and update TH_Caller table
            if (IsNeedUpdateForCallerTable())
            {
                // The TH_Caller step assigns the updater's result directly; every later step can
                // only raise the flag to true. UpdateCallerTable also sets _bDbUpdateFailed, so a
                // false result here stops every later step.
                bDbHasBeenUpdated = UpdateCallerTable();
            }
            else
            {
                // When no update is needed the step counts as passed. The same assignment is
                // repeated in each following step's else branch.
                _bDbUpdateFailed = false;
            }
            // Check and update TH_CallHistory table
            if (_bDbUpdateFailed == false)
            {
                // Runs only when no earlier step failed. If the probe finds no missing column, the
                // table is left alone.
                if (IsNeedUpdateForCallHistoryTable())
                {
                    // Besides adding columns, this updater rewrites existing call history rows. It
                    // is the one step whose success can come with data changes as well as schema
                    // changes.
                    if (UpdateCallHistoryTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_PhoneNumber table
            if (_bDbUpdateFailed == false)
            {
                // Only FormattedPhoneNumber is added to TH_PhoneNumber.
                if (IsNeedUpdateForPhoneNumberTable())
                {
                    if (UpdatePhoneNumberTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_PhoneType table
            if (_bDbUpdateFailed == false)
            {
                // Adds the ConnectionType, CodecParameter, DataRate and CodecFeature columns to
                // TH_PhoneType when any mapped column is missing.
                if (IsNeedUpdateForPhoneTypeTable())
                {
                    if (UpdatePhoneTypeTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_SmTwitterUserTable table
            if (_bDbUpdateFailed == false)
            {
                // Its probe also treats a missing table (error 208) as needing an update, and its
                // updater creates the table itself before adding columns.
                if (IsNeedUpdateForSmTwitterUserTable())
                {
                    if (UpdateSmTwitterUserTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_SocialMedia table
            if (_bDbUpdateFailed == false)
            {
                // Like the Twitter user step, this probe accepts error 208 for a missing table.
                if (IsNeedUpdateForSocialMediaTable())
                {
                    if (UpdateSocialMediaTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_SocialMediaAccount table
            if (_bDbUpdateFailed == false)
            {
                // Same pattern as the steps above: the probe reports a schema gap and the updater
                // adds what is missing. The shared flag decides whether later steps still run.
                if (IsNeedUpdateForSocialMediaAccountTable())
                {
                    if (UpdateSocialMediaAccountTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_History table
            if (_bDbUpdateFailed == false)
            {
                // Continues the chain for TH_History. The step is skipped entirely if any earlier
                // updater returned false.
                if (IsNeedUpdateForHistoryTable())
                {
                    if (UpdateHistoryTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_ShowProfile table
            if (_bDbUpdateFailed == false)
            {
                // Continues the chain for TH_ShowProfile, under the same skip-on-failure rule.
                if (IsNeedUpdateForShowProfileTable())
                {
                    if (UpdateShowProfileTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_Layouts table
            if (_bDbUpdateFailed == false)
            {
                // After the TH_Layouts check, SetDefaultValuesInLayoutTable runs whether or not an
                // update was needed. It still runs only when no earlier step failed.
                if (IsNeedUpdateForLayoutsTable())
                {
                    if (UpdateLayoutsTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
                // Set default values in TH_Layouts table
                SetDefaultValuesInLayoutTable();
            }
            // Check and update TH_CallOut table
            if (_bDbUpdateFailed == false)
            {
                // Continues the chain for TH_CallOut, under the same skip-on-failure rule.
                if (IsNeedUpdateForCallOutTable())
                {
                    if (UpdateCallOutTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_SqlQuery table
            if (_bDbUpdateFailed == false)
            {
                // Continues the chain for TH_SqlQuery, under the same skip-on-failure rule.
                if (IsNeedUpdateForSqlQueryTable())
                {
                    if (UpdateSqlQueryTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update datetimeoffset types
            if (_bDbUpdateFailed == false)
            {
                // UpdateDatatypes receives the running flag by reference and can set it itself.
                // Its return value only decides whether the failure flag is written as false; a
                // false return leaves the flag as it was.
                if (UpdateDatatypes(ref bDbHasBeenUpdated))
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_Preselection table
            if (_bDbUpdateFailed == false)
            {
                // Resumes the probe and update pattern for TH_Preselection after the datatype
                // step.
                if (IsNeedUpdateForPreselectionTable())
                {
                    if (UpdatePreselectionTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_ContentFilter table
            if (_bDbUpdateFailed == false)
            {
                // Continues the chain for TH_ContentFilter, under the same skip-on-failure rule.
                if (IsNeedUpdateForContentFilterTable())
                {
                    if (UpdateContentFilterTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_Competition table
            if (_bDbUpdateFailed == false)
            {
                // Continues the chain for TH_Competition, under the same skip-on-failure rule.
                if (IsNeedUpdateForCompetitionTable())
                {
                    if (UpdateCompetitionTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_Supervisor table
            if (_bDbUpdateFailed == false)
            {
                // Continues the chain for TH_Supervisor, under the same skip-on-failure rule.
                if (IsNeedUpdateForSupervisorTable())
                {
                    if (UpdateSupervisorTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_WebRtc table
            if (_bDbUpdateFailed == false)
            {
                // Continues the chain for TH_WebRtc, under the same skip-on-failure rule.
                if (IsNeedUpdateForWebRtcTable())
                {
                    if (UpdateWebRtcTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_Message table
            if (_bDbUpdateFailed == false)
            {
                // Continues the chain for TH_Message, under the same skip-on-failure rule.
                if (IsNeedUpdateForMessageTable())
                {
                    if (UpdateMessageTable())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }
            // Check and update TH_PhoneType table for collaboration server
            if (_bDbUpdateFailed == false)
            {
                // A second pass over TH_PhoneType with its own probe and updater, placed after the
                // column-level TH_PhoneType step earlier in the chain.
                if (IsNeedUpdatePhoneTypeTableForCollaborationServer())
                {
                    if (UpdatePhoneTypeTableForCollaborationServer())
                        bDbHasBeenUpdated = true;
                }
                else
                {
                    _bDbUpdateFailed = false;
                }
            }

            // The final clean-up runs only when every schema step before it succeeded or was not
            // needed.
            if (_bDbUpdateFailed == false)
            {
                // Receives the running flag by reference so it can report changes. A false result
                // marks the whole run as failed, although the return value below still reports
                // only whether something changed.
                if (!EliminatateEmptyPhoneNumbersIfAvailable(ref bDbHasBeenUpdated))
                {
                    _bDbUpdateFailed = true;
                }
            }

            // Callers that need to know about failure must inspect _bDbUpdateFailed as well as
            // this value.
            return bDbHasBeenUpdated;
        }
        #endregion Common Methods
        #region TH_Caller
        /// <summary>
        /// Checks if TH_Caller table needs to be updated
        /// </summary>
        /// <returns>true if yes</returns>
        public bool IsNeedUpdateForCallerTable()
        {
            // The probe selects whole TH_Caller entities, so the generated SELECT names every
            // mapped column. If any of them is absent from the database table, SQL Server rejects
            // the query.
            bool ret = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                // The filter value does not matter; running the query is the test. An empty result
                // still means every mapped column exists.
                TH_Caller dbCaller = (from Caller in _CallerDb.TH_Callers
                                      where Caller.CallerID == 1
                                      select Caller).FirstOrDefault();
                ret = false;
            }
            catch(SqlException sqlex)
            {
                // Error 207 (invalid column name) means a mapped column is missing, so an update
                // is needed. Any other SqlException propagates to the caller.
                if (sqlex.Number == 207)
                    ret = true;
                else
                    throw;
            }
            catch(Exception ex)
            {
                // Errors that are not SqlExceptions are traced and reported as "no update needed",
                // so such a failure does not start an ALTER TABLE pass.
                System.Diagnostics.Trace.TraceError("Exception: {0}\n", ex.ToString());
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Update TH_Caller table
        /// </summary>
        /// <returns>true if success</returns>
        public bool UpdateCallerTable()
        {
            // Returns true only when, after all ALTER statements, the probe no longer finds a
            // missing column.
            bool bRet = false;
            // Cleared on entry so the method gives the same result whether it is called by the
            // driver or on its own.
            _bDbUpdateFailed = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                // To update old TH_Caller table
                try
                {
                    // Each column is added in its own try block so that one existing column does
                    // not stop the others. Running the whole method twice adds nothing the second
                    // time.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD Remark2 nvarchar(511)");
                }
                catch (SqlException sqlex)
                {
                    // Error 2705 is swallowed, which makes the statement idempotent. Any other SQL
                    // error, such as missing ALTER rights, leaves the sequence and is reported in
                    // the outer catch with a false result.
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD District nvarchar(100)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD Anonym bit");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD BankAccount nvarchar(50)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD BIC nvarchar(15)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }
                
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD BankName nvarchar(50)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD CountryCodeID int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD KeywordID int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD UserField0 nvarchar(255)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD UserField1 nvarchar(255)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD UserField2 nvarchar(255)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD UserField3 nvarchar(255)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD UserField4 nvarchar(255)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD GUIDextern varchar(36)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Caller ADD FilterID int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                // If table exists then update ok
                if (IsNeedUpdateForCallerTable() == false)
                    bRet = true;

            }
            catch (SqlException sqlex)
            {
                // Reports the failure with the method name as context and falls through to the
                // rights check below instead of rethrowing.
                SendErrorMsg(sqlex, "UpdateCallerTable");
                bRet = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "UpdateCallerTable");
                bRet = false;
            }

            if (!bRet)
            {
                // On failure, a message is sent when the context does not report db_owner
                // membership as 1. Because of the null-conditional, a null context also sends the
                // message.
                if (_CallerDb?.IsMember("db_owner") != 1)
                    SendMsg(0, 0, "Database user has no db_owner right");
            }

            // Publishes the result to the shared flag that DatabaseTableUpdateCheck tests before
            // the next table.
            _bDbUpdateFailed = !bRet;

            return bRet;
        }
        #endregion TH_Caller
        #region TH_CallHistory
        /// <summary>
        /// Checks if TH_CallHistory table needs to be updated
        /// </summary>
        /// <returns>true if yes</returns>
        public bool IsNeedUpdateForCallHistoryTable()
        {
            // Same whole-entity probe as for TH_Caller: any mapped TH_CallHistory column missing
            // from the table gives error 207.
            bool ret = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                TH_CallHistory dbCallHistory = (from CallHistory in _CallerDb.TH_CallHistories
                                                where CallHistory.CallID == 1
                                                select CallHistory).FirstOrDefault();
                ret = false;
            }
            catch (SqlException sqlex)
            {
                if (sqlex.Number == 207)
                    ret = true;
                else
                    throw;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception: {0}\n", ex.ToString());
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Update TH_CallHistory table
        /// </summary>
        /// <returns>true if success</returns>
        public bool UpdateCallHistoryTable()
        {
            // Adds the call history columns and then migrates the rows. It returns true once the
            // re-probe passes, even if the row migration only reported an error without
            // rethrowing.
            bool bRet = false;
            _bDbUpdateFailed = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                try
                {
                    // Added first so the migration below can fill CallerID and PhoneNumber for
                    // older rows that only carry PhoneNumberID.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD CallerID int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD PhoneNumber nvarchar(50)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD SystemIndex TinyInt");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD LineBit int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD Cause SmallInt");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD LineType nvarchar(1)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD ConnectionType int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD DisplayName nvarchar(50)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD CodecParameter nvarchar(10)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD DataPrivacy BIT");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_CallHistory ADD FilterID int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                // If table exists then update ok
                if (IsNeedUpdateForCallHistoryTable() == false)
                {
                    // The data migration runs only after the re-probe confirms every mapped column
                    // exists; otherwise loading entities would fail with error 207 again.
                    try
                    {
                        // Reset for every row; it records whether the row was filled from its
                        // linked phone number record.
                        bool updated = false;

                        // Enumerating this query loads every call history row as a tracked entity.
                        // All changes are sent in one SubmitChanges call after the loop.
                        var calls = from CallHistory in _CallerDb.TH_CallHistories
                                    select CallHistory;

                        var first = calls.FirstOrDefault();

                        foreach (TH_CallHistory CallHistory in calls)
                        {
                            // Starts each row as not migrated, so that the default-filling branch
                            // below runs unless a phone number lookup succeeds.
                            updated = false;

                            // Avoid loosing history information by update CallerId and PhoneNumber via deprecated saved PhoneNumberId
                            if (CallHistory.PhoneNumberID != null && CallHistory.PhoneNumberID > 0)
                            {
                                // Looks up the phone number record that the older PhoneNumberID
                                // column points to. A missing record leaves the row to the
                                // default-filling branch.
                                TH_PhoneNumber PhoneNumber = (from tPhoneNumber in _CallerDb.TH_PhoneNumbers
                                                              where tPhoneNumber.PhoneNumberID == CallHistory.PhoneNumberID.Value
                                                              select tPhoneNumber).FirstOrDefault();
                                // The record is used only if it holds a caller or a non-empty
                                // number. Example: PhoneNumberID 12 resolving to CallerID 7 and
                                // number "0123" gives CallerID 7, PhoneNumber "0123", the local
                                // SystemIndex, LineBit -1 and a null PhoneNumberID.
                                if (PhoneNumber != null && (PhoneNumber.CallerID > 0 || PhoneNumber.PhoneNumber.Length > 0))
                                {
                                    // update according to PhoneNumber
                                    CallHistory.CallerID = PhoneNumber.CallerID;
                                    CallHistory.PhoneNumber = PhoneNumber.PhoneNumber;
                                    CallHistory.SystemIndex = _uSystemIndex;
                                    CallHistory.LineBit = -1;
                                    // Clearing the link means a later run takes the default branch
                                    // for this row, which keeps the copied values because they are
                                    // no longer null.
                                    CallHistory.PhoneNumberID = null;
                                    updated = true;
                                }
                            }

                            // Rows without a usable link keep any values they already have; only
                            // null columns receive defaults. Example: a row with CallerID null and
                            // PhoneNumber "555" ends with CallerID 0, PhoneNumber "555",
                            // SystemIndex from _uSystemIndex and LineBit -1 if it was null.
                            if (updated == false)
                            {
                                // update only missing values
                                if (CallHistory.CallerID == null)
                                {
                                    // Zero takes the place of a null caller reference for rows
                                    // with no linked number.
                                    CallHistory.CallerID = 0;
                                }
                                if (CallHistory.PhoneNumber == null)
                                {
                                    CallHistory.PhoneNumber = "";
                                }
                                if (CallHistory.SystemIndex == null)
                                {
                                    CallHistory.SystemIndex = _uSystemIndex;
                                }
                                if (CallHistory.LineBit == null)
                                {
                                    CallHistory.LineBit = -1;
                                }
                                // PhoneNumberID is cleared on every row, so after a submitted
                                // migration no row keeps the older reference.
                                CallHistory.PhoneNumberID = null;
                            }
                        }

                        // submitt changes
                        _CallerDb.SubmitChanges();
                    }
                    catch (ChangeConflictException ex)
                    {
                        // On a concurrency conflict, the conflict is reported before a second
                        // attempt.
                        SendErrorMsg(ex, "UpdateCallHistoryTable");

                        // KeepChanges keeps the values set in the loop and refreshes the other
                        // members from the database, so the retry writes the migrated values over
                        // concurrent edits of the same fields.
                        _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);

                        try
                        {
                            // If the retry also fails, the rethrow leaves this handler and reaches
                            // the outer catch. The method then returns false and sets the failure
                            // flag.
                            _CallerDb.SubmitChanges();
                        }
                        catch
                        {
                            throw;
                        }
                    }
                    catch (SqlException sqlex)
                    {
                        // SQL and other errors during the migration are only reported. Execution
                        // continues to mark the update as successful, because the schema part
                        // already passed its probe.
                        SendErrorMsg(sqlex, "UpdateCallHistoryTable");
                    }
                    catch (Exception ex)
                    {
                        SendErrorMsg(ex, "UpdateCallHistoryTable");
                    }

                    // Success depends on the schema being complete, not on the row migration
                    // finishing.
                    bRet = true;
                }

            }
            catch (SqlException sqlex)
            {
                // Errors from the ALTER statements or the re-probe end up here and make the step
                // fail.
                SendErrorMsg(sqlex, "UpdateCallHistoryTable");
                bRet = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "UpdateCallHistoryTable");
                bRet = false;
            }

            // Same rights check as in the other updaters: on failure, a message is sent when
            // db_owner membership is not reported as 1.
            if (!bRet)
            {
                if (_CallerDb?.IsMember("db_owner") != 1)
                    SendMsg(0, 0, "Database user has no db_owner right");
            }

            // Publishes the result to the shared flag that DatabaseTableUpdateCheck tests before
            // the next table.
            _bDbUpdateFailed = !bRet;

            return bRet;
        }

        #endregion TH_CallHistory

        #region TH_PhoneNumber
        /// <summary>
        /// Checks if TH_PhoneNumber table needs to be updated
        /// </summary>
        /// <returns>true if yes</returns>
        public bool IsNeedUpdateForPhoneNumberTable()
        {
            bool ret = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                // The probe reads whole TH_PhoneNumber entities, so FormattedPhoneNumber and every
                // other mapped column must exist. Error 207 signals that one of them is missing.
                TH_PhoneNumber dbPhoneNumber = (from PhoneNumber in _CallerDb.TH_PhoneNumbers
                                                where PhoneNumber.FormattedPhoneNumber.Equals("")
                                                select PhoneNumber).FirstOrDefault();
                ret = false;
            }
            catch (SqlException sqlex)
            {
                if (sqlex.Number == 207)
                    ret = true;
                else
                    throw;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception: {0}\n", ex.ToString());
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Update TH_PhoneNumber table
        /// </summary>
        /// <returns>true if success</returns>
        public bool UpdatePhoneNumberTable()
        {
            bool bRet = false;
            _bDbUpdateFailed = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                try
                {
                    // The only column this updater adds. If another mapped column is missing, the
                    // re-probe still reports 207, and the step fails with an error report.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_PhoneNumber ADD FormattedPhoneNumber nvarchar(50)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                // If table exists then update ok
                if (IsNeedUpdateForPhoneNumberTable() == false)
                    bRet = true;

            }
            catch (SqlException sqlex)
            {
                SendErrorMsg(sqlex, "UpdatePhoneNumberTable");
                bRet = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "UpdatePhoneNumberTable");
                bRet = false;
            }

            if (!bRet)
            {
                if (_CallerDb?.IsMember("db_owner") != 1)
                    SendMsg(0, 0, "Database user has no db_owner right");
            }

            // A false result here stops the remaining table steps in DatabaseTableUpdateCheck.
            _bDbUpdateFailed = !bRet;

            return bRet;
        }

        #endregion TH_PhoneNumber

        #region TH_PhoneType
        /// <summary>
        /// Checks if TH_PhoneType table needs to be updated
        /// </summary>
        /// <returns>true if yes</returns>
        public bool IsNeedUpdateForPhoneTypeTable()
        {
            bool ret = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                // GetValueOrDefault lets the filter compare a nullable ConnectionType. Selecting
                // the whole entity still makes SQL Server check every mapped TH_PhoneType column.
                TH_PhoneType dbPhoneType = (from PhoneType in _CallerDb.TH_PhoneTypes
                                            where PhoneType.ConnectionType.GetValueOrDefault() == 0
                                            select PhoneType).FirstOrDefault();
                ret = false;
            }
            catch (SqlException sqlex)
            {
                if (sqlex.Number == 207)
                    ret = true;
                else
                    throw;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception: {0}\n", ex.ToString());
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Update TH_PhoneType table
        /// </summary>
        /// <returns>true if success</returns>
        public bool UpdatePhoneTypeTable()
        {
            bool bRet = false;
            _bDbUpdateFailed = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                try
                {
                    // The four TH_PhoneType columns are added independently; each tolerates error
                    // 2705 so that partly migrated tables are completed.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_PhoneType ADD ConnectionType int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_PhoneType ADD CodecParameter int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_PhoneType ADD DataRate int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_PhoneType ADD CodecFeature int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                // If table exists then update ok
                if (IsNeedUpdateForPhoneTypeTable() == false)
                    bRet = true;

            }
            catch (SqlException sqlex)
            {
                SendErrorMsg(sqlex, "UpdatePhoneTypeTable");
                bRet = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "UpdatePhoneTypeTable");
                bRet = false;
            }

            // On failure, a message is sent when db_owner membership is not reported as 1, then
            // the shared flag is set.
            if (!bRet)
            {
                if (_CallerDb?.IsMember("db_owner") != 1)
                    SendMsg(0, 0, "Database user has no db_owner right");
            }

            _bDbUpdateFailed = !bRet;

            return bRet;
        }

        #endregion TH_PhoneType

        #region TH_SmTwitterUser
        /// <summary>
        /// Checks if TH_SmTwitterUser table needs to be updated
        /// </summary>
        /// <returns>true if yes</returns>
        public bool IsNeedUpdateForSmTwitterUserTable()
        {
            bool ret = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                // This probe covers both cases for a table this code creates itself: a missing
                // table and a table missing columns.
                TH_SmTwitterUser dbTH_SmTwitterUser = (from SmTwitterUser in _CallerDb.TH_SmTwitterUsers
                                                       where SmTwitterUser.ID == 1
                                                       select SmTwitterUser).FirstOrDefault();
                ret = false;
            }
            catch (SqlException sqlex)
            {
                // Unlike the column-only probes, a missing table (208) also triggers the updater,
                // which creates it.
                if (sqlex.Number == 207 || sqlex.Number == 208)  //207 - Invalid column 208 - invalid object
                    ret = true;
                else
                    throw;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception: {0}\n", ex.ToString());
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Update TH_SmTwitterUser table
        /// </summary>
        /// <returns>true if success</returns>
        public bool UpdateSmTwitterUserTable()
        {
            bool bRet = false;
            _bDbUpdateFailed = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                try
                {
                    // The table is created with only its identity key, and the ALTER statements
                    // below add the other columns. A fresh table and a partial one then follow the
                    // same path.
                    _CallerDb.ExecuteCommand("CREATE TABLE TH_SmTwitterUser(ID int PRIMARY KEY IDENTITY)");
                }
                catch (SqlException sqlex)
                {
                    // Creating the table a second time raises 2714, which is ignored so the column
                    // steps still run. The 2705 case is accepted here as well, and any other error
                    // propagates.
                    switch (sqlex.Number)
                    {
                        case 2705: // column already exists
                        case 2714: // object already exists
                            break;

                        default:
                            throw;
                    }
                }

                try
                {
                    // From here on, the usual add-if-missing pattern fills in the Twitter user
                    // columns, each ignoring error 2705.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_SmTwitterUser ADD UserID nvarchar(20)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_SmTwitterUser ADD UserAccountCreatedAt datetime2(0)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_SmTwitterUser ADD UserName nvarchar(100)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_SmTwitterUser ADD UserScreenName nvarchar(20)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_SmTwitterUser ADD UserLocation nvarchar(50)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_SmTwitterUser ADD UserImage nvarchar(255)");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_SmTwitterUser ADD UserFollowers int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_SmTwitterUser ADD UserFollowing int");
                }
                catch (SqlException sqlex)
                {
                    if (sqlex.Number != 2705)       // column already exists
                        throw;
                }

                // If table exists then update ok
                if (IsNeedUpdateForSmTwitterUserTable() == false)
                    bRet = true;

            }
            catch (SqlException sqlex)
            {
                SendErrorMsg(sqlex, "UpdateSmTwitterUserTable");
                bRet = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "UpdateSmTwitterUserTable");
                bRet = false;
            }

            // On failure, a message is sent when db_owner membership is not reported as 1, then
            // the shared flag is set from the result.
            if (!bRet)
            {
                if (_CallerDb?.IsMember("db_owner") != 1)
                    SendMsg(0, 0, "Database user has no db_owner right");
            }

            _bDbUpdateFailed = !bRet;

            return bRet;
        }
        #endregion TH_SmTwitterUser
        #region TH_SocialMedia
        /// <summary>
        /// Checks if TH_SocialMedia table needs to be updated
        /// </summary>
        /// <returns>true if yes</returns>
        public bool IsNeedUpdateForSocialMediaTable()
        {
            bool ret = false;

            if (_CallerDb == null)
                CreateDataContext();

            try
            {
                // Selects whole TH_SocialMedia entities, so a missing table or any missing mapped
                // column makes the query fail.
                TH_SocialMedia dbTH_SocialMedia = (from SocialMedia in _CallerDb.TH_SocialMedias
                                                   where SocialMedia.ID == 1
                                                   select SocialMedia).FirstOrDefault();
                ret = false;
            }
            catch (SqlException sqlex)
            {
                // Errors 207 and 208 both mean the schema is behind and the matching updater must
                // run. Other SQL errors propagate to the caller.
                if (sqlex.Number == 207 || sqlex.Number == 208)  //207 - Invalid column 208 - invalid object
                    ret = true;
                else
                    throw;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception: {0}\n", ex.ToString());
                ret = false;
            }

            // True means the updater has to run. Non-SQL errors were traced above and give false
            // here.
            return ret;
        }
        #endregion TH_SocialMedia
        #endregion Database Table Creation/Update
    }
}
