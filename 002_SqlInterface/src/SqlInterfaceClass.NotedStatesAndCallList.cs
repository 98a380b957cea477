/*
 * Reads and updates caller and call history rows through the LINQ to SQL data context _CallerDb,
 * which the methods prepare with CreateDataContext before querying. WriteNotedCallerStates decodes
 * the bit flags of a caller's newest history entry, changes them from the current connection and
 * audio line, and saves only when the state or order differs. The other methods unlink a phone
 * number from a caller's call history, turn call history rows from a raw SQL query into text
 * lines, and list social media account names. Exceptions raised inside the try blocks go to
 * SendErrorMsg and become a false, -1 or 0 result. After a change conflict, pending edits are kept
 * and submitted once more.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {
        #region StateLine Management functions

        /// <summary>
        /// Updates the NotedState bit mask and NotedOrder of the caller's newest TH_Histories
        /// entry. Returns true only when something changed and was saved, so false can also mean
        /// that nothing needed changing. The out values stay -2 unless the state or order was
        /// written.
        /// </summary>
        public bool WriteNotedCallerStates(int nCallerId, int nPhoneNumberId, int nConnectState, int nAudioLine,
                                    bool bConnection, bool bIncomingCall,
                                    bool bScreenedHold, bool bFormerlyOnAir, bool bResetPretalkAndHold,
                                    out short nNewNotedState, out short nNotedOrder)
        {
            bool bSuccess = false;
            // -2 marks an output that was not written. Callers can tell this apart from -1, which
            // means a cleared order, and from real values.
            nNewNotedState = -2; nNotedOrder = -2;

            CreateDataContext();

            // Only entries with a timestamp count, and the newest one wins. This query runs
            // outside the try block, so its exceptions reach the caller.
            var History = _CallerDb.TH_Histories.Where(Entry => Entry.CallerID == nCallerId && Entry.EntryDateTime != null).OrderByDescending(Entry => Entry.EntryDateTime).FirstOrDefault();
            if (History != null)
            {
                // Each bit of the stored mask becomes one flag. A null mask reads as 0, so every
                // flag starts false.
                bool bNotified = (History.NotedState.GetValueOrDefault(0) & 1u) != 0;
                bool bConnected = (History.NotedState.GetValueOrDefault(0) & 2u) != 0;
                bool bOnHold = (History.NotedState.GetValueOrDefault(0) & 4u) != 0;
                bool bOnScreeningHold = (History.NotedState.GetValueOrDefault(0) & 8u) != 0;
                bool bOffered = (History.NotedState.GetValueOrDefault(0) & 16u) != 0;
                bool bOnAir = (History.NotedState.GetValueOrDefault(0) & 32u) != 0;
                bool bNotedFormerlyOnAir = (History.NotedState.GetValueOrDefault(0) & 64u) != 0;
                bool bAlwaysFormerlyOnAir = (History.NotedState.GetValueOrDefault(0) & 128u) != 0;
                bool bObsolete = (History.NotedState.GetValueOrDefault(0) & 256u) != 0;
                bool bUnderway = (History.NotedState.GetValueOrDefault(0) & 512u) != 0;
                bool bNoFollowUpInitialMenu = ((History.NotedState.GetValueOrDefault(0)) & 1024u) != 0;
                bool bManualNoFollowUpDecision = ((History.NotedState.GetValueOrDefault(0)) & 2048u) != 0;
                bool bDeferableCallback = ((History.NotedState.GetValueOrDefault(0)) & 4096u) != 0;
                byte? nOrder = History.NotedOrder;

                // An entry with any of the bits 1024, 2048 or 4096 set is left untouched. The same
                // happens when the connected bit 2 is clear (next check).
                if ((bNoFollowUpInitialMenu == false) && (bManualNoFollowUpDecision == false) && (bDeferableCallback == false))
                {
                    if (bConnected == true)
                    {
                        // Clearing these first means the audio line handling below starts from no
                        // hold, screening hold or offered state.
                        if (bResetPretalkAndHold == true)
                        {
                            bOnHold = false;
                            bOnScreeningHold = false;
                            bOffered = false;
                        }

                        // && binds tighter than ||, so this reads (notified and connected and
                        // underway) or not bConnection. Either case only clears the underway bit
                        // and skips the connect state switch. Example: the stored mask 2|1|512 =
                        // 515 becomes 3.
                        if ((bNotified == true) && (bConnected == true) && (bUnderway == true) || (bConnection == false))
                            bUnderway = false;
                        else
                        {
                            // Only connect states 4 and 0 change flags. Any other value leaves
                            // them as read, apart from the reset above.
                            switch (nConnectState)
                            {
                                // Case 4 sets the order to 0, which is written below whenever the
                                // stored order differs. When the caller was formerly on air, all
                                // four live flags are cleared before the audio line is applied.
                                case 4:
                                    nOrder = 0;
                                    if (bFormerlyOnAir == true)
                                    { bOnHold = false; bOnScreeningHold = false; bOnAir = false; bOffered = false; }

                                    // Each listed audio line value sets its own flag combination.
                                    // Any other value keeps the flags from the step above.
                                    switch (nAudioLine)
                                    {
                                        // Marks the caller on air and clears every waiting flag.
                                        // Example: a stored mask of 2 (connected only) becomes
                                        // 2|32 = 34, with order 0.
                                        case 3:
                                            bOnHold = false;
                                            bOnScreeningHold = false;
                                            bOnAir = true;
                                            bOffered = false;
                                            break;
                                        // A formerly on-air caller gets bit 128 instead of on air.
                                        // Otherwise the hold bit 4 is set.
                                        case 35:
                                            if (bFormerlyOnAir == true)
                                            { bAlwaysFormerlyOnAir = true; bOnAir = false; }
                                            else
                                                bOnHold = true;
                                            break;
                                        // A formerly on-air caller gets bit 64. A screened hold
                                        // moves the caller to offered (16), and otherwise to
                                        // screening hold (8).
                                        case 67:
                                            if (bFormerlyOnAir == true)
                                            { bNotedFormerlyOnAir = true; bOnAir = false; }
                                            else
                                            {
                                                if (bScreenedHold == true)
                                                {
                                                    bOnHold = false;
                                                    bOnScreeningHold = false;
                                                    bOffered = true;
                                                }
                                                else
                                                {
                                                    bOnHold = false;
                                                    bOnScreeningHold = true;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                // Case 0 marks any waiting or on-air caller as underway, and
                                // on-air callers also as obsolete. Example: a stored 6 (connected
                                // and on hold) with bConnection true becomes 6|512 = 518.
                                case 0:
                                    if ((bOnHold == true) || (bOnScreeningHold == true) || (bOffered == true))
                                    {
                                        bUnderway = true;
                                    }
                                    if ((bOnAir == true) || (bNotedFormerlyOnAir == true) || (bAlwaysFormerlyOnAir == true))
                                    {
                                        bObsolete = true;
                                        bUnderway = true;
                                    }
                                    break;
                            }
                        }

                        // Rebuilds the mask from the flags, using the same bit positions as the
                        // decoding above. The three bits that block this path are copied back
                        // unchanged.
                        int nNewState = (bNotified == true ? 1 : 0) |
                                        (bConnected == true ? 2 : 0) |
                                        (bOnHold == true ? 4 : 0) |
                                        (bOnScreeningHold == true ? 8 : 0) |
                                        (bOffered == true ? 16 : 0) |
                                        (bOnAir == true ? 32 : 0) |
                                        (bNotedFormerlyOnAir == true ? 64 : 0) |
                                        (bAlwaysFormerlyOnAir == true ? 128 : 0) |
                                        (bObsolete == true ? 256 : 0) |
                                        (bUnderway == true ? 512 : 0) |
                                        (bNoFollowUpInitialMenu == true? 1024: 0) |
                                        (bManualNoFollowUpDecision == true? 2048: 0) |
                                        (bDeferableCallback == true? 4096: 0);
                        // The mask is written only when it differs from the stored value. This
                        // keeps unchanged entries out of the pending changes.
                        short nStateDb = History.NotedState.GetValueOrDefault(0);
                        if (nNewState != nStateDb)
                        {
                            History.NotedState = (short)nNewState;
                            nNewNotedState = (short)nNewState;
                            // A state change also reports the current order when one exists. A
                            // null order leaves nNotedOrder at -2, unless the order check below
                            // sets it.
                            if (nOrder.HasValue == true)
                                nNotedOrder = ((byte)nOrder);
                            bSuccess = true;
                        }

                        // Order can change only through connect state 4. A null order is reported
                        // as -1.
                        if (nOrder != History.NotedOrder)
                        {
                            History.NotedOrder = nOrder;
                            nNotedOrder = (short)(nOrder.HasValue ? (byte)nOrder : -1);
                            bSuccess = true;
                        }
                    }
                }
            }

            // The History entity is tracked by _CallerDb, so SubmitChanges writes the edits made
            // above. Nothing is sent when bSuccess is false.
            try
            {
                if (bSuccess == true)
                   _CallerDb.SubmitChanges();
            }
            catch (ChangeConflictException e)
            {
                SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
                // KeepChanges keeps this method's values and refreshes the other members from the
                // database before the second submit. A failure in that submit returns false.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                }
                catch (SqlException saEx)
                { bSuccess = false; SendErrorMsg(saEx, MethodBase.GetCurrentMethod().Name); }
                catch (Exception ex)
                { bSuccess = false; SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name); }
            }
            catch (SqlException saEx)
            { bSuccess = false; SendErrorMsg(saEx, MethodBase.GetCurrentMethod().Name); }
            catch (Exception ex)
            { bSuccess = false; SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name); }

            return bSuccess;
        }
        #endregion

        #region Callerlist Management functions

         /// <summary>
         /// Unlinks call history rows from a caller by setting their CallerID to -1 for one phone
         /// number. Returns true only when at least one row matched and the save did not fail.
         /// </summary>
         public bool RemoveCallerReferenceFromCallHistory(string NumberWhichIsObsoleteForCaller, int nCallerId)
        {
            // The number must not be null: Length is read before the try block. An empty number
            // returns false without touching the database.
            if (NumberWhichIsObsoleteForCaller.Length == 0)
                return false;

            int nRecordsChanged = 0;
            try
            {
                // Unlike the other methods, this one builds the data context only when none exists
                // yet.
                if (_CallerDb == null)
                    CreateDataContext();

                string NormedNumber = "";
                // Rows are matched on the normalized form of the number. When normalization fails,
                // the raw text is compared instead.
                if (NormalizePhoneNumber(NumberWhichIsObsoleteForCaller, 1, _nCurrentLineInterface,
                                         false,
                                         false, out NormedNumber) == false) NormedNumber = NumberWhichIsObsoleteForCaller;
                // The match is exact on both caller and number, so rows with another caller ID or
                // another format of the number are left alone.
                var CallHistories = _CallerDb.TH_CallHistories.Where(Record => (Record.CallerID == nCallerId) && (Record.PhoneNumber == NormedNumber));

                foreach (var CallHistory in CallHistories)
                {
                    // -1 leaves the row in the history but detaches it from this caller. The count
                    // is what makes the result true.
                    CallHistory.CallerID = -1;
                    nRecordsChanged++;
                }

                // With no matching rows, this submits nothing and the method returns false.
                _CallerDb.SubmitChanges();
            }
            catch (ChangeConflictException e)
            {
                SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
                // After a conflict, the local CallerID edits are kept and submitted again. If that
                // submit fails, the count drops to 0 and the method returns false.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                { _CallerDb.SubmitChanges(); }
                catch (SqlException saEx)
                { SendErrorMsg(saEx, MethodBase.GetCurrentMethod().Name); nRecordsChanged = 0; }
                catch (Exception ex)
                { SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name); nRecordsChanged = 0; }
            }
            catch (SqlException saEx)
            { SendErrorMsg(saEx, MethodBase.GetCurrentMethod().Name); nRecordsChanged = 0; }
            catch (Exception ex)
            { SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name); nRecordsChanged = 0; }

            return (nRecordsChanged > 0);

         }

        /// <summary>
        /// Fills CallHistoryInfos with one text line per call history row that ended after
        /// StartDate, on the lines in nLineBits, for this system index. Returns the line count, or
        /// -1 on error. The list may then already hold lines added before the failure.
        /// </summary>
        public int GetCallHistoryInfos(int nLineBits, DateTime StartDate, int nMaxItems, uint uFilterFlags, 
                                       int ItemFormat, string Filter, ref List<string> CallHistoryInfos)
        {
            // A negative limit becomes int.MaxValue, which is used as the TOP count.
            if (nMaxItems < 0)
                nMaxItems = int.MaxValue;

            try
            {
                // The list is cleared first, so it never mixes results from earlier calls.
                CallHistoryInfos.Clear();

                CreateDataContext();

                string sDirectionFilter = "";
                string sStateFilter = "";
                string sFlagFilter = "";

                // Bits 0 and 1 of uFilterFlags pick the call direction, and bits 2 and 3 pick the
                // state. Setting both bits of a pair, or neither, means no filter for that pair.
                uint Both = 3u;
                uint Incoming = 1u;
                uint Outgoing = 2u;
                uint Pretalk = 4u;
                uint OnAir = 8u;
                uint BothStates = 12u;

                // Direction is taken from bit 128 of CallState. When only Incoming is set, the bit
                // must be present; when only Outgoing is set, it must be absent.
                if ( ( ( ( uFilterFlags ) & Both ) == 0  ) || ( ( ( uFilterFlags ) & Both ) == Both))
                    sDirectionFilter = "";
                else if ( ( ( uFilterFlags ) & Incoming ) != 0 )
                    sDirectionFilter = " ([CallState] & 128) != 0";
                else if ( ( ( uFilterFlags ) & Outgoing ) != 0 )
                    sDirectionFilter = " ([CallState] & 128) = 0";

                // OnAir requires bit 8 of CallState. Pretalk requires bit 2 with bit 8 clear: the
                // mask 10 covers both, and 2 must remain.
                if ( ( ( ( uFilterFlags ) & BothStates ) == 0  ) || ( ( ( uFilterFlags ) & BothStates ) == BothStates ))
                    sStateFilter = "";
                else if ( ( ( uFilterFlags ) & OnAir ) != 0 )
                    sStateFilter = " ([CallState] & 8) = 8";
                else if ( ( ( uFilterFlags ) & Pretalk ) != 0 )
                    sStateFilter = " ([CallState] & 10) = 2";

                // Example: uFilterFlags 5 (Incoming and Pretalk) joins both clauses with AND.
                // Flags 3 or 15 produce no flag filter at all.
                if ( ( sDirectionFilter.Length > 0) && ( sStateFilter.Length > 0) )
                    sFlagFilter = sDirectionFilter + " AND " + sStateFilter + " ";
                else if (sDirectionFilter.Length > 0)
                    sFlagFilter = sDirectionFilter;
                else if (sStateFilter.Length > 0)
                    sFlagFilter = sStateFilter;

                // The flag clause is added after the caller's Filter in parentheses, or replaces
                // Filter when that is empty. Filter must not be null.
                if (sFlagFilter.Length > 0 )
                    if (Filter.Length == 0)
                        Filter = sFlagFilter;
                    else
                        Filter = Filter + " AND " + "( " + sFlagFilter + " ) ";

                IEnumerable<HistoryItem> HistoryData = null;
                // The two query shapes differ only in the trailing ({3}) clause, so an empty
                // Filter never produces an empty condition.
                if (Filter.Length == 0)
                {
                    string strQuery;
                    // With the content filter on, only rows whose FilterID equals
                    // _nContentFilterId are returned. StartDate is formatted with the invariant
                    // culture so the date literal does not depend on the local culture.
                    if (_bUseContentFilter == true)
                        strQuery = string.Format("SELECT TOP {4} CallID, CallState, c.CallerID, PhoneNumber, c.Anonym, DisplayName, LineType, Cause, CallStart, CallEnd, LastName, FirstName, LineBit, ConnectionType, CodecParameter, c.DataPrivacy, c.Email, w.Email AS  WEMail, w.FullName AS WFullName, w.Label AS WLabel\r\nFROM [TH_CallHistory] \r\nLEFT JOIN [TH_Caller] AS c\r\nON [TH_CallHistory].CallerID = c.CallerID \r\nLEFT JOIN [TH_WebRTC] AS w\r\nON [TH_CallHistory].PhoneNumber = convert(nvarchar(175), w.Id) \r\nWHERE [TH_CallHistory].[FilterID] = {5} AND\r\n[SystemIndex] = {0} AND\r\n(([LineBit] & {1}) != 0)  AND\r\n([CallEnd] > \'{2}\') AND\r\n([CallState] != 0) \r\nORDER BY [CallEnd] DESC", _uSystemIndex, nLineBits, StartDate.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), Filter, nMaxItems, _nContentFilterId);
                    else
                        strQuery = string.Format("SELECT TOP {4} CallID, CallState, c.CallerID, PhoneNumber, c.Anonym, DisplayName, LineType, Cause, CallStart, CallEnd, LastName, FirstName, LineBit, ConnectionType, CodecParameter, c.DataPrivacy, c.Email, w.Email AS  WEMail, w.FullName AS WFullName, w.Label AS WLabel\r\nFROM [TH_CallHistory] \r\nLEFT JOIN [TH_Caller] AS c\r\nON [TH_CallHistory].CallerID = c.CallerID \r\nLEFT JOIN [TH_WebRTC] AS w\r\nON [TH_CallHistory].PhoneNumber = convert(nvarchar(175), w.Id) \r\nWHERE [SystemIndex] = {0} AND\r\n(([LineBit] & {1}) != 0)  AND\r\n([CallEnd] > \'{2}\') AND\r\n([CallState] != 0) \r\nORDER BY [CallEnd] DESC", _uSystemIndex, nLineBits, StartDate.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), Filter, nMaxItems);
                    // The columns are mapped to HistoryItem by name and then projected again. That
                    // step sets AnonymousTreatment from Anonym and computes Duration. DisplayName
                    // falls back to the WebRTC full name, then its label, and Email falls back to
                    // the WebRTC email. This Select is lazy and runs in the foreach below.
                    HistoryData = _CallerDb.ExecuteQuery<HistoryItem>(strQuery).Select(h => new HistoryItem()
                                              {
                                                  CallID = h.CallID,
                                                  CallState = h.CallState,
                                                  CallerID = h.CallerID,
                                                  PhoneNumber = h.PhoneNumber,
                                                  AnonymousTreatment = h.Anonym == true,
                                                  DisplayName = !string.IsNullOrEmpty(h.DisplayName) ? h.DisplayName : 
                                                                !string.IsNullOrEmpty(h.WFullName) ? h.WFullName : h.WLabel,
                                                  LineType = h.LineType,
                                                  Cause = h.Cause,
                                                  CallStart = h.CallStart,
                                                  CallEnd = h.CallEnd,
                                                  Duration = h.CallEnd - h.CallStart,
                                                  LastName = h.LastName,
                                                  FirstName = h.FirstName,
                                                  LineBit = h.LineBit,
                                                  ConnectionType = h.ConnectionType,
                                                  CodecParameter = h.CodecParameter,
                                                  DataPrivacy = h.DataPrivacy,
                                                  Email = string.IsNullOrEmpty(h.Email) ? h.WEMail : h.Email
                                              });
                }
                else
                {
                    string strQuery;
                    if (_bUseContentFilter == true)
                        strQuery = string.Format("SELECT TOP {4} CallID, CallState, c.CallerID, PhoneNumber, c.Anonym, DisplayName, LineType, Cause, CallStart, CallEnd, LastName, FirstName, LineBit, ConnectionType, CodecParameter, c.DataPrivacy, c.Email, w.Email AS  WEMail, w.FullName AS WFullName, w.Label AS WLabel\r\nFROM [TH_CallHistory] \r\nLEFT JOIN [TH_Caller] AS c\r\nON [TH_CallHistory].CallerID = c.CallerID \r\nLEFT JOIN [TH_WebRTC] AS w\r\nON [TH_CallHistory].PhoneNumber = convert(nvarchar(175), w.Id) \r\nWHERE [TH_CallHistory].[FilterID] = {5} AND\r\n[SystemIndex] = {0} AND\r\n(([LineBit] & {1}) != 0)  AND\r\n([CallEnd] > \'{2}\') AND\r\n([CallState] != 0) AND\r\n({3})\r\nORDER BY [CallEnd] DESC", _uSystemIndex, nLineBits, StartDate.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), Filter, nMaxItems, _nContentFilterId);
                    else
                        strQuery = string.Format("SELECT TOP {4} CallID, CallState, c.CallerID, PhoneNumber, c.Anonym, DisplayName, LineType, Cause, CallStart, CallEnd, LastName, FirstName, LineBit, ConnectionType, CodecParameter, c.DataPrivacy, c.Email, w.Email AS  WEMail, w.FullName AS WFullName, w.Label AS WLabel\r\nFROM [TH_CallHistory] \r\nLEFT JOIN [TH_Caller] AS c\r\nON [TH_CallHistory].CallerID = c.CallerID \r\nLEFT JOIN [TH_WebRTC] AS w\r\nON [TH_CallHistory].PhoneNumber = convert(nvarchar(175), w.Id) \r\nWHERE [SystemIndex] = {0} AND\r\n(([LineBit] & {1}) != 0)  AND\r\n([CallEnd] > \'{2}\') AND\r\n([CallState] != 0) AND\r\n({3})\r\nORDER BY [CallEnd] DESC", _uSystemIndex, nLineBits, StartDate.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), Filter, nMaxItems);
                    // Same projection as in the branch without a filter. Both must be kept in step
                    // when fields are added.
                    HistoryData = _CallerDb.ExecuteQuery<HistoryItem>(strQuery).Select(h => new HistoryItem()
                    {
                        CallID = h.CallID,
                        CallState = h.CallState,
                        CallerID = h.CallerID,
                        PhoneNumber = h.PhoneNumber,
                        AnonymousTreatment = h.Anonym == true ? true : false,
                        DisplayName = !string.IsNullOrEmpty(h.DisplayName)? h.DisplayName :
                                      !string.IsNullOrEmpty(h.WFullName)? h.WFullName : h.WLabel,
                        LineType = h.LineType,
                        Cause = h.Cause,
                        CallStart = h.CallStart,
                        CallEnd = h.CallEnd,
                        Duration = h.CallEnd - h.CallStart,
                        LastName = h.LastName,
                        FirstName = h.FirstName,
                        LineBit = h.LineBit,
                        ConnectionType = h.ConnectionType,
                        CodecParameter = h.CodecParameter,
                        DataPrivacy = h.DataPrivacy,
                        Email = string.IsNullOrEmpty(h.Email) ? h.WEMail : h.Email
                    });
                }

                // These values are reset for each row below. For rows without an end time, the
                // last assignment sets them back to zero.
                int nCallDuration = 0, nDurationMinutes = 0, nDurationHours = 0, nDurationDays = 0, nDurationSeconds = 0;
                string strDuration;
                TimeSpan durCall = new TimeSpan();

                // Rows arrive newest first (ORDER BY CallEnd DESC). Because every line is inserted
                // at index 0, the list ends up oldest first.
                foreach (var item in HistoryData)
                {
                    // A null CallStart or CallEnd makes Duration null, so such rows get the "-"
                    // duration text.
                    if (item.CallEnd != null && item.Duration != null)
                    {
                        durCall = (TimeSpan)item.Duration;
                        nCallDuration = (int)durCall.TotalSeconds;
                        // Example: 93784 seconds gives 1 day, 2 hours, 3 minutes and 4 seconds,
                        // shown as 1.02:03:04.
                        nDurationDays = (nCallDuration / (24*3600));
                        nDurationHours = (nCallDuration % (24 * 3600))/3600;
                        nDurationMinutes = (nCallDuration % 3600) / 60;
                        nDurationSeconds = (nCallDuration % 60);
                        // Leading zero parts are dropped. 3725 seconds shows as 01:02:05, and 65
                        // seconds as 01:05.
                        if (nDurationDays > 0)
                            strDuration = "?t: " + nDurationDays.ToString("D") + "." + nDurationHours.ToString("D2") + ":" + nDurationMinutes.ToString("D2") + ":" + nDurationSeconds.ToString("D2");
                        else if (nDurationHours > 0)
                            strDuration = "?t: " + nDurationHours.ToString("D2") + ":" + nDurationMinutes.ToString("D2") + ":" + nDurationSeconds.ToString("D2");
                        else
                            strDuration = "?t: " + nDurationMinutes.ToString("D2") + ":" + nDurationSeconds.ToString("D2");
                    }
                    else
                    {
                        nCallDuration = 0;
                        nDurationSeconds = 0; nDurationMinutes = 0; nDurationHours = 0; nDurationDays = 0;
                        strDuration = "?t: -";
                    }

                    int nCallId = item.CallID;
                    // A call with no caller is reported as caller 0.
                    int nCallerId = item.CallerID == null ? 0 : (int)item.CallerID;

                    // Any value other than 1 falls through to the non-breaking space format.
                    switch (ItemFormat)
                    {
                        case 1: // pipe tokenized
                            {
                                // The first field is a sortable end timestamp and the second uses
                                // the short date and time patterns of the current culture. The
                                // name is replaced by _sAnonymityRequestInfo only when the row is
                                // anonymous and _bRespectAnonymityRequest is set. The privacy
                                // field is 0 for null, 1 for false and 2 for true.
                                string strEntry = (item.CallEnd != null ? ((DateTime)item.CallEnd).ToString("yyyy/MM/dd HH:mm:ss") : "") + "|" +
                                                  (item.CallEnd != null ? (((DateTime)item.CallEnd).ToShortDateString() + " " + ((DateTime)item.CallEnd).ToShortTimeString()) : "") + "|" +
                                                  item.PhoneNumber + "|" +
                                                  (item.AnonymousTreatment && _bRespectAnonymityRequest? _sAnonymityRequestInfo : item.DisplayName) + "|" +
                                                  nCallDuration.ToString() + "|" +
                                                  item.CallState.GetValueOrDefault(0) + "|" +
                                                  nCallerId.ToString() + "|" +
                                                  nCallId.ToString() + "|" +
                                                  item.ConnectionType.GetValueOrDefault(0) + "|" +
                                                  item.LineType + "|" +
                                                  item.Cause.GetValueOrDefault(0) + "|" +
                                                  (item.DataPrivacy == null? "0" : (((bool)item.DataPrivacy == true)? "2" : "1")) + "|" +
                                                  item.Email; // 12
                                CallHistoryInfos.Insert(0, strEntry);
                                break;
                            }
                        case 0: // separated by non-breaking spaces
                        default:
                            {
                                // Known callers (ID above 0) show their last name in field 7 and
                                // unknown ones the display name. An anonymous row, when anonymity
                                // is respected, shows the anonymity text and an empty first name.
                                string strEntry = item.CallState.GetValueOrDefault(0) + "\u00A0" +       // 0
                                                  nCallerId.ToString() + "\u00A0" + // 1
                                                  item.PhoneNumber + "\u00A0" +     // 2
                                                  item.LineType + "\u00A0" +        // 3
                                                  item.Cause.GetValueOrDefault(0) + "\u00A0" +           // 4
                                                  (item.CallEnd != null ? (((DateTime)item.CallEnd).ToShortDateString() + " " + ((DateTime)item.CallEnd).ToShortTimeString()) : "") + "\u00A0" + // 5
                                                  strDuration + "\u00A0" +          // 6
                                                  (item.AnonymousTreatment && _bRespectAnonymityRequest? _sAnonymityRequestInfo: (nCallerId > 0 ? item.LastName : item.DisplayName)) + "\u00A0" +   // 7
                                                  (item.AnonymousTreatment && _bRespectAnonymityRequest? "": item.FirstName) + "\u00A0" +          // 8
                                                  (item.LineBit == null? "0" : item.LineBit.ToString()) + "\u00A0" +       // 9
                                                  (item.ConnectionType == null? "0" : item.ConnectionType.ToString()) + "\u00A0" +       // 10
                                                  item.CodecParameter + "\u00A0" +    // 11
                                                  nCallId.ToString() + "\u00A0" +     // 12
                                                  (item.DataPrivacy == null ? "0" : (((bool)item.DataPrivacy == true) ? "2" : "1")) + "\u00A0" +     // 13
                                                  item.Email; // 14
                                CallHistoryInfos.Insert(0, strEntry);

                                break;
                            }
                    }
                }

                // Counts the lines actually added. Zero means no rows matched, which is not an
                // error.
                return CallHistoryInfos.Count;
            }
            catch (SqlException saEx)
            {
                SendErrorMsg(saEx, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);

            }
            // Reached only after an exception. The caller gets -1 even if some lines were added.
            return -1;
        }

       

        /// <summary>
        /// Lists the ApplicationName of social media accounts, either all accounts or one
        /// ApplicationType. Returns the count, or 0 when an exception occurs, so a failure reads
        /// the same as an empty list.
        /// </summary>
        public int GetSocialMediaAccounts(int nType,
                                          ref string sCurrentValue,
                                          ref List<string> SocialMediaAccounts,
                                          out string CurrentValueString
                                          )
        {
            CurrentValueString = "";

            try
            {
                // Cleared before the query, so a failure leaves the list empty or partly filled.
                SocialMediaAccounts.Clear();

                CreateDataContext();

                IEnumerable<TH_SocialMediaAccount> TH_SocialMediaAccounts = null;


                // Type 0 means all accounts. Any other value must match ApplicationType exactly.
                if (nType == 0)
                    TH_SocialMediaAccounts = _CallerDb.TH_SocialMediaAccounts.Select(SocialMediaAccount => SocialMediaAccount);
                else
                    TH_SocialMediaAccounts = _CallerDb.TH_SocialMediaAccounts.Where(SocialMediaAccount => SocialMediaAccount.ApplicationType == nType);

                string ApplicationName;
                foreach (var TH_SocialMediaAccount in TH_SocialMediaAccounts)
                {
                    ApplicationName = TH_SocialMediaAccount.ApplicationName;
                    SocialMediaAccounts.Add(ApplicationName);
                    // CurrentValueString gets the name equal to sCurrentValue and stays empty when
                    // none matches. With duplicate names, the result is the same text either way.
                    // sCurrentValue itself is never changed here.
                    if (sCurrentValue == TH_SocialMediaAccount.ApplicationName)
                        CurrentValueString = ApplicationName;
                }

                // Duplicate names are added once per account row, so the count equals the number
                // of matching rows.
                return SocialMediaAccounts.Count;
            }
            catch (SqlException saEx)
            {
                SendErrorMsg(saEx, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);

            }

            // Reached only after an exception has been reported through SendErrorMsg.
            return 0;
        }
      #endregion
    }

}
