/*
 * Keeps a caller's rows in TH_PhoneNumbers in step with numbers supplied for that caller, using
 * the shared _CallerDb data context, which each method rebuilds with CreateDataContext before
 * querying. Incoming numbers are first normalised by FormatPhoneNumber for the current line
 * interface, so stored values match what later lookups compare against.
 * AddNewPhoneNumberForCallerId adds or rewrites one number, WritePhoneNumbersForCallerId
 * reconciles the caller's whole set by updating, inserting and deleting rows, and
 * DeletePhoneNumbersForCallerId removes exact matches. New or changed numbers are then logged
 * through WriteCallHistory as marker entries. Database errors are reported through SendErrorMsg
 * and returned as false, with one retry after a change conflict that keeps the local values.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Linq;
using System.Reflection;

namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {

        /// <summary>
        /// Stores one number for a caller and returns true with PhoneId set to the row's database
        /// id; a type below 1 is stored as 1. The row is matched on the normalised number and the
        /// caller, so a number the caller already has is rewritten in place under the same id
        /// rather than duplicated.
        /// </summary>
        public Boolean AddNewPhoneNumberForCallerId(Int32 nCallerId, String Number, Int32 NumberType, out Int32 PhoneId)
        {
            // bCallStateRequired marks that a call-history marker entry is to be written once the
            // save is done; a newly inserted row always sets it.
            Boolean bRet = false, bCallStateRequired = false;
            PhoneId = 0;
            TH_PhoneNumber PhoneInfo = null;
            try
            {
                CreateDataContext();
                // Stored in the form WritePhoneNumbersForCallerId stores and the number lookups search
                FormatPhoneNumber(Number, Math.Max(1, NumberType), _nCurrentLineInterface, false, out Number, out String FormattedNumber);

                // FirstOrDefault, so if the caller already has several rows with this number, only
                // the first one is updated.
                PhoneInfo = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.PhoneNumber.Equals(Number) && PhoneNumber.CallerID == nCallerId).FirstOrDefault();
                if (PhoneInfo == null)
                {
                    bCallStateRequired = true;
                    PhoneInfo = new TH_PhoneNumber();
                    PhoneInfo.PhoneNumber = Number;
                    PhoneInfo.FormattedPhoneNumber = FormattedNumber;
                    PhoneInfo.PhoneTypeID = Math.Max(1, NumberType);
                    PhoneInfo.CallerID = nCallerId;
                    // The new row gets its PhoneNumberID from the database only when SubmitChanges
                    // runs, which is why PhoneId is read after the submit and not here.
                    _CallerDb.TH_PhoneNumbers.InsertOnSubmit(PhoneInfo);
                }
                else
                {
                    bCallStateRequired = PhoneInfo.PhoneNumber != Number;
                    PhoneInfo.PhoneNumber = Number;
                    PhoneInfo.FormattedPhoneNumber = FormattedNumber;
                    PhoneInfo.PhoneTypeID = Math.Max(1, NumberType);
                    PhoneInfo.CallerID = nCallerId;
                }
                _CallerDb.SubmitChanges();
                PhoneId = PhoneInfo.PhoneNumberID;
                bRet = true;
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodInfo.GetCurrentMethod().Name);
                // KeepChanges keeps this method's pending values over the database ones, and a
                // second SubmitChanges is tried once; if that also fails, the method returns false
                // and PhoneId is left at 0.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    PhoneId = PhoneInfo.PhoneNumberID;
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
            // PhoneId stays 0 when the number could not be stored, so nothing is logged for a number
            // that was never stored.
            if (bCallStateRequired && PhoneId > 0)
            {
                DateTime? dtCurrentTime = DateTime.Now;
                Int32 nFilterId = -1;
                if (_bUseContentFilter)
                {
                    // With the content filter on, the caller's FilterID is needed because
                    // WriteCallHistory writes nothing for a filter id of 0 or below; a failed
                    // caller lookup (-1) or a null FilterID (0) therefore means no marker entry.
                    if (GetCallerInfoFromCallerId(nCallerId, 0, true, out TH_Caller CallerInfo, true))
                    {
                        nFilterId = CallerInfo.FilterID ?? 0;
                    }
                }
                // Number already holds the normalised form here. The marker entry has no line
                // index (LineBit -1), cause 0, line type -1 (stored as null), connection type 0xff
                // for audio codec types or -1 otherwise, both times set to now, zero durations,
                // and bNewOrModifiedNumber true, which forces CallState to 0.
                WriteCallHistory(Number, nCallerId, -1, 0x00, unchecked((Int16)(-1)), (IsAudioCodecPhoneType(NumberType))? 0xff : -1, dtCurrentTime, dtCurrentTime, false, 0, 0, 0, null, null, default(Boolean?), true, nFilterId);
            }
            return bRet;
        }

        /// <summary>
        /// Reconciles the caller's stored numbers with three parallel lists of equal length:
        /// Numbers[i] has type NumberTypes[i], and PhoneIds[i] is the id of the row it edits (0 or
        /// below for a new number). A stored row that no entry matches, by id or by normalised
        /// number, has its call-history references removed and is then deleted. An empty Numbers
        /// list gets one blank entry with id 0 and type 1 added to the caller's own lists, so one
        /// blank number is reconciled instead of none.
        /// </summary>
        public Boolean WritePhoneNumbersForCallerId(Int32 nCallerId, List<String> Numbers, List<Int32> NumberTypes, List<Int32> PhoneIds)
        {
            // bChanges is set once a non-anonymous number is written; only then is the kept
            // anonymous row deleted at the end.
            Boolean bRet = false, bChanges = false;
            // Ids of the rows to delete: it starts as every row of the caller except the kept
            // anonymous one, and matched rows are removed from it.
            List<Int32> DeleteListAll = new List<Int32>();
            // Indexes already handled by id, which the by-number pass skips.
            List<Int32> useCount = new List<Int32>();
            // Normalised numbers to log as marker entries after the save, split by whether their
            // type is an audio codec type.
            List<String> FullTimeNums = new List<String>();
            List<String> AudioNums = new List<String>();
            List<Boolean> isAnonymous = new List<bool>();
            // Number held by the anonymous row before it was rewritten; it is used to clear that
            // row's call-history references if the row is deleted.
            String oldName = "";
            // Id of the single row kept as the caller's anonymous entry, or -1 while there is
            // none.
            Int32 Index = 0, nAnonymousPhoneNumberId = -1;
            bRet = true;

            if (Numbers.Count == 0)
            {
                Numbers.Add("");
                PhoneIds.Add(0);
                NumberTypes.Add(1);
            }
            try
            {
                CreateDataContext();

                // Deferred query: each foreach or SingleOrDefault over it asks the database again.
                // The data context returns the same tracked objects each time, and the later
                // predicates run in memory on them, so they see edits that are not yet saved and
                // rows that were inserted and submitted in between.
                IEnumerable<TH_PhoneNumber> PhoneNumberInfo = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.CallerID == nCallerId);
                foreach (TH_PhoneNumber PhoneInfo in PhoneNumberInfo)
                {
                    // Only the first anonymous row found is set aside; every other row, including
                    // further anonymous ones, starts out as a deletion candidate.
                    if (nAnonymousPhoneNumberId < 0 && IsAnonymousNumber(PhoneInfo.PhoneNumber))
                    {
                        nAnonymousPhoneNumberId = PhoneInfo.PhoneNumberID;
                        oldName = PhoneInfo.PhoneNumber;
                    }
                    else
                    {
                        DeleteListAll.Add(PhoneInfo.PhoneNumberID);
                    }
                }
                Index = 0;
                foreach (Int32 PhoneId in PhoneIds)
                {
                    // Numbers is indexed by the PhoneIds position, so a shorter Numbers or
                    // NumberTypes list throws, and the outer catch then makes the method return
                    // false.
                    isAnonymous.Add(IsAnonymousNumber(Numbers[Index]));
                    if (PhoneId > 0)
                    {
                        // An id that belongs to another caller or no longer exists gives null;
                        // that index is then left to the by-number pass.
                        TH_PhoneNumber PhoneInfo = PhoneNumberInfo.SingleOrDefault(n => n.PhoneNumberID == PhoneId);
                        if (PhoneInfo != null)
                        {
                            Int32 nType = Math.Max(1, NumberTypes[Index]);
                            FormatPhoneNumber(Numbers[Index], nType, _nCurrentLineInterface, false, out String FormattedStr, out String FormattedNewStr);
                            // While no anonymous row exists, the first anonymous number takes over
                            // the row it edits as the caller's anonymous row, and its type is
                            // forced to 1.
                            if ((nAnonymousPhoneNumberId < 0) && isAnonymous[Index])
                            {
                                oldName = PhoneInfo.PhoneNumber;
                                PhoneInfo.PhoneNumber = String.IsNullOrWhiteSpace(FormattedStr) ? "***" : FormattedStr;
                                PhoneInfo.FormattedPhoneNumber = String.IsNullOrWhiteSpace(FormattedNewStr) ? "***" : FormattedNewStr;
                                PhoneInfo.PhoneTypeID = 1;
                                PhoneInfo.CallerID = nCallerId;
                                nAnonymousPhoneNumberId = PhoneId;
                                if (PhoneInfo.PhoneNumber.Length > 0)
                                {
                                    if (IsAudioCodecPhoneType(nType))
                                    {
                                        AudioNums.Add(PhoneInfo.PhoneNumber);
                                    }
                                    else
                                    {
                                        FullTimeNums.Add(PhoneInfo.PhoneNumber);
                                    }
                                }
                                DeleteListAll.Remove(PhoneId);
                            }
                            else if (FormattedStr.Length > 0)
                            {
                                // A marker entry is queued only when the stored number actually
                                // changes; keeping the same number with a new type updates the row
                                // silently.
                                if (PhoneInfo.PhoneNumber != FormattedStr)
                                {
                                    if (IsAudioCodecPhoneType(nType))
                                    {
                                        AudioNums.Add(FormattedStr);
                                    }
                                    else
                                    {
                                        FullTimeNums.Add(FormattedStr);
                                    }
                                }
                                // A real number written over the remembered anonymous row means
                                // that row is no longer anonymous, so it must not be deleted as
                                // the anonymous row at the end.
                                if (nAnonymousPhoneNumberId == PhoneInfo.PhoneNumberID)
                                {
                                    nAnonymousPhoneNumberId = -1;
                                }
                                PhoneInfo.PhoneNumber = String.IsNullOrWhiteSpace(FormattedStr) ? "***" : FormattedStr;
                                PhoneInfo.FormattedPhoneNumber = String.IsNullOrWhiteSpace(FormattedNewStr) ? "***" : FormattedNewStr;
                                PhoneInfo.PhoneTypeID = nType;
                                PhoneInfo.CallerID = nCallerId;
                                DeleteListAll.Remove(PhoneId);
                                bChanges = true;
                            }
                            // Every index whose id matched a row is marked as used, even if
                            // neither branch wrote to that row, so the by-number pass never adds
                            // that index as a new number.
                            useCount.Add(Index);
                        }
                    }
                    Index++;
                }
                Index = 0;
                foreach (String Number in Numbers)
                {
                    if (!useCount.Contains(Index))
                    {
                        TH_PhoneNumber PhoneInfo = null;
                        Int32 nType = Math.Max(1, NumberTypes[Index]);
                        FormatPhoneNumber(Number, nType, _nCurrentLineInterface, false, out String NewFormattedStr, out String NewFormattedNewStr);

                        // While no anonymous row exists, an anonymous number always makes a new
                        // row instead of reusing one found by number.
                        if (nAnonymousPhoneNumberId < 0 && IsAnonymousNumber(Number))
                        {
                            PhoneInfo = null;
                        }
                        else
                        {
                            // Matched in memory on the normalised number. If two of the caller's
                            // rows hold that number, SingleOrDefault throws and the method returns
                            // false through the outer catch; rows inserted earlier in this pass
                            // have already been submitted.
                            PhoneInfo = PhoneNumberInfo.SingleOrDefault(n => n.PhoneNumber.Equals(NewFormattedStr));
                        }
                        Boolean bAddNumber = PhoneInfo == null;
                        if (PhoneInfo == null)
                        {
                            PhoneInfo = new TH_PhoneNumber();
                        }
                        // An anonymous number is stored with type 1 and does not set bChanges, so
                        // it never triggers deletion of the anonymous row.
                        if (IsAnonymousNumber(Number))
                        {
                            PhoneInfo.PhoneNumber = String.IsNullOrWhiteSpace(NewFormattedStr) ? "***" : NewFormattedStr;
                            PhoneInfo.FormattedPhoneNumber = String.IsNullOrWhiteSpace(NewFormattedNewStr) ? "***" : NewFormattedNewStr;
                            PhoneInfo.PhoneTypeID = 1;
                        }
                        else
                        {
                            if (nAnonymousPhoneNumberId == PhoneInfo.PhoneNumberID)
                            {
                                nAnonymousPhoneNumberId = -1;
                            }
                            PhoneInfo.PhoneNumber = String.IsNullOrWhiteSpace(NewFormattedStr) ? "***" : NewFormattedStr;
                            PhoneInfo.FormattedPhoneNumber = String.IsNullOrWhiteSpace(NewFormattedNewStr) ? "***" : NewFormattedNewStr;
                            PhoneInfo.PhoneTypeID = nType;
                            bChanges = true;
                        }
                        PhoneInfo.CallerID = nCallerId;
                        // A new row is submitted at once so its PhoneNumberID exists for the id
                        // check and the deletion pass. A conflict is retried once, and any other
                        // failure is rethrown to the outer handlers.
                        if (bAddNumber)
                        {
                            try
                            {
                                _CallerDb.TH_PhoneNumbers.InsertOnSubmit(PhoneInfo);
                                _CallerDb.SubmitChanges();
                            }
                            catch (ChangeConflictException ce)
                            {
                                SendErrorMsg(ce, MethodInfo.GetCurrentMethod().Name);
                                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                                try
                                {
                                    _CallerDb.SubmitChanges();
                                    bRet = true;
                                }
                                catch
                                {
                                    throw;
                                }
                            }
                            catch
                            {
                                throw;
                            }
                            // Only a row that received a database id is queued for a marker entry,
                            // sorted by its stored type (PhoneTypeID, or -1 when null).
                            if (PhoneInfo.PhoneNumberID > 0)
                            {
                                if (IsAudioCodecPhoneType(PhoneInfo.PhoneTypeID ?? -1))
                                {
                                    AudioNums.Add(PhoneInfo.PhoneNumber);
                                }
                                else
                                {
                                    FullTimeNums.Add(PhoneInfo.PhoneNumber);
                                }
                            }
                        }
                        else
                        {
                            // An existing row found by number is kept; its reassigned values are
                            // saved by the final SubmitChanges.
                            DeleteListAll.Remove(PhoneInfo.PhoneNumberID);
                        }
                    }
                    Index++;
                }
                if (bChanges && nAnonymousPhoneNumberId > 0)
                {
                    DeleteListAll.Add(nAnonymousPhoneNumberId);
                }
                // Example: rows 5 (A) and 6 (B), Numbers [A2, C] and PhoneIds [5, 0]. Row 5 is
                // rewritten to A2 and queued, C is inserted and queued, and row 6 stays in
                // DeleteListAll, so here it is unlinked from call history and then deleted.
                if (DeleteListAll.Count > 0)
                {
                    // Call-history references are removed before any row is marked for deletion.
                    // The anonymous row is unlinked by oldName because its PhoneNumber may already
                    // have been rewritten.
                    foreach (TH_PhoneNumber PhoneInfo in PhoneNumberInfo)
                    {
                        if (DeleteListAll.Contains(PhoneInfo.PhoneNumberID))
                        {
                            if (nAnonymousPhoneNumberId == PhoneInfo.PhoneNumberID)
                            {
                                RemoveCallerReferenceFromCallHistory(oldName, nCallerId);
                            }
                            else
                            {
                                RemoveCallerReferenceFromCallHistory(PhoneInfo.PhoneNumber, nCallerId);
                            }
                        }
                    }
                    foreach (TH_PhoneNumber PhoneInfo in PhoneNumberInfo)
                    {
                        if (DeleteListAll.Contains(PhoneInfo.PhoneNumberID))
                        {
                            _CallerDb.TH_PhoneNumbers.DeleteOnSubmit(PhoneInfo);
                        }
                    }
                }

                // A single submit saves the updates and the deletions together.
                _CallerDb.SubmitChanges();
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodInfo.GetCurrentMethod().Name);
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
            // This runs after the try block whatever bRet is, so numbers queued before a failure
            // are still logged. The filter id is looked up the same way as for a single added
            // number.
            Int32 ContentFilterId = -1;
            if (_bUseContentFilter)
            {
                if (GetCallerInfoFromCallerId(nCallerId, 0, true, out TH_Caller CallerInfo, true))
                {
                    ContentFilterId = CallerInfo.FilterID ?? 0;
                }
            }
            if (FullTimeNums.Count > 0)
            {
                DateTime? dtCurrentTime = DateTime.Now;
                // Both kinds pass bNewOrModifiedNumber true, so CallState is 0. The connection
                // type -1 is negative and 0xff is 3 or more, so in both cases WriteCallHistory
                // formats the number with type -1.
                foreach (String FullTimeNum in FullTimeNums)
                {
                    WriteCallHistory(FullTimeNum, nCallerId, -1, 0x00, unchecked((Int16)(-1)), -1, dtCurrentTime, dtCurrentTime, false, 0, 0, 0, null, null, false, true, ContentFilterId);
                }
            }
            if (AudioNums.Count > 0)
            {
                DateTime? dtCurrentTime = DateTime.Now;
                foreach (String audioNum in AudioNums)
                {
                    WriteCallHistory(audioNum, nCallerId, -1, 0x00, unchecked((Int16)(-1)), 0xff, dtCurrentTime, dtCurrentTime, false, 0, 0, 0, null, null, false, true, ContentFilterId);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Deletes the caller's rows whose stored number exactly equals an entry of Numbers. The
        /// entries are not normalised, so they must be passed in the stored form, and call history
        /// is not touched. Returns true unless saving fails; an empty list or no match still
        /// returns true.
        /// </summary>
        public Boolean DeletePhoneNumbersForCallerId(Int32 nCallerId, List<String> Numbers)
        {
            Boolean bRet = false;
            bRet = true;
            try
            {
                CreateDataContext();

                IEnumerable<TH_PhoneNumber> PhoneNumberInfo = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.CallerID == nCallerId);
                foreach (TH_PhoneNumber PhoneInfo in PhoneNumberInfo)
                {
                    if (Numbers.Contains(PhoneInfo.PhoneNumber))
                    {
                        _CallerDb.TH_PhoneNumbers.DeleteOnSubmit(PhoneInfo);
                    }
                }
                _CallerDb.SubmitChanges();
            }
            catch (ChangeConflictException ex)
            {
                SendErrorMsg(ex, MethodInfo.GetCurrentMethod().Name);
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
    }
}
