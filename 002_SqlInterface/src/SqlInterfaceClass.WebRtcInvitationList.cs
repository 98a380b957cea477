/*
 * Reads WebRTC invitation and caller rows from the database and turns each one into a text line,
 * and one method serves several list views chosen by a content type code. The method builds a
 * WHERE clause from the device name, the studio index and an expiry filter. It then picks one SQL
 * text per content type and runs it through _CallerDb.ExecuteQuery, after which the rows are
 * mapped, searched, de-duplicated and sorted in memory. A final loop skips rows that lack the
 * field the view shows, formats the rest with the caller's column separator and appends them to
 * two output lists in step. _CallerDb is created on first use if it is still null, and errors go
 * to SendErrorMsg with a result of 0.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlInterface
{
    public partial class SqlInterfaceClass
    {
        /// <summary>
        /// Content type 1 lists names, 2 lists emails, 3 lists distinct labels, 4 gives the newest
        /// talkback label, and any other value gives full invitation records. nFilter picks the
        /// expiry rule, and textFilter is an optional case-insensitive substring search done in
        /// memory. webRtcInvitations and webRtcId are appended to in step, one id per string, so
        /// the new entries at the same position belong together. The return value is the total
        /// count of webRtcInvitations after the call, so entries already in the list when it was
        /// passed in are counted too; failures return 0.
        /// </summary>
        public int GetWebRtcInvitations(int nContentType, int nStudioIndex, DateTime? startDate, DateTime? stopDate, int nFilter, int nMaxItems, int ItemFormat, string textFilter, ref List<string> webRtcInvitations, ref List<int> webRtcId, char columnSeparator)
        {
            // Only webRtcInvitations is created when null; webRtcId is used as passed. Any
            // existing content of either list is kept and appended to.
            if (webRtcInvitations == null)
            {
                webRtcInvitations = new List<string>();
            }
            // Assigned only on the success path; both catch blocks return before it would be read.
            int nCount;
            try
            {
                // Every query below goes through _CallerDb, so the data context has to exist
                // before the first ExecuteQuery call.
                if (_CallerDb == null)
                    CreateDataContext();
                string query;
                // Captured once, so every row's expired flag in the full-record format is compared
                // against the same local moment. It is local time because the expiration values it
                // is compared with have been converted with ToLocalTime.
                DateTime now = DateTime.Now;

                // The {0} is not filled in here. It stays in the text through the later
                // string.Format, because format arguments are not themselves formatted, and
                // ExecuteQuery receives _deviceName, or an empty string when that is null, for it.
                // The studio index is an int, so its text is only digits and an optional minus
                // sign. The clause leaves one parenthesis open, which each filter case below
                // closes.
                string thArgument = " WHERE (([DeviceName] = {0}) AND ([StudioIndex] = " + nStudioIndex.ToString() + " ) ";
                // nFilter 1 keeps invitations that expired before now, and 2 keeps ones with no
                // expiration. 3, 0 or any other value keeps ones that have not expired yet or
                // never expire. Each case ends with a double closing parenthesis, so the whole
                // device, studio and expiry test sits in one group.
                switch (nFilter)
                {
                    case 1:
                        // The UTC cut-off is written into the SQL as a text literal, so the server
                        // has to parse this date format; its separators are fixed, whatever the culture.
                        thArgument += " AND ([ExpirationUtc] < '" + DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')) ";
                        break;
                    case 2:
                        thArgument += " AND ([ExpirationUtc] IS NULL)) ";
                        break;
                    case 3:
                        // Uses the same text-literal cut-off as case 1, but a row passes when it
                        // has no expiration or one later than now. Case 0 and the default below
                        // produce the identical clause.
                        thArgument += " AND ([ExpirationUtc] IS NULL OR [ExpirationUtc] > '" + DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')) ";
                        break;
                    case 0:
                    default:
                        thArgument += " AND ([ExpirationUtc] IS NULL OR [ExpirationUtc] > '" + DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')) ";
                        break;
                }
                // The Select, Where, Distinct and OrderBy chains below are deferred, so assigning
                // result does not run them. They run when the foreach loop enumerates result.
                IOrderedEnumerable<WebRtcExtItem> result = null;
                // Name view: the full outer join keeps callers without invitations and invitations
                // without a caller. The city comes from a left join, so callers with no city still
                // appear, with a null City.
                if (nContentType == 1)
                {
                    query = @"SELECT TH_WebRTC.[FullName]
    ,TH_WebRTC.[Email]    
    ,TH_Caller.[CallerID] 
    ,TH_Caller.FirstName
    ,TH_Caller.LastName
    ,TH_Caller.Email AS EMailCaller	
	,TH_City.City
  FROM TH_Caller
  FULL OUTER JOIN TH_WebRTC
  ON TH_WebRTC.CallerID = TH_Caller.CallerID
  LEFT JOIN TH_City
  ON TH_Caller.CityID = TH_City.CityID
{0}";
                    // Appended after the group has closed, so the final filter reads (device,
                    // studio and expiry match) OR DeviceName IS NULL.
                    thArgument += " OR ([DeviceName] is NULL) ";
                    // thArgument goes in as a value, so its {0} survives as placeholder text for
                    // ExecuteQuery.
                    query = string.Format(query, thArgument);

                    if (string.IsNullOrEmpty(textFilter))
                    {
                        // The display name falls back from the invitation's FullName to the
                        // caller's "FirstName LastName", or to LastName alone when FirstName is
                        // empty. For example, FullName null, FirstName "Ann" and LastName "Lee"
                        // give "Ann Lee", and FirstName "" gives "Lee". Email likewise falls back
                        // to the caller's address. Distinct relies on WebRtcExtItem's own
                        // equality, and the rows are sorted by the derived name.
                        result = _CallerDb.ExecuteQuery<WebRtcExtItem>(query, _deviceName ?? "")
                                        .Select(h => new WebRtcExtItem
                                        {
                                            ClusterID = h.ClusterID,
                                            Id = h.Id,
                                            CallerID = h.CallerID,
                                            Description = h.Description,
                                            Label = h.Label,
                                            VideoSupport = h.VideoSupport,
                                            StartUtc = h.StartUtc,
                                            ExpirationUtc = h.ExpirationUtc,
                                            CreatedLtc = h.CreatedLtc,
                                            DeviceName = h.DeviceName,
                                            StudioIndex = h.StudioIndex,
                                            FullName = string.IsNullOrEmpty(h.FullName) ? string.IsNullOrEmpty(h.FirstName) ? h.LastName : h.FirstName + " " + h.LastName : h.FullName,
                                            Email = string.IsNullOrEmpty(h.Email)? h.EMailCaller : h.Email,
											City = h.City
										}).Distinct().OrderBy(item => item.FullName);
                    }
                    else
                    {
                        // FirstName and LastName are copied here, unlike in the unfiltered branch,
                        // because the Where clause searches them as well as the derived name. A
                        // row matches when any of the three contains textFilter, ignoring case;
                        // empty fields never match.
                        result = _CallerDb.ExecuteQuery<WebRtcExtItem>(query, _deviceName ?? "")
                                        .Select(h => new WebRtcExtItem
                                        {
                                            ClusterID = h.ClusterID,
                                            Id = h.Id,
                                            CallerID = h.CallerID,
                                            Description = h.Description,
                                            Label = h.Label,
                                            VideoSupport = h.VideoSupport,
                                            StartUtc = h.StartUtc,
                                            ExpirationUtc = h.ExpirationUtc,
                                            CreatedLtc = h.CreatedLtc,
                                            DeviceName = h.DeviceName,
                                            StudioIndex = h.StudioIndex,
                                            FirstName = h.FirstName,
                                            LastName = h.LastName,
                                            FullName = string.IsNullOrEmpty(h.FullName) ? string.IsNullOrEmpty(h.FirstName) ? h.LastName : h.FirstName + " " + h.LastName : h.FullName,
                                            Email = string.IsNullOrEmpty(h.Email) ? h.EMailCaller : h.Email,
											City = h.City
										}).Where(item => (!string.IsNullOrEmpty(item.FullName) && (item.FullName.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        || (!string.IsNullOrEmpty(item.FirstName) && (item.FirstName.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        || (!string.IsNullOrEmpty(item.LastName) && (item.LastName.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))).Distinct().OrderBy(item => item.FullName);
                    }
                }
                else if (nContentType == 2)
                {
                    // Email view: the same join as the name view, but without the city table.
                    query = @"SELECT TH_WebRTC.[FullName]
    ,TH_WebRTC.[Email]    
    ,TH_Caller.[CallerID] 
    ,TH_Caller.FirstName
    ,TH_Caller.LastName
    ,TH_Caller.Email AS EMailCaller	
  FROM TH_Caller
  FULL OUTER JOIN TH_WebRTC
  ON TH_WebRTC.CallerID = TH_Caller.CallerID
{0}";
                    // Same OR on a null DeviceName as in the name view, placed outside the grouped
                    // device, studio and expiry test.
                    thArgument += " OR ([DeviceName] is NULL) ";
                    query = string.Format(query, thArgument);

                    if (string.IsNullOrEmpty(textFilter))
                    {
                        // Uses the same name and email fallbacks as the name view and sorts by the
                        // resulting email. Rows that have only a caller email therefore sort among
                        // those with an invitation email.
                        result = _CallerDb.ExecuteQuery<WebRtcExtItem>(query, _deviceName ?? "")
                                        .Select(h => new WebRtcExtItem
                                        {
                                            ClusterID = h.ClusterID,
                                            Id = h.Id,
                                            CallerID = h.CallerID,
                                            Description = h.Description,
                                            Label = h.Label,
                                            VideoSupport = h.VideoSupport,
                                            StartUtc = h.StartUtc,
                                            ExpirationUtc = h.ExpirationUtc,
                                            CreatedLtc = h.CreatedLtc,
                                            DeviceName = h.DeviceName,
                                            StudioIndex = h.StudioIndex,
                                            FullName = string.IsNullOrEmpty(h.FullName) ? string.IsNullOrEmpty(h.FirstName) ? h.LastName : h.FirstName + " " + h.LastName : h.FullName,
                                            Email = string.IsNullOrEmpty(h.Email) ? h.EMailCaller : h.Email,
											City = h.City
										}).Distinct().OrderBy(item => item.Email);
                    }
                    else
                    {
                        // EMailCaller is kept so the search can match either the resolved email or
                        // the caller's own address. A caller whose invitation carries a different
                        // Email can still be found by the caller address.
                        result = _CallerDb.ExecuteQuery<WebRtcExtItem>(query, _deviceName ?? "")
                                        .Select(h => new WebRtcExtItem
                                        {
                                            ClusterID = h.ClusterID,
                                            Id = h.Id,
                                            CallerID = h.CallerID,
                                            Description = h.Description,
                                            Label = h.Label,
                                            VideoSupport = h.VideoSupport,
                                            StartUtc = h.StartUtc,
                                            ExpirationUtc = h.ExpirationUtc,
                                            CreatedLtc = h.CreatedLtc,
                                            DeviceName = h.DeviceName,
                                            StudioIndex = h.StudioIndex,
                                            EMailCaller = h.EMailCaller,
                                            FullName = string.IsNullOrEmpty(h.FullName) ? string.IsNullOrEmpty(h.FirstName) ? h.LastName : h.FirstName + " " + h.LastName : h.FullName,
                                            Email = string.IsNullOrEmpty(h.Email) ? h.EMailCaller : h.Email,
											City = h.City
										}).Where(item => (!string.IsNullOrEmpty(item.Email) && (item.Email.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        || (!string.IsNullOrEmpty(item.EMailCaller) && (item.EMailCaller.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))).Distinct().OrderBy(item => item.Email);
                    }
                }
                else if (nContentType == 3)
                {
                    // Label view: it ignores the device, studio and expiry filters and asks the
                    // server for one row per distinct label. Only Label is selected, so the other
                    // mapped fields carry no database values.
                    query = @"SELECT Label FROM TH_WebRTC GROUP BY Label";
                    if (string.IsNullOrEmpty(textFilter))
                    {
                        // ExecuteQuery gets no argument because this SQL has no {0} placeholder.
                        // No Distinct step is needed, since GROUP BY already returns each label
                        // once.
                        result = _CallerDb.ExecuteQuery<WebRtcExtItem>(query)
                                        .Select(h => new WebRtcExtItem
                                        {
                                            ClusterID = h.ClusterID,
                                            Id = h.Id,
                                            CallerID = h.CallerID,
                                            Description = h.Description,
                                            Label = h.Label,
                                            VideoSupport = h.VideoSupport,
                                            StartUtc = h.StartUtc,
                                            ExpirationUtc = h.ExpirationUtc,
                                            CreatedLtc = h.CreatedLtc,
                                            DeviceName = h.DeviceName,
                                            StudioIndex = h.StudioIndex,
                                            FullName = string.IsNullOrEmpty(h.FullName) ? string.IsNullOrEmpty(h.FirstName) ? h.LastName : h.FirstName + " " + h.LastName : h.FullName,
                                            Email = string.IsNullOrEmpty(h.Email) ? h.EMailCaller : h.Email
                                        }).OrderBy(item => item.Label);
                    }
                    else
                    {
                        // Same label list, narrowed in memory to labels that contain textFilter,
                        // ignoring case.
                        result = _CallerDb.ExecuteQuery<WebRtcExtItem>(query)
                                        .Select(h => new WebRtcExtItem
                                        {
                                            ClusterID = h.ClusterID,
                                            Id = h.Id,
                                            CallerID = h.CallerID,
                                            Description = h.Description,
                                            Label = h.Label,
                                            VideoSupport = h.VideoSupport,
                                            StartUtc = h.StartUtc,
                                            ExpirationUtc = h.ExpirationUtc,
                                            CreatedLtc = h.CreatedLtc,
                                            DeviceName = h.DeviceName,
                                            StudioIndex = h.StudioIndex,
                                            FullName = string.IsNullOrEmpty(h.FullName) ? string.IsNullOrEmpty(h.FirstName) ? h.LastName : h.FirstName + " " + h.LastName : h.FullName,
                                            Email = string.IsNullOrEmpty(h.Email) ? h.EMailCaller : h.Email
                                        }).Where(item => (!string.IsNullOrEmpty(item.Label) && (item.Label.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))).OrderBy(item => item.Label);
                    }
                }
                else if (nContentType == 4)
                {

                    // Talkback view: picks the newest invitation by CreatedLtc for this device and
                    // studio that has talkback enabled and a non-empty talkback label, so at most
                    // one row comes back. nFilter and textFilter play no part here.
                    query = "SELECT TOP 1 TalkbackLabel FROM TH_WebRTC WHERE TalkbackSupport > 0 AND LEN(TalkbackLabel) > 0 AND (([DeviceName] = {0}) AND ([StudioIndex] = " + nStudioIndex.ToString() + " )) ORDER BY CreatedLtc DESC";
                    // TalkbackLabel is copied because the loop below shows it for this content
                    // type. Ordering at most one row by Label changes nothing; it only gives
                    // result its ordered type.
                    result = _CallerDb.ExecuteQuery<WebRtcExtItem>(query, _deviceName ?? "")
                                    .Select(h => new WebRtcExtItem
                                    {
                                        ClusterID = h.ClusterID,
                                        Id = h.Id,
                                        CallerID = h.CallerID,
                                        Description = h.Description,
                                        Label = h.Label,
                                        VideoSupport = h.VideoSupport,
                                        StartUtc = h.StartUtc,
                                        ExpirationUtc = h.ExpirationUtc,
                                        CreatedLtc = h.CreatedLtc,
                                        DeviceName = h.DeviceName,
                                        StudioIndex = h.StudioIndex,
                                        FullName = string.IsNullOrEmpty(h.FullName) ? string.IsNullOrEmpty(h.FirstName) ? h.LastName : h.FirstName + " " + h.LastName : h.FullName,
                                        Email = string.IsNullOrEmpty(h.Email) ? h.EMailCaller : h.Email,
                                        TalkbackSupport = h.TalkbackSupport,
                                        TalkbackLabel = h.TalkbackLabel
                                    }).OrderBy(item => item.Label);
                }
                else
                {
                    // Full-record view: every invitation column plus the caller's names and email
                    // through a left join. Invitations without a caller row still appear, with
                    // null caller fields. Here thArgument has no DeviceName IS NULL alternative.
                    query = string.Format(@"SELECT [Id]
    ,[ClusterID]
    ,[Description]
    ,[Label]
    ,[StartUtc]
    ,[ExpirationUtc]
    ,[DeviceName]
    ,[StudioIndex]
    ,TH_WebRTC.[CallerID]
    ,[FullName]
    ,TH_WebRTC.[Email]
    ,[CreatedLtc]
    ,[VideoSupport]
    ,[DualChannelAudioSupport]
    ,[DualChannelAudioChannel1Label]
    ,[DualChannelAudioChannel2Label]
    ,[AdditionalParameters]
    ,[TalkbackSupport]
    ,[TalkbackLabel]
    ,TH_Caller.FirstName
    ,TH_Caller.LastName
    ,TH_Caller.Email AS EMailCaller
  FROM [TH_WebRTC]
  LEFT JOIN TH_Caller
  ON TH_WebRTC.CallerID = TH_Caller.CallerID
  {0}", thArgument);
                    if (string.IsNullOrEmpty(textFilter))
                    {
                        // Carries the dual-channel, additional-parameter and talkback columns
                        // through for the formatted record. Distinct collapses equal items, and
                        // rows are sorted by creation time, then by cluster id.
                        result = _CallerDb.ExecuteQuery<WebRtcExtItem>(query, _deviceName ?? "")
                                        .Select(h => new WebRtcExtItem
                                        {
                                            ClusterID = h.ClusterID,
                                            Id = h.Id,
                                            CallerID = h.CallerID,
                                            Description = h.Description,
                                            Label = h.Label,
                                            VideoSupport = h.VideoSupport,
                                            DualChannelAudioSupport = h.DualChannelAudioSupport,
                                            DualChannelAudioChannel1Label = h.DualChannelAudioChannel1Label,
                                            DualChannelAudioChannel2Label = h.DualChannelAudioChannel2Label,
                                            AdditionalParameters = h.AdditionalParameters,
                                            TalkbackSupport = h.TalkbackSupport,
                                            TalkbackLabel = h.TalkbackLabel,
                                            StartUtc = h.StartUtc,
                                            ExpirationUtc = h.ExpirationUtc,
                                            CreatedLtc = h.CreatedLtc,
                                            DeviceName = h.DeviceName,
                                            StudioIndex = h.StudioIndex,
                                            FullName = string.IsNullOrEmpty(h.FullName) ? string.IsNullOrEmpty(h.FirstName) ? h.LastName : h.FirstName + " " + h.LastName : h.FullName,
                                            Email = string.IsNullOrEmpty(h.Email) ? h.EMailCaller : h.Email
                                        }).Distinct().OrderBy(item => item.CreatedLtc).ThenBy(item => item.ClusterID);
                    }
                    else
                    {
                        // The search covers the description, label, names and both emails. It
                        // covers the two dual-channel labels only when DualChannelAudioSupport is
                        // true, and the talkback label only when TalkbackSupport is above zero.
                        // For example, textFilter "desk" matches a channel label "Desk 2" only if
                        // dual-channel audio is on. Unlike the unfiltered branch there is no
                        // Distinct step, so equal items are all kept.
                        result = _CallerDb.ExecuteQuery<WebRtcExtItem>(query, _deviceName ?? "")
                                        .Select(h => new WebRtcExtItem
                                        {
                                            ClusterID = h.ClusterID,
                                            Id = h.Id,
                                            CallerID = h.CallerID,
                                            Description = h.Description,
                                            Label = h.Label,
                                            VideoSupport = h.VideoSupport,
                                            DualChannelAudioSupport = h.DualChannelAudioSupport,
                                            DualChannelAudioChannel1Label = h.DualChannelAudioChannel1Label,
                                            DualChannelAudioChannel2Label = h.DualChannelAudioChannel2Label,
                                            AdditionalParameters = h.AdditionalParameters,
                                            TalkbackSupport = h.TalkbackSupport,
                                            TalkbackLabel = h.TalkbackLabel,
                                            StartUtc = h.StartUtc,
                                            ExpirationUtc = h.ExpirationUtc,
                                            CreatedLtc = h.CreatedLtc,
                                            DeviceName = h.DeviceName,
                                            StudioIndex = h.StudioIndex,
                                            FirstName = h.FirstName,
                                            LastName = h.LastName,
                                            EMailCaller = h.EMailCaller,
                                            FullName = string.IsNullOrEmpty(h.FullName) ? string.IsNullOrEmpty(h.FirstName) ? h.LastName : h.FirstName + " " + h.LastName : h.FullName,
                                            Email = string.IsNullOrEmpty(h.Email) ? h.EMailCaller : h.Email
                                        })
                                        .Where(item => (!string.IsNullOrEmpty(item.Description) && (item.Description.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        || (!string.IsNullOrEmpty(item.Label) && (item.Label.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        || (!string.IsNullOrEmpty(item.FullName) && (item.FullName.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        || (!string.IsNullOrEmpty(item.FirstName) && (item.FirstName.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        || (!string.IsNullOrEmpty(item.LastName) && (item.LastName.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        || ((item.DualChannelAudioSupport == true)
                                             && (
                                                    (!string.IsNullOrEmpty(item.DualChannelAudioChannel1Label) && (item.DualChannelAudioChannel1Label.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                                 ||
                                                    (!string.IsNullOrEmpty(item.DualChannelAudioChannel2Label) && (item.DualChannelAudioChannel2Label.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                                )
                                        )
                                        || ((item.TalkbackSupport > 0)
                                             && (!string.IsNullOrEmpty(item.TalkbackLabel) && (item.TalkbackLabel.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        )
                                        || (!string.IsNullOrEmpty(item.Email) && (item.Email.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                        || (!string.IsNullOrEmpty(item.EMailCaller) && (item.EMailCaller.IndexOf(textFilter, StringComparison.OrdinalIgnoreCase) >= 0))
                                         )
                                        .OrderBy(item => item.CreatedLtc).ThenBy(item => item.ClusterID);
                    }
                }

                // Enumerating result runs the deferred mapping, search, Distinct and sort, so
                // exceptions from those steps surface inside this loop and reach the catch blocks
                // below.
                foreach (WebRtcExtItem row in result)
                {
                    // Each view drops rows whose shown field is null or empty: the name for type 1
                    // and for the default, the email for 2, the label for 3 and the talkback label
                    // for 4. Skipped rows add nothing to either output list, which keeps the two
                    // lists aligned.
                    if (nContentType == 1)
                    {
                        if (string.IsNullOrEmpty(row.FullName))
                            continue;
                    }
                    else if (nContentType == 2)
                    {
                        if (string.IsNullOrEmpty(row.Email))
                            continue;
                    }
                    else if (nContentType == 3)
                    {
                        if (string.IsNullOrEmpty(row.Label))
                            continue;
                    }
                    else if (nContentType == 4)
                    {
                        if (string.IsNullOrEmpty(row.TalkbackLabel))
                            continue;
                    }
                    else if (string.IsNullOrEmpty(row.FullName))
                        continue;

					// ToLocalTime is applied only to present values. It treats a DateTime of
					// Unspecified kind as UTC and leaves a Local one unchanged, so the kind the
					// value arrives with decides the shift. These local values are used only by
					// the full-record format.
					DateTime? CreatedLocal = (!row.CreatedLtc.HasValue) ? row.CreatedLtc : row.CreatedLtc.Value.ToLocalTime();
					DateTime? StartLocal = (!row.StartUtc.HasValue) ? row.StartUtc : row.StartUtc.Value.ToLocalTime();
					DateTime? ExpirationLocal = (!row.ExpirationUtc.HasValue) ? row.ExpirationUtc : row.ExpirationUtc.Value.ToLocalTime();

					string webrtcInvitation;
                    if (nContentType == 1)
                    {
                        // With separator ';', FullName "Ann Lee", Email "a@b" and City "Rome" give
                        // "Ann Lee; (;a@b;, Rome);". Splitting on the separator yields "Ann Lee",
                        // " (", "a@b", ", Rome)" and an empty last field. A null Email or City
                        // concatenates as an empty string.
                        webrtcInvitation = row.FullName + columnSeparator + " (" + columnSeparator +
                                                                  row.Email + columnSeparator + ", " +
                                                                  row.City + ")" + columnSeparator;
                        // For the name, email, label and talkback views the id is the caller id,
                        // or 0 when the row has none, for example an invitation with no matching
                        // caller.
                        webRtcId.Add(row.CallerID.GetValueOrDefault(0));
                    }
                    else if (nContentType == 2)
                    {
                        // "in DB" marks rows whose CallerID is set; that value comes from
                        // TH_Caller, so only rows with a caller record have it. With separator ';'
                        // this gives "a@b; (;Ann Lee;, in DB);".
                        webrtcInvitation = row.Email + columnSeparator + 
                                                        " (" + columnSeparator +
                                                        row.FullName + columnSeparator + 
                                                        ", " + (row.CallerID.HasValue ? "in DB" : "not in DB") + ")" + columnSeparator;
                        webRtcId.Add(row.CallerID.GetValueOrDefault(0));
                    }
                    else if (nContentType == 3)
                    {
                        // The label, or the talkback label below, stands alone, with no separator
                        // added.
                        webrtcInvitation = row.Label;
                        webRtcId.Add(row.CallerID.GetValueOrDefault(0));
                    }
                    else if (nContentType == 4)
                    {
                        webrtcInvitation = row.TalkbackLabel;
                        webRtcId.Add(row.CallerID.GetValueOrDefault(0));
                    }
                    else
                    {
                        // Nineteen fields, each followed by the separator, in this order: cluster
                        // id, id, caller id, studio index, email, label, name, description,
                        // created, start, expiration, video flag, dual-channel flag, channel 1
                        // label, channel 2 label, additional parameters, expired flag, talkback
                        // support and talkback label. Dates use the current culture's short date
                        // and time. A missing expiration reads "unlimited", a missing created or
                        // start date is empty, and the created field carries a trailing space.
                        // Booleans read "1" or "0", with null read as "0".
                        webrtcInvitation = row.ClusterID.ToString() + columnSeparator +
                                        row.Id + columnSeparator +
                                        row.CallerID + columnSeparator +
                                        row.StudioIndex + columnSeparator +
                                        row.Email + columnSeparator +
                                        row.Label + columnSeparator +
                                        row.FullName + columnSeparator +
                                        row.Description + columnSeparator +
                                        ((CreatedLocal != null) ? (CreatedLocal.Value.ToShortDateString() + " " + CreatedLocal.Value.ToShortTimeString() + " ") : "") + columnSeparator +
                                        ((StartLocal != null) ? (StartLocal.Value.ToShortDateString() + " " + StartLocal.Value.ToShortTimeString()) : "") + columnSeparator +
                                        ((ExpirationLocal != null) ? (ExpirationLocal.Value.ToShortDateString() + " " + ExpirationLocal.Value.ToShortTimeString()) : "unlimited") + columnSeparator +
                                        ((row.VideoSupport != null) ?  (((bool)row.VideoSupport)? "1" :  "0") : "0") + columnSeparator +
                                        ((row.DualChannelAudioSupport != null) ?  (((bool)row.DualChannelAudioSupport)? "1" :  "0") : "0") + columnSeparator +
                                        ((row.DualChannelAudioSupport != null) ?  (((bool)row.DualChannelAudioSupport)? row.DualChannelAudioChannel1Label : "") : "") + columnSeparator +
                                        ((row.DualChannelAudioSupport != null) ?  (((bool)row.DualChannelAudioSupport)? row.DualChannelAudioChannel2Label : "") : "") + columnSeparator +
                                        row.AdditionalParameters + columnSeparator +
                                        ((ExpirationLocal == null) ? "-1" : (((DateTime)ExpirationLocal < now) ? "1" : "0")) + columnSeparator +
                                        ((row.TalkbackSupport == null) ? "0" : row.TalkbackSupport.ToString()) + columnSeparator +
                                        ((row.TalkbackSupport == null) ? "" : ((row.TalkbackSupport > 0)? row.TalkbackLabel : "")) + columnSeparator;
                        // The full-record view returns the cluster id as its id instead of the
                        // caller id. In the string above, the expired flag is -1 with no
                        // expiration, 1 when the local expiration is before now and 0 otherwise,
                        // so an expiration one hour ago gives 1. Talkback support prints as its
                        // number, or 0 when null. The talkback label appears only when that number
                        // is above zero, and channel labels only when dual-channel audio is true.
                        webRtcId.Add(row.ClusterID);
                    }
                    // Each kept row adds exactly one string here and one id in its branch above.
                    webRtcInvitations.Add(webrtcInvitation);
                }
                // Counts the whole list, so a list that already held 3 entries plus 2 new rows
                // gives 5.
                nCount = webRtcInvitations.Count();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // Database errors and any other exception are both reported under this method's
                // name and end the call with 0. Rows appended before the failure stay in the
                // output lists.
                SendErrorMsg(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return 0;
            }
            catch (Exception ex)
            {
                // Same reporting and result as the SqlException case, for every other exception
                // type.
                SendErrorMsg(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return 0;
            }

            return nCount;
        }
    }
}
