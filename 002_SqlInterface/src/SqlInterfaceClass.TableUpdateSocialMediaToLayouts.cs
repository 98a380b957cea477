using System;
using System.Data.SqlClient;
using System.Data.Linq;
using System.Diagnostics;
using System.Linq;

namespace SqlInterface
{
    /// <summary>
    ///   Interface to SQL Server
    /// </summary>
    public partial class SqlInterfaceClass : IDisposable
    {
        /// <summary>
        /// Creates TH_SocialMedia if needed and adds any missing columns. It returns true only when
        /// the check afterwards finds the table complete, and it may be run again on a database
        /// that is already up to date.
        /// </summary>
        public bool UpdateSocialMediaTable()
        {
            bool bTableCreated = false;

            // The flag is cleared first and set again at the end, so it always reflects only the
            // most recent update call.
            _bDbUpdateFailed = false;

            if ( _CallerDb == null )
            {
                CreateDataContext();
            }

            try
            {
                try
                {
                    // The CREATE comes before every ALTER so that the ALTERs below always find a
                    // table. When the table already exists, error 2714 is swallowed and the same
                    // ALTERs extend the older table column by column.
                    _CallerDb.ExecuteCommand(
                    "CREATE TABLE TH_SocialMedia(" +
                    "ID int PRIMARY KEY IDENTITY)");
                }
                catch ( SqlException e )
                {
                    switch ( e.Number )
                    {
                        case 2705: // Column name %.* in table %.* already used
                        case 2714: // There is already an object named '....' in the database
                            break;
                        default: throw;
                    }
                }  // handle error if field or rule already existed

                try
                {
                    // After a fresh CREATE the ID column already exists, so this ADD fails with
                    // 2705 and is ignored. It only does work on an older TH_SocialMedia table that
                    // was created without ID.
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD ID int PRIMARY KEY IDENTITY");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    // Each column has its own try, so one column that already exists does not skip
                    // the ones after it. Only 2705 is absorbed. Any other SQL error leaves this
                    // inner catch and aborts the remaining ALTERs through the outer catch.
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD ApplicationType int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD ApplicationID int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD MessageID nvarchar(30)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    // datetime2(0) stores whole seconds, so any fraction of a second in the
                    // message time is lost.
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD MessageCreatedAt datetime2(0)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD MessageText nvarchar(max)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD MessageSource nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    // UserID and RetweetUserID hold up to 20 characters, and MessageID holds up to
                    // 30.
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD UserID nvarchar(20)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD Status tinyint");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD OriginalMessageCreatedAt datetime2(0)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMedia " +
                    "ADD RetweetUserID nvarchar(20)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                // Check if the update succeeded by reading one of the new fields.
                if ( IsNeedUpdateForSocialMediaTable() == false )
                {
                    bTableCreated = true;
                }
            }
            catch ( SqlException E )
            {
                SendErrorMsg( E, "UpdateSocialMediaTable" );
                bTableCreated = false;
            }
            catch ( Exception E )
            {
                SendErrorMsg( E, "UpdateSocialMediaTable" );
                bTableCreated = false;
            }

            // The owner check runs only after a failure, to tell a missing right apart from other
            // errors. IS_MEMBER returns 1 for a member, and any other result, including NULL,
            // triggers the warning.
            if ( bTableCreated == false )
            {
                // This call is outside the try, so a failure here is not caught in this method.
                if ( _CallerDb?.IsMember( "db_owner" ) != 1 )
                {
                    SendMsg( 0, 0, "Database user has no db_owner right" );
                }
            }

            // The flag mirrors the return value, so other code can read the outcome later.
            _bDbUpdateFailed = ( bTableCreated == false );

            return bTableCreated;
        }

        /// <summary>
        /// Returns true only when reading TH_SocialMediaAccounts fails with 207 or 208, meaning a
        /// missing column or table.
        /// </summary>
        public bool IsNeedUpdateForSocialMediaAccountTable()
        {
            bool bNeedsUpdate = false;

            if ( _CallerDb == null )
            {
                CreateDataContext();
            }

            try
            {
                // Building the query asks for every column the data context maps for this table,
                // so one missing column raises 207 and a missing table raises 208. Whether a row
                // with ID 1 exists does not matter: an empty result still counts as up to date.
                var dbSocialMediaAccount =
                    ( from macSocialMediaAccount in _CallerDb.TH_SocialMediaAccounts
                      where macSocialMediaAccount.ApplicationID == 1
                      select macSocialMediaAccount ).FirstOrDefault();

                bNeedsUpdate = false;
            }
            catch ( SqlException e )
            {
                switch ( e.Number )
                {
                    case 207: // Invalid column Names
                    case 208: // table is not found in the database
                        bNeedsUpdate = true;  // table or column is not existing
                        break;

                    // SQL errors other than 207 and 208 are not read as a schema problem and go
                    // back to the caller. In the Update methods they are reported and turn the
                    // result into false.
                    default:
                        throw;
                }
            }
            catch ( Exception e )
            {
                Trace.TraceError( "Exception: {0}\n", e.ToString() );
                bNeedsUpdate = false;  // table can not be opened
            }

            return bNeedsUpdate;
        }


        /// <summary>
        /// Creates or extends TH_SocialMediaAccounts the same way and confirms the result with
        /// IsNeedUpdateForSocialMediaAccountTable.
        /// </summary>
        public bool UpdateSocialMediaAccountTable()
        {
            bool bTableCreated = false;

            // The flag is reset for this call and set again from the result at the end.
            _bDbUpdateFailed = false;

            if ( _CallerDb == null )
            {
                CreateDataContext();
            }

            try
            {
                try
                {
                    // ApplicationName is the primary key. ApplicationID is an identity but not the
                    // key, so two rows can never share a name, while the numbers only count up
                    // from 1 by 1.
                    _CallerDb.ExecuteCommand(
                    "CREATE TABLE TH_SocialMediaAccounts(" +
                    "ApplicationID int IDENTITY(1,1) NOT NULL, " +
                    "ApplicationType int NULL, " +
                    "ApplicationName nvarchar(255) NOT NULL PRIMARY KEY)");
                }
                catch ( SqlException e )
                {
                    switch ( e.Number )
                    {
                        case 2705: // Column name %.* in table %.* already used
                        case 2714: // There is already an object named '....' in the database
                            break;
                        default: throw;
                    }
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD ConsumerKey nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD ConsumerSecret nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD SignatureMethod nvarchar(50)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD Version nvarchar(50)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD Token nvarchar(max)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD TokenSecret nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD ScreenName nvarchar(50)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD AppID nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD Scope nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD AppSecret nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_SocialMediaAccounts " +
                    "ADD Redirect nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                // Check if the update succeeded by reading one of the new fields.
                if ( IsNeedUpdateForSocialMediaAccountTable() == false )
                {
                    bTableCreated = true;
                }
            }
            catch ( SqlException E )
            {
                SendErrorMsg( E, "UpdateSocialMediaAccountTable" );
                bTableCreated = false;
            }
            catch ( Exception E )
            {
                SendErrorMsg( E, "UpdateSocialMediaAccountTable" );
                bTableCreated = false;
            }

            // The db_owner warning is shown only when the check after the ALTERs did not confirm
            // the new columns.
            if ( bTableCreated == false )
            {
                if ( _CallerDb?.IsMember( "db_owner" ) != 1 )
                {
                    SendMsg( 0, 0, "Database user has no db_owner right" );
                }
            }

            _bDbUpdateFailed = ( bTableCreated == false );

            return bTableCreated;
        }
        /// <summary>
        /// Returns true only when the TH_History table or one of its mapped columns is missing.
        /// </summary>
        public bool IsNeedUpdateForHistoryTable()
        {
            bool bNeedsUpdate = false;

            if ( _CallerDb == null )
            {
                CreateDataContext();
            }

            try
            {
                // The query runs only to probe the schema through FirstOrDefault. HistoryID 1 need
                // not exist.
                var dbHistory =
                    ( from macHistory in _CallerDb.TH_Histories
                      where macHistory.HistoryID == 1
                      select macHistory ).FirstOrDefault();

                bNeedsUpdate = false;
            }
            catch ( SqlException e )
            {
                switch ( e.Number )
                {
                    case 207: // Invalid column Names
                    case 208: // table is not found in the database
                        bNeedsUpdate = true;  // table or column is not existing
                        break;

                    default:
                        throw;
                }
            }
            catch ( Exception e )
            {
                Trace.TraceError( "Exception: {0}\n", e.ToString() );
                bNeedsUpdate = false;  // table can not be opened
            }

            return bNeedsUpdate;
        }

        /// <summary>
        /// Adds the missing columns to an existing TH_History and confirms them with
        /// IsNeedUpdateForHistoryTable.
        /// </summary>
        public bool UpdateHistoryTable()
        {
            bool bTableCreated = false;

            _bDbUpdateFailed = false;

            if ( _CallerDb == null )
            {
                CreateDataContext();
            }

            // TH_History is never created here, so it must already exist. If it is missing, the
            // first ALTER fails with a number other than 2705, the outer catch reports it and the
            // method returns false.
            try  // all required fields can be created at once
            {
                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD ShowProfileID int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD Topic nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD Noted bit");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD NotedState smallint");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD NotedOrder tinyint");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD NotedPhoneNumberID int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD NotedClientID tinyint");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD SystemIndex TinyInt");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    // StudioLineBits is an int, so it has 32 bits available.
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD StudioLineBits Int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD Accompaniment nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    // NoOfTickets, as a TinyInt, holds at most 255 tickets per history entry.
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD NoOfTickets TinyInt");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    // TinyInt stores 0 to 255. A StudioID of 256 that fits in TH_ShowProfiles
                    // would not fit here.
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD StudioID TinyInt");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed
 
                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD PrizeSent datetime2(0)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD PrizeSentBy nvarchar(100)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_History " +
                    "ADD WinnerReference Int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                // Check if the update succeeded by reading one of the new fields.
                if ( IsNeedUpdateForHistoryTable() == false )
                {
                    bTableCreated = true;
                }
            }
            catch ( SqlException E )
            {
                SendErrorMsg( E, "UpdateHistoryTable" );
                bTableCreated = false;
            }
            catch ( Exception E )
            {
                SendErrorMsg( E, "UpdateHistoryTable" );
                bTableCreated = false;
            }

            // The same db_owner warning as for the other tables, shown only on failure.
            if ( bTableCreated == false )
            {
                if ( _CallerDb?.IsMember( "db_owner" ) != 1 )
                {
                    SendMsg( 0, 0, "Database user has no db_owner right" );
                }
            }

            _bDbUpdateFailed = ( bTableCreated == false );

            return bTableCreated;
        }

        /// <summary>
        /// Returns true only when TH_ShowProfiles or one of its mapped columns is missing.
        /// </summary>
        public bool IsNeedUpdateForShowProfileTable()
        {
            bool bNeedsUpdate = false;

            if ( _CallerDb == null )
            {
                CreateDataContext();
            }

            try
            {
                // The same column probe for TH_ShowProfiles: any mapped column that is missing
                // gives 207 and marks the table as needing an update.
                var dbShowProfile =
                    ( from macShowProfile in _CallerDb.TH_ShowProfiles
                      where macShowProfile.ShowProfileID == 1
                      select macShowProfile ).FirstOrDefault();

                bNeedsUpdate = false;
            }
            catch ( SqlException e )
            {
                switch ( e.Number )
                {
                    case 207: // Invalid column Names
                    case 208: // table is not found in the database
                        bNeedsUpdate = true;  // table or column is not existing
                        break;

                    default:
                        throw;
                }
            }
            catch ( Exception e )
            {
                Trace.TraceError( "Exception: {0}\n", e.ToString() );
                bNeedsUpdate = false;  // table can not be opened
            }

            return bNeedsUpdate;
        }

        /// <summary>
        /// Creates or extends TH_ShowProfiles. Only on success does it clear the stored privacy
        /// consent of every caller, and it returns the result of that reset.
        /// </summary>
        public bool UpdateShowProfileTable()
        {
            bool bTableCreated = false;

            _bDbUpdateFailed = false;

            if ( _CallerDb == null )
            {
                CreateDataContext();
            }

            try
            {
                try
                {
                    // A newly created TH_ShowProfiles starts with only ShowProfileID, and every
                    // other column comes from the ALTERs below.
                    _CallerDb.ExecuteCommand(
                    "CREATE TABLE TH_ShowProfiles(" +
                    "ShowProfileID int PRIMARY KEY IDENTITY)");
                }
                catch ( SqlException e )
                {
                    switch ( e.Number )
                    {
                        case 2705: // Column name %.* in table %.* already used
                        case 2714: // There is already an object named '....' in the database
                            break;
                        default: throw;
                    }
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_ShowProfiles " +
                    "ADD ShowName nvarchar(100)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_ShowProfiles " +
                    "ADD ShowTopics nvarchar(max)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_ShowProfiles " +
                    "ADD ShowDateTime datetime2(0)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    // StudioID is smallint here but TinyInt in TH_History, so only values 0 to 255
                    // fit in both tables.
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_ShowProfiles " +
                    "ADD StudioID smallint");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_ShowProfiles " +
                    "ADD LayoutID int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_ShowProfiles " +
                    "ADD ShowColourSchemeID int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                // Check if the update succeeded by reading one of the new fields.
                if ( IsNeedUpdateForShowProfileTable() == false )
                {
                    bTableCreated = true;
                }
            }
            catch ( SqlException E )
            {
                SendErrorMsg( E, "UpdateShowProfileTable" );
                bTableCreated = false;
            }
            catch ( Exception E )
            {
                SendErrorMsg( E, "UpdateShowProfileTable" );
                bTableCreated = false;
            }

            // The owner check does not depend on the privacy reset below, which only runs after
            // success.
            if ( bTableCreated == false )
            {
                if ( _CallerDb?.IsMember( "db_owner" ) != 1 )
                {
                    SendMsg( 0, 0, "Database user has no db_owner right" );
                }
            }

            _bDbUpdateFailed = ( bTableCreated == false );

            // The privacy reset runs only after the show profile table checked as up to date. Its
            // result then becomes the return value, but _bDbUpdateFailed has already been set from
            // the table check alone.
            if ( bTableCreated == true )
            {
                bTableCreated = ResetDataPrivacyFromTH_CallerTable();
            }

            return bTableCreated;
        }

        /// <summary>
        /// Sets DataPrivacy to null for all callers. It returns true once the changes are stored,
        /// possibly after one retry on a change conflict.
        /// </summary>
        public bool ResetDataPrivacyFromTH_CallerTable()
        {
            bool bTableCreated = false;

            // reset all data privacy fields

            try
            {
                // _CallerDb is not created here, so it must already be set. If it is null, the
                // resulting exception lands in the general catch and the method returns false.
                var callers =
                    from caller in _CallerDb.TH_Callers
                    select caller;

                // Every caller row is loaded into the data context before the single
                // SubmitChanges, so memory and tracking grow with the size of TH_Callers.
                foreach ( TH_Caller caller in callers )
                {
                    // Only non-null values are assigned, so rows that already have no consent are
                    // not marked as changed and add no UPDATE statements.
                    if ( caller.DataPrivacy != null )
                    {
                        caller.DataPrivacy = null;
                    }
                }

                // All updates are sent in one SubmitChanges. On an empty table nothing is changed
                // and the method still returns true.
                _CallerDb.SubmitChanges();
                bTableCreated = true;
            }
            catch ( ChangeConflictException ChangeAllE )
            {
                SendErrorMsg( ChangeAllE, "ResetDataPrivacyFromTH_CallerTable" );
                // KeepChanges keeps the nulls set above and takes the current database values for
                // all other columns of the conflicting rows, so the second submit retries only the
                // privacy reset.
                _CallerDb.ChangeConflicts.ResolveAll( RefreshMode.KeepChanges );
                try
                {
                    _CallerDb.SubmitChanges();
                    bTableCreated = true;
                }
                catch
                {
                    // A failure of the retry is not reported here. It leaves this method and
                    // reaches the caller of ResetDataPrivacyFromTH_CallerTable.
                    throw;
                }
            }
            catch ( SqlException E )
            {
                SendErrorMsg( E, "ResetDataPrivacyFromTH_CallerTable" );
            }
            catch ( Exception E )
            {
                SendErrorMsg( E, "ResetDataPrivacyFromTH_CallerTable" );
            }

            return bTableCreated;
        }

        /// <summary>
        /// Returns true only when TH_Layouts or one of its mapped columns is missing.
        /// </summary>
        public bool IsNeedUpdateForLayoutsTable()
        {
            bool bNeedsUpdate = false;

            if ( _CallerDb == null )
            {
                CreateDataContext();
            }

            try
            {
                // The same probe for TH_Layouts. An empty table with all columns present returns
                // false.
                var dbLayout =
                    ( from macLayout in _CallerDb.TH_Layouts
                      where macLayout.LayoutID == 1
                      select macLayout ).FirstOrDefault();

                bNeedsUpdate = false;
            }
            catch ( SqlException e )
            {
                switch ( e.Number )
                {
                    case 207: // Invalid column Names
                    case 208: // TH_Layout is not found in the database
                        bNeedsUpdate = true;  // at least one Layout is not existing
                        break;

                    default:
                        throw;
                }
            }
            catch ( Exception e )
            {
                Trace.TraceError( "Exception: {0}\n", e.ToString() );
                bNeedsUpdate = false;  // at least one Layout can not be opened
            }

            return bNeedsUpdate;
        }

        /// <summary>
        /// Creates or extends TH_Layouts and confirms the result with IsNeedUpdateForLayoutsTable.
        /// </summary>
        public bool UpdateLayoutsTable()
        {
            bool bTableCreated = false;

            _bDbUpdateFailed = false;

            if ( _CallerDb == null )
            {
                CreateDataContext();
            }

            try  // all required fields can be created at once
            {
                try
                {
                    // ID is the identity key of each row. LayoutID is a separate column added
                    // below.
                    _CallerDb.ExecuteCommand(
                    "CREATE TABLE TH_Layouts(" +
                    "ID int PRIMARY KEY IDENTITY)");
                }
                catch ( SqlException e )
                {
                    switch ( e.Number )
                    {
                        case 2705: // Column name %.* in table %.* already used
                        case 2714: // There is already an object named '....' in the database
                            break;
                        default: throw;
                    }
                }  // handle error if field or rule already existed

                try
                {
                    // The default lets SQL Server add this NOT NULL column to a table that has
                    // rows already; those rows get LayoutID 0.
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD LayoutID int NOT NULL DEFAULT(0)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldName nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldCaption nvarchar(255)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldVisible Bit");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldType TinyInt");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldFontSize TinyInt");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldTop int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldLeft int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldWidth int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldHeight int");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldTabIndex smallint");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                try
                {
                    _CallerDb.ExecuteCommand(
                    "ALTER TABLE TH_Layouts " +
                    "ADD FieldFontName nvarchar(50)");
                }
                catch ( SqlException e )
                {
                    if ( e.Number != 2705 ) throw; // Column name %.* in table %.* already used
                }  // handle error if field or rule already existed

                // Check if the update succeeded by reading one of the new fields.
                if ( IsNeedUpdateForLayoutsTable() == false )
                {
                    bTableCreated = true;
                }
            }
            catch ( SqlException E )
            {
                SendErrorMsg( E, "UpdateLayoutsTable" );
                bTableCreated = false;
            }
            catch ( Exception E )
            {
                SendErrorMsg( E, "UpdateLayoutsTable" );
                bTableCreated = false;
            }

            // The same warning path as the other Update methods.
            if ( bTableCreated == false )
            {
                if ( _CallerDb?.IsMember( "db_owner" ) != 1 )
                {
                    SendMsg( 0, 0, "Database user has no db_owner right" );
                }
            }

            _bDbUpdateFailed = ( bTableCreated == false );

            return bTableCreated;
        }
    }
}
