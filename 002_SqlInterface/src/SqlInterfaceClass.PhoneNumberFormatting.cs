using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace SqlInterface
{
    /// <summary>
    /// Filter id a caller without FilterID is compared as in the number lookups (same as GetValueOrDefault(0) elsewhere).
    /// </summary>
    public static class FilterController
    {
        public const int UseInputNumberFilterID = 0;
    }

    public partial class SqlInterfaceClass : IDisposable
    {
        public const int INVALID_CALLER_ID = -1;
        public const int INVALID_CALLER_ID_ANONYMOUS = unchecked((int)0xA0000000);

        #region Phone Numbers

        public string EliminateSpacesInPhoneNumber(ref string Number)
        {
            if (Number != null)
            {
                Number = Number.Replace(" ", "");
            }
            return Number;
        }

        /// <summary>
        /// True for "webrtc.&lt;uuid&gt;" (prefix in any case), with the uuid in WebRtcId.
        /// </summary>
        public bool IsWebRtcNumber(string Number, out Guid WebRtcId)
        {
            WebRtcId = Guid.Empty;
            return (Number != null) && Number.StartsWith("webrtc.", StringComparison.OrdinalIgnoreCase) && Guid.TryParse(Number.Substring(7), out WebRtcId);
        }

        /// <summary>
        /// A phone type is an audio codec type when its ConnectionType is 3 or more (as for calls in WriteCallHistory).
        /// Connection types are cached in _dicPhoneType.
        /// </summary>
        public bool IsAudioCodecPhoneType(int nPhoneTypeId)
        {
            int nConnectionType = 0;
            try
            {
                if (_dicPhoneType.TryGetValue(nPhoneTypeId, out nConnectionType) == false)
                {
                    if ((_CallerDb == null) && (CreateDataContext() == false))
                    {
                        return false;
                    }

                    TH_PhoneType PhoneType = _CallerDb.TH_PhoneTypes.Where(Type => Type.PhoneTypeID == nPhoneTypeId).FirstOrDefault();
                    if (PhoneType == null)
                    {
                        return false;
                    }
                    nConnectionType = PhoneType.ConnectionType.GetValueOrDefault(0);
                    _dicPhoneType[nPhoneTypeId] = nConnectionType;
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
            return nConnectionType >= 3;
        }

        /// <summary>
        /// Brings a phone number into the form stored in TH_PhoneNumber.PhoneNumber: "+&lt;country&gt;&lt;number&gt;"
        /// for national ("0..."), international ("+..." or "00...") and, with bAddLocalAreaCode, local numbers;
        /// internal numbers (up to the internal number length of the line) stay as they are or, with
        /// bExpandInternalNumber, get the PBX number in front; the display form of FormatPhoneNumber, an internal number
        /// after the in-house call label, is taken back as that number. Returns false, with the number unchanged, for a
        /// negative or audio codec phone type and for anything that is not a phone number.
        /// </summary>
        public bool NormalizePhoneNumber(string Number, int nPhoneType, int nLineInterface, bool bExpandInternalNumber, bool bAddLocalAreaCode, out string NormalizedNumber)
        {
            NormalizedNumber = Number;
            if ((Number != null) && !String.IsNullOrEmpty(_sInHouseCallLabel) && Number.StartsWith(_sInHouseCallLabel + " "))
            {
                Number = Number.Substring(_sInHouseCallLabel.Length + 1);
            }
            if ((Number == null) || (nPhoneType < 0) || (IsDigitsOnlyNumber(Number) == false) || IsAudioCodecPhoneType(nPhoneType))
            {
                return false;
            }

            bool bInternational = Number.TrimStart().StartsWith("+");
            string sCountryCode = DigitsOnly(_sHomeCountryCode ?? "");
            string sAreaCode = DigitsOnly(_sAreaCodeLocalTown ?? "").TrimStart('0');
            // "+49 (0)30 ..." drops the national prefix in parentheses
            string sDigits = DigitsOnly(bInternational ? Number.Replace("(0)", "") : Number);

            if (bInternational)
            {
                sDigits = "00" + sDigits;
            }
            else if (sDigits.StartsWith("0") == false)
            {
                if (sDigits.Length <= GetInternalNumberLength(nLineInterface))
                {
                    string sPbxNumber;
                    if (bExpandInternalNumber && GetPbxNumber(nLineInterface, out sPbxNumber) &&
                        NormalizePhoneNumber(sPbxNumber, 1, nLineInterface, false, bAddLocalAreaCode, out sPbxNumber))
                    {
                        sDigits = sPbxNumber + sDigits;
                    }
                    NormalizedNumber = sDigits;
                    return true;
                }
                if (bAddLocalAreaCode && (sAreaCode.Length > 0))
                {
                    sDigits = "0" + sAreaCode + sDigits;
                }
            }

            if (sDigits.StartsWith("00"))
            {
                NormalizedNumber = "+" + sDigits.Substring(2);
            }
            else if (sDigits.StartsWith("0") && (sCountryCode.Length > 0))
            {
                NormalizedNumber = "+" + sCountryCode + sDigits.Substring(1);
            }
            else
            {
                NormalizedNumber = sDigits;
            }
            return true;
        }

        /// <summary>
        /// True when the number is an internal number of the line: short enough itself or, with bRemovePbxNumber,
        /// the PBX number of the line followed by up to the internal number length of digits.
        /// </summary>
        public bool ExtractInternalPhoneNumber(string Number, int nLineInterface, bool bRemovePbxNumber, out string InternalNumber)
        {
            InternalNumber = "";
            int nInternalNumberLength = GetInternalNumberLength(nLineInterface);
            string sNormalizedNumber, sPbxNumber;

            if ((nInternalNumberLength <= 0) || (NormalizePhoneNumber(Number, 1, nLineInterface, false, true, out sNormalizedNumber) == false))
            {
                return false;
            }

            if ((sNormalizedNumber.StartsWith("+") == false) && (sNormalizedNumber.Length <= nInternalNumberLength))
            {
                InternalNumber = sNormalizedNumber;
            }
            else if (bRemovePbxNumber && GetPbxNumber(nLineInterface, out sPbxNumber) &&
                     NormalizePhoneNumber(sPbxNumber, 1, nLineInterface, false, true, out sPbxNumber) &&
                     sNormalizedNumber.StartsWith(sPbxNumber) && (sNormalizedNumber.Length <= sPbxNumber.Length + nInternalNumberLength))
            {
                InternalNumber = sNormalizedNumber.Substring(sPbxNumber.Length);
            }
            return InternalNumber.Length > 0;
        }

        /// <summary>
        /// NormalizedNumber gets the stored form (see NormalizePhoneNumber, local numbers with the local area code),
        /// FormattedNumber the display form: internal numbers after the in-house call label, home country numbers
        /// nationally ("030 1234567" with the local area code split off), others international. With number
        /// formatting disabled the display form is the normalized one. Returns false with both forms unchanged
        /// when the number cannot be normalized.
        /// </summary>
        public bool FormatPhoneNumber(string Number, int nPhoneType, int nLineInterface, bool bExpandInternalNumber, out string NormalizedNumber, out string FormattedNumber)
        {
            FormattedNumber = Number;
            if (NormalizePhoneNumber(Number, nPhoneType, nLineInterface, bExpandInternalNumber, true, out NormalizedNumber) == false)
            {
                return false;
            }

            string sCountryCode = "+" + DigitsOnly(_sHomeCountryCode ?? "");
            string sAreaCode = DigitsOnly(_sAreaCodeLocalTown ?? "").TrimStart('0');
            string sInternalNumber;

            if (_bDisableNumberFormatting)
            {
                FormattedNumber = NormalizedNumber;
            }
            else if (ExtractInternalPhoneNumber(NormalizedNumber, nLineInterface, true, out sInternalNumber))
            {
                FormattedNumber = String.IsNullOrEmpty(_sInHouseCallLabel) ? sInternalNumber : _sInHouseCallLabel + " " + sInternalNumber;
            }
            else if ((sCountryCode.Length > 1) && NormalizedNumber.StartsWith(sCountryCode))
            {
                string sNationalNumber = NormalizedNumber.Substring(sCountryCode.Length);
                if ((sAreaCode.Length > 0) && (sNationalNumber.Length > sAreaCode.Length) && sNationalNumber.StartsWith(sAreaCode))
                {
                    FormattedNumber = "0" + sAreaCode + " " + sNationalNumber.Substring(sAreaCode.Length);
                }
                else
                {
                    FormattedNumber = "0" + sNationalNumber;
                }
            }
            else
            {
                FormattedNumber = NormalizedNumber;
            }
            return true;
        }

        /// <summary>
        /// Cities whose name starts with CityName, sorted by name; returns their count. TH_City has no country
        /// column, so CountryCodeId cannot narrow the search.
        /// </summary>
        public int GetCitiesFromName(string CityName, long CountryCodeId, ref List<string> CityNames, ref List<int> CityIds)
        {
            try
            {
                CityNames.Clear();
                CityIds.Clear();
                if (_CallerDb == null)
                {
                    CreateDataContext();
                }

                foreach (TH_City City in _CallerDb.TH_Cities.Where(City => City.City.StartsWith(CityName)).OrderBy(City => City.City))
                {
                    CityNames.Add(City.City);
                    CityIds.Add(City.CityID);
                }
                return CityNames.Count;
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

        #endregion Phone Numbers
    }
}
