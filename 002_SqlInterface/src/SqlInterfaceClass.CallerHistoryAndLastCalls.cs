using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Constants;
using HelperFunctions;

namespace SqlInterface
{
	public partial class SqlInterfaceClass : IDisposable
	{
		/// <summary>
		/// This function gets the caller info of a given SQL id
		/// </summary>
		/// <param name="CallerId">the SQL id of the caller</param>
		/// <param name="Result">if found, the info from the database</param>
		/// <param name="bKeepDataContext">if true, the datacontext won't be renewed</param>
		/// <returns>true if caller info was found</returns>
		public bool GetCallerInfoFromCallerId(int CallerId, out TH_History Result, bool bKeepDataContext)
		{
			try
			{
				// The data context is also created when none exists yet, even if the caller asked
				// to keep it.
				if (_CallerDb == null || bKeepDataContext == false)
				{
					CreateDataContext();
				}

				IEnumerable<TH_History> ie;
				if (_nCurrentShowProfileId > 0)
				{
					if (_bCareAboutStudioId == true && _nStudioId > 0)
					{
						// Rows without a show profile still count for the current show, but with a
						// studio filter active they must also belong to no studio (null or 0) or
						// to this studio. The studio id is cast to byte, so ids above 255 wrap.
						ie = from History in _CallerDb.TH_Histories where ((History.CallerID == CallerId) && ((History.ShowProfileID == _nCurrentShowProfileId) || ((History.ShowProfileID == null) && ((History.StudioID.GetValueOrDefault(0) == 0) || (History.StudioID == (byte)_nStudioId)))) && History.EntryDateTime.HasValue == true) orderby History.EntryDateTime descending select History;
					}
					else
					{
						ie = from History in _CallerDb.TH_Histories where ((History.CallerID == CallerId) && ((History.ShowProfileID == _nCurrentShowProfileId) || (History.ShowProfileID == null)) && History.EntryDateTime.HasValue == true) orderby History.EntryDateTime descending select History;
					}
				}
				else if (_bCareAboutStudioId == true && _nStudioId > 0)
				{
					ie = from History in _CallerDb.TH_Histories where ((History.CallerID == CallerId) && ((History.StudioID.GetValueOrDefault(0) == 0) || (History.StudioID == (byte)_nStudioId)) && History.EntryDateTime.HasValue == true) orderby History.EntryDateTime descending select History;
				}
				else
				{
					ie = from History in _CallerDb.TH_Histories where ((History.CallerID == CallerId) && History.EntryDateTime.HasValue == true) orderby History.EntryDateTime descending select History;
				}

				// Count() and First() each run a query against the database; the ordering puts the
				// newest EntryDateTime first.
				if (ie.Count() > 0)
				{
					TH_History Lca = ie.First();
					if (Lca != null)
					{
						Result = Lca;

						return true;
					}
				}
			}
			catch (SqlException ex)
			{
				// Errors are reported and swallowed; the method then falls through to the
				// not-found result.
				SendErrorMsg(ex, System.Reflection.MethodBase.GetCurrentMethod().Name + "|THHistory");
			}
			catch (Exception e)
			{
				SendErrorMsg(e, System.Reflection.MethodBase.GetCurrentMethod().Name + "|THHistory");
			}

			// On failure the out value is an empty TH_History, never null, so callers must check
			// the return value instead of testing Result for null.
			Result = new TH_History();
			return false;
		}

		/// <summary>
		/// This function gets the caller info of a given SQL id
		/// </summary>
		/// <param name="CallerId">the SQL id of the caller</param>
		/// <param name="Result">if found, the info from the database</param>
		/// <param name="bReturnFormattedPhoneNumbers">true if the phone number of a phone call should be returned formatted, false if it should be returned normalized</param>
		/// <param name="bKeepDataContext">if true, the datacontext won't be renewed</param>
		/// <param name="bNoWebRtcCalls">if true, WebRTC calls will be ignored when looking for ended calls</param>
		/// <returns>true if caller info was found</returns>
		public bool GetCallerInfoFromCallerId(int CallerId, out TH_CallHistory Result, bool bReturnFormattedPhoneNumbers, bool bKeepDataContext, bool bNoWebRtcCalls)
		{
			try
			{
				if (_CallerDb == null || bKeepDataContext == false)
				{
					CreateDataContext();
				}

				// look for the last call
				IEnumerable<TH_CallHistory> ie;
				if (bNoWebRtcCalls == true)
				{
					// Rows with ConnectionType 65 are excluded only from the ended-call search;
					// the CallStart fallback below still includes them.
					ie = from CallHistory in _CallerDb.TH_CallHistories where ((CallHistory.CallerID == CallerId) && (CallHistory.ConnectionType != 65) && CallHistory.CallEnd.HasValue == true) orderby CallHistory.CallEnd descending select CallHistory;
				}
				else
				{
					ie = from CallHistory in _CallerDb.TH_CallHistories where ((CallHistory.CallerID == CallerId) && CallHistory.CallEnd.HasValue == true) orderby CallHistory.CallEnd descending select CallHistory;
				}

				// Ended calls are preferred; only if none exist does the latest started call stand
				// in, so an unfinished call never hides a properly ended one.
				TH_CallHistory Chc = ie.FirstOrDefault();
				if (Chc == null)
				{
					ie = from CallHistory in _CallerDb.TH_CallHistories where ((CallHistory.CallerID == CallerId) && CallHistory.CallStart.HasValue == true) orderby CallHistory.CallStart descending select CallHistory;
					Chc = ie.FirstOrDefault();
				}

				if (Chc != null)
				{
					// a copy: the number formatted below is not written back by the data context
					Result = new TH_CallHistory();
					Chc.CopyProperties(Result);

					// if a phone call, format the number, otherwise leave it as it is
					if ((Result.ConnectionType == null && Result.LineBit < 0x00010000) || Result.ConnectionType < 3)
					{
						if (bReturnFormattedPhoneNumbers == true)
						{
							FormatPhoneNumber(Result.PhoneNumber, 1, _nCurrentLineInterface, false, out string _, out string sFormattedNumber);
							Result.PhoneNumber = sFormattedNumber;
						}
						else
						{
							NormalizePhoneNumber(Result.PhoneNumber, 1, _nCurrentLineInterface, false, false, out string sNormalizedNumber);
							Result.PhoneNumber = sNormalizedNumber;
						}
					}

					return true;
				}
			}
			catch (SqlException ex)
			{
				SendErrorMsg(ex, System.Reflection.MethodBase.GetCurrentMethod().Name + "|THCallHistory");
			}
			catch (Exception e)
			{
				SendErrorMsg(e, System.Reflection.MethodBase.GetCurrentMethod().Name + "|THCallHistory");
			}

			// Unlike the TH_History overload, Result is null when nothing is found or an error
			// occurred.
			Result = null;
			return false;
		}

		/// <summary>
		/// This function gets the last time a caller was active (last call or last appearance at the show) given a SQL Caller Id.
		/// </summary>
		/// <param name="CallerId">the SQL id of the caller</param>
		/// <param name="Type">0 = last call; 1 = last appearance at the show; 2 = last time line to end call state</param>
		/// <param name="Parameter">if Type == 0: Mask for call states. If Type == 2: Bit string of the line to end call state in the low byte and the call state in the high byte.</param>
		/// <param name="Result">if found, the timestamp from the database</param>
		/// <returns>true if the timestamp was found</returns>
		public bool GetLastCallerInfoFromCallerId(int CallerId, int Type, int Parameter, out DateTime? Result)
		{
			Result = null;

			// Any Type other than 0, 1 or 2 returns false with Result null and never touches the
			// database.
			if (Type == 0 || Type == 2)
			{
				try
				{
					// This method never renews an existing data context, so it sees whatever that
					// context has already tracked.
					if (_CallerDb == null)
					{
						CreateDataContext();
					}

					IEnumerable<TH_CallHistory> CallHistoryEnum;

					// Type 0 uses the low byte as both mask and expected value, so a row matches
					// when all mask bits are set. Type 2 compares the masked low byte with the
					// high byte, e.g. Parameter 0x0402 keeps rows whose CallState & 0x02 equals
					// 0x04, which can never match because 0x04 is outside the mask.
					byte byCallStateMask = (byte)Parameter;			// ignore the higher bits
					byte byCallStateResult = byCallStateMask;
					if (Type == 2)
					{
						byCallStateResult = (byte)(Parameter >> 8);	// ignore the higher bits
					}

					// first look only for = CallEnd.HasValue (means the call has properly ended)
					CallHistoryEnum = from CallHistory in _CallerDb.TH_CallHistories where ((CallHistory.CallerID == CallerId) && CallHistory.CallEnd.HasValue && ((CallHistory.CallState & byCallStateMask) == byCallStateResult)) orderby CallHistory.CallEnd descending select CallHistory;

					TH_CallHistory LastCall = CallHistoryEnum.FirstOrDefault();
					if (LastCall == null)
					{
						// if not found look for CallStart.HasValue (last call didn't properly end, e.g. VSS closed by Windows ending the process).
						CallHistoryEnum = from CallHistory2 in _CallerDb.TH_CallHistories where ((CallHistory2.CallerID == CallerId) && CallHistory2.CallStart.HasValue && ((CallHistory2.CallState & byCallStateMask) == byCallStateResult)) orderby CallHistory2.CallStart descending select CallHistory2;

						LastCall = CallHistoryEnum.FirstOrDefault();
					}

					if (LastCall != null)
					{
						// A row from the first query always has CallEnd; only a row from the
						// fallback query reaches CallStart.
						if (LastCall.CallEnd.HasValue)
						{
							Result = LastCall.CallEnd;
						}
						else if (LastCall.CallStart.HasValue)
						{
							Result = LastCall.CallStart;
						}

						return Result.HasValue;
					}
				}
				catch (SqlException ex)
				{
					SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
				}
				catch (Exception e)
				{
					SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
				}
			}
			else if (Type == 1)
			{
				try
				{
					if (_CallerDb == null)
					{
						CreateDataContext();
					}

					// Only entries with a non-empty Prize count as an appearance at the show;
					// entries without a prize are skipped.
					TH_History Lsa = (from History in _CallerDb.TH_Histories where ((History.CallerID == CallerId) && History.EntryDateTime.HasValue == true && History.Prize != null && History.Prize.Length > 0) orderby History.EntryDateTime descending select History).FirstOrDefault();
					if (Lsa != null)
					{
						Result = Lsa.EntryDateTime;

						return Result.HasValue;
					}
				}
				catch (SqlException ex)
				{
					SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
				}
				catch (Exception e)
				{
					SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
				}
			}

			return false;
		}

		/// <summary>
		/// This function gets the last time a caller was active (last call) given the number of the caller.
		/// </summary>
		/// <param name="Number">the number of the caller</param>
		/// <param name="Type">0 = last call; 2 = last time line to end call state. 1 = not implemented for this function.</param>
		/// <param name="Parameter">if Type == 0: Mask for call states. If Type == 2: Bit string of the line to end call state in the low byte and the call state in the high byte.</param>
		/// <param name="Result">if found, the timestamp from the database</param>
		/// <returns>true if the timestamp was found</returns>
		public bool GetLastCallerInfoFromNumber(string Number, int Type, int Parameter, out DateTime? Result)
		{
			Result = null;

			// Type 1 is not handled for numbers and falls through to return false.
			if (Type == 0 || Type == 2)
			{
				try
				{
					if (_CallerDb == null)
					{
						CreateDataContext();
					}

					IEnumerable<TH_CallHistory> CallHistoryEnum;

					byte byCallStateMask = (byte)Parameter;			// ignore the higher bits
					byte byCallStateResult = byCallStateMask;
					if (Type == 2)
					{
						byCallStateResult = (byte)(Parameter >> 8);	// ignore the higher bits
					}

					// the number as given, normalized (as WriteCallHistory stores it) or formatted
					FormatPhoneNumber(Number, 1, _nCurrentLineInterface, false, out string sNormedNumber, out string sFormatedNumber);

					// first look only for = CallEnd.HasValue (means the call has properly ended)
					CallHistoryEnum = from CallHistory in _CallerDb.TH_CallHistories where ((CallHistory.PhoneNumber == Number || CallHistory.PhoneNumber == sNormedNumber || CallHistory.PhoneNumber == sFormatedNumber) && CallHistory.CallEnd.HasValue && ((CallHistory.CallState & byCallStateMask) == byCallStateResult)) orderby CallHistory.CallEnd descending select CallHistory;

					TH_CallHistory LastCall = CallHistoryEnum.FirstOrDefault();
					if (LastCall == null)
					{
						// if not found look for CallStart.HasValue (last call didn't properly end, e.g. VSS closed by Windows ending the process).
						CallHistoryEnum = from CallHistory2 in _CallerDb.TH_CallHistories where ((CallHistory2.PhoneNumber == Number || CallHistory2.PhoneNumber == sNormedNumber || CallHistory2.PhoneNumber == sFormatedNumber) && CallHistory2.CallStart.HasValue && ((CallHistory2.CallState & byCallStateMask) == byCallStateResult)) orderby CallHistory2.CallStart descending select CallHistory2;

						LastCall = CallHistoryEnum.FirstOrDefault();
					}

					if (LastCall != null)
					{
						if (LastCall.CallEnd.HasValue)
						{
							Result = LastCall.CallEnd;
						}
						else if (LastCall.CallStart.HasValue)
						{
							Result = LastCall.CallStart;
						}

						return Result.HasValue;
					}
				}
				catch (SqlException ex)
				{
					SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
				}
				catch (Exception e)
				{
					SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
				}
			}

			return false;
		}

		/// <summary>
		/// This function gets the data privacy from the last call of a caller given the number.
		/// </summary>
		/// <param name="Number">the number of the caller</param>
		/// <param name="Result">if found, the state from the database or null if not yet given</param>
		/// <returns>true if the state was found</returns>
		public bool GetDataPrivacyFromLastCallsFromNumber(string Number, out bool? Result)
		{
			Result = null;

			try
			{
				if (_CallerDb == null)
				{
					CreateDataContext();
				}

				TH_CallHistory CallHistory;
				IEnumerable<TH_CallHistory> CallHistoryEnum;

				// When formatting succeeds, rows stored raw, normalized or formatted all match;
				// otherwise only an exact match on the given string counts.
				if (FormatPhoneNumber(Number, 1, _nCurrentLineInterface, false, out string sNormedNumber, out string sFormatedNumber) == true)
				{
					CallHistoryEnum = from CallHistory1 in _CallerDb.TH_CallHistories where ((CallHistory1.PhoneNumber == Number || CallHistory1.PhoneNumber == sNormedNumber || CallHistory1.PhoneNumber == sFormatedNumber) && CallHistory1.DataPrivacy.HasValue) orderby CallHistory1.CallStart descending select CallHistory1;
				}
				else
				{
					CallHistoryEnum = from CallHistory2 in _CallerDb.TH_CallHistories where ((CallHistory2.PhoneNumber == Number) && CallHistory2.DataPrivacy.HasValue) orderby CallHistory2.CallStart descending select CallHistory2;
				}

				CallHistory = CallHistoryEnum.FirstOrDefault();
				if (CallHistory != null)
				{
					// The query already requires DataPrivacy to have a value, so a found row
					// always returns true; null Result with true never happens.
					Result = CallHistory.DataPrivacy;

					return Result.HasValue;
				}
			}
			catch (SqlException ex)
			{
				SendErrorMsg(ex, MethodBase.GetCurrentMethod().Name);
			}
			catch (Exception e)
			{
				SendErrorMsg(e, MethodBase.GetCurrentMethod().Name);
			}

			return false;
		}
	}
}
