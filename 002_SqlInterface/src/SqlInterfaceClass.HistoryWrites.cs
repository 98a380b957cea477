/*
 * Reads and writes caller history rows (TH_History) and call log rows (TH_CallHistory) through the
 * shared _CallerDb context, creating it only when none exists yet. History writes stamp each row
 * with the server time from GetServerDate and with this instance's _uSystemIndex, _nStudioLineBits
 * and, when positive, _nStudioId. WriteHistory chooses between reusing the caller's current
 * history row and inserting a new one, using the _nAutoLockTime age limit and the Noted flag,
 * which IsCallerInUse also reads. WriteCallHistory normalises the number, packs the call's timings
 * into CallState bits and maps the line type to a letter before inserting one log row. Failures
 * mostly go to SendErrorMsg and come back as false or 0.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Linq;
using System.Reflection;
using System.ComponentModel;

namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {

        /// <summary>
        /// Function to check for a specific ID in the THCaller Table
        /// </summary>
        /// <param name="nCallerId">Id to check for</param>
        /// <returns>True, if the Id was found, otherwise False</returns>
        public Boolean IsCallerIdAvailable(Int32 nCallerId)
        {
            try
            {
                if (_CallerDb == null)
                {
                    CreateDataContext();
                }
                // Used only as an existence check; a database error is reported and gives false,
                // the same as a missing id.
                TH_Caller CallerInfo = _CallerDb.TH_Callers.Where(Caller => Caller.CallerID == nCallerId).FirstOrDefault();
                return CallerInfo != null;
            }
            catch (SqlException Ex)
            {
                SendErrorMsg(Ex, "IsCallerIdAvailable|THCaller");
            }
            catch (Exception Ex)
            {
                SendErrorMsg(Ex, "IsCallerIdAvailable|THCaller");
            }
            return false;
        }

        /// <summary>
        /// Function to check, if the selected caller has the Noted flag set in the CallHistory
        /// </summary>
        /// <param name="nCallerId">Id of the caller to check for</param>
        /// <returns>TRUE, if the caller was noted</returns>
        public Boolean IsCallerInUse(Int32 nCallerId)
        {
            Boolean bRet = false;
            TH_History HistoryInfo = null;

            if (_CallerDb == null)
            {
                CreateDataContext();
            }
            // Relies on the caller's current history as returned by GetCallerInfoFromCallerId; a
            // missing history or a null Noted both give false. This method has no catch of its
            // own.
            if (GetCallerInfoFromCallerId(nCallerId, out HistoryInfo, true))
            {
                if ((HistoryInfo.Noted ?? false))
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Saves the passed HistoryInfo object itself for the caller and stamps it with the caller
        /// id, the server time, the system index, the studio line bits and, when _nStudioId &gt; 0,
        /// the studio id. The query for the caller's newest dated history only chooses the path:
        /// with a HistoryID of 0, or with no dated history for the caller, HistoryInfo is queued as
        /// a new row; otherwise it is stamped in place without InsertOnSubmit.
        /// </summary>
        public Boolean AddNewHistoryForCallerId(Int32 nCallerId, ref TH_History HistoryInfo)
        {
            Boolean bRet = false;
            try
            {
                if (_CallerDb == null)
                {
                    CreateDataContext();
                }
                IEnumerable<TH_History> historyIEnum = _CallerDb.TH_Histories.Where(History => History.CallerID == nCallerId && History.EntryDateTime.HasValue).OrderByDescending(History => History.EntryDateTime);
                TH_History historyInfo = (HistoryInfo.HistoryID == 0) ? null : historyIEnum.FirstOrDefault();

                if (historyInfo == null)
                {
                    historyInfo = new TH_History();
                    historyInfo = HistoryInfo;
                    historyInfo.CallerID = nCallerId;
                    // The database server's clock is used, not the local one.
                    historyInfo.EntryDateTime = _CallerDb.GetServerDate();
                    historyInfo.SystemIndex = _uSystemIndex;
                    historyInfo.StudioLineBits = _nStudioLineBits;
                    if (_nStudioId > 0)
                    {
                        // unchecked keeps studio ids above 255 from throwing: 300 is stored as 44.
                        historyInfo.StudioID = unchecked((Byte)_nStudioId);
                    }
                    _CallerDb.TH_Histories.InsertOnSubmit(historyInfo);
                }
                else
                {
                    historyInfo = HistoryInfo;
                    historyInfo.CallerID = nCallerId;
                    historyInfo.EntryDateTime = _CallerDb.GetServerDate();
                    historyInfo.SystemIndex = _uSystemIndex;
                    historyInfo.StudioLineBits = _nStudioLineBits;
                    if (_nStudioId > 0)
                    {
                        historyInfo.StudioID = unchecked((Byte)_nStudioId);
                    }
                }
                _CallerDb.SubmitChanges();
                bRet = true;
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodInfo.GetCurrentMethod().Name);
                // Retried once, keeping the local values; a second failure returns false.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bRet = true;
                }
                catch (SqlException Ex)
                {
                    SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
                    bRet = false;
                }
                catch (Exception Ex)
                {
                    SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
                    bRet = false;
                }
            }
            catch (SqlException Ex)
            {
                SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
                bRet = false;
            }
            catch (Exception Ex)
            {
                SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Returns the id of the history row it wrote or kept. It returns 0 on any failure or
        /// missing data, and -1 when IdIsHistoryId is set and the entry it found is older than the
        /// auto-lock time and not noted. With IdIsHistoryId set, Id is the history id (0 or below for
        /// a new row of NewHistoryDetails.CallerID). Without it, Id is the caller id.
        /// </summary>
        public Int32 WriteHistory(Int32 Id, ref TH_History NewHistoryDetails, Boolean IdIsHistoryId)
        {
            Boolean bResult = false;
            Boolean bIsNew = false;
            Int32 nRet_HistoryId = 0, nCallerId = 0;

            if (NewHistoryDetails == null)
            {
                return 0; // no data for this call
            }
            if (_CallerDb == null)
            {
                CreateDataContext();
            }
            TH_History OldHistoryInfo = null;
            if (IdIsHistoryId)
            {
                // History-id mode: the caller comes from NewHistoryDetails unless Id names an
                // existing row, in which case that row's caller is used.
                bIsNew = true;
                nCallerId = NewHistoryDetails.CallerID ?? 0;
                try
                {
                    if (Id > 0)
                    {
                        OldHistoryInfo = _CallerDb.TH_Histories.Where(History => History.HistoryID == Id).FirstOrDefault();
                        if (OldHistoryInfo == null)
                        {
                            return nRet_HistoryId = 0;// no history found for this history id
                        }
                        else
                        {
                            nCallerId = OldHistoryInfo.CallerID ?? 0;
                        }
                    }
                }
                catch (SqlException)
                {
                    // Lookup errors end the call with 0 and are not reported through SendErrorMsg.
                    return nRet_HistoryId = 0;
                }
                catch (Exception)
                {
                    return nRet_HistoryId = 0;
                }
                if (nCallerId <= 0)
                {
                    return nRet_HistoryId = 0;
                }
            }
            else
            {
                if (Id <= 0)
                {
                    return nRet_HistoryId = 0;
                }
                bIsNew = false;
                nCallerId = Id;
                // Caller-id mode: the caller's current history, if there is one, becomes the row
                // to update.
                if (!GetCallerInfoFromCallerId(nCallerId, out OldHistoryInfo, true)) OldHistoryInfo = null;
            }
            if (OldHistoryInfo != null && OldHistoryInfo.EntryDateTime.HasValue)
            {
                // Age is measured against the local clock. Example: with _nAutoLockTime 12 and an
                // entry that is 13 hours old and not noted, history-id mode returns -1, while
                // caller-id mode drops the old row and inserts a new one. A noted entry is reused
                // at any age, and a _nAutoLockTime of 0 or below turns the limit off.
                TimeSpan nDiffInHours = (DateTime.Now - OldHistoryInfo.EntryDateTime.Value);
                if ((_nAutoLockTime > 0) && (nDiffInHours.TotalHours >= _nAutoLockTime))
                { // history entry is too old
                    if (!(OldHistoryInfo.Noted ?? false))
                    { // not noted - not locked
                        OldHistoryInfo = null;
                        if (bIsNew)
                        {
                            return nRet_HistoryId = -1; // no history data because of a too old history found
                        }
                    }
                }
            }
            // NewHistoryDetails takes the target row's EntryDateTime, HistoryID and SSMA_TimeStamp
            // (for a new row, EntryDateTime becomes null) before it is copied onto the stored row.
            NewHistoryDetails.CallerID = nCallerId;
            NewHistoryDetails.EntryDateTime = OldHistoryInfo?.EntryDateTime;
            if (OldHistoryInfo != null)
            {
                NewHistoryDetails.HistoryID = OldHistoryInfo.HistoryID;
            }
            if (OldHistoryInfo != null)
            {
                NewHistoryDetails.SSMA_TimeStamp = OldHistoryInfo.SSMA_TimeStamp;
            }
            Boolean bInsertNew = OldHistoryInfo == null && NewHistoryDetails != null;
            // If the caller passed the very object loaded as OldHistoryInfo, nothing is copied or
            // saved, and its id is returned as it is.
            if (bInsertNew || !ReferenceEquals(OldHistoryInfo, NewHistoryDetails))
            {
                TH_History updateHistoryInfo = null;
                try
                {
                    if (!bInsertNew)
                    {
                        Int32 HistoryId = NewHistoryDetails.HistoryID;
                        // If no row has this id, updateHistoryInfo is null, the steps that follow
                        // end in the general catch, and the method returns 0.
                        updateHistoryInfo = _CallerDb.TH_Histories.Where(History => History.HistoryID == HistoryId).FirstOrDefault();
                    }
                    if (bInsertNew)
                    {
                        updateHistoryInfo = new TH_History();
                        // Values are copied first and the stamps are set afterwards, so CallerID,
                        // EntryDateTime, SystemIndex and StudioLineBits come from this instance
                        // and not from NewHistoryDetails; StudioID is overwritten only when
                        // _nStudioId > 0.
                        Reflection.LinqCopyPropertiesIfAvailable(NewHistoryDetails, updateHistoryInfo);
                        updateHistoryInfo.CallerID = nCallerId;
                        updateHistoryInfo.EntryDateTime = _CallerDb.GetServerDate();
                        updateHistoryInfo.SystemIndex = _uSystemIndex;
                        updateHistoryInfo.StudioLineBits = _nStudioLineBits;
                        if (_nStudioId > 0)
                        {
                            updateHistoryInfo.StudioID = unchecked((Byte)_nStudioId);
                        }
                        _CallerDb.TH_Histories.InsertOnSubmit(updateHistoryInfo);
                    }
                    else
                    {
                        Reflection.LinqCopyPropertiesIfAvailable(NewHistoryDetails, updateHistoryInfo);
                        updateHistoryInfo.CallerID = nCallerId;
                        updateHistoryInfo.EntryDateTime = _CallerDb.GetServerDate();
                        updateHistoryInfo.SystemIndex = _uSystemIndex;
                        updateHistoryInfo.StudioLineBits = _nStudioLineBits;
                        if (_nStudioId > 0)
                        {
                            updateHistoryInfo.StudioID = unchecked((Byte)_nStudioId);
                        }
                    }
                    _CallerDb.SubmitChanges();
                    // For an inserted row, the id is read only after the submit has assigned it.
                    nRet_HistoryId = updateHistoryInfo.HistoryID;
                    bResult = true;
                }
                catch (ChangeConflictException ex)
                {
                    SendErrorMsg(ex, MethodInfo.GetCurrentMethod().Name);
                    // Retried once, keeping the local values; the id is taken from the row if
                    // there is one, else 0.
                    _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                    try
                    {
                        _CallerDb.SubmitChanges();
                        nRet_HistoryId = updateHistoryInfo?.HistoryID ?? 0;
                        bResult = true;
                    }
                    catch (SqlException Ex)
                    {
                        SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
                        bResult = false;
                    }
                    catch (Exception Ex)
                    {
                        SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
                        bResult = false;
                    }
                }
                catch (SqlException Ex)
                {
                    SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
                    bResult = false;
                }
                catch (Exception Ex)
                {
                    SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
                    bResult = false;
                }
            }
            else if (OldHistoryInfo != null)
            {
                nRet_HistoryId = OldHistoryInfo.HistoryID;
                // A row with id 0 counts as a failure and gives 0.
                bResult = nRet_HistoryId != 0;
            }
            return bResult ? nRet_HistoryId : 0;
        }

        /// <summary>
        /// Writing a call to the call-history-table
        /// </summary>
        /// <param name="Number">Phone number (not formatted to the local REJECT-PP settings)</param>
        /// <param name="nCallerId">id of the caller</param>
        /// <param name="nLineIndex">line index for this call</param>
        /// <param name="nCause">cause for the connection</param>
        /// <param name="nLineType"> line type - ISDN, PPAX, etc. - -1 if not relevant</param>
        /// <param name="nConnectionType">Audio Codec or Data Transfer - -1 if not relevant</param>
        /// <param name="dtConnect">Date+Time of the connection</param>
        /// <param name="dtDisconnect">Date+Time of the disconnection</param>
        /// <param name="bIncomingCall">is the call incoming or not</param>
        /// <param name="nPreTalkTimeInSec">Time in seconds, before the talk has taken place</param>
        /// <param name="nHoldTimeInSec">Time in seconds, the line was in Hold</param>
        /// <param name="nOnAirTimeInSec">Time in seconds, talk has taken place</param>
        /// <param name="SipDisplayName">Display Name of the SipUser</param>
        /// <param name="CodecParameter"> Codec Parameter Information</param>
        /// <param name="bDataPrivacy">Information about the DataPrivacy activation of the user</param>
        /// <param name="bNewOrModifiedNumber">Flags, that the number was new or modified</param>
        /// <param name="nFilterId">optional id of the content-filter - only used, if the content-filter is used</param>
        /// <returns>true, if the call was written</returns>
        public Boolean WriteCallHistory(String Number, Int32 nCallerId, Int32 nLineIndex, Int16 nCause, Int16 nLineType, Int32 nConnectionType, DateTime? dtConnect, DateTime? dtDisconnect,
            Boolean bIncomingCall, Int64 nPreTalkTimeInSec, Int64 nHoldTimeInSec, Int64 nOnAirTimeInSec, String SipDisplayName, String CodecParameter, Boolean? bDataPrivacy, Boolean bNewOrModifiedNumber, Int32 nFilterId)
        {
            // With the content filter on, a filter id of 0 or below writes nothing and returns
            // false.
            if (_bUseContentFilter && nFilterId <= 0)
            {
                return false;
            }
            Int32 nRes = 0;
            try
            {
                Int32 HasCodecParameter = 0;

                if (CodecParameter != null)
                {
                    // A CodecParameter that is non-numeric or 0 leaves HasCodecParameter at 0. Any
                    // other integer, or a connection type of 3 or more, marks an audio codec call.
                    Int32.TryParse(CodecParameter, out HasCodecParameter);
                }
                Boolean bUseAudioCodecAsStandard = (nConnectionType >= 3) || HasCodecParameter != 0;

                Boolean bIsShortCall = (nPreTalkTimeInSec == 0 && nHoldTimeInSec == 0 && nOnAirTimeInSec == 0);
                // The conditional covers the whole OR expression, so a new or modified number
                // always gives 0. Otherwise the bits are 1 for all three times zero, 2 for
                // pre-talk, 4 for hold, 8 for on air and 0x80 for incoming. Example: an incoming
                // call with 5 s pre-talk, no hold and 60 s on air gives 0x2|0x8|0x80 = 0x8A.
                Int32 nState = (bNewOrModifiedNumber)?0:(bIsShortCall ? 1 : 0) | (nPreTalkTimeInSec > 0 ? 2 : 0) | (nHoldTimeInSec > 0 ? 4 : 0) | (nOnAirTimeInSec > 0 ? 8 : 0) | (bIncomingCall ? 0x80 : 0);
                // One bit per line index (index 3 gives 8); a negative index is stored as -1.
                Int32 nLineBit = nLineIndex < 0 ? -1 : 1 << nLineIndex;

                if (_CallerDb == null)
                {
                    CreateDataContext();
                }

                TH_CallHistory cellCallHistory = new TH_CallHistory
                {
                    PhoneNumberID = null
                };

                String NewPhoneNumber = "", NewFormattedNumber = "";
                // A caller id of int.MinValue or the WhatsAppConnectionType connection stores the
                // number as given, without formatting.
                if ((nCallerId == int.MinValue) || (nConnectionType == WhatsAppConnectionType))
                {
                    cellCallHistory.PhoneNumber = Number;
                }
                else
                {
                    // The | binds before ?:, so the format type is -1 when the connection type is
                    // negative or the call is an audio codec call, and 1 otherwise. If
                    // FormatPhoneNumber reports failure, the raw number is stored.
                    if (FormatPhoneNumber(Number, (nConnectionType < 0) | bUseAudioCodecAsStandard ? -1 : 1, nLineType, false, out NewPhoneNumber, out NewFormattedNumber))
                    {
                        cellCallHistory.PhoneNumber = NewPhoneNumber;
                    }
                    else
                    {
                        cellCallHistory.PhoneNumber = Number;
                    }
                }
                cellCallHistory.CallerID = nCallerId;
                cellCallHistory.CallStart = dtConnect;
                cellCallHistory.CallEnd = dtDisconnect;
                cellCallHistory.CallState = unchecked((Byte)nState);
                cellCallHistory.SystemIndex = _uSystemIndex;
                cellCallHistory.LineBit = nLineBit;
                cellCallHistory.Cause = nCause;
                // Line type -1 is stored as null, and any value without a letter mapping is stored
                // as "?".
                switch (nLineType)
                {
                    case -1:
                        cellCallHistory.LineType = null;
                        break;
                    case 0: // ISDN
                        cellCallHistory.LineType = "I";
                        break;
                    case 1: // PPAX
                        cellCallHistory.LineType = "P";
                        break;
                    case 6:
                        cellCallHistory.LineType = "V";
                        break;
                    default:
                        cellCallHistory.LineType = "?";// no mapping found
                        break;
                }
                // A connection type of -1 leaves both connection columns null; otherwise an empty
                // codec string is still stored as null.
                if (nConnectionType == -1)
                {
                    cellCallHistory.ConnectionType = null;
                    cellCallHistory.CodecParameter = null;
                }
                else
                {
                    cellCallHistory.ConnectionType = nConnectionType;
                    cellCallHistory.CodecParameter = CodecParameter != null && CodecParameter.Length > 0 ? CodecParameter : null;
                }
                cellCallHistory.DisplayName = (SipDisplayName != null && SipDisplayName.Length > 0) ? SipDisplayName : null;
                cellCallHistory.DataPrivacy = bDataPrivacy;
                if (_bUseContentFilter)
                {
                    // FilterID is only written while the content filter is in use.
                    cellCallHistory.FilterID = nFilterId;
                }

                _CallerDb.TH_CallHistories.InsertOnSubmit(cellCallHistory);
                _CallerDb.SubmitChanges();
                // CallID is assigned by the database during the submit.
                nRes = cellCallHistory.CallID;
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodInfo.GetCurrentMethod().Name);
                // A conflict is not retried: the pending values are overwritten from the database,
                // nRes stays 0 and the method returns false.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.OverwriteCurrentValues);
            }
            catch (SqlException Ex)
            {
                SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
            }
            catch (Exception Ex)
            {
                SendErrorMsg(Ex, MethodInfo.GetCurrentMethod().Name);
            }
            // True only when the database assigned a positive CallID.
            return nRes > 0;
        }
    }
}
