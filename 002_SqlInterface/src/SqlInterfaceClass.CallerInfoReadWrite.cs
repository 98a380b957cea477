using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
#pragma warning disable SYSLIB0051

namespace SqlInterface
{ 
    /// <summary>
    /// This class reflects the DataContext able to access the Caller SQL database for the Touch Caller system on a operational basis.
    /// </summary>
    public partial class SqlInterfaceClass : IDisposable
    {
        /// <summary>
        /// Get caller information from phone number. The GetCallerInfoFromNumber() method is used to determine information about a caller from phone number input.
        /// When a phone number is input, the dialog will return a list of callers from the data in the Caller database with the given phone number as a matching criterion.
        /// </summary>
        /// <param name="Number">Phone number to search for caller info</param>
        /// <param name="nPhoneTypeID">Phone number type as in the phone_type table: 1-Private, 2-Mobile, 3-Business</param>
        /// <param name="nLineInterface">Line interface number of call center associated with the Number, (use 1 for international calls)</param>
        /// <param name="nFilterId">Content filter Id or -1 for default filter, only applicable if _bUseContentFilter is set</param>
        /// <param name="onlyWebRtc">Determine caller context only from the given WebRTC UUID only</param>
        /// <param name="Result">List of resulting callers</param>
        /// <returns>Number of callers found</returns>
        public int GetCallerInfoFromNumber(string Number, int nPhoneTypeID, int nLineInterface, int nFilterId, bool onlyWebRtc, ref List<TH_Caller> Result)
        {
            try
            {
                // Result is cleared first, so on an exception it holds only the entries added
                // before the failure, while 0 is returned.
                Result.Clear();
                // A new data context is created on every call, so no cached entities from earlier
                // calls can affect this lookup.
                CreateDataContext();
                // Set the standard query mode
                if (IsWebRtcNumber(Number, out var searchedGuid))
                {
                    // Function can only be called with URL-encoded WebRTC UUID (like "webrtc.2b4e68c5-0b05-42ed-9d34-7c5a39b2ac51") because email addresses may be equal to phone numbers
                    var foundWebRtc = _CallerDb.TH_WebRTCs.Where(webRtc => webRtc.Id.Equals(searchedGuid)).FirstOrDefault();
                    // An unknown UUID adds nothing to Result, so the method returns 0 without
                    // trying the phone number search.
                    if (foundWebRtc != null)
                    {
                        // A null or zero CallerID both mean the door has no stored caller yet. In
                        // that case a caller is built from the door's own data and nothing is
                        // written to the database.
                        if (foundWebRtc.CallerID.GetValueOrDefault(0) == 0)
                        {
                            // Caller for WebRTC doors not yet known
                            var answerCaller = new TH_Caller
                                               {
                                                   CallerID = INVALID_CALLER_ID_ANONYMOUS,
                                                   FirstName = "",
                                                   LastName = foundWebRtc.FullName,
                                                   Email = foundWebRtc.Email,
                                                   Field0 = foundWebRtc.Label,
                                                   Field1 = foundWebRtc.Description,
                                                   Field2 = foundWebRtc.DualChannelAudioChannel1Label,
                                                   Field3 = foundWebRtc.DualChannelAudioChannel2Label,
                                                   Field4 = foundWebRtc.TalkbackSupport.GetValueOrDefault(0) > 0 ? foundWebRtc.TalkbackLabel: string.Empty,
                                                   LastChange = foundWebRtc.CreatedLtc
                                               };
                            Result.Add(answerCaller);
                        }
                        else
                        {
                            // Caller for WebRTC doors already known
                            if (GetCallerInfoFromCallerId(foundWebRtc.CallerID.Value, nFilterId, false, out var answerCaller, true))
                            {
                                // Door-specific fields replace the stored caller's own Email and
                                // Field0 to Field4 on this returned object only. These values are
                                // not submitted back to the database here.
                                answerCaller.Email = foundWebRtc.Email;
                                answerCaller.Field0 = foundWebRtc.Label;
                                answerCaller.Field1 = foundWebRtc.Description;
                                answerCaller.Field2 = foundWebRtc.DualChannelAudioChannel1Label;
                                answerCaller.Field3 = foundWebRtc.DualChannelAudioChannel2Label;
                                answerCaller.Field4 = foundWebRtc.TalkbackSupport.GetValueOrDefault(0) > 0 ? foundWebRtc.TalkbackLabel: string.Empty;
                                // The newer of the two timestamps wins, so a door registered after
                                // the caller's last edit still shows up as a change in LastChange.
                                if (foundWebRtc.CreatedLtc >= answerCaller.LastChange) answerCaller.LastChange = foundWebRtc.CreatedLtc;
                                Result.Add(answerCaller);
                            }
                        }
                    }
                }
                else if (!onlyWebRtc)
                {
                    // Number is passed by ref, so it is also rewritten in place. The later
                    // Equals(Number) checks therefore compare against the cleaned number, not the
                    // raw input.
                    var CompactNumber = EliminateSpacesInPhoneNumber(ref Number);
                    // A negative filter id means the default filter, so -1 and any other negative
                    // value behave the same.
                    if (nFilterId < 0) nFilterId = _nContentFilterId;

                    IEnumerable<TH_Caller> searchResult;
                    // Both conversions run before the queries because their success flags decide
                    // which of the three query shapes is used. A failed conversion must not add a
                    // comparison against an unusable string.
                    var haveInternalPhoneNumber = ExtractInternalPhoneNumber(CompactNumber, nLineInterface, true, out var InternalPhoneNumber);
                    var haveNormedPhoneNumber   = NormalizePhoneNumber(CompactNumber, nPhoneTypeID, nLineInterface, true, true, out var NormedNumber);
                    // The filtered and unfiltered branches must match the same numbers. If one
                    // Equals term changes, change it in all six queries.
                    if (_bUseContentFilter)
                    {
                        // Linq statement for a content filter that delivers the same results for matching numbers as with the second section without using a filter
                        if (haveInternalPhoneNumber && haveNormedPhoneNumber)
                        {
                            // Join keys use GetValueOrDefault(0), so phone rows with a null
                            // CallerID are joined as CallerID 0.
                            searchResult = _CallerDb.TH_Callers
                                                    .Join(_CallerDb.TH_PhoneNumbers,
                                                          Caller => Caller.CallerID,
                                                          PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(0),
                                                          (Caller, PhoneNumber) => new {Caller, PhoneNumber})
                                                    .Where(Match => Match.Caller.FilterID.GetValueOrDefault(0) ==
                                                                                        nFilterId &&
                                                                                        (Match.PhoneNumber.PhoneNumber.Equals(Number) ||
                                                                                            Match.PhoneNumber.PhoneNumber.Equals(NormedNumber) ||
                                                                                            Match.PhoneNumber.PhoneNumber.Equals(InternalPhoneNumber)))
                                                    .Select(Match => Match.Caller);
                        }
                        else if (haveNormedPhoneNumber)
                        {
                            searchResult = _CallerDb.TH_Callers
                                                    .Join(_CallerDb.TH_PhoneNumbers,
                                                          Caller => Caller.CallerID,
                                                          PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(0),
                                                          (Caller, PhoneNumber) => new {Caller, PhoneNumber})
                                                    .Where(Match => Match.Caller.FilterID.GetValueOrDefault(0) ==
                                                                                        nFilterId &&
                                                                                        (Match.PhoneNumber.PhoneNumber.Equals(Number) ||
                                                                                            Match.PhoneNumber.PhoneNumber.Equals(NormedNumber)))
                                                    .Select(Match => Match.Caller);
                        }
                        else
                        {
                            searchResult = _CallerDb.TH_Callers
                                                    .Join(_CallerDb.TH_PhoneNumbers,
                                                          Caller => Caller.CallerID,
                                                          PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(0),
                                                          (Caller, PhoneNumber) => new {Caller, PhoneNumber})
                                                    .Where(Match => Match.Caller.FilterID.GetValueOrDefault(0) ==
                                                                                        nFilterId &&
                                                                                        Match.PhoneNumber.PhoneNumber
                                                                                                                 .Equals(Number))
                                                    .Select(Match => Match.Caller);
                        }
                    }
                    else
                    {
                        // Linq statement for direct search without using a content filter; this statement is normally forbidden for non-public use due to project-specific content filtering but it has been left here for quick integrating this code into a project without a content filter
                        if (haveInternalPhoneNumber && haveNormedPhoneNumber)
                        {
                            searchResult = _CallerDb.TH_Callers
                                                    .Join(_CallerDb.TH_PhoneNumbers,
                                                          Caller => Caller.CallerID,
                                                          PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(0),
                                                          (Caller, PhoneNumber) => new {Caller, PhoneNumber})
                                                    .Where(Match => (Match.PhoneNumber.PhoneNumber.Equals(Number) ||
                                                                                            Match.PhoneNumber.PhoneNumber.Equals(NormedNumber) ||
                                                                                            Match.PhoneNumber.PhoneNumber.Equals(InternalPhoneNumber)))
                                                    .Select(Match => Match.Caller);
                        }
                        else if (haveNormedPhoneNumber)
                        {
                            searchResult = _CallerDb.TH_Callers
                                                    .Join(_CallerDb.TH_PhoneNumbers,
                                                          Caller => Caller.CallerID,
                                                          PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(0),
                                                          (Caller, PhoneNumber) => new {Caller, PhoneNumber})
                                                    .Where(Match => (Match.PhoneNumber.PhoneNumber.Equals(Number) ||
                                                                                            Match.PhoneNumber.PhoneNumber.Equals(NormedNumber)))
                                                    .Select(Match => Match.Caller);
                        }
                        else
                        {
                            searchResult = _CallerDb.TH_Callers
                                                    .Join(_CallerDb.TH_PhoneNumbers,
                                                          Caller => Caller.CallerID,
                                                          PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(0),
                                                          (Caller, PhoneNumber) => new {Caller, PhoneNumber})
                                                    .Where(Match => Match.PhoneNumber.PhoneNumber.Equals(Number))
                                                    .Select(Match => Match.Caller);
                        }
                    }

                    // The query is only executed here. A caller with several matching numbers
                    // (raw, normalized and internal forms) appears once per matching row, so
                    // Result can contain duplicates.
                    foreach (var CallerInfo in searchResult) Result.Add(CallerInfo); // Transfer list
                }

                // Errors are logged through SendErrorMsg and never rethrown. A caller of this
                // method cannot tell a failure from "no match", because both return 0.
                return Result.Count; // Return number of items in list
            }
            catch (SqlException SqlE) { SendErrorMsg(SqlE, MethodBase.GetCurrentMethod().Name); }
            catch (Exception Exc) { SendErrorMsg(Exc, MethodBase.GetCurrentMethod().Name); }

            return 0;
        }

        /// <summary>
        /// Find all phone numbers with a given caller ID. The GetCallerPhoneNumbersFromCallerId() method is used to find all phone numbers assigned to the CallerId.
        /// </summary>
        /// <param name="CallerId">The CallerId to find the phone numbers for in the Caller database</param>
        /// <param name="ResultPhoneNumbers">The phone numbers associated with the given CallerId</param>
        /// <param name="ResultPhoneNumberType">The phone numbers types associated with the given CallerId</param>
        /// <param name="ResultPhoneId">The phone ids associated with the given CallerId</param>
        /// <param name="bReturnFormattedPhoneNumbers">Flag for formatting phone numbers; GetCallerInfoFromCallerId() applies FormatPhoneNumber() to all phone numbers</param>
        /// <param name="bKeepDataContext">Flag to determine whether the SQL data context should be kept readily accessible for further calls (only if the frequency of calls is expected to be high enough; needs care taking for deallocating the data context, see Dispose())</param>
        /// <returns>Number of phone numbers found</returns>
        public int GetCallerPhoneNumbersFromCallerId(int CallerId, ref List<string> ResultPhoneNumbers, ref List<int> ResultPhoneNumberType, ref List<int> ResultPhoneId, bool bReturnFormattedPhoneNumbers, bool bKeepDataContext)
        {
            try
            {
                // The three lists are cleared together so their indexes stay aligned, even if an
                // earlier call left them filled.
                ResultPhoneNumbers.Clear(); ResultPhoneNumberType.Clear(); ResultPhoneId.Clear(); // Clear input parameters
                // The context is reused only if the caller asked for it and one already exists.
                // Otherwise every call starts with a fresh context.
                if ((_CallerDb == null) || (!bKeepDataContext)) CreateDataContext(); // Set the standard query mode

                // Query the database for phone numbers with CallerId
                var PhoneNumberQuery = from PhoneNumber in _CallerDb.TH_PhoneNumbers
                                       where PhoneNumber.CallerID.GetValueOrDefault(0) == CallerId
                                       orderby PhoneNumber.PhoneTypeID
                                       select PhoneNumber;

                // Collect all distinct matching phone numbers
                foreach (var PhoneNumber in PhoneNumberQuery)
                {
                    // De-duplication compares the same form of the number that is being returned,
                    // either formatted or raw. Two raw variants with equal formatting therefore
                    // collapse into one entry when formatting is requested.
                    if (!(bReturnFormattedPhoneNumbers ? ResultPhoneNumbers.Contains(PhoneNumber.FormattedPhoneNumber) : ResultPhoneNumbers.Contains(PhoneNumber.PhoneNumber)))
                    {
                        if (bReturnFormattedPhoneNumbers)
                            if (PhoneNumber.FormattedPhoneNumber == null)
                            {
                                // When no stored formatting exists, the number is formatted on the
                                // fly with the current line interface. A null type is treated as
                                // type 1.
                                FormatPhoneNumber(PhoneNumber.PhoneNumber, PhoneNumber.PhoneTypeID.GetValueOrDefault(1), _nCurrentLineInterface, false, out _, out var formatedPhoneNumber);
                                ResultPhoneNumbers.Add(formatedPhoneNumber);
                            }
                            else ResultPhoneNumbers.Add(PhoneNumber.FormattedPhoneNumber);
                        else ResultPhoneNumbers.Add(PhoneNumber.PhoneNumber);
                        // All three lists get one entry per accepted number in the same order,
                        // sorted by PhoneTypeID. Index i in each list therefore refers to the same
                        // row.
                        ResultPhoneNumberType.Add(PhoneNumber.PhoneTypeID.GetValueOrDefault(1));
                        ResultPhoneId.Add(PhoneNumber.PhoneNumberID);
                    }
                }

                return ResultPhoneNumbers.Count;
            }
            catch(SqlException SqlE) { SendErrorMsg(SqlE, MethodBase.GetCurrentMethod().Name); }
            catch (Exception Exc) { SendErrorMsg(Exc, MethodBase.GetCurrentMethod().Name); }

            return 0;
        }

        /// <summary>
        /// Convert empty strings into "null" values since the LINQ update methods won't ignore empty strings and they will be inserted instead of "null" values nonetheless which may contradict database rules
        /// </summary>
        /// <param name="CallerInfo">The passed TH_Caller object from which all optional string fields with refer to empty strings will be set to null</param>
        private void DisableZeroLengthWorkaround(ref TH_Caller CallerInfo)
        {
            // Only empty strings are turned into null. Whitespace-only strings are kept as they
            // are.
            if (CallerInfo.Field0 != null && CallerInfo.Field0.Length == 0) CallerInfo.Field0 = null;
            if (CallerInfo.Field1 != null && CallerInfo.Field1.Length == 0) CallerInfo.Field1 = null;
            if (CallerInfo.Field2 != null && CallerInfo.Field2.Length == 0) CallerInfo.Field2 = null;
            if (CallerInfo.Field3 != null && CallerInfo.Field3.Length == 0) CallerInfo.Field3 = null;
            if (CallerInfo.Field4 != null && CallerInfo.Field4.Length == 0) CallerInfo.Field4 = null;
        }

        /// <summary>
        /// Write the data privacy setting of the caller. The WriteDataPrivacyValue() method is used to update the data privacy setting of the caller.
        /// </summary>
        /// <param name="CallerId">The caller ID to change</param>
        /// <param name="DataPrivacy">True or false to be written to the data privacy field (the caller need not to be asked or call data does not need to be stored)</param>
        /// <returns>True if successful</returns>
        public bool WriteDataPrivacyValue(int CallerId, bool? DataPrivacy)
        {
            var Rc = false;
            try
            {
                CreateDataContext();

                var CallerInfo = _CallerDb.TH_Callers.Where(Caller => Caller.CallerID == CallerId).FirstOrDefault();
                // An unknown CallerId changes nothing and returns false, with no error message.
                if (CallerInfo != null)
                {
                    // Null is accepted and written as null, so the privacy flag can be reset to
                    // unset.
                    CallerInfo.DataPrivacy = DataPrivacy; // Update value
                    // The timestamp comes from the database server, not the local clock, so
                    // LastChange values stay comparable across workstations.
                    CallerInfo.LastChange = _CallerDb.GetServerDate(); // Update change date
                    _CallerDb.SubmitChanges(); // Submit to database
                    Rc = true;
                }
            }
            catch (ChangeConflictException CCEx)
            {
                SendErrorMsg(CCEx, MethodBase.GetCurrentMethod().Name);
                // KeepChanges keeps this call's values over the competing update, and the submit
                // is retried once. A second failure returns false.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    Rc = true;
                }
                catch (SqlException SqlEx) { SendErrorMsg(SqlEx, MethodBase.GetCurrentMethod().Name); Rc = false; }
                catch(Exception Ex) { SendErrorMsg(Ex, MethodBase.GetCurrentMethod().Name); Rc = false; }
            }
            catch (ArgumentNullException ArgEx) { SendErrorMsg(ArgEx, MethodBase.GetCurrentMethod().Name); }
            catch (InvalidOperationException InvOpEx) { SendErrorMsg(InvOpEx, MethodBase.GetCurrentMethod().Name); }
            catch (SqlException SqlEx) { SendErrorMsg(SqlEx, MethodBase.GetCurrentMethod().Name); }
            catch (Exception Ex) { SendErrorMsg(Ex, MethodBase.GetCurrentMethod().Name); }

            return Rc;
        }

        /// <summary>
        /// Write caller information. The WriteCallerInfo() method is used to update the caller information.
        /// This method assumes that the caller ID already exists in the database.
        /// </summary>
        /// <param name="CallerId">The CallerId to change in the Caller database</param>
        /// <param name="nFilterId">Content filter Id or -1 for default filter, only applicable if _bUseContentFilter is set</param>
        /// <param name="CallerInfo">The caller information for that CallerId to be written (the LastChange and HasChanges flags will be ignored and adjusted, respectively)</param>
        /// <returns>True if successful</returns>
        public bool WriteCallerInfo(int CallerId, int nFilterId, ref TH_Caller CallerInfo)
        {
            var Rc = false;
            try
            {
                // The existing context is reused. A CallerInfo object it does not track is copied
                // into the row of CallerId, which then stands in for it.
                if (_CallerDb == null) CreateDataContext(); // Set the standard query mode
                if (nFilterId < 0) nFilterId = _nContentFilterId;
                if (_CallerDb.TH_Callers.GetOriginalEntityState(CallerInfo) == null)
                {
                    TH_Caller Existing = _CallerDb.TH_Callers.Where(Caller => Caller.CallerID == CallerId).FirstOrDefault();
                    CallerInfo.CallerID = Existing.CallerID;
                    CallerInfo.SSMA_TimeStamp = Existing.SSMA_TimeStamp;
                    CallerInfo.CopyProperties(Existing);
                    CallerInfo = Existing;
                }

                // Empty strings must become null before the submit, because LINQ to SQL would
                // otherwise write them instead of null.
                DisableZeroLengthWorkaround(ref CallerInfo);
                // A placeholder last name is stored only when both name parts are empty. A record
                // with only a first name keeps an empty last name.
                if (string.IsNullOrEmpty(CallerInfo.LastName))
                    if (string.IsNullOrEmpty(CallerInfo.FirstName))
                        CallerInfo.LastName = "UNKNOWN";
                // LastChange is set from the server for every write, so any value the caller
                // supplied is overwritten.
                CallerInfo.LastChange = _CallerDb.GetServerDate(); // Update change date

                // No insert or attach happens here, so this submit writes pending changes to
                // entities already known to the context.
                _CallerDb.SubmitChanges(); // Submit to database
                Rc = true;
            }
            catch (ChangeConflictException CCEx)
            {
                SendErrorMsg(CCEx, MethodBase.GetCurrentMethod().Name);
                // The conflict handling is the same as in WriteDataPrivacyValue: KeepChanges, then
                // one retry, which returns false if it fails.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    Rc = true;
                }
                catch (SqlException SqlEx) { SendErrorMsg(SqlEx, MethodBase.GetCurrentMethod().Name); Rc = false; }
                catch (Exception Ex) { SendErrorMsg(Ex, MethodBase.GetCurrentMethod().Name); Rc = false; }
            }
            catch (ArgumentNullException ArgEx) { SendErrorMsg(ArgEx, MethodBase.GetCurrentMethod().Name); }
            catch (InvalidOperationException InvOpEx) { SendErrorMsg(InvOpEx, MethodBase.GetCurrentMethod().Name); }
            catch (SqlException SqlEx) { SendErrorMsg(SqlEx, MethodBase.GetCurrentMethod().Name); }
            catch (Exception Ex) { SendErrorMsg(Ex, MethodBase.GetCurrentMethod().Name); }

            return Rc;
        }


        /// <summary>
        /// Add caller information. The AddCallerInfo() method is used to add a new caller to the database.
        /// </summary>
        /// <param name="CallerInfo">The caller information to store for the new caller (the LastChange flag will be ignored and adjusted with the current date)</param>
        /// <param name="nFilterId">Content filter Id or -1 for default filter, only applicable if _bUseContentFilter is set</param>
        /// <param name="CallerId">The newly generated CallerId</param>
        /// <returns>True if successful</returns>
        public bool AddCallerInfo(ref TH_Caller CallerInfo, int nFilterId, out int CallerId)
        {
            try
            {
                // Each insert uses a new context, so entities left pending from earlier calls are
                // not submitted along with it.
                CreateDataContext();
                if (nFilterId < 0) nFilterId = _nContentFilterId;

                DisableZeroLengthWorkaround(ref CallerInfo);
                // FilterID is only stamped when filtering is on. Otherwise the value supplied in
                // CallerInfo is inserted unchanged.
                if (_bUseContentFilter) CallerInfo.FilterID = nFilterId;
                CallerInfo.LastChange = _CallerDb.GetServerDate(); // Update change date
                _CallerDb.TH_Callers.InsertOnSubmit(CallerInfo); // Prepare for inserting new item
                _CallerDb.SubmitChanges(); // Submit inserted item to database
                // CallerID holds the database-generated key only after SubmitChanges has returned.
                CallerId = CallerInfo.CallerID;
            }
            catch (ChangeConflictException CCEx)
            {
                // OverwriteCurrentValues reloads the database values into CallerInfo, and no
                // second submit follows. The returned id is whatever CallerID holds after the
                // refresh.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.OverwriteCurrentValues);
                CallerId = CallerInfo.CallerID;
                SendErrorMsg(CCEx, MethodBase.GetCurrentMethod().Name);
            }
            catch (SqlException SqlEx) { SendErrorMsg(SqlEx, MethodBase.GetCurrentMethod().Name); CallerId = 0; }
            catch (Exception Ex) { SendErrorMsg(Ex, MethodBase.GetCurrentMethod().Name); CallerId = 0; }

            // Success is judged by a positive id rather than by the absence of an exception, so a
            // zero or negative key also reports failure.
            return CallerId > 0;
        }
    } // End of class SqlInterfaceClass
}
