/*
 * Runs lookups against the caller database through the shared data context `_CallerDb`, plus a
 * table-size report built from SQL Server catalog views. The number lookups match a phone-number
 * string in up to three forms: as given, normalized, and as an internal number. A form is only
 * compared when its helper call succeeded. Depending on the method, the match can also be
 * restricted to callers of one filter ID, falling back to `_nContentFilterId` when the given ID is
 * negative. Every method makes sure a data context exists before querying. Exceptions are caught
 * and passed to `SendErrorMsg` instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.Linq;


namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {
        #region Connection Information

        #region GetTableSizes

        /// <summary>
        /// Appends a header line plus one tab-separated line per table to `tableSizes` and returns
        /// the total line count. The list is not cleared, so lines it already held are counted too;
        /// for example, three tables added to an empty list return 4. After a caught exception, the
        /// count of lines written so far is still returned.
        /// </summary>
        public int GetTableSizes(ref List<string> tableSizes)
        {
            // A null list is replaced so the caller always gets a list back through the `ref`
            // parameter.
            if (tableSizes == null)
            {
                tableSizes = new List<string>();
            }
            try
            {
                // A new context is only created when none exists, and the return value of
                // `CreateDataContext` is not checked here.
                if (_CallerDb == null)
                {
                    CreateDataContext();
                }

                string DatabaseName = _CallerDb.Connection.Database;

                #region SQL
                // Pages are summed per table over all its indexes, partitions and allocation
                // units. A SQL Server page is 8 KB, so `* 8` gives KB and `/ 1024.00` gives MB
                // rounded to two places; 1280 pages give 10240 KB and 10.00 MB. Shipped system
                // tables, names beginning with `dt`, and object IDs up to 255 are excluded, and
                // the largest tables come first.
                string sqlQuery = "SELECT \r\n" +
                    "    t.NAME AS TableName,\r\n" +
                    "    s.Name AS SchemaName,\r\n" +
                    "    p.rows,\r\n" +
                    "    SUM(a.total_pages) * 8 AS TotalSpaceKB, \r\n" +
                    "    CAST(ROUND(((SUM(a.total_pages) * 8) / 1024.00), 2) AS NUMERIC(36, 2)) AS TotalSpaceMB,\r\n" +
                    "    SUM(a.used_pages) * 8 AS UsedSpaceKB, \r\n" +
                    "    CAST(ROUND(((SUM(a.used_pages) * 8) / 1024.00), 2) AS NUMERIC(36, 2)) AS UsedSpaceMB, \r\n" +
                    "    (SUM(a.total_pages) - SUM(a.used_pages)) * 8 AS UnusedSpaceKB,\r\n" +
                    "    CAST(ROUND(((SUM(a.total_pages) - SUM(a.used_pages)) * 8) / 1024.00, 2) AS NUMERIC(36, 2)) AS UnusedSpaceMB\r\n" +
                    "FROM \r\n" +
                    "    sys.tables t\r\n" +
                    "INNER JOIN      \r\n" +
                    "    sys.indexes i ON t.OBJECT_ID = i.object_id\r\n" +
                    "INNER JOIN \r\n" +
                    "    sys.partitions p ON i.object_id = p.OBJECT_ID AND i.index_id = p.index_id\r\n" +
                    "INNER JOIN \r\n" +
                    "    sys.allocation_units a ON p.partition_id = a.container_id\r\n" +
                    "LEFT OUTER JOIN \r\n" +
                    "    sys.schemas s ON t.schema_id = s.schema_id\r\n" +
                    "WHERE \r\n" +
                    "    t.NAME NOT LIKE 'dt%' \r\n" +
                    "    AND t.is_ms_shipped = 0\r\n" +
                    "    AND i.OBJECT_ID > 255 \r\n" +
                    "GROUP BY \r\n" +
                    "    t.Name, s.Name, p.Rows\r\n" +
                    "ORDER BY \r\n" +
                    "    TotalSpaceMB DESC, t.Name";
                #endregion SQL

                // `ExecuteQuery` maps result columns onto `DbTableSizeInfo` properties by name,
                // and `ToList` runs the query once before the formatting loops.
                var result = _CallerDb.ExecuteQuery<DbTableSizeInfo>(sqlQuery).ToList();

                // Create header
                System.Reflection.PropertyInfo[] properties = new DbTableSizeInfo().GetType().GetProperties();
                // The header and every data line are built from the same `properties` array, so
                // the columns stay aligned. Each field is followed by a tab, so every line ends
                // with a tab and then a newline.
                string sLine = "";
                foreach (PropertyInfo prop in properties)
                {
                    sLine += prop.Name + "\t";
                }
                sLine += "\n";
                tableSizes.Add(sLine);

                foreach (DbTableSizeInfo item in result)
                {
                    sLine = "";
                    foreach (PropertyInfo prop in properties)
                    {
                        object valueObj = prop.GetValue(item, null);
                        // A null property value still writes a tab, which keeps later columns in
                        // their place.
                        if (valueObj != null)
                        {
                            sLine += valueObj.ToString() + "\t";
                        }
                        else
                        {
                          sLine += "\t";
                        }
                    }
                    sLine += "\n";
                    tableSizes.Add(sLine);
                }
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }

            return tableSizes.Count;
        }
        #endregion GetTableSizes

        #endregion Connection Information


        #region Get Caller

        #region GetCallerIdFromNumber

        /// <summary>
        /// Fills `Result` with the distinct, non-zero caller IDs whose stored phone number matches
        /// `Number` and returns how many there are. `Result` must be non-null; a null list throws
        /// on `Clear`, the exception is caught, and 0 is returned.
        /// </summary>
        public int GetCallerIdFromNumber(string Number, int nPhoneTypeID, int nLineInterface, int nFilterId, ref List<int> Result)
        {
            try
            {
                Guid searchedGuid;

                // Clearing first means `Result` holds only this lookup's IDs. After a caught
                // exception it may still hold entries while the method returns 0.
                Result.Clear();
                // A failed context creation returns 0 before any query runs.
                if (CreateDataContext() == false)
                {
                    return 0;
                }

                // A number that `IsWebRtcNumber` accepts is resolved straight from the `TH_WebRTC`
                // row with the parsed Guid. This path skips normalization and the filter entirely.
                // If no row has that Guid, `Result` stays empty and 0 is returned.
                if (IsWebRtcNumber(Number, out searchedGuid))
                {
                    TH_WebRTC webRtcObj = _CallerDb.TH_WebRTCs
                        .Where(webRtc => webRtc.Id.Equals(searchedGuid))
                        .FirstOrDefault();

                    // found a guid
                    if (webRtcObj != null)
                    {
                        // A null or zero `CallerID` still yields one entry,
                        // `INVALID_CALLER_ID_ANONYMOUS`, so a known WebRTC number never returns an
                        // empty result.
                        if (webRtcObj.CallerID.GetValueOrDefault(0) == 0)
                        {
                            Result.Add(INVALID_CALLER_ID_ANONYMOUS);
                        }
                        else
                        {
                            Result.Add(webRtcObj.CallerID.Value);
                        }
                    }
                }
                else
                {
                    string NormedNumber;
                    // `Number` is passed by `ref`, so every comparison below uses whatever form
                    // this call leaves in it.
                    string InternalPhoneNumber = EliminateSpacesInPhoneNumber(ref Number);

                    // A negative filter ID means use this instance's `_nContentFilterId`.
                    if (nFilterId < 0)
                    {
                        nFilterId = _nContentFilterId;
                    }

                    IEnumerable<TH_PhoneNumber> TH_PhoneNumberList;
                    // The internal form is only compared when both this call and the normalization
                    // succeed. If extraction succeeds but normalization fails, only the raw
                    // `Number` is matched.
                    bool bExtractResult = ExtractInternalPhoneNumber(Number, nLineInterface, true, out InternalPhoneNumber);
                    bool bNormResult = NormalizePhoneNumber(Number, nPhoneTypeID, nLineInterface, true, true, out NormedNumber);
                    int nCallerId;

                    // A positive filter ID joins each phone number to its caller and keeps only
                    // callers whose `FilterID` equals it. A null `FilterID` counts as
                    // `FilterController.UseInputNumberFilterID`, and a null `CallerID` joins on
                    // `INVALID_CALLER_ID`. With a filter ID of 0, the unfiltered branches below
                    // are used.
                    if (nFilterId > 0)
                    {
                        if ((bExtractResult == true) && (bNormResult == true))
                        {
                            TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers
                                .Join(_CallerDb.TH_Callers,
                                    PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(INVALID_CALLER_ID),
                                    Caller => Caller.CallerID,
                                    (PhoneNumber, Caller) => new { PhoneNumber, Caller })
                                .Where(h => ((h.Caller.FilterID.GetValueOrDefault(FilterController.UseInputNumberFilterID) == nFilterId)) &&
                                    ((h.PhoneNumber.PhoneNumber.Equals(Number)) || (h.PhoneNumber.PhoneNumber.Equals(NormedNumber)) ||
                                      (h.PhoneNumber.PhoneNumber.Equals(InternalPhoneNumber))))
                                .Select(h => h.PhoneNumber);
                        }
                        else if (bNormResult == true)
                        {
                            TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers
                                .Join(_CallerDb.TH_Callers,
                                      PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(INVALID_CALLER_ID),
                                      Caller => Caller.CallerID,
                                      (PhoneNumber, Caller) => new { PhoneNumber, Caller })
                                .Where(h => ((h.Caller.FilterID.GetValueOrDefault(FilterController.UseInputNumberFilterID) == nFilterId)) &&
                                            ((h.PhoneNumber.PhoneNumber.Equals(Number)) || (h.PhoneNumber.PhoneNumber.Equals(NormedNumber))))
                                .Select(h => h.PhoneNumber);
                        }
                        else
                        {
                            TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers
                                .Join(_CallerDb.TH_Callers,
                                    PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(INVALID_CALLER_ID),
                                    Caller => Caller.CallerID,
                                    (PhoneNumber, Caller) => new { PhoneNumber, Caller })
                                .Where(h => ((h.Caller.FilterID.GetValueOrDefault(FilterController.UseInputNumberFilterID) == nFilterId)) &&
                                            ((h.PhoneNumber.PhoneNumber.Equals(Number))))
                                .Select(h => h.PhoneNumber);
                        }
                    }
                    else if ((bExtractResult == true) && (bNormResult == true))
                    {
                        // Without a filter, any phone-number row matching one of the accepted
                        // forms counts, whatever caller it belongs to.
                        TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.PhoneNumber.Equals(Number) ||
                            PhoneNumber.PhoneNumber.Equals(NormedNumber) || PhoneNumber.PhoneNumber.Equals((InternalPhoneNumber)));
                    }
                    else if (bNormResult == true)
                    {
                        TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.PhoneNumber.Equals(Number) || PhoneNumber.PhoneNumber.Equals(NormedNumber));
                    }
                    else
                    {
                        TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.PhoneNumber.Equals(Number));
                    }
                    // The queries above are deferred and only run when enumerated here. Rows with
                    // a null or zero `CallerID` are skipped, and `Contains` drops repeats. For
                    // example, two rows for caller 7 and one row with a null caller give `Result`
                    // = {7} and return 1.
                    nCallerId = 0;
                    foreach (TH_PhoneNumber PhoneNumberObj in TH_PhoneNumberList)
                    {
                        nCallerId = PhoneNumberObj.CallerID.GetValueOrDefault(0);
                        if (nCallerId != 0)
                        {
                            if (Result.Contains(nCallerId) == false)
                            {
                                Result.Add(nCallerId);
                            }
                        }
                    }
                }
                return Result.Count;
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            return 0;
        }

        #endregion GetCallerIdFromNumber

        #region GetCallerIdFromPhoneNumberId
        /// <summary>
        /// Returns true with the first non-zero `CallerID` among the rows having this
        /// `PhoneNumberID`. Whenever it returns false, `CallerId` is 0, because a non-zero value
        /// returns immediately.
        /// </summary>
        public bool GetCallerIdFromPhoneNumberId(int PhoneNumberId, out int CallerId)
        {
            CallerId = 0;
            try
            {
                if (CreateDataContext() == false)
                {
                    return false;
                }

                var result = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.PhoneNumberID == PhoneNumberId);
                foreach (TH_PhoneNumber PhoneNumberObj in result)
                {
                    CallerId = PhoneNumberObj.CallerID.GetValueOrDefault(0);
                    if (CallerId != 0)
                    {
                        return true;
                    }
                }
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            return false;
        }
        #endregion GetCallerIdFromPhoneNumberId

        #endregion Get Caller


        #region GetPhonenumberId

        #region GetPhonenumberIdFromNumber

        /// <summary>
        /// Uses the same matching as `GetCallerIdFromNumber`, but collects `PhoneNumberID` values
        /// and has no WebRTC branch. Here the filter applies only when `_bUseContentFilter` is set;
        /// otherwise `nFilterId` has no effect. As with the other method, `Result` must be
        /// non-null.
        /// </summary>
        public int GetPhoneNumberIdFromNumber(string Number, int nPhoneTypeID, int nLineInterface, int nFilterId, ref List<int> Result)
        {
            try
            {
                string NormedNumber;

                Result.Clear();
                // The return value of `CreateDataContext` is not checked, so the lookup goes ahead
                // either way.
                CreateDataContext();
                string InternalPhoneNumber = EliminateSpacesInPhoneNumber(ref Number);

                if (nFilterId < 0)
                {
                    nFilterId = _nContentFilterId;
                }

                IEnumerable<TH_PhoneNumber> TH_PhoneNumberList;
                bool bExtractResult = ExtractInternalPhoneNumber(Number, nLineInterface, true, out InternalPhoneNumber);
                bool bNormResult = NormalizePhoneNumber(Number, nPhoneTypeID, nLineInterface, true, true, out NormedNumber);

                if (_bUseContentFilter)
                {
                    if ((bExtractResult == true) && (bNormResult == true))
                    {
                        TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers
                            .Join(_CallerDb.TH_Callers,
                                PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(INVALID_CALLER_ID),
                                Caller => Caller.CallerID,
                                (PhoneNumber, Caller) => new { PhoneNumber, Caller })
                            .Where(h => ((h.Caller.FilterID.GetValueOrDefault(FilterController.UseInputNumberFilterID) == nFilterId)) &&
                                ((h.PhoneNumber.PhoneNumber.Equals(Number)) || (h.PhoneNumber.PhoneNumber.Equals(NormedNumber)) ||
                                  (h.PhoneNumber.PhoneNumber.Equals(InternalPhoneNumber))))
                            .Select(h => h.PhoneNumber);
                    }
                    else if (bNormResult == true)
                    {
                        TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers
                            .Join(_CallerDb.TH_Callers,
                                PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(INVALID_CALLER_ID),
                                Caller => Caller.CallerID,
                                (PhoneNumber, Caller) => new { PhoneNumber, Caller })
                            .Where(h => ((h.Caller.FilterID.GetValueOrDefault(FilterController.UseInputNumberFilterID) == nFilterId)) &&
                                        ((h.PhoneNumber.PhoneNumber.Equals(Number)) || (h.PhoneNumber.PhoneNumber.Equals(NormedNumber))))
                            .Select(h => h.PhoneNumber);
                    }
                    else
                    {
                        TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers
                            .Join(_CallerDb.TH_Callers,
                                PhoneNumber => PhoneNumber.CallerID.GetValueOrDefault(INVALID_CALLER_ID),
                                Caller => Caller.CallerID,
                                (PhoneNumber, Caller) => new { PhoneNumber, Caller })
                            .Where(h => ((h.Caller.FilterID.GetValueOrDefault(FilterController.UseInputNumberFilterID) == nFilterId)) &&
                                        ((h.PhoneNumber.PhoneNumber.Equals(Number))))
                            .Select(h => h.PhoneNumber);
                    }
                }
                else if ((bExtractResult == true) && (bNormResult == true))
                {
                    TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.PhoneNumber.Equals(Number) ||
                        PhoneNumber.PhoneNumber.Equals(NormedNumber) || PhoneNumber.PhoneNumber.Equals(InternalPhoneNumber));
                }
                else if (bNormResult == true)
                {
                    TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.PhoneNumber.Equals(Number) || PhoneNumber.PhoneNumber.Equals(NormedNumber));
                }
                else
                {
                    TH_PhoneNumberList = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber => PhoneNumber.PhoneNumber.Equals(Number));
                }

                // Every matching row adds its ID. There is no zero check and no de-duplication,
                // unlike the caller-ID version.
                foreach (TH_PhoneNumber PhoneNumberObj in TH_PhoneNumberList)
                {
                    Result.Add(PhoneNumberObj.PhoneNumberID);
                }
                return Result.Count;
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            return 0;
        }
        #endregion GetPhonenumberIdFromNumber
        #endregion GetPhonenumberId

        #region GetPhonenumberIdFromCallerId
        /// <summary>
        /// Returns the IDs of all phone-number rows assigned to `CallerId`, and `Result` is always
        /// a new list. Passing `bKeepDataContext` as false calls `CreateDataContext` even when a
        /// context exists. A null `CallerID` compares as 0, so `CallerId` 0 returns the rows that
        /// have no caller.
        /// </summary>
        public int GetPhoneNumberIdFromCallerId(int CallerId, out List<int> Result, bool bKeepDataContext)
        {
            Result = new List<int>();
            try
            {
                Result.Clear();

                if ((_CallerDb == null) || (bKeepDataContext == false))
                {
                    CreateDataContext();
                }

                var resultList = _CallerDb.TH_PhoneNumbers.Where(PhoneNumber =>
                    PhoneNumber.CallerID.GetValueOrDefault(0) == CallerId);
                foreach (TH_PhoneNumber PhoneObj in resultList)
                {
                    Result.Add(PhoneObj.PhoneNumberID);
                }
                return Result.Count;
            }
            catch (SqlException ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
            }
            return 0;
        }

        #endregion GetPhoneNumberIdFromCallerId

        #region GetCallerIdFromCallerId
        /// <summary>
        /// Returns true with the first caller row having this ID. The filter is checked only when
        /// `_bUseContentFilter` is set and `bNoFilterCheck` is false. In that check a null
        /// `FilterID` counts as 0, not as `UseInputNumberFilterID` as in the number joins. A
        /// negative `nFilterId` again falls back to `_nContentFilterId`.
        /// </summary>
        public bool GetCallerInfoFromCallerId(int CallerId, int nFilterId, bool bNoFilterCheck, out TH_Caller Result, bool bKeepDataContext)
        {
            try
            {
                if ((_CallerDb == null) || (bKeepDataContext == false))
                {
                    CreateDataContext();
                }

                if (nFilterId < 0)
                {
                    nFilterId = _nContentFilterId;
                }

                IEnumerable<TH_Caller> resultList = null;
                if ((_bUseContentFilter == true) && (bNoFilterCheck == false))
                {
                    resultList = _CallerDb.TH_Callers.Where(Caller =>
                         Caller.FilterID.GetValueOrDefault(0) == nFilterId &&
                         Caller.CallerID == CallerId);
                }
                else
                {
                    resultList = _CallerDb.TH_Callers.Where(Caller =>
                         Caller.CallerID == CallerId);
                }

                // Returns on the first row. When nothing matches or an exception was caught,
                // control falls through, `Result` is set to null and false is returned.
                foreach (TH_Caller CallerObj in resultList)
                {
                    Result = CallerObj;
                    return true;
                }
            }
            catch (SqlException ex)
            {
                // The error is tagged with a fixed string here instead of the reflected method
                // name used elsewhere.
                SendErrorMsg(ex, "GetCallerInfoFromCallerId|THCaller");
            }
            catch (Exception ex)
            {
                SendErrorMsg(ex, "GetCallerInfoFromCallerId|THCaller");
            }
            Result = null;
            return false;
        }


        #endregion GetCallerIdFromCallerId
    }
}
