/*
 * Removes a caller and every row tied to its caller ID from a LINQ to SQL database, and looks up
 * or adds countries and cities. All methods share the `_CallerDb` data context: some rebuild it
 * through `CreateDataContext` unless it exists and `bKeepDataContext` is true, some build it only
 * when it is null, and `GetCountriesFromName` rebuilds it on every call. Caller deletion runs
 * table by table, each step with its own `SubmitChanges` and its own error handling, so a failed
 * step is reported through `SendErrorMsg` and the later steps still run. On a change conflict the
 * pending changes are resolved and submitted once more. Lookups report a miss or an error through
 * a fallback value (0, "", "<national>" or false) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {
        /// <summary>
        /// Deletes the caller's phone numbers, call history, history, flags, groups and call-outs,
        /// then resets preselected-line channels that pointed at the caller's phone number IDs, and
        /// finally deletes the caller row. `bResult` is overwritten by each step that sets it, so
        /// the returned value is the one left by the last such step. A successful final delete of
        /// the caller rows returns true even when an earlier step logged an error and set false.
        /// </summary>
        public bool DeleteCallerInfo(int nCallerId, bool bKeepDataContext)
        {
            // Filled through the out parameter below and read only by the preselected-line step,
            // which runs only when the returned count is above zero.
            List<int> PhoneNumberIds;
            bool bResult = false;


            // A new context is built unless one already exists and the caller asked to keep it.
            if ((_CallerDb == null) || 
                (!bKeepDataContext)
                )
            {
                this.CreateDataContext();
            }

            // The phone number IDs are taken here, ahead of the phone-number deletion, and kept in
            // a local list that the preselected-line step reads near the end of the method.
            int nCount = this.GetPhoneNumberIdFromCallerId(nCallerId, out PhoneNumberIds, true);


            try
            {
                List<string> sPhoneNumbers = new List<string>();
                var PhoneNumberIdsArr = new List<int>();
                var CallerIdArr = new List<int>();

                // Fills three lists, but only the phone number strings are passed on. When the
                // count is zero there is nothing to delete, and the step counts as a success.
                if (GetCallerPhoneNumbersFromCallerId(nCallerId, ref sPhoneNumbers, ref PhoneNumberIdsArr, ref CallerIdArr,  false,true) > 0)
                {
                    bResult = DeletePhoneNumbersForCallerId(nCallerId, sPhoneNumbers);
                }
                else
                {
                    bResult = true;
                }

            }
            catch (System.Data.Linq.ChangeConflictException err)
            {
                SendErrorMsg(err, MethodBase.GetCurrentMethod().Name);
                // `KeepChanges` keeps the pending client-side deletes over the values just read
                // from the database, then a single retry is made. If the retry fails too, the step
                // is reported as false. The same recovery pattern is repeated for every step
                // below.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bResult = true;

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
                catch (Exception ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }

            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            #region delete call history

            try
            {
                // Each matching row is marked for deletion while the query is enumerated, and the
                // single `SubmitChanges` after the loop sends them all. With no matching rows, the
                // submit has nothing pending.
                foreach (TH_CallHistory Record in _CallerDb.TH_CallHistories.Where(Record => Record.CallerID == nCallerId))
                {
                    _CallerDb.TH_CallHistories.DeleteOnSubmit(Record);
                }
                _CallerDb.SubmitChanges();
            }
            catch (System.Data.Linq.ChangeConflictException err)
            {
                SendErrorMsg(err, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bResult = true;

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
                catch (Exception ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }

            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;

            }
            #endregion delete call history
            #region delete history
            try
            {
                foreach (TH_History Record in _CallerDb.TH_Histories.Where(Record => Record.CallerID == nCallerId))
                {
                    _CallerDb.TH_Histories.DeleteOnSubmit(Record);
                }
                _CallerDb.SubmitChanges();
            }
            catch (System.Data.Linq.ChangeConflictException err)
            {
                // This step tags its messages with fixed strings instead of the method name. "|1"
                // marks the first submit or a direct failure, and "|2" marks a failure of the
                // retry after a conflict.
                SendErrorMsg(err, "DeleteCallerInfo|1");
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bResult = true;

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    SendErrorMsg(ex, "DeleteCallerInfo|2");
                    bResult = false;
                }
                catch (Exception ex)
                {
                    SendErrorMsg(ex, "DeleteCallerInfo|2");
                    bResult = false;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, "DeleteCallerInfo|1");
                bResult = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "DeleteCallerInfo|1");
                bResult = false;
            }
            #endregion delete history
            #region  delete caller flags

            try
            {
                // Removes the caller's flag rows. Error handling matches the call-history step.
                foreach (TH_CallerFlag Record in _CallerDb.TH_CallerFlags.Where(Record => Record.CallerID == nCallerId))
                {
                    _CallerDb.TH_CallerFlags.DeleteOnSubmit(Record);
                }
                _CallerDb.SubmitChanges();
            }
            catch (System.Data.Linq.ChangeConflictException err)
            {
                SendErrorMsg(err, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bResult = true;

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
                catch (Exception ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }


            #endregion delete caller flags
            #region group

            try
            {
                // Removes the caller's group rows in the same way.
                foreach (TH_Group Record in _CallerDb.TH_Groups.Where(Record => Record.CallerID == nCallerId))
                {
                    _CallerDb.TH_Groups.DeleteOnSubmit(Record);
                }
                _CallerDb.SubmitChanges();
            }
            catch (System.Data.Linq.ChangeConflictException err)
            {
                SendErrorMsg(err, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bResult = true;

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
                catch (Exception ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }


            #endregion group
            try
            {
                // Removes the caller's call-out rows in the same way.
                foreach (TH_CallOut CallOut in _CallerDb.TH_CallOuts.Where(CallOut => CallOut.CallerID == nCallerId))
                {
                    _CallerDb.TH_CallOuts.DeleteOnSubmit(CallOut);
                }
                _CallerDb.SubmitChanges();
            }
            catch (System.Data.Linq.ChangeConflictException err)
            {
                SendErrorMsg(err, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bResult = true;

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
                catch (Exception ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            #region pre select lines
            // Skipped when no phone number IDs were found, since no channel can then match. Any
            // channel column that holds one of the caller's phone number IDs is set to the value
            // 1.
            if (nCount > 0)
            {
                // Each index selects one of the sixteen channel columns, from Channel1 to
                // Channel16. Every column runs inside its own try, so a failure on one column does
                // not stop the others. Adding a channel needs both a larger bound and a new case.
                for (int i = 0; i < 16; i++)
                {
                    try
                    {
                        switch (i)
                        {

                            case 0:
                                // The null test comes before the cast, because the nullable column
                                // cannot be cast to int when it is empty. LINQ to SQL turns
                                // `Contains` on the local list into an SQL IN clause. Example:
                                // with IDs {17, 42}, a row whose Channel1 is 42 is changed, and a
                                // row whose Channel1 is null or 5 is left alone.
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel1 != null) && (PhoneNumberIds.Contains((int)PList.Channel1)))))
                                {
                                    // Changing the tracked entity is enough; the `SubmitChanges`
                                    // after the loop writes the update.
                                    PList.Channel1 = 1;
                                }
                                _CallerDb.SubmitChanges();
                                break;
                            case 1:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel2 != null) && (PhoneNumberIds.Contains((int)PList.Channel2)))))
                                {
                                    PList.Channel2 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 2:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel3 != null) && (PhoneNumberIds.Contains((int)PList.Channel3)))))
                                {
                                    PList.Channel3 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 3:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel4 != null) && (PhoneNumberIds.Contains((int)PList.Channel4)))))
                                {
                                    PList.Channel4 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 4:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel5 != null) && (PhoneNumberIds.Contains((int)PList.Channel5)))))
                                {
                                    PList.Channel5 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 5:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel6 != null) && (PhoneNumberIds.Contains((int)PList.Channel6)))))
                                {
                                    PList.Channel6 = 1;
                                }
                                _CallerDb.SubmitChanges();
                                break;
                            case 6:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel7 != null) && (PhoneNumberIds.Contains((int)PList.Channel7)))))
                                {
                                    PList.Channel7 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 7:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel8 != null) && (PhoneNumberIds.Contains((int)PList.Channel8)))))
                                {
                                    PList.Channel8 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 8:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel9 != null) && (PhoneNumberIds.Contains((int)PList.Channel9)))))
                                {
                                    PList.Channel9 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 9:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel10 != null) && (PhoneNumberIds.Contains((int)PList.Channel10)))))
                                {
                                    PList.Channel10 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 10:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel11 != null) && (PhoneNumberIds.Contains((int)PList.Channel11)))))
                                {
                                    PList.Channel11 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 11:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel12 != null) && (PhoneNumberIds.Contains((int)PList.Channel12)))))
                                {
                                    PList.Channel12 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 12:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel13 != null) && (PhoneNumberIds.Contains((int)PList.Channel13)))))
                                {
                                    PList.Channel13 = 1;
                                }
                                _CallerDb.SubmitChanges();
                                break;
                            case 13:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel14 != null) && (PhoneNumberIds.Contains((int)PList.Channel14)))))
                                {
                                    PList.Channel14 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 14:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel15 != null) && (PhoneNumberIds.Contains((int)PList.Channel15)))))
                                {
                                    PList.Channel15 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                            case 15:
                                foreach (TH_PreselectedLine PList in _CallerDb.TH_PreselectedLines.Where(PList => ((PList.Channel16 != null) && (PhoneNumberIds.Contains((int)PList.Channel16)))))
                                {
                                    PList.Channel16 = 1;
                                }
                                _CallerDb.SubmitChanges();

                                break;
                        }


                    }

                    catch (System.Data.Linq.ChangeConflictException err)
                    {
                        SendErrorMsg(err, MethodBase.GetCurrentMethod().Name);
                        // Same recovery as the other steps, but scoped to the current channel
                        // column. The loop then moves on to the next index whether or not the
                        // retry succeeded.
                        _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                        try
                        {
                            _CallerDb.SubmitChanges();
                            bResult = true;

                        }
                        catch (System.Data.SqlClient.SqlException ex)
                        {
                            SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                            bResult = false;
                        }
                        catch (Exception ex)
                        {
                            SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                            bResult = false;
                        }

                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                        bResult = false;
                    }
                    catch (Exception ex)
                    {
                        SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                        bResult = false;
                    }
                }

            }
            #endregion pre select lines
            // Runs last, after the rows in the other tables keyed by the same caller ID have been
            // handled.
            try
            {
                foreach (TH_Caller Caller in _CallerDb.TH_Callers.Where(Caller => Caller.CallerID == nCallerId))
                {
                    _CallerDb.TH_Callers.DeleteOnSubmit(Caller);
                }
                _CallerDb.SubmitChanges();
                // Success here sets the result to true regardless of what earlier steps recorded.
                bResult = true;
            }
            catch (System.Data.Linq.ChangeConflictException err)
            {
                SendErrorMsg(err, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bResult = true;

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
                catch (Exception ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            return (bResult);
        }



        /// <summary>
        /// Deletes the call-history rows for one call ID, not for a whole caller. Returns true when
        /// the submit succeeds, including when no row matched. Unlike `DeleteCallerInfo`, the
        /// context setup sits inside the try, so a failure there is caught and logged.
        /// </summary>
        public bool DeleteCallHistoryInfo(int nCallId, bool bKeepDataContext)
        {
            bool bResult = false;

            try
            {
                if ((_CallerDb == null) ||
                    (!bKeepDataContext))
                {
                    this.CreateDataContext();
                }

                foreach (TH_CallHistory Record in _CallerDb.TH_CallHistories.Where(Record => Record.CallID == nCallId))
                {
                    _CallerDb.TH_CallHistories.DeleteOnSubmit(Record);
                }
                _CallerDb.SubmitChanges();
                bResult = true;
            }
            catch (System.Data.Linq.ChangeConflictException err)
            {
                SendErrorMsg(err, MethodBase.GetCurrentMethod().Name);
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                try
                {
                    _CallerDb.SubmitChanges();
                    bResult = true;

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
                catch (Exception ex)
                {
                    SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                    bResult = false;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
                bResult = false;
            }
            return (bResult);
        }




        


        /// <summary>
        /// Keeps only the ASCII digits 0 to 9 and drops every other character. For example, "+1
        /// (23) 45-6" gives "123456", and an input with no digits gives an empty string. A null
        /// `Number` throws in the foreach.
        /// </summary>
        private static string DigitsOnly(string Number)
        {
            StringBuilder _Sb = new StringBuilder();

            foreach (char c in Number)
            {
                if ((c >= '0') && (c <= '9'))
                {
                    _Sb.Append(c);
                }
            }
            return _Sb.ToString();
        }
        /// <summary>
        /// Accepts a string only if every character is a digit or one of plus, space, minus, slash
        /// or parentheses, and at least three digits remain. For example, "1-2-3" gives true,
        /// "(12)" gives false with only two digits, and "12a3" gives false at the letter.
        /// </summary>
        private static bool IsDigitsOnlyNumber(string Number)
        {
            foreach (char c in Number)
            {
                if ((c < '0') || (c > '9'))
                {
                    if ("+ -/()".IndexOf(c) < 0)
                    {
                        return false;
                    }
                }
            }
            return (DigitsOnly(Number).Length >= 3);
        }
        /// <summary>
        /// Returns the `CountryCodeID` of the first matching country, or 0 when nothing matches or
        /// an error is logged. A new context is created only when none exists; this method has no
        /// keep flag.
        /// </summary>
        public long GetCountryCodeIdFromName(string NameOfCountry,bool bSearchShort)
        {
            try
            {
                if ((_CallerDb == null))
                {
                    this.CreateDataContext();
                }
                IEnumerable<TH_Country> Countries;
                if(bSearchShort)
                {
                    // The input is upper-cased before the exact comparison against `CountryShort`.
                    // A null name throws here, is caught, and ends in a return of 0.
                    NameOfCountry = NameOfCountry.ToUpper();
                    Countries = _CallerDb.TH_Countries.Where(Country => Country.CountryShort == NameOfCountry);
                }
                else
                {
                    // The full country name is compared ignoring case.
                    Countries = _CallerDb.TH_Countries.Where(Country => String.Compare(Country.Country, NameOfCountry, true) == 0);
                }


                // The query runs here, and only the first row is used when several match.
                var FoundCountry = Countries.FirstOrDefault();
                if (FoundCountry != null)
                {
                    return (FoundCountry.CountryCodeID);
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            return (0);
        }


        /// <summary>
        /// Returns the short code or the full name of the country with that ID. Returns
        /// "&lt;national&gt;" when no row is found or an error is logged. If the matching row holds
        /// null in the chosen column, null is returned instead.
        /// </summary>
        public string GetCountryNameFromCountryCodeId(long CountryCodeId,bool bSearchShort)
        {

            try
            {
                if ((_CallerDb == null))
                {
                    this.CreateDataContext();
                }
                TH_Country FoundCountry = _CallerDb.TH_Countries.Where(Country => Country.CountryCodeID == CountryCodeId).FirstOrDefault();
                if (FoundCountry != null)
                {
                    return (bSearchShort?FoundCountry.CountryShort:FoundCountry.Country);
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            return ("<national>");
        }
        /// <summary>
        /// Returns the `CountryCode` column of the country with that ID, or an empty string when
        /// none is found or an error is logged.
        /// </summary>
        public string GetCountryCodeFromCountryCodeId(long CountryCodeId)
        {

            try
            {
                if ((_CallerDb == null))
                {
                    this.CreateDataContext();
                }
                TH_Country FoundCountry = _CallerDb.TH_Countries.Where(Country => Country.CountryCodeID == CountryCodeId).FirstOrDefault();
                if (FoundCountry != null)
                {
                    return (FoundCountry.CountryCode);
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            return ("");
        }




        /// <summary>
        /// Get country name and code id, dependent on single countrycodeid or country name part of country code id.
        /// </summary>
        /// <param name="NameOfCountry">nameof of cuntry, can use * or ignore</param>
        /// <param name="nType">
        ///                     if 0 get country name from nameof parameter and put this in countryCodeID[0].
        ///                         this can be used to get the countryCodeId of a certain country
        ///                     if 1 get countryCodeID, countryname in country code field. first is countryCodeId,
        ///                         followed byu it's name.
        /// </param>
        public int GetCountriesFromName(string NameOfCountry, int nType, ref List<string> CountryNames, ref List<int> CountryCodeIds)
        {
            try
            {
                // Both lists are cleared first, so they hold only this call's results. They stay
                // index-aligned: entry n in `CountryNames` belongs to entry n in `CountryCodeIds`.
                CountryNames.Clear();
                CountryCodeIds.Clear();
                this.CreateDataContext();
                IEnumerable<TH_Country> Countries;
                // "*" selects every country. Any other value is treated as a prefix through
                // `StartsWith`. `nType` 2 and 3 filter and sort on `CountryShort`; every other
                // value uses the full country name.
                if (NameOfCountry == "*")
                {
                    if ((nType > 1) && (nType < 4))
                    {
                        Countries = _CallerDb.TH_Countries.OrderBy(Country => Country.CountryShort);
                    }
                    else
                    {
                        Countries = _CallerDb.TH_Countries.OrderBy(Country => Country.Country);
                    }
                }
                else if ((nType > 1) && (nType < 4))
                {
                    Countries =
                        _CallerDb.TH_Countries.Where(Country => Country.CountryShort.StartsWith(NameOfCountry))
                         .OrderBy(Country => Country.CountryShort);
                }
                else
                {
                    Countries = _CallerDb.TH_Countries.Where(Country => Country.Country.StartsWith(NameOfCountry))
                            .OrderBy(Country => Country.Country);

                }
                foreach (TH_Country Country in Countries)
                {
                    // Each type formats the name differently. For a row with Country "Name",
                    // CountryShort "XX" and CountryCode "12": type 2 adds "XX", type 3 adds "Name
                    // (XX)", type 1 adds "Name (12)", and type 0 or any other value adds "Name".
                    switch (nType)
                    {
                        case 2:
                            if (Country.CountryShort == "-")
                            {
                                // `continue` also skips the ID add below, which keeps both lists
                                // aligned when a row whose short code is "-" is dropped for types
                                // 2 and 3.
                                continue;
                            }
                            CountryNames.Add(Country.CountryShort);
                            break;
                        case 3:
                            if (Country.CountryShort == "-")
                            {
                                continue;
                            }
                            CountryNames.Add(Country.Country + " (" + Country.CountryShort + ")");

                            break;
                        case 0:
                        default:
                            CountryNames.Add(Country.Country);
                            break;
                        case 1:
                            CountryNames.Add(Country.Country + " (" + Country.CountryCode + ")");
                            break;
                    }
                    CountryCodeIds.Add(Country.CountryCodeID);
                }
                // Returns the number of entries added. After a logged error it returns 0, but
                // entries added before the failure stay in both lists.
                return (CountryNames.Count);

            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            return (0);
        }



        /// <summary>
        /// Finds the first city whose name matches ignoring case, sets `CityId` to its ID and
        /// returns true. The return inside the loop stops the enumeration after that first row.
        /// With no match, or after a logged error, `CityId` is 0 and the result is false.
        /// </summary>
        public bool GetCityIdFromCityName(string NameOfCity, out Int32 CityId, bool bKeepDataContext)
        {
            try
            {
                if ((_CallerDb == null) ||
                    (!bKeepDataContext))
                {
                    this.CreateDataContext();
                }
                foreach (TH_City City in _CallerDb.TH_Cities.Where(City => String.Compare(City.City, NameOfCity, true) == 0))
                {
                    CityId = City.CityID;
                    return (true);
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            CityId = 0;
            return (false);
        }
        public bool AddNewCityFromCityName(string NameOfCity,Int32? AreaCodeID, out Int32 CityId,bool bKeepDataContext)
        {
            // The out parameter is set up front so that every catch path can fall through to the
            // final return with a defined value.
            CityId = 0;

            try
            {
                if ((_CallerDb == null) ||
                    (!bKeepDataContext))
                {
                    this.CreateDataContext();
                }
                TH_City FoundCity = _CallerDb.TH_Cities.Where(City => String.Compare(City.City, NameOfCity, true) == 0).
                                                                                          FirstOrDefault();
                // When a city with this name already exists, nothing is inserted and `CityId`
                // stays 0, so the method returns false. `GetCityIdFromCityName` yields the
                // existing ID.
                if (FoundCity == null)
                {
                    FoundCity = new TH_City();
                    FoundCity.City = NameOfCity;
                    // `AreaCodeID` is set only when one is supplied; otherwise the new entity
                    // keeps its default.
                    if (AreaCodeID != null)
                    {
                        FoundCity.AreaCodeID = AreaCodeID;
                    }
                    _CallerDb.TH_Cities.InsertOnSubmit(FoundCity);
                    _CallerDb.SubmitChanges();
                    // The new ID is read back from the entity after the submit. The final check of
                    // `CityId > 0` turns this value into the return result.
                    CityId = FoundCity.CityID;
                }
            }
            catch (System.Data.Linq.ChangeConflictException err)
            {
                SendErrorMsg(err, MethodBase.GetCurrentMethod().Name);
                // Unlike the delete methods, `OverwriteCurrentValues` lets the database values
                // replace the pending ones. The name is then looked up again on the same context,
                // so `CityId` comes from whatever row the database now holds for that name, or is
                // 0.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.OverwriteCurrentValues);
                this.GetCityIdFromCityName(NameOfCity, out CityId, true);
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            // Success means a positive city ID was obtained, either from the insert or from the
            // lookup after a conflict.
            return (CityId > 0);
        }

    }
}
