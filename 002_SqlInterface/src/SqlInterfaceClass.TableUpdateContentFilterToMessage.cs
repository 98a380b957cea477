/*
 * Brings several SQL Server tables up to the shape the LINQ to SQL data context expects, and
 * checks whether that work is still needed. The tables are the content filter, competition,
 * supervisor, WebRTC and message tables, plus two phone type rows. Each IsNeedUpdateFor... probe
 * runs a small query and reads error 207 or 208 as a missing table or column. Each matching
 * Update... method issues CREATE TABLE and ALTER TABLE ADD statements one at a time and ignores
 * only the error numbers that mean the object already exists, so it can be rerun on a partly
 * updated database. Afterwards it calls its probe again to decide success, and on failure sets the
 * shared _bDbUpdateFailed flag and warns when db_owner membership is lacking. Each public method
 * creates _CallerDb through CreateDataContext when it is null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Data.Common;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.ComponentModel;

namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {
        /// <summary>
        /// Returns true only when querying TH_ContentFilters fails with SQL error 207 or 208. It
        /// tests the schema, not the data: a table with no row for FilterID 1 still gives false.
        /// Other SqlException numbers propagate to the caller, while non-SQL exceptions are traced
        /// and give false.
        /// </summary>
        public bool IsNeedUpdateForContentFilterTable()
        {
            bool bIsNeedUpdate = false;

            // The query below dereferences _CallerDb, so the context must exist first; this call
            // sits outside the try, so a failure while creating it reaches the caller unhandled.
            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {
                // FirstOrDefault forces LINQ to SQL to send a SELECT naming the entity's mapped
                // columns, which is what makes an absent table or column surface as an exception;
                // the fetched row itself is never used.
                TH_ContentFilter dbContentFilter = (from ContentFilter in _CallerDb.TH_ContentFilters
                                    where ContentFilter.FilterID == 1
                                    select ContentFilter).FirstOrDefault();
                // Reaching this line means the query ran, so the schema matches the mapping
                // whether or not a row came back.
                bIsNeedUpdate = false;
            }
            catch (SqlException e)
            {
                switch (e.Number)
                {
                    case 207: // Invalid column name
                    case 208: // Invalid object name
                        bIsNeedUpdate = true;
                        break;
                    default:
                        // Any other SQL error, such as a broken connection, is rethrown rather
                        // than treated as a schema gap, so the caller does not try to alter tables
                        // it cannot reach.
                        throw;
                }
            }
            catch (Exception e)
            {
                // A non-SQL failure is only traced; returning false means a caller that relies on
                // this probe will not start a schema update because of it.
                Trace.TraceError("Exception: {0}\n", e.ToString());
                bIsNeedUpdate = false;
            }

            return bIsNeedUpdate;
        }

        /// <summary>
        /// Creates TH_ContentFilter if absent, adds each column in its own try so an existing
        /// column does not stop the rest, adds a filtered unique index, seeds default rows and then
        /// runs the probe again. It returns true only when that final probe passes.
        /// </summary>
        public bool UpdateContentFilterTable()
        {
            bool bUpdateSuccess = false;

            // Cleared at the start of every Update... method in this file, so the flag reflects
            // only the most recent update call, not all of them together.
            _bDbUpdateFailed = false;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {
                // Create table TH_ContentFilter
                try
                {
                    // The table starts with only its identity key; every other column is added by
                    // its own ALTER, so a table that already exists with fewer columns still gains
                    // the missing ones.
                    _CallerDb.ExecuteCommand(@"CREATE TABLE TH_ContentFilter(FilterID int PRIMARY KEY IDENTITY)");
                }
                catch (SqlException e)
                {
                    // 2714 is the normal outcome on every run after the first; the ALTER steps
                    // below then do the actual work.
                    switch (e.Number)
                    {
                        case 2705: // Duplicate column name
                        case 2714: // Table already exist
                            break;
                        default:
                            throw;
                    }
                }

                // Add Title column
                try
                {
                    // NVarChar(25) limits a title to 25 characters; longer values fail on insert
                    // or update.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_ContentFilter ADD Title NVarChar(25)");
                }
                catch (SqlException e)
                {
                    // Only the duplicate-column error is ignored, which makes rerunning harmless;
                    // any other error skips all later steps and goes to the outer handler.
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                try
                {
                    // LoginName must exist before the index below can be created on it.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_ContentFilter ADD LoginName NVarChar(16)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Set unique index on db field LoginName
                try
                {
                    // The WHERE LoginName IS NOT NULL filter lets any number of rows keep a NULL
                    // LoginName, which the seeded rows use, while any two non-null login names
                    // must differ.
                    _CallerDb.ExecuteCommand("CREATE UNIQUE NONCLUSTERED INDEX idx_LoginName_notnull ON TH_ContentFilter(LoginName) WHERE LoginName IS NOT NULL; ");
                }
                catch (SqlException e)
                {
                    // Reruns hit error 1913 because the index name already exists; that is
                    // skipped, and every other error is rethrown.
                    if (e.Number != 1913) // Index already exist
                    {
                        throw;
                    }
                }

                try
                {
                    // BINARY(32) is fixed-width: every stored value takes exactly 32 bytes.
                    _CallerDb.ExecuteCommand(@"ALTER TABLE TH_ContentFilter ADD PasswordHash BINARY(32)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                // Add default entries to table TH_ContentFilter
                if (!UpdateContentFilterDefaultData())
                {
                    // The seed INSERT names Title, LoginName and PasswordHash, so seeding has to
                    // come after all of those columns have been added.
                    bUpdateSuccess = false;
                }

                // Success is decided only by running the probe again: true once the
                // TH_ContentFilters query runs without error 207 or 208.
                if (!IsNeedUpdateForContentFilterTable())
                {
                    bUpdateSuccess = true;
                }
            }

            catch (SqlException e)
            {
                // Errors that get past the per-step handlers are reported through SendErrorMsg
                // with the method name and not rethrown, so the caller sees only the false result
                // and the flag.
                SendErrorMsg(e, "UpdateContentFilterTable");
                bUpdateSuccess = false;
            }
            catch (Exception e)
            {
                SendErrorMsg(e, "UpdateContentFilterTable");
                bUpdateSuccess = false;
            }

            if (bUpdateSuccess == false)
            {
                // Database user has no create right for db_owner role
                if (_CallerDb?.IsMember("db_owner") != 1)
                {
                    // The warning is sent whenever IsMember does not return 1. This includes the
                    // case where _CallerDb is null, because the ?. operator then yields null, and
                    // null != 1 is true.
                    SendMsg(0, 0, "Database user has no db_owner right");
                }
                // Set only on failure; combined with the reset at the start, a successful call
                // leaves it false.
                _bDbUpdateFailed = true;
            }

            return bUpdateSuccess;
        }

        /// <summary>
        /// Add default entries to table TH_ContentFilter
        /// </summary>
        public bool UpdateContentFilterDefaultData()
        {
            // Becomes true only if each of the 16 inserts either succeeds or hits an existing
            // FilterID.
            bool bUpdateSuccess = false;

            try
            {
                // Here, unlike the other methods, context creation is inside the try, so a failure
                // in CreateDataContext is reported and returns false instead of propagating.
                if (_CallerDb == null)
                {
                    CreateDataContext();
                }

                // Add predefined entries to database
                string sQueryString;
                // Seeds FilterID 1 through 16. nI runs from 0 to 15 and the id is nI + 1, so nI =
                // 0 inserts FilterID 1 titled 'Filter 1' and nI = 15 inserts FilterID 16 titled
                // 'Filter 16'.
                for (int nI = 0; nI < 16; nI++)
                {
                    try
                    {
                        // IDENTITY_INSERT must be ON to write an explicit value into the identity
                        // column FilterID, and it is turned OFF again in the same batch. SQL
                        // Server allows it ON for only one table per session at a time.
                        sQueryString = String.Format(@"SET IDENTITY_INSERT TH_ContentFilter ON
INSERT TH_ContentFilter ([FilterID], [Title], [LoginName], [PasswordHash]) VALUES({0}, N'Filter {0}', NULL, NULL)
SET IDENTITY_INSERT TH_ContentFilter OFF", nI + 1);
                        // Each row goes in as its own batch, so one duplicate id does not stop the
                        // rows after it.
                        _CallerDb.ExecuteCommand(sQueryString);
                    }
                    catch (SqlException e)
                    {
                        // Skipping an id that already exists leaves that row's title, login and
                        // hash untouched, so a rerun only fills in the missing ids.
                        if (e.Number != 2627) // PK violation (FilterID)
                        {
                            throw;
                        }
                    }
                }

                bUpdateSuccess = true;
            }

            catch (SqlException e)
            {
                // Any other error ends the loop early; rows inserted before it remain in the
                // table.
                SendErrorMsg(e, "UpdateContentFilterDefaultData");
                bUpdateSuccess = false;
            }
            catch (Exception e)
            {
                SendErrorMsg(e, "UpdateContentFilterDefaultData");
                bUpdateSuccess = false;
            }

            return bUpdateSuccess;
        }

        /// <summary>
        /// Applies the same probe rule to TH_Competitions through CompetitionID 1: only error 207
        /// or 208 gives true, and an empty table gives false.
        /// </summary>
        public bool IsNeedUpdateForCompetitionTable()
        {
            bool bIsNeedUpdate = false;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {
                TH_Competition dbCompetition = (from Competition in _CallerDb.TH_Competitions
                                                where Competition.CompetitionID == 1
                                              select Competition).FirstOrDefault();
                bIsNeedUpdate = false;
            }
            catch (SqlException e)
            {
                // 207 also covers the case where the table exists but a mapped column such as a
                // newly added one has not been created yet.
                switch (e.Number)
                {
                    case 207: // Invalid column name
                    case 208: // Invalid object name
                        bIsNeedUpdate = true;
                        break;
                    default:
                        throw;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception: {0}\n", e.ToString());
                bIsNeedUpdate = false;
            }

            return bIsNeedUpdate;
        }

        /// <summary>
        /// Creates TH_Competition with only its identity key, then adds the remaining columns one
        /// ALTER at a time, ignoring 2705 for each. It then decides success with the probe and
        /// afterwards tries to drop TH_Competetion if it is present.
        /// </summary>
        public bool UpdateCompetitionTable()
        {
            bool bUpdateSuccess = false;

            // Clears the shared failure flag so it describes this call only.
            _bDbUpdateFailed = false;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {
                // Create table
                try
                {
                    // An existing table raises 2714, which is ignored so the column steps still
                    // run on it.
                    _CallerDb.ExecuteCommand(@"CREATE TABLE TH_Competition(CompetitionID int PRIMARY KEY IDENTITY)");
                }
                catch (SqlException e)
                {
                    switch (e.Number)
                    {
                        case 2705: // Duplicate column name
                        case 2714: // Table already exist
                            break;
                        default:
                            throw;
                    }
                }

                // Add Description column
                try
                {
                    // Each column has its own try, so on a table that already has some columns
                    // only the missing ones are added and the rest raise 2705 and are skipped.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD Description NVarChar(500)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD Prize NVarChar(150)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    // money is SQL Server's fixed-point currency type with four decimal places, so
                    // amounts are stored without binary rounding.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD PrizeValue money");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    // SmallInt holds values from -32768 to 32767.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD PrizeQuantity SmallInt");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD CountAvailable SmallInt");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD RadioProgram NVarChar(150)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD ResponsiblePerson NVarChar(255)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD CompetitionStatus SmallInt");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD Location NVarChar(150)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    // datetime2(0) stores whole seconds with no fractional part.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD EventDate datetime2(0)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    // TinyInt holds values from 0 to 255.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD StudioID TinyInt");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD StudioWideActivated bit");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD LayoutID Int");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    // FilterID is a plain int; this code creates no foreign key to
                    // TH_ContentFilter.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD FilterID Int");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD AutoContingent bit");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD Event bit");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD LastChange datetime2(0)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD PrizesPerWinner TinyInt");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                try
                {
                    // A timestamp (rowversion) column is filled by SQL Server on every insert and
                    // update, so it can be added as NOT NULL to a table that already holds rows. A
                    // table may have only one such column.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Competition ADD SSMA_TimeStamp timestamp NOT NULL");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                // Needed, if in same db has allready table TH_Competetion with default entries
                if (!IsNeedUpdateForCompetitionTable())
                {
                    // The result depends only on this probe; the DROP below runs either way and
                    // does not change it.
                    bUpdateSuccess = true;
                }

                try
                {
                    // Every SqlException from the DROP, including the one raised when the table
                    // does not exist, is swallowed, so this step can never turn success into
                    // failure.
                    _CallerDb.ExecuteCommand("DROP TABLE TH_Competetion");
                }
                catch (SqlException)
                { }
            }

            catch (SqlException e)
            {
                // Reached when a step raised an error other than the ones it tolerates; the
                // columns added before that step stay in place.
                SendErrorMsg(e, "UpdateCompetitionTable");
                bUpdateSuccess = false;
            }
            catch (Exception e)
            {
                SendErrorMsg(e, "UpdateCompetitionTable");
                bUpdateSuccess = false;
            }

            if (bUpdateSuccess == false)
            {
                // Database user has no create right for db_owner role
                if (_CallerDb?.IsMember("db_owner") != 1)
                {
                    // Same check as in the other update methods: any result other than 1, or a
                    // null context, sends this message.
                    SendMsg(0, 0, "Database user has no db_owner right");
                }
                _bDbUpdateFailed = true;
            }

            return bUpdateSuccess;
        }

        /// <summary>
        /// Applies the same probe rule to TH_Supervisors through SupervisorID 1: only error 207 or
        /// 208 gives true.
        /// </summary>
        public bool IsNeedUpdateForSupervisorTable()
        {
            bool bIsNeedUpdate = false;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {
                TH_Supervisor dbSupervisor = (from Supervisor in _CallerDb.TH_Supervisors
                                              where Supervisor.SupervisorID == 1
                                              select Supervisor).FirstOrDefault();
                bIsNeedUpdate = false;
            }
            catch (SqlException e)
            {
                switch (e.Number)
                {
                    case 207: // Invalid column name
                    case 208: // Invalid object name
                        bIsNeedUpdate = true;
                        break;
                    default:
                        throw;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception: {0}\n", e.ToString());
                bIsNeedUpdate = false;
            }

            return bIsNeedUpdate;
        }

        /// <summary>
        /// Creates TH_Supervisor with an identity key and adds CompetitionID, SupervisorName and
        /// OnSiteFunction one step at a time. It then decides success with the probe, and on
        /// failure sets the shared flag.
        /// </summary>
        public bool UpdateSupervisorTable()
        {
            bool bUpdateSuccess = false;

            _bDbUpdateFailed = false;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {
                // Create table
                try
                {
                    // 2714 for an existing table is ignored so the ALTER steps still run and add
                    // any missing columns.
                    _CallerDb.ExecuteCommand(@"CREATE TABLE TH_Supervisor(SupervisorID int PRIMARY KEY IDENTITY)");
                }
                catch (SqlException e)
                {
                    switch (e.Number)
                    {
                        case 2705: // Duplicate column name
                        case 2714: // Table already exist
                            break;
                        default:
                            throw;
                    }
                }

                // Add CompetitionID column
                try
                {
                    // CompetitionID is a plain int; this code creates no foreign key to
                    // TH_Competition.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Supervisor ADD CompetitionID int");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                // Add SupervisorName
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Supervisor ADD SupervisorName nvarchar(100)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                // Add OnSiteFunction
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_Supervisor ADD OnSiteFunction nvarchar(100)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }

                // Needed, if in same db has allready table TH_Supervisor with default entries
                if (!IsNeedUpdateForSupervisorTable())
                {
                    // True only when the TH_Supervisors query now runs without a missing table or
                    // column.
                    bUpdateSuccess = true;
                }
            }

            catch (SqlException e)
            {
                SendErrorMsg(e, "UpdateSupervisorTable");
                bUpdateSuccess = false;
            }
            catch (Exception e)
            {
                SendErrorMsg(e, "UpdateSupervisorTable");
                bUpdateSuccess = false;
            }

            if (bUpdateSuccess == false)
            {
                // Database user has no create right for db_owner role
                if (_CallerDb?.IsMember("db_owner") != 1)
                {
                    SendMsg(0, 0, "Database user has no db_owner right");
                }
                _bDbUpdateFailed = true;
            }

            return bUpdateSuccess;
        }

        /// <summary>
        /// Checks data rather than schema. It returns true when no row has the given PhoneTypeID,
        /// or when that row's ConnectionType differs from nConnectionType. Only error 207 counts as
        /// needing an update; 208 and other SQL errors propagate. It uses _CallerDb without
        /// creating it, and both public callers create it first.
        /// </summary>
        private bool IsNeedUpdatePhoneTypeEntry(int nPhoneTypeId, int nConnectionType)
        {
            bool bIsNeedUpdate = false;

            try
            {
                TH_PhoneType dbPhoneType = (from PhoneType in _CallerDb.TH_PhoneTypes
                                            where PhoneType.PhoneTypeID == nPhoneTypeId
                                            select PhoneType).FirstOrDefault();

                // For example, a row with the requested id whose ConnectionType is already
                // nConnectionType gives false; the same row with any other ConnectionType, or no
                // row at all, gives true.
                bIsNeedUpdate = ((dbPhoneType == null) || (dbPhoneType.ConnectionType != nConnectionType)) ? true : false;
            }
            catch (SqlException e)
            {
                if (e.Number == 207) // Invalid column name
                {
                    // A missing ConnectionType column or another mapped column is read as needing
                    // an update.
                    bIsNeedUpdate = true;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception: {0}\n", e.ToString());
                // A non-SQL failure gives false, so callers skip UpdatePhoneTypeEntry for that id
                // and treat it as already correct.
                bIsNeedUpdate = false;
            }

            return bIsNeedUpdate;
        }

        /// <summary>
        /// Returns true if either the Teams or the WhatsApp phone type row still needs an update.
        /// </summary>
        public bool IsNeedUpdatePhoneTypeTableForCollaborationServer()
        {
            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            // The || short-circuits, so when the Teams entry already needs an update the WhatsApp
            // entry is not queried.
            return IsNeedUpdatePhoneTypeEntry(TEAMS_CALL_PHONE_TYPEID, CM_CS_TEAMS) || IsNeedUpdatePhoneTypeEntry(WHATSAPP_CALL_PHONE_TYPEID, CM_CS_WHATSAPP);
        }

        /// <summary>
        /// Makes the row with id nPhoneTypeId carry the given name, connection type and codec
        /// parameter. If no row exists, one is inserted with that explicit id. If a row exists, its
        /// current values are first copied into a new row. Phone numbers that point to the old id
        /// are then moved to that copy, and only after that is the old row overwritten, so the
        /// existing numbers keep their previous settings.
        /// </summary>
        private void UpdatePhoneTypeEntry(int nPhoneTypeId, int nConnectionType, string sPhoneType, int nCodecParameter)
        {
            TH_PhoneType dbPhoneType = (from PhoneType in _CallerDb.TH_PhoneTypes
                                        where PhoneType.PhoneTypeID == nPhoneTypeId
                                        select PhoneType).FirstOrDefault();

            if (dbPhoneType == null)
            {
                // DataContext.ExecuteCommand sends {0} to {3} as SQL parameters, not as spliced
                // text. IDENTITY_INSERT is ON only around this INSERT so that the fixed id can be
                // written. DataRate is set to 0, and CodecFeature is not listed.
                _CallerDb.ExecuteCommand(@"SET IDENTITY_INSERT [dbo].[TH_PhoneType] ON
INSERT [dbo].[TH_PhoneType] ([PhoneTypeID], [PhoneType], [ConnectionType], [CodecParameter], [DataRate]) VALUES ({0}, {1}, {2}, {3}, 0)
SET IDENTITY_INSERT [dbo].[TH_PhoneType] OFF",
nPhoneTypeId, sPhoneType, nConnectionType, nCodecParameter
);
                // A newly inserted row has no phone numbers pointing at it, so the copy and move
                // steps are skipped.
                return;
            }

            // Starts at -1. After the try it holds the copy's id when the copy succeeded, the old
            // row's own id after a change conflict, or 0 after any other error.
            int nNewPhoneTypeID = -1;
            try
            {
                TH_PhoneType phoneType = new TH_PhoneType();

                // Every listed field is copied except PhoneTypeID, so the database assigns the
                // copy a new identity value.
                phoneType.PhoneType = dbPhoneType.PhoneType;
                phoneType.ConnectionType = dbPhoneType.ConnectionType;
                phoneType.CodecParameter = dbPhoneType.CodecParameter;
                phoneType.DataRate = dbPhoneType.DataRate;
                phoneType.CodecFeature = dbPhoneType.CodecFeature;

                // InsertOnSubmit only queues the row; nothing is written until SubmitChanges runs.
                _CallerDb.TH_PhoneTypes.InsertOnSubmit(phoneType);
                _CallerDb.SubmitChanges();

                // The id is read back from the submitted object and becomes the target for moving
                // the phone numbers.
                nNewPhoneTypeID = phoneType.PhoneTypeID;
            }
            catch (ChangeConflictException e) // Error emits always after first call SubmitChanges
            {
                // After the conflict is resolved by reloading database values, the old row's own
                // id becomes the target. The UPDATE below then sets PhoneTypeID to the value it
                // already has, so the numbers stay on the row that is about to be overwritten.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.OverwriteCurrentValues);
                nNewPhoneTypeID = dbPhoneType.PhoneTypeID;

                SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
            }
            catch (SqlException e)
            {
                SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
                // 0 skips both the phone number move and the overwrite, so the row keeps its old
                // values after this call.
                nNewPhoneTypeID = 0;
            }
            catch (Exception e)
            {
                SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
                nNewPhoneTypeID = 0;
            }

            if (nNewPhoneTypeID > 0)
            {
                // Update Phonebook
                string sQueryString = String.Format("UPDATE [TH_PhoneNumber] SET PhoneTypeID={0} WHERE PhoneTypeID={1}", nNewPhoneTypeID, nPhoneTypeId);
                // Moves every phone number from the old id to the copy in a single statement; both
                // ids are ints formatted into the text.
                _CallerDb.ExecuteCommand(sQueryString);

                if (dbPhoneType != null)
                {
                    try
                    {
                        // Overwrites the tracked row in place and resets DataRate and CodecFeature
                        // to 0. Once this is submitted, IsNeedUpdatePhoneTypeEntry for this id
                        // finds the expected ConnectionType and returns false.
                        dbPhoneType.ConnectionType = nConnectionType;
                        dbPhoneType.PhoneType = sPhoneType;
                        dbPhoneType.CodecParameter = nCodecParameter;
                        dbPhoneType.DataRate = 0;
                        dbPhoneType.CodecFeature = 0;
                        _CallerDb.SubmitChanges();
                    }
                    catch (ChangeConflictException e)
                    {
                        // Errors from this second submit are reported but not rethrown, so the
                        // public caller notices them only through its final re-check.
                        _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.OverwriteCurrentValues);
                        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
                    }
                    catch (SqlException e)
                    {
                        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
                    }
                    catch (Exception e)
                    {
                        SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the Teams and WhatsApp phone type rows with fixed names and codec parameters. It
        /// then decides success with the combined check and, on failure, sets the shared flag and
        /// sends the db_owner warning when needed.
        /// </summary>
        public bool UpdatePhoneTypeTableForCollaborationServer()
        {
            bool bUpdateSuccess = false;

            // Cleared so the flag describes only this call.
            _bDbUpdateFailed = false;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {
                // Only an entry that does not match yet is updated, so a row that already matches
                // is not copied once more and its numbers stay where they are.
                if (IsNeedUpdatePhoneTypeEntry(TEAMS_CALL_PHONE_TYPEID, CM_CS_TEAMS)) UpdatePhoneTypeEntry(TEAMS_CALL_PHONE_TYPEID, CM_CS_TEAMS, "TEAMS", 1);
                if (IsNeedUpdatePhoneTypeEntry(WHATSAPP_CALL_PHONE_TYPEID, CM_CS_WHATSAPP)) UpdatePhoneTypeEntry(WHATSAPP_CALL_PHONE_TYPEID, CM_CS_WHATSAPP, "WhatsApp", 2);

                // Needed, if in same db has already table TH_PhoneType with default entries
                if (!IsNeedUpdatePhoneTypeTableForCollaborationServer())
                {
                    // True only when both rows now carry their expected ConnectionType; a
                    // SqlException other than 207 thrown by the check lands in the handlers below.
                    bUpdateSuccess = true;
                }
            }

            catch (SqlException e)
            {
                SendErrorMsg(e, "UpdatePhoneTypeTable");
                bUpdateSuccess = false;
            }
            catch (Exception e)
            {
                SendErrorMsg(e, "UpdatePhoneTypeTable");
                bUpdateSuccess = false;
            }

            if (bUpdateSuccess == false)
            {
                // Database user has no create right for db_owner role
                if (_CallerDb?.IsMember("db_owner") != 1)
                {
                    SendMsg(0, 0, "Database user has no db_owner right");
                }
                // Marks the shared failure flag, as the table update methods do.
                _bDbUpdateFailed = true;
            }

            return bUpdateSuccess;
        }



        /// <summary>
        /// Applies the same probe rule to TH_WebRTCs, filtering on the integer ClusterID 1 rather
        /// than the GUID key; only error 207 or 208 gives true.
        /// </summary>
        public bool IsNeedUpdateForWebRtcTable()
        {
            bool bIsNeedUpdate = false;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {
                TH_WebRTC webRTCRow = (from WebRTC in _CallerDb.TH_WebRTCs
                                       where WebRTC.ClusterID == 1
                                       select WebRTC).FirstOrDefault();
                bIsNeedUpdate = false;
            }
            catch (SqlException e)
            {
                switch (e.Number)
                {
                    case 207: // Invalid column name
                    case 208: // Invalid object name
                        bIsNeedUpdate = true;
                        break;
                    default:
                        throw;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception: {0}\n", e.ToString());
                bIsNeedUpdate = false;
            }

            return bIsNeedUpdate;
        }

        /// <summary>
        /// Creates TH_WebRTC with a GUID Id and an identity ClusterID, makes Id a nonclustered
        /// primary key and ClusterID a unique clustered index, then adds the remaining columns one
        /// at a time. It decides success with the probe.
        /// </summary>
        public bool UpdateWebRtcTable()
        {
            bool bUpdateSuccess = false;

            // Cleared so the flag reflects only this update call.
            _bDbUpdateFailed = false;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {

                // Create table
                try
                {
                    // newsequentialid() may only be used as a column default, which is why Id gets
                    // it through DEFAULT. The primary key added below requires Id to be NOT NULL.
                    _CallerDb.ExecuteCommand(@"CREATE TABLE TH_WebRTC(Id UNIQUEIDENTIFIER NOT NULL DEFAULT (newsequentialid()), ClusterID INT IDENTITY(1,1) NOT NULL)");
                }
                catch (SqlException e)
                {
                    switch (e.Number)
                    {
                        case 2705: // Duplicate column name
                        case 2714: // Table already exist
                            break;
                        default:
                            throw;
                    }
                }
                // Set PK constraint on db field Id
                try
                {
                    // The key is NONCLUSTERED because a table can have only one clustered index,
                    // and the next step puts that index on ClusterID.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD CONSTRAINT PK_TH_WebRTC PRIMARY KEY NONCLUSTERED (Id)");
                }
                catch (SqlException e)
                {
                    switch (e.Number)
                    {
                        case 1779: // Primary key already exist
                        case 2705: // Duplicate column name
                        case 2714: // Object already exist
                            break;
                        default:
                            throw;
                    }
                }
                // Set clustered unique index on ClusterID
                try
                {
                    // Rows are stored in ClusterID order, while lookups by Id go through the
                    // primary key's separate index.
                    _CallerDb.ExecuteCommand("CREATE UNIQUE CLUSTERED INDEX CIX_TH_WebRTC ON TH_WebRTC(ClusterID)");
                }
                catch (SqlException e)
                {
                    switch (e.Number)
                    {
                        case 1913: // Index already exist
                        case 2705: // Duplicate column name
                        case 2714: // Object already exist
                            break;
                        default:
                            throw;
                    }
                }
                // Add Description column
                try
                {
                    // NVarChar(MAX) allows text of any length, beyond the 4000-character limit of
                    // a sized nvarchar.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD Description NVarChar(MAX)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add Label column
                try
                {
                    // Adding a NOT NULL column without a default works only while the table is
                    // empty. On a table with rows SQL Server raises an error other than 2705,
                    // which is rethrown and makes the whole update return false.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD Label NVarChar(50) NOT NULL");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add StartUtc column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD StartUtc datetime2(0)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add ExpirationUtc column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD ExpirationUtc datetime2(0)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add DeviceName column
                try
                {
                    // Same NOT NULL rule as Label: this works only on an empty table or when the
                    // column already exists.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD DeviceName NVarChar(50) NOT NULL");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add StudioIndex column
                try
                {
                    // TinyInt holds 0 to 255; NOT NULL without a default follows the same
                    // empty-table rule.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD StudioIndex TinyInt NOT NULL");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add CallerID column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD CallerID int");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add FullName column
                try
                {
                    // NVarChar(50) limits the stored value to 50 characters.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD FullName NVarChar(50)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add Email column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD Email NVarChar(50)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add VideoSupport column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD VideoSupport BIT");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add CreatedLtc column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD CreatedLtc datetime2(0)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add DualChannelAudioSupport column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD DualChannelAudioSupport BIT");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add DualChannelAudioChannel1Label column
                try
                {
                    // NVarChar(10) limits each channel label to 10 characters.
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD DualChannelAudioChannel1Label NVarChar(10)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add DualChannelAudioChannel2Label column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD DualChannelAudioChannel2Label NVarChar(10)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add additional parameters column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD AdditionalParameters NVarChar(MAX)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add talkback support column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD TalkbackSupport int");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }
                // Add talkback label column
                try
                {
                    _CallerDb.ExecuteCommand("ALTER TABLE TH_WebRTC ADD TalkbackLabel NVarChar(10)");
                }
                catch (SqlException e)
                {
                    if (e.Number != 2705) // Duplicate column name
                    {
                        throw;
                    }
                }


                // Needed, if in same db has already table TH_WebRTC with default entries
                if (!IsNeedUpdateForWebRtcTable())
                {
                    // As with the other tables, success means the TH_WebRTCs query now runs
                    // without error 207 or 208 after all steps.
                    bUpdateSuccess = true;
                }
            }

            catch (SqlException e)
            {
                SendErrorMsg(e, "UpdateWebRtcTable");
                // Columns added before the failing step remain; a rerun skips them through 2705
                // and resumes at the step that failed.
                bUpdateSuccess = false;
            }
            catch (Exception e)
            {
                SendErrorMsg(e, "UpdateWebRtcTable");
                bUpdateSuccess = false;
            }

            if (bUpdateSuccess == false)
            {
                // Database user has no create right for db_owner role
                if (_CallerDb?.IsMember("db_owner") != 1)
                {
                    SendMsg(0, 0, "Database user has no db_owner right");
                }
                // Set only on failure, after the reset at the start of the method.
                _bDbUpdateFailed = true;
            }

            return bUpdateSuccess;
        }



        /// <summary>
        /// Applies the same probe rule to TH_Messages through ID 1: only error 207 or 208 gives
        /// true, and other SQL errors propagate.
        /// </summary>
        public bool IsNeedUpdateForMessageTable()
        {
            bool bIsNeedUpdate = false;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }

            try
            {
                // The row is fetched only to force the query to run; an empty table gives null and
                // still returns false.
                TH_Message dbMessage = (from Message in _CallerDb.TH_Messages
                                        where Message.ID == 1
                                        select Message).FirstOrDefault();
                bIsNeedUpdate = false;
            }
            catch (SqlException e)
            {
                switch (e.Number)
                {
                    case 207: // Invalid column name
                    case 208: // Invalid object name
                        bIsNeedUpdate = true;
                        break;
                    default:
                        throw;
                }
            }
            catch (Exception e)
            {
                // Non-SQL failures are traced and read as no update needed, as in the other
                // probes.
                Trace.TraceError("Exception: {0}\n", e.ToString());
                bIsNeedUpdate = false;
            }

            return bIsNeedUpdate;
        }


    }
}
