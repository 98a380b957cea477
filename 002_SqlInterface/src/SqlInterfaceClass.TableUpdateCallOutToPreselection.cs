/*
 * Brings the caller database up to the schema and default data that its LINQ to SQL mappings
 * expect. Each table is handled by a pair of methods: an IsNeedUpdateFor… check that probes the
 * current schema, and an Update… method that runs CREATE, ALTER or UPDATE statements, skips steps
 * that were already applied, and then runs its check again to decide success. Every method first
 * makes sure the shared _CallerDb context exists. Each Update… method clears the shared
 * _bDbUpdateFailed flag and sets it again at the end, so the flag reflects only the latest update
 * call. Errors are reported through SendErrorMsg, SendMsg or Trace and turned into a false result,
 * except where a check rethrows an unexpected server error. Two further routines seed default
 * layout rows for layout 0 and repair phone number rows whose numbers are empty.
 */
using System;
using System.Data.Common;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {
        /// <summary>
        /// Writes five default rows for layout 0, each in its own try block, so a failure in one
        /// block sets the result to false but the remaining blocks still run. The first two rows
        /// are created or corrected. The last three are only created when missing and are left
        /// untouched when present. Returns true only if no block reported an error.
        /// </summary>
        public bool SetDefaultValuesInLayoutTable()
        {
            bool bReturn = true;
            // Creates the shared context on first use, so this method can run before any other
            // database call.
            if (_CallerDb == null) CreateDataContext();

            // All default rows belong to layout ID 0. A tab index of 1 is the minimum enforced for
            // the layout-name row.
            int nLayoutID = 0;
            short tabIndex = 1;

            try
            {
                // Records whether this block inserted a row or corrected a value, so SubmitChanges
                // runs only when something changed.
                bool bSubmit = false;

                // Get LayoutTable entry
                TH_Layouts LayoutEntry = (from LE in _CallerDb.TH_Layouts
                                          where LE.LayoutID == nLayoutID &&
                                          LE.FieldName.ToLower() == "fldlayoutname"
                                          select LE).FirstOrDefault();

                // The lookup compares the lower-cased FieldName with a lower-case literal, so rows
                // stored as "FLDLAYOUTNAME" and as "fldLayoutName" are found alike. FirstOrDefault
                // yields null when no row matches.
                if (LayoutEntry is null)
                {
                    LayoutEntry = new TH_Layouts
                    {
                        LayoutID = nLayoutID,
                        FieldName = "fldLayoutName",
                        FieldCaption = "Common",
                        FieldTabIndex = tabIndex
                    };

                    // InsertOnSubmit only queues the new row. It reaches the database with the
                    // SubmitChanges at the end of this block.
                    _CallerDb.TH_Layouts.InsertOnSubmit(LayoutEntry);
                    bSubmit = true;
                }
                else
                {
                    // Rewriting FieldName normalizes its casing, but that alone does not set
                    // bSubmit. The context still tracks the change, so it is stored only when this
                    // block or a later one on the same context calls SubmitChanges.
                    LayoutEntry.LayoutID = nLayoutID;
                    LayoutEntry.FieldName = "fldLayoutName";
                    // The comparison is case-sensitive (ignoreCase is false), so a caption of
                    // "common" is rewritten to "Common" and triggers a submit.
                    if (string.Compare(LayoutEntry.FieldCaption, "Common", false) != 0)
                    {
                        LayoutEntry.FieldCaption = "Common";
                        bSubmit = true;
                    }
                    // Only raises the tab index: a stored 0 becomes 1, while a stored 3 is left as
                    // it is.
                    if (LayoutEntry.FieldTabIndex < tabIndex)
                    {
                        LayoutEntry.FieldTabIndex = tabIndex;
                        bSubmit = true;
                    }
                }
                if (bSubmit) _CallerDb.SubmitChanges(); // Submit changes to database
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                // On a concurrency conflict, ResolveAll with KeepChanges keeps the values set here
                // and refreshes the other members from the database, and the submit is tried once
                // more. If that retry fails for any reason, the result is marked false.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                }
                catch (SqlException sqlEx)
                {
                    SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
                catch (Exception ex0)
                {
                    SendErrorMsg(ex0, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
            }
            catch (SqlException sqlEx)
            {
                SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }

            // The display-type row is handled like the name row, but it has no tab index, and its
            // caption is forced to the string "0".
            try
            {
                bool bSubmit = false;

                // Get LayoutTable entry
                TH_Layouts LayoutEntry = (from LE in _CallerDb.TH_Layouts
                                          where LE.LayoutID == nLayoutID &&
                                          LE.FieldName.ToLower() == "fldlayoutdisplaytype"
                                          select LE).FirstOrDefault();

                if (LayoutEntry is null)
                {
                    LayoutEntry = new TH_Layouts
                    {
                        LayoutID = nLayoutID,
                        FieldName = "fldLayoutDisplayType",
                        FieldCaption = "0"
                    };
                    _CallerDb.TH_Layouts.InsertOnSubmit(LayoutEntry);
                    bSubmit = true;
                }
                else
                {
                    LayoutEntry.LayoutID = nLayoutID;
                    LayoutEntry.FieldName = "fldLayoutDisplayType";
                    if (string.Compare(LayoutEntry.FieldCaption, "0", false) != 0)
                    {
                        LayoutEntry.FieldCaption = "0";
                        bSubmit = true;
                    }
                }
                if (bSubmit) _CallerDb.SubmitChanges(); // Submit changes to database

            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                }
                catch (SqlException sqlEx)
                {
                    SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
                catch (Exception ex0)
                {
                    SendErrorMsg(ex0, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
            }
            catch (SqlException sqlEx)
            {
                SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }

            // From here on the rows are insert-only: an existing row keeps whatever caption and
            // font name it holds.
            try
            {
                // Get LayoutTable entry
                TH_Layouts LayoutEntry = (from LE in _CallerDb.TH_Layouts
                                          where LE.LayoutID == nLayoutID &&
                                          LE.FieldName.ToLower() == "strdefaultsalutationmale"
                                          select LE).FirstOrDefault();

                if (LayoutEntry is null)
                {
                    LayoutEntry = new TH_Layouts
                    {
                        LayoutID = nLayoutID,
                        FieldName = "StrDefaultSalutationMale",
                        FieldCaption = "Mr.",
                        FieldFontName = "0"
                    };

                    _CallerDb.TH_Layouts.InsertOnSubmit(LayoutEntry);
                    // Submitted at once, because reaching this line always means a new row is
                    // pending.
                    _CallerDb.SubmitChanges(); // Submit changes to database
                }
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                }
                catch (SqlException sqlEx)
                {
                    SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
                catch (Exception ex0)
                {
                    SendErrorMsg(ex0, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
            }
            catch (SqlException sqlEx)
            {
                SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }

            try
            {
                // Get LayoutTable entry
                TH_Layouts LayoutEntry = (from LE in _CallerDb.TH_Layouts
                                          where LE.LayoutID == nLayoutID &&
                                          LE.FieldName.ToLower() == "strdefaultsalutationfemale"
                                          select LE).FirstOrDefault();

                if (LayoutEntry is null)
                {
                    LayoutEntry = new TH_Layouts
                    {
                        LayoutID = nLayoutID,
                        FieldName = "StrDefaultSalutationFemale",
                        FieldCaption = "Ms.",
                        FieldFontName = "0"
                    };

                    _CallerDb.TH_Layouts.InsertOnSubmit(LayoutEntry);
                    _CallerDb.SubmitChanges(); // Submit changes to database
                }
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                }
                catch (SqlException sqlEx)
                {
                    SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
                catch (Exception ex0)
                {
                    SendErrorMsg(ex0, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
            }
            catch (SqlException sqlEx)
            {
                SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }

            try
            {
                // Get LayoutTable entry
                TH_Layouts LayoutEntry = (from LE in _CallerDb.TH_Layouts
                                          where LE.LayoutID == nLayoutID &&
                                          LE.FieldName.ToLower() == "stranonymityrequested"
                                          select LE).FirstOrDefault();

                if (LayoutEntry is null)
                {
                    LayoutEntry = new TH_Layouts
                    {
                        LayoutID = nLayoutID,
                        FieldName = "StrAnonymityRequested",
                        FieldCaption = "* Anonymity Requested *",
                        FieldFontName = "0"
                    };

                    _CallerDb.TH_Layouts.InsertOnSubmit(LayoutEntry);
                    _CallerDb.SubmitChanges(); // Submit changes to database
                }
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                }
                catch (SqlException sqlEx)
                {
                    SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
                catch (Exception ex0)
                {
                    SendErrorMsg(ex0, MethodBase.GetCurrentMethod().Name);
                    bReturn = false;
                }
            }
            catch (SqlException sqlEx)
            {
                SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bReturn = false;
            }

            // False if any of the five blocks failed, even when the others succeeded.
            return bReturn;
        }

        /// <summary>
        /// Probes the call-out table by selecting one entity and discards the row, because only
        /// whether the query runs matters. Returns true when the server answers with error 207 or
        /// 208. Returns false when the query succeeds, even with no matching row, or when it fails
        /// with a non-SQL exception. Any other SqlException is rethrown to the caller.
        /// </summary>
        public bool IsNeedUpdateForCallOutTable()
        {
            bool bNeedUpdate = false;
            if (_CallerDb == null) CreateDataContext();

            try
            {
                // Get first call out entry
                TH_CallOut _Entry = (from co in _CallerDb.TH_CallOuts
                                     where co.CallOutID == 1
                                     select co).FirstOrDefault();
                // The query ran, so the table is usable; an empty table is not a reason to update.
                bNeedUpdate = false;
            }
            catch (SqlException ex)
            {
                switch (ex.Number)
                {
                    case 207:
                    case 208:
                        bNeedUpdate = true;
                        break;
                    default:
                        // Other server errors are not treated as a schema gap. In
                        // UpdateCallOutTable they land in its outer catch and make the update
                        // fail.
                        throw;
                }
            }
            catch (Exception ex)
            {
                // A non-SQL failure is only traced and is reported as no update needed.
                Trace.TraceError("Exception: {0}\n", ex.ToString());
                bNeedUpdate = false;
            }
            return bNeedUpdate;
        }

        /// <summary>
        /// Creates TH_CallOut if it is missing and adds each expected column in its own statement.
        /// It then calls IsNeedUpdateForCallOutTable to confirm that the table now works. Returns
        /// true only when that check passes; an unexpected error is reported through SendErrorMsg
        /// and gives false.
        /// </summary>
        public bool UpdateCallOutTable()
        {
            bool bUpdated = false;
            // Cleared first and set from the result at the end, so _bDbUpdateFailed reflects only
            // this most recent update attempt.
            _bDbUpdateFailed = false;
            if (_CallerDb == null) CreateDataContext();

            try
            {
                try
                {
                    // Creates only the identity key. Every other column is added below, so the
                    // same statements also complete an older table that already exists.
                    _CallerDb.ExecuteCommand(@"CREATE TABLE TH_CallOut(CallOutID int PRIMARY KEY IDENTITY)");
                }
                catch (SqlException ex)
                {
                    switch (ex.Number)
                    {
                        // 2705: Column names in each table must be unique.
                        // 2714: Duplicate object name.
                        case 2705:
                        // Both numbers mean the table is already there, so the method goes on to
                        // the column steps.
                        case 2714:
                            break;
                        default:
                            throw;

                    }
                }
                // Use catch block for each table entry because this is required for newer databases as well.
                try
                {
                    // Each column has its own try, so error 2705 for a column that is already
                    // present skips just that column. Any other SqlException leaves the remaining
                    // columns unadded and is reported by the outer catch.
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD CallerID int NOT NULL");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD Position SmallInt");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD DisplayPosition SmallInt");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD PartnerName nvarchar(100)");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD Comment nvarchar(150)");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD Time datetime2(0)");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD FourWire nvarchar(30)");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD Hybrid TinyInt");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD AudioLine TinyInt");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD Feedback TinyInt");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallOut ADD SystemIndex TinyInt");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }

                // The final probe decides success. If the table still fails the probe after all
                // statements, the result stays false.
                if (!IsNeedUpdateForCallOutTable()) bUpdated = true;
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, "UpdateCallOutTable");
                bUpdated = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "UpdateCallOutTable");
                bUpdated = false;
            }
            if (!bUpdated)
            {
                // After a failed update, membership in db_owner is checked. The hint is sent when
                // the check returns anything but 1, including when _CallerDb is null and the ?.
                // operator yields null.
                if (_CallerDb?.IsMember("db_owner") != 1) SendMsg(0, 0, "Database user has no db_owner right");
            }

            _bDbUpdateFailed = bUpdated == false;
            return bUpdated;
        }

        /// <summary>
        /// Same probe as for the call-out table, applied to TH_SQLQuery through the row with SQLID
        /// 1. Error 207 or 208 means the schema needs the update.
        /// </summary>
        private bool IsNeedUpdateForSqlQueryTable()
        {
            bool bNeedUpdate = false;
            if (_CallerDb == null) CreateDataContext();

            try
            {
                // Get first SQL query entry
                TH_SQLQuery _Entry = (from SqlQuery in _CallerDb.TH_SQLQueries
                                      where SqlQuery.SQLID == 1
                                      select SqlQuery).FirstOrDefault();
                bNeedUpdate = false;
            }
            catch (SqlException ex)
            {
                switch (ex.Number)
                {
                    case 207:
                    case 208:
                        bNeedUpdate = true;
                        break;
                    default:
                        throw;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception: {0}\n", ex.ToString());
                bNeedUpdate = false;
            }
            return bNeedUpdate;
        }

        /// <summary>
        /// Only adds the Type, Access and Rights columns and never creates the table. A missing
        /// TH_SQLQuery therefore surfaces as an error other than 2705, is reported, and gives
        /// false.
        /// </summary>
        private bool UpdateSqlQueryTable()
        {
            bool bUpdated = false;
            _bDbUpdateFailed = false;
            if (_CallerDb == null) CreateDataContext();

            try
            {
                // Use catch block for each entry because this is required for newer databases as well.
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_SQLQuery ADD Type TinyInt");
                }
                catch (SqlException ex)
                { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_SQLQuery ADD Access TinyInt");
                }
                catch (SqlException ex)
                { if (ex.Number != 2705) throw; }
                try
                {
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_SQLQuery ADD Rights TinyInt");
                }
                catch (SqlException ex)
                { if (ex.Number != 2705) throw; }

                // As in UpdateCallOutTable, the probe after the ALTER statements decides the
                // result.
                if (!IsNeedUpdateForSqlQueryTable()) bUpdated = true;
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, "UpdateSqlQueryTable");
                bUpdated = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "UpdateSqlQueryTable");
                bUpdated = false;
            }
            if (!bUpdated)
            {
                if (_CallerDb?.IsMember("db_owner") != 1) SendMsg(0, 0, "Database user has no db_owner right");
            }

            _bDbUpdateFailed = bUpdated == false;
            return bUpdated;
        }

        /// <summary>
        /// Runs five checks in a fixed order and stops at the first one that calls for an update:
        /// Remark2 in TH_Caller shorter than 510; FieldCaption in TH_Layouts shorter than 255; any
        /// datetime column left in a TH_ table; any TH_CallHistory row with a NULL SystemIndex; and
        /// PhoneNumber in TH_CallHistory shorter than 175.
        /// </summary>
        public bool IsNeedUpdateForDatatypes()
        {
            bool bNeedUpdate = false;
            if (_CallerDb == null) CreateDataContext();

            try
            {
                // FirstOrDefault yields 0 when INFORMATION_SCHEMA returns no row, so a Remark2
                // column that is not found also counts as needing an update (0 < 510).
                int nCharMaxLength = (from co in _CallerDb.ExecuteQuery<int>(@"SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TH_Caller' and COLUMN_NAME = 'Remark2'")
                                      select co).FirstOrDefault();
                if (nCharMaxLength < 510)
                {
                    bNeedUpdate = true;
                }
                else
                {
                    // Reached only when Remark2 is long enough. Each further check runs only if
                    // all earlier ones passed.
                    nCharMaxLength = (from co in _CallerDb.ExecuteQuery<int>(@"SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TH_Layouts' and COLUMN_NAME = 'FieldCaption'")
                                      select co).FirstOrDefault();
                    if (nCharMaxLength < 255)
                    {
                        bNeedUpdate = true;
                    }
                    else
                    {
                        // In LIKE the underscore matches any single character, so "TH_%" covers
                        // every table whose name starts with TH followed by at least one more
                        // character. A count above zero means a conversion to datetime2(0) is
                        // still pending.
                        int nCount = (from co in _CallerDb.ExecuteQuery<int>(@"SELECT COUNT(*) as Count FROM INFORMATION_SCHEMA.COLUMNS WHERE DATA_TYPE = 'datetime' and TABLE_NAME LIKE 'TH_%'")
                                      select co).FirstOrDefault();
                        if (nCount > 0)
                        {
                            bNeedUpdate = true;
                        }
                        else
                        {
                            // Unlike the other checks, this one reads table data rather than the
                            // schema: NULL SystemIndex values in TH_CallHistory also count as a
                            // pending update.
                            nCount = (from co in _CallerDb.ExecuteQuery<int>(@"SELECT COUNT(*) as Count FROM TH_CallHistory where SystemIndex is NULL")
                                      select co).FirstOrDefault();
                            if (nCount > 0)
                            {
                                bNeedUpdate = true;
                            }
                            else
                            {
                                nCharMaxLength = (from co in _CallerDb.ExecuteQuery<int>(@"SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TH_CallHistory' and COLUMN_NAME = 'PhoneNumber'")
                                                  select co).FirstOrDefault();
                                if (nCharMaxLength < 175)
                                {
                                    bNeedUpdate = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Error 207 or 208 from any of the queries counts as needing an update. Other
                // server errors propagate to the caller.
                switch (ex.Number)
                {
                    case 207:
                    case 208:
                        bNeedUpdate = true;
                        break;
                    default:
                        throw;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception: {0}\n", ex.ToString());
                bNeedUpdate = false;
            }
            return bNeedUpdate;
        }

        /// <summary>
        /// Applies each fix that IsNeedUpdateForDatatypes looks for, each in its own try, then
        /// reruns that check to decide the result. bAnyTableUpdated is only ever set to true here
        /// and never reset, so a caller can pass one flag through several repair methods and learn
        /// afterwards whether anything changed.
        /// </summary>
        public bool UpdateDatatypes(ref bool bAnyTableUpdated)
        {
            bool bUpdated = false;
            _bDbUpdateFailed = false;
            if (_CallerDb == null) CreateDataContext();
            try
            {
                try
                {
                    int nCharMaxLength = (from co in _CallerDb.ExecuteQuery<int>(@"SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TH_Caller' and COLUMN_NAME = 'Remark2'")
                                          select co).FirstOrDefault();
                    // For example, a stored length of 255 is widened to NVARCHAR(510), while a
                    // length of 510 or more leaves the column unchanged.
                    if (nCharMaxLength < 510)
                    {
                        _CallerDb.ExecuteCommand(@"ALTER TABLE TH_Caller ALTER COLUMN Remark2 NVARCHAR(510)");
                        bAnyTableUpdated = true;
                    }
                }
                catch (SqlException ex)
                { if (ex.Number != 2705) throw; }

                try
                {
                    int nCharMaxLength = (from co in _CallerDb.ExecuteQuery<int>(@"SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TH_Layouts' and COLUMN_NAME = 'FieldCaption'")
                                          select co).FirstOrDefault();
                    // A stored length of 254 or less is widened to NVARCHAR(255).
                    if (nCharMaxLength < 255)
                    {
                        _CallerDb.ExecuteCommand(@"ALTER TABLE TH_Layouts ALTER COLUMN FieldCaption NVARCHAR(255)");
                        bAnyTableUpdated = true;
                    }
                }
                catch (SqlException ex)
                { if (ex.Number != 2705) throw; }

                try
                {
                    // The server query itself builds one ALTER statement per remaining datetime
                    // column, so every matched column is converted to datetime2(0) without any
                    // column names being listed here.
                    var alterStatements = (from co in _CallerDb.ExecuteQuery<string>(@"SELECT 'ALTER TABLE ' + TABLE_NAME  + ' ALTER COLUMN ' + COLUMN_NAME + ' datetime2(0)' FROM INFORMATION_SCHEMA.COLUMNS WHERE DATA_TYPE = 'datetime' and TABLE_NAME LIKE 'TH_%'")
                                           select co);
                    foreach (string alterStatement in alterStatements)
                    {
                        // A statement that fails with error 2705 skips only that column. Any other
                        // error abandons the rest of the list and is rethrown through the
                        // surrounding try to the outer catch.
                        try
                        {
                            // For example: ALTER TABLE TH_CallHistory ALTER COLUMN StartTime datetime2(0)
                            _CallerDb.ExecuteCommand(alterStatement);
                            bAnyTableUpdated = true;
                        }
                        catch (SqlException ex)
                        { if (ex.Number != 2705) throw; }
                    }
                }
                catch (SqlException ex)
                { if (ex.Number != 2705) throw; }

                try
                {
                    int nCount = (from co in _CallerDb.ExecuteQuery<int>(@"SELECT COUNT(*) as Count FROM TH_CallHistory where SystemIndex is NULL")
                                  select co).FirstOrDefault();
                    if (nCount > 0)
                    {
                        // Sets existing NULLs in SystemIndex to 0, which is what makes the
                        // NULL-count check pass afterwards.
                        _CallerDb.ExecuteCommand(@"UPDATE TH_CallHistory SET SystemIndex = 0 WHERE SystemIndex is NULL");
                        bAnyTableUpdated = true;
                    }
                }
                catch (SqlException ex)
                { if (ex.Number != 2705) throw; }

                try
                {
                    int nCharMaxLength = (from co in _CallerDb.ExecuteQuery<int>(@"SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TH_CallHistory' and COLUMN_NAME = 'PhoneNumber'")
                                          select co).FirstOrDefault();
                    if (nCharMaxLength < 175)
                    {
                        _CallerDb.ExecuteCommand(@"ALTER TABLE TH_CallHistory ALTER COLUMN PhoneNumber NVARCHAR(175)");
                        bAnyTableUpdated = true;
                    }
                }
                catch (SqlException ex)
                { if (ex.Number != 2705) throw; }

                // Success depends on the recheck. If a fix fails with an error other than 2705,
                // the recheck is skipped and the result is false, although earlier fixes stay
                // applied and bAnyTableUpdated may already be true.
                if (!IsNeedUpdateForDatatypes()) bUpdated = true;
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, "UpdateDatatypes");
                bUpdated = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "UpdateDatatypes");
                bUpdated = false;
            }
            if (!bUpdated)
            {
                if (_CallerDb?.IsMember("db_owner") != 1) SendMsg(0, 0, "Database user has no db_owner right");
            }

            _bDbUpdateFailed = bUpdated == false;
            return bUpdated;
        }

        /// <summary>
        /// Same row probe as for the call-out table, except that only error 207 counts as needing
        /// an update. Any other SqlException, including 208, is rethrown.
        /// </summary>
        public bool IsNeedUpdateForPreselectionTable()
        {
            bool bNeedUpdate = false;
            if (_CallerDb == null) CreateDataContext();

            try
            {
                // Get first preselection entry
                TH_PreselectedLine _Entry = (from co in _CallerDb.TH_PreselectedLines
                                             where co.ListID == 1
                                             select co).FirstOrDefault();
                bNeedUpdate = false;
            }
            catch (SqlException ex)
            {
                if (ex.Number == 207)
                {
                    bNeedUpdate = true;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception: {0}\n", ex.ToString());
                bNeedUpdate = false;
            }
            return bNeedUpdate;
        }

        /// <summary>
        /// Adds SystemIndex and sixteen channel number columns to TH_PreselectedLine. No table is
        /// created here, so the table must already exist for this to succeed.
        /// </summary>
        public bool UpdatePreselectionTable()
        {
            bool bUpdated = false;
            _bDbUpdateFailed = false;
            if (_CallerDb == null) CreateDataContext();

            try
            {
                try
                {
                    // NOT NULL together with DEFAULT '0' lets the column be added to a table that
                    // already holds rows; those rows receive 0.
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_PreselectedLine ADD SystemIndex Int NOT NULL DEFAULT '0'");
                }
                catch (SqlException ex) { if (ex.Number != 2705) throw; }
                // Builds the column names from the loop counter: i = 1 adds Channel1Number and i =
                // 16 adds Channel16Number. Each column is nvarchar(50), and each tolerates error
                // 2705 on its own.
                for (int i = 1; i <= 16; i++)
                {
                    string sqlstring = @"ALTER TABLE TH_PreselectedLine ADD Channel" + i.ToString() + "Number nvarchar(50)";
                    try
                    {
                        _CallerDb.ExecuteCommand(sqlstring);
                    }
                    catch (SqlException ex) { if (ex.Number != 2705) throw; }
                }

                if (!IsNeedUpdateForPreselectionTable()) bUpdated = true;
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, "UpdatePreselectionTable");
                bUpdated = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "UpdatePreselectionTable");
                bUpdated = false;
            }
            if (!bUpdated)
            {
                if (_CallerDb?.IsMember("db_owner") != 1) SendMsg(0, 0, "Database user has no db_owner right");
            }

            _bDbUpdateFailed = bUpdated == false;
            return bUpdated;
        }

        /// <summary>
        /// Repairs phone number rows whose raw or formatted number is null or empty, then stores
        /// all changes with a single SubmitChanges. Returns true when that submit, or its retry
        /// after a conflict, succeeds. bAnyTableUpdated is set to true for every row found, whether
        /// or not the submit succeeds later.
        /// </summary>
        public bool EliminatateEmptyPhoneNumbersIfAvailable(ref bool bAnyTableUpdated)
        {
            bool bSuccess = false;
            bool bAnyNumberFormatted = false;
            bool bAnyNumberEliminated = false;
            bool bAnyNumberDeleted = false;
            // Collect comma-separated caller IDs for the summary messages sent at the end. The
            // bAny flags decide whether a separator is needed.
            string sEliminatedPhoneNumbersZeile = "";
            string sDeletedPhoneNumbersZeile = "";
            if (_CallerDb == null) CreateDataContext();

            try
            {
                // Deferred query; it runs when the foreach below starts enumerating.
                var PhoneNumbers = from PhoneNumber in _CallerDb.TH_PhoneNumbers
                                   where (PhoneNumber.PhoneNumber == null || PhoneNumber.PhoneNumber.Equals("") || PhoneNumber.FormattedPhoneNumber == null || PhoneNumber.FormattedPhoneNumber.Equals(""))
                                   select PhoneNumber;

                foreach (TH_PhoneNumber PhoneNumber in PhoneNumbers)
                {
                    // A whitespace-only number counts as empty here, even though the query above
                    // compares only with null and the empty string.
                    if (String.IsNullOrWhiteSpace(PhoneNumber.PhoneNumber))
                    {
                        // if PhoneNumber is empty, look for another, not empty phone number of the same
                        // caller; a row made "***" above counts, as its tracked object holds that value
                        TH_PhoneNumber PhoneNumberForCallerId = (from novEntry in _CallerDb.TH_PhoneNumbers
                                                                 where novEntry.CallerID == PhoneNumber.CallerID && novEntry.PhoneNumberID != PhoneNumber.PhoneNumberID
                                                                 select novEntry).AsEnumerable().FirstOrDefault(novEntry => !String.IsNullOrWhiteSpace(novEntry.PhoneNumber));
                        // Trace for one caller with two empty rows and no other number: the first
                        // row finds no non-empty sibling and becomes "***". The second row then
                        // sees that "***" row and is deleted, so exactly one "***" row remains.
                        if (PhoneNumberForCallerId is null)
                        {
                            // no other phone number for the same caller ID, so set this one to "***".
                            PhoneNumber.PhoneNumber = "***";
                            PhoneNumber.FormattedPhoneNumber = "***";
                            // Example: eliminating rows for callers 12 and 40 builds "12, 40", and
                            // the message then reads "...CallerId:12, 40".
                            sEliminatedPhoneNumbersZeile += (bAnyNumberEliminated ? ", " : "") + PhoneNumber.CallerID.ToString();
                            bAnyNumberEliminated = true;
                        }
                        else
                        {
                            // Another phone number exists for the same caller ID, so delete this entry.
                            sDeletedPhoneNumbersZeile += (bAnyNumberDeleted ? ", " : "") + PhoneNumber.CallerID.ToString();
                            bAnyNumberDeleted = true;
                            // Only marks the row for deletion. Nothing leaves the database until
                            // the SubmitChanges after the loop.
                            _CallerDb.TH_PhoneNumbers.DeleteOnSubmit(PhoneNumber); // Prepare delete.
                        }
                    }
                    else
                    {
                        // otherwise, format it
                        FormatPhoneNumber(PhoneNumber.PhoneNumber, 1, _nCurrentLineInterface, false, out string _, out string sFormattedPhoneNumber);
                        // The raw number has content here, so the row was selected for its empty
                        // formatted value. The first out value of FormatPhoneNumber is discarded,
                        // and only the formatted text is stored.
                        PhoneNumber.FormattedPhoneNumber = sFormattedPhoneNumber;
                        bAnyNumberFormatted = true;
                    }
                    // Set for every selected row, including rows that are only marked for
                    // deletion.
                    bAnyTableUpdated = true;
                }
                // One submit covers all rows. Because SubmitChanges runs in a transaction, a
                // non-conflict failure stores none of this pass's edits.
                _CallerDb.SubmitChanges(); // Submit changes to database
                bSuccess = true;
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                // Same conflict handling as in SetDefaultValuesInLayoutTable: keep the local
                // edits, refresh the rest, and submit once more.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bSuccess = true;
                }
                catch (SqlException sqlEx)
                {
                    SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
                }
                catch (Exception ex0)
                {
                    SendErrorMsg(ex0, MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (SqlException sqlEx)
            {
                SendErrorMsg(sqlEx, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            // These messages are sent even when the submit failed, so they report the changes
            // attempted in this pass, not necessarily what was stored.
            if (bAnyNumberFormatted)
            {
                SendMsg(0, 0, "Formatted Number added");
            }
            if (bAnyNumberEliminated)
            {
                SendMsg(0, 0, "Eliminated empty PhoneNumber for CallerId:" + sEliminatedPhoneNumbersZeile);
            }
            if (bAnyNumberDeleted)
            {
                SendMsg(0, 0, "Deleted empty PhoneNumber for CallerId:" + sDeletedPhoneNumbersZeile);
            }
            // bSuccess tells whether the repairs were stored. Callers learn about changes through
            // bAnyTableUpdated.
            return bSuccess;
        }
    }
}
