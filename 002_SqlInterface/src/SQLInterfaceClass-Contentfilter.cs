using BraviRix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using SqlInterface;

namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {
        /// <summary>
        /// Call this function for In- or Output in the ContentFilter Table
        /// </summary>
        /// <param name="nFunction">
        /// 0 = Check inbound User and Password and assign corresponding content filter if it matches.
        /// 1 = Delete current content filter assignment.
        /// 2 = Get all content filter
        /// 3 = Get current content filter (age)
        /// 5 = Set new content filter or edit content filter
        /// 6 = Delete content filter and all callers of it
        /// 7 = Assign new age (age)
        /// 8 = Get caller count per filter
        /// 9 = Reset content filters users enterd changes and set them back to defauls
        /// </param>
        /// <param name="Param1">
        /// 0 = Inbound Login name
        /// 1 = not used
        /// 2 = not used
        /// 3 = not used
        /// 5 = edit content filtler Title
        /// 6 = not used
        /// 7 = Not Used
        /// 8 = Not Used
        /// 9 = Not Used
        /// </param>
        /// <param name="Param2">
        /// 0 = Inbound Password
        /// 1 = not used
        /// 2 = not used
        /// 3 = not used
        /// 5 = User login name
        /// 6 = not used
        /// 7 = Not Used
        /// 8 = Not Used
        /// 9 = Not Used
        /// </param>
        /// 
        /// <param name="Param3">
        /// 0 = not used
        /// 1 = not used
        /// 2 = not used
        /// 3 = not used
        /// 5 = new password to assign
        /// 6 = not used
        /// 7 = Not Used
        /// 8 = Not Used
        /// 9 = Not Used
        /// </param>
        /// <param name="Param4">
        /// 0 = not used
        /// 1 = not used
        /// 2 = not used
        /// 3 = not used
        /// 5 = not used
        /// 6 = not used
        /// 7 = Not Used
        /// 8 = Not Used
        /// 9 = 1 = reset ALL Content Filter Settings
        /// </param>
        /// <param name="Param5">
        /// 0 = not used
        /// 1 = not used
        /// 2 = not used
        /// 3 = not used
        /// 5 = FilterID if 0 = Add New Filter entry, else edit
        /// 6 = FilterID of the callers and call history to delete
        /// 7 = FilterID to assign
        /// 8 = 0 = return all caller count with no FilterID (0), else Filter Id
        /// 9 = Not Used
        /// </param>
        /// <param name="OutParam1">
        /// 0 = title of the assigned filter
        /// 1 = empty title
        /// 2 = all FilterIDs, each followed by a 'half-space' delimiter
        /// 3 = title of the current filter
        /// 5 = not used
        /// 6 = not used.
        /// 7 = title of the assigned filter
        /// 8 = Not Used
        /// 9 = Not Used
        /// </param>
        /// <param name="OutParam2">
        /// 0 = not used
        /// 1 = not used
        /// 2 = all titles, each followed by a 'half-space' delimiter
        /// 3 = not used
        /// 5 = not used
        /// 6 = not used.
        /// 7 = Not Used
        /// 8 = Not Used
        /// 9 = Not Used
        /// </param>
        /// <param name="OutParam3">
        /// 0 = not used
        /// 1 = not used
        /// 2 = number of filters returned
        /// 3 = not used
        /// 5 = not used
        /// 6 = not used.
        /// 7 = Not Used
        /// 8 = caller count if Params5 = 0: = return all caller count with no FilterID (0), else return caller count for Filter Id
        /// 9 = Not Used
        /// </param>
        /// <returns>True when succeeded otherwise false</returns>
        public bool ContentFilterIo(int nFunction, string Param1, string Param2, string Param3, int Param4, int Param5, out int FilterId, out string OutParam1, out string OutParam2, out int OutParam3)
        {
            bool bRet = false;
            FilterId = 0;
            OutParam1 = "";
            OutParam2 = "";
            OutParam3 = 0;

            // Encrypt / Decrypt - Password
            // https://stackoverflow.com/questions/202011/encrypt-and-decrypt-a-string-in-c-sharp
            string Key = "CHANGEME";    // 8 Character needed to encrypt / decrypt AES Encryption

            // Any nFunction without a case here, such as 4, returns false with FilterId 0, empty
            // strings and OutParam3 0.
            switch (nFunction)
            {
                case 0: // Check inbound login name and password and assign the matching content filter.
                    // Return true if assigned, OutParam1 is assigned to the filter name
                    #region // Chect content filter on incomcall
                    try
                    {
                        if (_CallerDb == null) CreateDataContext();

                        // Input from inound call
                        var ContentFilter = (from ContentFilters in _CallerDb.TH_ContentFilters
                                             where ContentFilters.LoginName.Length > 0 && ContentFilters.LoginName.Equals(Param1)
                                             select ContentFilters).FirstOrDefault();

                        // An unknown or empty login name finds no row, because the query requires
                        // a non-empty LoginName, so the call returns false.
                        if (ContentFilter != null)
                        {
                            bool bStatus = false;
                            // A filter with no stored password matches on the login name alone. A
                            // stored but empty byte array leaves bStatus false, so that filter can
                            // never be assigned.
                            if (ContentFilter.PasswordHash != null)
                            {
                                byte[] Result = ContentFilter.PasswordHash.ToArray();
                                if (Result.Length != 0)
                                {
                                    // The stored value is a two-byte big-endian length followed by
                                    // the AES bytes. For example, 0x00 0x30 followed by 48 bytes
                                    // gives nLen 48, and 0x01 0x2C gives 300.
                                    int nLen = (Result[0] << 8) | Result[1];

                                    byte[] Encrypted = new byte[nLen];
                                    System.Buffer.BlockCopy(Result, 2, Encrypted, 0, nLen);
                                    // This must use the same Key as the encryption in case 5, or
                                    // the stored passwords can no longer be compared.
                                    string Password = CryptHelper.DecryptStringAesFromBytes(Encrypted, Key);

                                    bStatus = Password.Equals(Param2);
                                }
                            }
                            else
                            {
                                bStatus = true;
                            }
                            // Only a successful match changes the session filter. A failed login
                            // leaves any earlier assignment in place.
                            if (bStatus) // Assign the filter
                            {
                                _nContentFilterId = ContentFilter.FilterID;
                                _sContentFilterTitle = ContentFilter.Title;

                                FilterId = _nContentFilterId;
                                OutParam1 = _sContentFilterTitle;
                                bRet = true;
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    }
                    catch (Exception gex)
                    {
                        SendErrorMsg(gex, MethodBase.GetCurrentMethod().Name);
                    }
                    #endregion check on callin
                    break;

                case 1: // Helper to delete current Content Filter assignment
                    // Only the in-memory assignment for this instance is cleared. No database row
                    // is touched.
                    _nContentFilterId = 0;
                    _sContentFilterTitle = "";

                    FilterId = _nContentFilterId;
                    OutParam1 = _sContentFilterTitle;
                    bRet = true;
                    break;

                case 2: // Helper to query all content filter
                    #region  // Helper to query all content filter
                    try
                    {
                        if (_CallerDb == null) CreateDataContext();

                        // Filters with a null LoginName are left out here, while
                        // GetContentFilterRecords returns them.
                        IEnumerable enumerable = from ContentFilter in _CallerDb.TH_ContentFilters.OrderBy(ContentFilter => ContentFilter.FilterID)
                                                 where ContentFilter.LoginName != null
                                                 select ContentFilter;

                        OutParam3 = 0;  // Numbers of items
                        foreach (TH_ContentFilter item in enumerable)
                        {
                            OutParam1 = OutParam1 + item.FilterID.ToString() + "\u2000";    // Insert a 'half-space' delimiter
                            // Titles are appended in the same FilterID order as OutParam1, so the
                            // two lists line up by position.
                            OutParam2 = OutParam2 + item.Title + "\u2000";                  // Insert a 'half-space' delimiter

                            OutParam3++;
                        }

                        // No matching filters counts as failure, even though the query itself
                        // succeeded.
                        bRet = OutParam3 > 0;
                    }
                    catch (SqlException ex)
                    {
                        SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    }
                    catch (Exception gex)
                    {
                        SendErrorMsg(gex, MethodBase.GetCurrentMethod().Name);
                    }
                    #endregion // Helper to query all content filter

                    break;

                case 3: // Get current used content filter
                    // This reads the session state set by cases 0, 1 and 7 without querying the
                    // database.
                    FilterId = _nContentFilterId;
                    OutParam1 = _sContentFilterTitle;
                    bRet = true;
                    break;

                case 5: // Set new content filter / edit content filter
                    #region  // Set new content filter / edit content filter
                    // Param5 of zero or less always adds a new row, and any positive value edits
                    // the row with that FilterID.
                    if (Param5 <= 0)
                    {
                        TH_ContentFilter newFilter = new TH_ContentFilter(); // Fill data

                        try
                        {
                            if (_CallerDb == null) CreateDataContext();

                            newFilter.Title = Param1;
                            // An empty or null login name is stored as NULL, so case 2 leaves the
                            // filter out and case 0 can never match it.
                            newFilter.LoginName = Param2 != null && Param2.Length > 0 ? Param2 : null;

                            // New Password to Protect Content Filter
                            if (Param3.Length > 0)
                            {
                                // 
                                // https://stackoverflow.com/questions/202011/encrypt-and-decrypt-a-string-in-c-sharp
                                // Before we can insert we must convert the password to encrypted byte[]
                                // NOTE: We need to know the length of the encrypted password for DEcryption
                                //       Because of that - the first two bytes will be the length of the encrypted password, the rest must be encrypted by AES Encryptio

                                // Encrypt - string to encrypted string
                                byte[] EncyptedPassword = CryptHelper.CryptStringAesToBytes(Param3, Key);
                                // Two bytes are prepended to hold the encrypted length, which caps
                                // that length at 65535. For example, 48 encrypted bytes give a
                                // 50-byte value starting 0x00 0x30.
                                byte[] Result = new byte[EncyptedPassword.Length + 2];
                                Result[0] = (byte)(EncyptedPassword.Length >> 8);
                                Result[1] = (byte)(EncyptedPassword.Length & 0xff);
                                System.Buffer.BlockCopy(EncyptedPassword, 0, Result, 2, EncyptedPassword.Length);

                                newFilter.PasswordHash = Result;
                            }
                            else
                            {
                                // With no new password given, the filter is stored without one,
                                // and case 0 then accepts it on the login name alone.
                                newFilter.PasswordHash = null;
                            }

                            _CallerDb.TH_ContentFilters.InsertOnSubmit(newFilter);
                            _CallerDb.SubmitChanges();
                            // FilterID is read only after SubmitChanges, so a value the database
                            // assigns on insert is picked up.
                            FilterId = newFilter.FilterID;
                            bRet = true;
                        }
                        catch (ChangeConflictException cex)
                        {
                            // Automerge database values for members that client has not modified.
                            _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.OverwriteCurrentValues);
                            // After the conflict is resolved, no resubmit is attempted and bRet
                            // stays false, although FilterId is still filled.
                            FilterId = newFilter.FilterID;
                            SendErrorMsg(cex, "AddNewContentFilter - " + Param1);
                        }
                        catch (SqlException ex) // Write to log
                        {
                            SendErrorMsg(ex, "AddNewContentFilter - " + Param1);
                            _CallerDb.TH_ContentFilters.DeleteOnSubmit(newFilter); // a refused insert leaves nothing pending
                            FilterId = 0;
                        }
                        catch (Exception gex) // Write to log
                        {
                            SendErrorMsg(gex, "AddNewContentFilter - " + Param1);
                            FilterId = 0;
                        }
                    }
                    else // Edit
                    {
                        TH_ContentFilter EditFilter = null;
                        try
                        {
                            if (_CallerDb == null) CreateDataContext();

                            EditFilter = (from ContentFilter in _CallerDb.TH_ContentFilters
                                          where ContentFilter.FilterID == Param5
                                          select ContentFilter).FirstOrDefault();
                            // An unknown FilterID leaves the database unchanged and returns false
                            // with FilterId 0.
                            if (EditFilter != null)
                            {
                                EditFilter.Title = Param1;
                                // Editing always overwrites Title, LoginName and the password
                                // together. An empty Param3 removes an existing password rather
                                // than keeping it.
                                EditFilter.LoginName = Param2 != null && Param2.Length > 0 ? Param2 : null;

                                // New Password to Protect Content Filter
                                if (Param3.Length > 0)
                                {
                                    // 
                                    // https://stackoverflow.com/questions/202011/encrypt-and-decrypt-a-string-in-c-sharp
                                    // Before we can insert we must convert the password to encrypted byte[]
                                    // NOTE: We need to know the length of the encrypted password for DEcryption
                                    //       Because of that - the first two bytes will be the length of the encrypted password, the rest must be encrypted by AES Encryptio

                                    // Encrypt - string to encrypted string
                                    byte[] EncyptedPassword = CryptHelper.CryptStringAesToBytes(Param3, Key);
                                    byte[] Result = new byte[EncyptedPassword.Length + 2];
                                    Result[0] = (byte)(EncyptedPassword.Length >> 8);
                                    Result[1] = (byte)(EncyptedPassword.Length & 0xff);
                                    System.Buffer.BlockCopy(EncyptedPassword, 0, Result, 2, EncyptedPassword.Length);

                                    // The same length-prefixed layout as the add path is used, so
                                    // case 0 and GetContentFilterRecords can decode both.
                                    EditFilter.PasswordHash = new Binary(Result);
                                }
                                else
                                {
                                    EditFilter.PasswordHash = null;
                                }
                                _CallerDb.SubmitChanges();
                                FilterId = EditFilter.FilterID;
                                bRet = true;
                            }
                        }
                        catch (ChangeConflictException cex)
                        {
                            // Automerge database values for members that client has not modified.
                            SendErrorMsg(cex, "EditContentFilter - " + Param1);
                            // KeepChanges keeps the values written by this call for the members it
                            // modified, then the submit is retried once.
                            _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                            try
                            {
                                _CallerDb.SubmitChanges();
                                FilterId = EditFilter.FilterID;
                                bRet = true;
                            }
                            catch (SqlException ex)
                            {
                                SendErrorMsg(ex, "EditContentFilter2 - " + Param1);
                                bRet = false;
                            }
                            catch (Exception gex)
                            {
                                SendErrorMsg(gex, "EditContentFilter2 - " + Param1);
                                bRet = false;
                            }
                        }
                        catch (SqlException ex)   // Write to log
                        {
                            SendErrorMsg(ex, "EditContentFilter - " + Param1);
                            FilterId = 0;
                        }
                        catch (Exception gex)   // Write to log
                        {
                            SendErrorMsg(gex, "EditContentFilter - " + Param1);
                            FilterId = 0;
                        }
                    }
                    #endregion
                    break;

                case 6: // Delete content filter and all callers of it
                    #region  // Delete content filter and all callers of it
                    // bRet starts true, and either phase below can clear it. The history phase
                    // still runs when deleting callers fails.
                    bRet = true;
                    try
                    {
                        if (_CallerDb == null) CreateDataContext();

                        // GetValueOrDefault(0) treats callers with no FilterID as filter 0, so
                        // Param5 = 0 selects them together with those explicitly set to 0.
                        IQueryable<TH_Caller> enumerable = from Caller in _CallerDb.TH_Callers
                                                           where Caller.FilterID.GetValueOrDefault(0) == Param5
                                                           select Caller;

                        foreach (TH_Caller item in enumerable)
                        {
                            // Each caller is removed through DeleteCallerInfo instead of
                            // DeleteOnSubmit, so this loop has no SubmitChanges of its own.
                            DeleteCallerInfo(item.CallerID, true);
                        }
                    }
                    catch (SqlException ex)
                    {
                        SendErrorMsg(ex, "DeleteContentFilter DeleteAllCaller With FilterID - " + Param5.ToString());
                        bRet = false;
                    }
                    catch (Exception gex)
                    {
                        SendErrorMsg(gex, "DeleteContentFilter DeleteAllCaller With FilterID - " + Param5.ToString());
                        bRet = false;
                    }

                    // Now delete all Call history, where filter matches
                    try
                    {
                        if (_CallerDb == null) CreateDataContext();

                        // History rows with a NULL FilterID match Param5 = 0, the same as in the
                        // caller query above.
                        IQueryable<TH_CallHistory> enumerable = from Record in _CallerDb.TH_CallHistories
                                                                where Record.FilterID.GetValueOrDefault(0) == Param5
                                                                select Record;

                        foreach (TH_CallHistory item in enumerable)
                        {
                            _CallerDb.TH_CallHistories.DeleteOnSubmit(item);
                        }
                        // All history deletions are sent in one SubmitChanges after the loop, so a
                        // failure leaves none of them applied.
                        _CallerDb.SubmitChanges();
                    }
                    catch (SqlException ex)
                    {
                        SendErrorMsg(ex, "DeleteContentFilter DeleteAllCallHistory With FilterID - " + Param5.ToString());
                        bRet = false;
                    }
                    catch (Exception gex)
                    {
                        SendErrorMsg(gex, "DeleteContentFilter DeleteAllCallHistory With FilterID - " + Param5.ToString());
                        bRet = false;
                    }
                    #endregion // Delete all callers of it
                    break;

                case 7:// Assign new age (filter)
                    // The id is stored even when no such filter exists or Param5 is zero or
                    // negative. FilterId echoes Param5 as given.
                    _nContentFilterId = Param5;
                    FilterId = _nContentFilterId;

                    if (_nContentFilterId > 0)
                    {
                        try
                        {
                            if (_CallerDb == null) CreateDataContext();

                            TH_ContentFilter Filter = (from ContentFilter in _CallerDb.TH_ContentFilters
                                                       where ContentFilter.FilterID == _nContentFilterId
                                                       select ContentFilter).FirstOrDefault();
                            if (Filter != null)
                            {
                                _sContentFilterTitle = Filter.Title;
                            }
                            else
                            {
                                // A missing filter still gets a title from its id. For example,
                                // Param5 = 12 gives "Filter ID 12".
                                _sContentFilterTitle = "Filter ID " + _nContentFilterId.ToString();
                            }
                        }
                        catch (SqlException ex)  // Write to log
                        {
                            // A database error falls back to the same generated title, and case 7
                            // still returns true.
                            _sContentFilterTitle = "Filter ID " + _nContentFilterId.ToString();
                            SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                        }
                        catch (Exception gex)  // Write to log
                        {
                            _sContentFilterTitle = "Filter ID " + _nContentFilterId.ToString();
                            SendErrorMsg(gex, MethodBase.GetCurrentMethod().Name);
                        }
                    }
                    else
                    {
                        // Zero or a negative id means no filter, so the title is cleared.
                        _sContentFilterTitle = "";
                    }

                    OutParam1 = _sContentFilterTitle;
                    // Case 7 reports success on every path, including a failed lookup.
                    bRet = true;
                    break;

                case 8: // Get caller count by Filter Id.
                    #region // Get caller count by Filter Id.
                    try
                    {
                        if (_CallerDb == null) CreateDataContext();

                        // Param5 = 0 counts both NULL and 0 FilterIDs, matching the
                        // GetValueOrDefault(0) rule used in case 6. Param5 is an int, so the
                        // formatted query can only contain digits and a sign.
                        string sSql = Param5 == 0 ? "SELECT COUNT(CallerID) as Count FROM TH_Caller where (FilterID is NULL) OR (FilterID = 0)" : String.Format("SELECT COUNT(CallerID) as Count FROM TH_Caller where FilterID = {0}", Param5);

                        // FirstOrDefault returns 0 when the query yields no row.
                        OutParam3 = _CallerDb.ExecuteQuery<int>(sSql).FirstOrDefault();
                        bRet = true;
                    }
                    catch (SqlException ex)  // Write to log
                    {
                        SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                        bRet = false;
                    }
                    catch (Exception gex)  // Write to log
                    {
                        SendErrorMsg(gex, MethodBase.GetCurrentMethod().Name);
                        bRet = false;
                    }
                    #endregion // Get caller count by Filter Id.
                    break;

                case 9: // Reset content filters user entered changes / and set them back to defaults
                    #region // Reset content filters to defaults
                    try
                    {
                        if (_CallerDb == null) CreateDataContext();

                        // With Param4 other than 1, no filters are deleted and only the default
                        // data is written.
                        bRet = true;

                        // Delete all Filter
                        if (Param4 == 1)
                        {
                            try
                            {
                                var query = from ContentFilter in _CallerDb.TH_ContentFilters
                                            select ContentFilter;

                                // All filters are marked for deletion and removed in the single
                                // SubmitChanges below.
                                foreach (var item in query)
                                {
                                    _CallerDb.TH_ContentFilters.DeleteOnSubmit(item);
                                }

                                _CallerDb.SubmitChanges();

                                bRet = true;
                            }
                            catch (ChangeConflictException cex)
                            {
                                SendErrorMsg(cex, "ResetContentFilterData2");
                                // KeepChanges keeps this call's pending deletions, then the submit
                                // is retried once.
                                _CallerDb.ChangeConflicts.ResolveAll(System.Data.Linq.RefreshMode.KeepChanges);

                                try
                                {
                                    _CallerDb.SubmitChanges();
                                    bRet = true;
                                }
                                catch (SqlException ex)
                                {
                                    SendErrorMsg(ex, "ResetContentFilterData3");
                                    bRet = false;
                                }
                                catch (Exception gex)
                                {
                                    SendErrorMsg(gex, "ResetContentFilterData3");
                                    bRet = false;
                                }
                            }
                            catch (SqlException ex)  // Write to log
                            {
                                SendErrorMsg(ex, "ResetContentFilterData2");
                                bRet = false;
                            }
                            catch (Exception gex)  // Write to log
                            {
                                SendErrorMsg(gex, "ResetContentFilterData2");
                                bRet = false;
                            }
                        }

                        // Now update filter with default data; a failed delete above still fails the reset
                        bRet = UpdateContentFilterDefaultData() && bRet;

                    }
                    catch (SqlException ex)  // Write to log
                    {
                        SendErrorMsg(ex, "ResetContentFilterData");
                        bRet = false;
                    }
                    catch (Exception gex)  // Write to log
                    {
                        SendErrorMsg(gex, "ResetContentFilterData");
                        bRet = false;
                    }
                    #endregion // Reset content filters to defaults
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// Calling Function to Get all Content Filter configurations
        /// 
        /// </summary>
        /// <param name="FilterId">If FilterId = 0, then get all Content Filters, else just for the given Filter Id</param>
        /// <param name="ContentFilters">Handed list to fill with the Content Filter</param>
        /// <returns></returns>
        public int GetContentFilterRecords(int FilterId, ref List<ContentFilterItem> ContentFilters)
        {
            // Encrypt / Decrypt - Password
            // https://stackoverflow.com/questions/202011/encrypt-and-decrypt-a-string-in-c-sharp
            string Key = "CHANGEME";    // 8 Character needed to encrypt / decrypt AES Encryption

            // The list passed in is appended to, never cleared. Entries it already holds count
            // toward the returned number.
            try
            {
                if (_CallerDb == null) CreateDataContext();

                // FilterId of zero or less returns every filter, including those with a NULL
                // LoginName that case 2 leaves out.
                if (FilterId <= 0) // For all Filters
                {
                    IQueryable<TH_ContentFilter> enumerable = from ContentFilter in _CallerDb.TH_ContentFilters.OrderBy(ContentFilter => ContentFilter.FilterID)
                                                              select ContentFilter;

                    foreach (TH_ContentFilter item in enumerable)
                    {
                        ContentFilterItem ContentFilterListItem = new ContentFilterItem();
                        ContentFilterListItem.FilterId = item.FilterID;
                        ContentFilterListItem.Title = item.Title;
                        ContentFilterListItem.LoginName = item.LoginName;
                        // PasswordHash on the item receives the decrypted password text, or stays
                        // empty when none is stored or the stored bytes are empty.
                        ContentFilterListItem.PasswordHash = "";
                        if (item.PasswordHash != null)
                        {
                            // convert member to byte[] for descrption by Aes encryption we know the first two byte of the array represents the lngth of the encrypted password
                            // that way we know what we must encrypt
                            byte[] Result = item.PasswordHash.ToArray();
                            if (Result.Length != 0)
                            {
                                // The layout is the same as in case 0: a two-byte big-endian
                                // length, then that many AES bytes starting at offset 2.
                                int nLen = (Result[0] << 8) | Result[1];

                                byte[] Encrypted = new byte[nLen];
                                System.Buffer.BlockCopy(Result, 2, Encrypted, 0, nLen);
                                // This uses the same Key as ContentFilterIo, so both places must
                                // change together.
                                ContentFilterListItem.PasswordHash = CryptHelper.DecryptStringAesFromBytes(Encrypted, Key);
                            }
                        }

                        ContentFilters.Add(ContentFilterListItem);
                    }
                }
                else // for only given Content Filter Id
                {
                    // FilterID is compared for equality, so this loop yields at most one matching
                    // row. The OrderBy has no effect on the result.
                    IQueryable<TH_ContentFilter> enumerable = from ContentFilter in _CallerDb.TH_ContentFilters.Where(ContentFilter => ContentFilter.FilterID == FilterId).OrderBy(ContentFilter => ContentFilter.FilterID)
                                                              select ContentFilter;

                    foreach (TH_ContentFilter item in enumerable)
                    {
                        ContentFilterItem ContentFilterListItem = new ContentFilterItem();
                        ContentFilterListItem.FilterId = item.FilterID;
                        ContentFilterListItem.Title = item.Title;
                        ContentFilterListItem.LoginName = item.LoginName;
                        ContentFilterListItem.PasswordHash = "";

                        if (item.PasswordHash != null)
                        {
                            // convert member to byte[] for descrption by Aes encryption we know the first two byte of the array represents the lngth of the encrypted password
                            // that way we know what we must encrypt
                            byte[] Result = item.PasswordHash.ToArray();
                            if (Result.Length != 0)
                            {
                                int nLen = (Result[0] << 8) | Result[1];

                                byte[] Encrypted = { };
                                // The result equals new byte[nLen] as used in the branch above.
                                Array.Resize(ref Encrypted, nLen);
                                System.Buffer.BlockCopy(Result, 2, Encrypted, 0, nLen);

                                ContentFilterListItem.PasswordHash = CryptHelper.DecryptStringAesFromBytes(Encrypted, Key);
                            }
                        }
                        ContentFilters.Add(ContentFilterListItem);
                    }
                }

                return ContentFilters.Count();
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception gex)
            {
                SendErrorMsg(gex, MethodBase.GetCurrentMethod().Name);
            }
            // After an error the list may hold only the items added before the failure, and their
            // count is returned as on success.
            return ContentFilters.Count();
        }

    }
}
