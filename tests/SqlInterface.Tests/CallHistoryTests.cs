/*
 * Tests the call history and the show history through SqlInterfaceClass connections that Open
 * makes via the SqlServer collection fixture, each set up with the same host parameters. Call
 * places each call a number of minutes before noon, which is 12:00 of the day before today. List
 * reads every call from one day before that, so a test puts a call inside or outside the window by
 * choosing minutes. Format 1 rows are split on '|' and format 0 rows on a non-breaking space. The
 * messages list, shared by every connection a test opens, must stay empty when nothing goes wrong.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SqlInterface;
using Xunit;

// The call history and the show history (noted callers) of SqlInterfaceClass against the SQL Server stand-in.
[Collection("SqlServer")]
public class CallHistoryTests
{
    readonly SqlServerFixture server;
    readonly List<string> messages = new List<string>();
    /// <summary>
    /// DateTime.Today minus 12 hours is 12:00 of the previous day, so even a call ending at noon
    /// lies in the past.
    /// </summary>
    readonly DateTime noon = DateTime.Today.AddHours(-12);
    /// <summary>
    /// xUnit injects this from the SqlServer collection, so all tests of that collection share one
    /// fixture.
    /// </summary>
    public CallHistoryTests(SqlServerFixture server) { this.server = server; }

    /// <summary>
    /// SetParameter takes its values by ref as a list, so the array is copied into one first.
    /// </summary>
    static void Set(SqlInterfaceClass sql, int type, params string[] values)
    {
        var list = values.ToList();
        sql.SetParameter(type, ref list);
    }

    // Connected as a host does it: Berlin formatting, SIP line with 3-digit internal numbers, system 0, auto-lock 4 h,
    // studio line bits 3, first studio (stored as 1), anonymity requests respected.
    SqlInterfaceClass Open(string database)
    {
        // Every connection reports into this test's messages list, including the ones that Aged
        // opens again.
        var sql = server.Connect(database, messages);
        Set(sql, 0, "Intern", "Berlin", "Deutschland", "0", "030", "+49");
        Set(sql, 1, "anonymous", "1", "Anonymity requested");
        Set(sql, 2, "6", "3", "", "3", "");
        Set(sql, 3, "0", "4", "0", "3", "0", "0", "1");
        Set(sql, 4, "0", "Desk1");
        return sql;
    }

    static int Caller(SqlInterfaceClass sql, string first, string last, bool anonym = false)
    {
        // The email is built from the lower-cased first name, and the list's last format-1 field
        // is expected to show it.
        var caller = new TH_Caller { FirstName = first, LastName = last, Email = first.ToLower() + "@example.org", Anonym = anonym };
        // -1 is passed as the second argument, the new caller's id comes back, and the add must
        // succeed.
        Assert.True(sql.AddCallerInfo(ref caller, -1, out int id));
        return id;
    }

    // A 3-minute call on the given line (index 0 by default) that ended minutesAgo before noon, with 5 s pre-talk; on-air and incoming as given.
    bool Call(SqlInterfaceClass sql, string number, int callerId, int minutesAgo, bool incoming, int onAir, int line = 0, int connectionType = 0, bool? privacy = null, string name = null)
    {
        // With minutesAgo 10, the call runs from 11:47 to 11:50 of that day, 180 s in all.
        var end = noon.AddMinutes(-minutesAgo);
        return sql.WriteCallHistory(number, callerId, line, 16, 6, connectionType, end.AddMinutes(-3), end, incoming, 5, 0, onAir, name, null, privacy, false, -1);
    }

    List<string> List(SqlInterfaceClass sql, uint flags, string filter = "", int format = 1, int lineBits = -1, int max = 20)
    {
        var list = new List<string>();
        // Reads the calls from a day before noon on, at most max of them, and the returned count
        // must equal the number of rows added.
        int count = sql.GetCallHistoryInfos(lineBits, noon.AddDays(-1), max, flags, format, filter, ref list);
        Assert.Equal(count, list.Count);
        return list;
    }

    /// <summary>
    /// Field 2 of a format-1 row is the phone number in +49 form.
    /// </summary>
    static string Numbers(List<string> list) => string.Join(" ", list.Select(item => item.Split('|')[2]));

    [Fact]
    public void CallIsWrittenListedInBothFormatsAndDeleted()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee");
        Assert.True(Call(sql, "030 1234567", id, 0, true, 170, name: "Ann Lee"));
        // The dialled "030 1234567" comes back as +49301234567, built from the area and country
        // codes set in Open. f[0] is the end time, f[4] the 180 s length and f[7] the history id
        // used below.
        var f = List(sql, 0).Single().Split('|');
        Assert.Equal(new[] { noon.ToString("yyyy/MM/dd HH:mm:ss"), "+49301234567", "Ann Lee", "180", "138", id.ToString(), "0", "V", "16", "0", "ann@example.org" },
            new[] { f[0], f[2], f[3], f[4], f[5], f[6], f[8], f[9], f[10], f[11], f[12] });
        // Format 0 puts the last name before the first name and carries the same history id as
        // f[7], in g[12].
        var g = List(sql, 0, format: 0).Single().Split('\u00A0');
        Assert.Equal(new[] { "138", id.ToString(), "+49301234567", "V", "16", "Lee", "Ann", "1", f[7] }, new[] { g[0], g[1], g[2], g[3], g[4], g[7], g[8], g[9], g[12] });
        // The 3-minute length shows here as a time ending in 03:00.
        Assert.EndsWith(" 03:00", g[6]);
        Assert.True(sql.DeleteCallHistoryInfo(int.Parse(f[7]), false));
        Assert.Empty(List(sql, 0));
        Assert.Empty(messages);
    }

    [Fact]
    public void LastCallOfCallerAndOfNumber()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee");
        Assert.True(Call(sql, "0301234567", id, 10, false, 60, privacy: false));
        // The newer call, 2 minutes before noon, has the spaced number and privacy true; the older
        // outgoing call, 10 minutes before noon, has privacy false.
        Assert.True(Call(sql, "030 1234567", id, 2, true, 60, privacy: true));
        Assert.True(sql.GetCallerInfoFromCallerId(id, out TH_CallHistory call, true, false, false));
        Assert.Equal("030 1234567", call.PhoneNumber);
        Assert.True(Call(sql, "0309999999", 0, 20, true, 60)); // a write on the context of that read
        // The list runs oldest first: the call 20 minutes before noon, then the one 10 minutes
        // before, then the one 2 minutes before.
        Assert.Equal("+49309999999 +49301234567 +49301234567", Numbers(List(sql, 0)));
        // With false in place of true, the same latest call comes back with its number in +49 form
        // and its end 2 minutes before noon.
        Assert.True(sql.GetCallerInfoFromCallerId(id, out call, false, false, false));
        Assert.Equal("+49301234567", call.PhoneNumber);
        Assert.Equal(noon.AddMinutes(-2), call.CallEnd);
        // type 0: all mask bits set (incoming); type 2: masked bits equal the high byte (outgoing)
        Assert.True(sql.GetLastCallerInfoFromCallerId(id, 0, 0x80, out DateTime? last));
        Assert.Equal(noon.AddMinutes(-2), last);
        // Type 2 with mask 0x0080 passes over the newer incoming call and finds the outgoing call
        // 10 minutes before noon, both by caller and by number.
        Assert.True(sql.GetLastCallerInfoFromCallerId(id, 2, 0x0080, out last));
        Assert.Equal(noon.AddMinutes(-10), last);
        Assert.True(sql.GetLastCallerInfoFromNumber("0301234567", 2, 0x0080, out last));
        Assert.Equal(noon.AddMinutes(-10), last);
        // The spaced and unspaced numbers match each other, so the privacy true of the latest call
        // is returned.
        Assert.True(sql.GetDataPrivacyFromLastCallsFromNumber("0301234567", out bool? privacy));
        Assert.True(privacy);
        Assert.Empty(messages);
    }

    [Fact]
    public void RemovedNumberLeavesItsCallsWithoutCaller()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee");
        Assert.True(Call(sql, "030 1234567", id, 0, true, 60));
        // Removing the caller from that +49 number leaves the caller with no calls; a second
        // removal finds nothing and returns false.
        Assert.True(sql.RemoveCallerReferenceFromCallHistory("+49301234567", id));
        Assert.False(sql.GetLastCallerInfoFromCallerId(id, 0, 0, out _));
        Assert.False(sql.RemoveCallerReferenceFromCallHistory("+49301234567", id));
    }

    [Fact]
    public void FilterFlagsAndFilterFragmentSelectTheCalls()
    {
        var sql = Open(null);
        // The four calls end 4, 3, 2 and 1 minutes before noon, so lists show them in that order.
        Assert.True(Call(sql, "0301111111", 0, 4, true, 60));   // incoming, on air
        Assert.True(Call(sql, "0302222222", 0, 3, false, 0));   // outgoing, connected only
        Assert.True(sql.WriteCallHistory("0303333333", 0, 0, 16, 6, 0, noon.AddMinutes(-2), noon.AddMinutes(-2), true, 0, 0, 0, null, null, null, false, -1)); // incoming, missed
        Assert.True(Call(sql, "0304444444", 0, 1, false, 60));  // outgoing, on air
        // Read from this table: flag 1 keeps the incoming calls, 2 the outgoing ones, 8 the on-air
        // ones, 4 the connected-only outgoing call, 9 the incoming on-air call and 5 none; 0, 3
        // and 12 keep all four.
        var expected = new Dictionary<uint, string>
        {
            [0] = "1111111 2222222 3333333 4444444", [3] = "1111111 2222222 3333333 4444444", [12] = "1111111 2222222 3333333 4444444",
            [1] = "1111111 3333333", [2] = "2222222 4444444", [8] = "1111111 4444444", [4] = "2222222", [9] = "1111111", [6] = "2222222", [5] = ""
        };
        foreach (var e in expected)
            Assert.Equal(e.Value, Numbers(List(sql, e.Key)).Replace("+4930", ""));
        // The filter is SQL text combined with the flags: under flag 1 the incoming call 3333333
        // passes, under flag 2 it is rejected.
        Assert.Equal("+49301111111 +49303333333", Numbers(List(sql, 0, "PhoneNumber LIKE '%1111' OR PhoneNumber LIKE '%3333'")));
        Assert.Equal("+49303333333", Numbers(List(sql, 1, "PhoneNumber LIKE '%3333'")));
        Assert.Equal("", Numbers(List(sql, 2, "PhoneNumber LIKE '%3333'")));
    }

    [Fact]
    public void ListSelectsLineBitsSystemStartDateAndMaximum()
    {
        var sql = Open(null);
        Assert.True(Call(sql, "0301111111", 0, 3, true, 60, line: 0));
        Assert.True(Call(sql, "0302222222", 0, 2, true, 60, line: 1));
        // This call ends two days before noon, which is before the list's start one day before
        // noon.
        Assert.True(Call(sql, "0303333333", 0, 2 * 24 * 60, true, 60));
        Assert.True(sql.WriteCallHistory("0305555555", 0, 0, 16, 6, 0, noon, noon, false, 0, 0, 0, null, null, null, true, -1)); // new number, state 0
        // With system 1 set, the next call is written under system 1, and only that call is listed
        // until system 0 is set back.
        Set(sql, 3, "1", "4", "0", "3");
        Assert.True(Call(sql, "0304444444", 0, 1, true, 60));
        Assert.Equal("+49304444444", Numbers(List(sql, 0)));
        Set(sql, 3, "0", "4", "0", "3");
        Assert.Equal("+49301111111 +49302222222", Numbers(List(sql, 0)));
        // lineBits 2 is bit 1, which matches the call on line index 1.
        Assert.Equal("+49302222222", Numbers(List(sql, 0, lineBits: 2)));
        // A maximum of 1 keeps the call 2 minutes before noon rather than the one 3 minutes
        // before, so the newest call is kept.
        Assert.Equal("+49302222222", Numbers(List(sql, 0, max: 1)));
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("fi-FI"); // '.' separates date and time parts
        // The list must come out the same whatever date and time separators the current culture
        // uses.
        try { Assert.Equal("+49301111111 +49302222222", Numbers(List(sql, 0))); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void AnonymityRequestHidesTheNameInBothFormatsWithAndWithoutFilter()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee", anonym: true);
        Assert.True(Call(sql, "0301234567", id, 0, true, 60));
        // The name field shows the third type-1 value from Open instead of the caller's name, with
        // or without a filter.
        Assert.Equal("Anonymity requested", List(sql, 0).Single().Split('|')[3]);
        Assert.Equal("Anonymity requested", List(sql, 0, "PhoneNumber LIKE '+49%'").Single().Split('|')[3]);
        var g = List(sql, 0, format: 0).Single().Split('\u00A0');
        Assert.Equal(new[] { "Anonymity requested", "" }, new[] { g[7], g[8] });
        // Setting the second type-1 value to 0 brings the names back, in format 0 as last name
        // then first name.
        Set(sql, 1, "anonymous", "0");
        Assert.Equal(new[] { "Lee", "Ann" }, List(sql, 1, "", 0).Single().Split('\u00A0').Skip(7).Take(2));
    }

    [Fact]
    public void WebRtcCallerIsNamedFromTheInvitationAndCanBeSkipped()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee");
        var door = new TH_WebRTC { Label = "Door", FullName = "Web Bob", Email = "bob@example.org" };
        // Writing the invitation gives it an Id; its text serves as the number of the next calls,
        // which use connection type 65.
        Assert.True(sql.WriteWebRtcInvitation(ref door, out _));
        string doorId = door.Id.ToString();
        Assert.True(Call(sql, "0301234567", id, 5, true, 60));
        Assert.True(Call(sql, doorId, 0, 1, true, 60, line: 1, connectionType: 65));
        Assert.True(Call(sql, doorId, id, 0, true, 60, line: 1, connectionType: 65));
        // Only the call written with caller 0 matches, and its name and email come from the
        // invitation.
        var f = List(sql, 0, "[TH_CallHistory].CallerID = 0").Single().Split('|');
        Assert.Equal(new[] { doorId, "Web Bob", "65", "bob@example.org" }, new[] { f[2], f[3], f[8], f[12] });
        // The caller's latest call is the one made by invitation; with the last flag true, the
        // call 5 minutes before noon is returned instead.
        Assert.True(sql.GetCallerInfoFromCallerId(id, out TH_CallHistory call, true, false, false));
        Assert.Equal(doorId, call.PhoneNumber);
        Assert.True(sql.GetCallerInfoFromCallerId(id, out call, true, false, true));
        Assert.Equal("030 1234567", call.PhoneNumber);
        Assert.Empty(messages);
    }

    [Fact]
    public void HarmlessMistakesGiveTheDocumentedAnswers()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee");
        // Each of these mistakes gives false, null or 0 and reports no message: an empty number,
        // type 3, type 1 for a number, and WriteHistory with null details. A false from the
        // TH_History overload still leaves a non-null object.
        Assert.False(sql.RemoveCallerReferenceFromCallHistory("", id));
        Assert.False(sql.GetLastCallerInfoFromCallerId(id, 3, 0, out DateTime? last));
        Assert.False(sql.GetLastCallerInfoFromNumber("0301234567", 1, 0, out last));
        Assert.Null(last);
        Assert.False(sql.GetCallerInfoFromCallerId(id, out TH_CallHistory call, true, true, false));
        Assert.Null(call);
        Assert.False(sql.GetCallerInfoFromCallerId(id, out TH_History history, true));
        Assert.NotNull(history);
        // Deleting an id that does not exist still returns true.
        Assert.True(sql.DeleteCallHistoryInfo(12345, true));
        Assert.False(sql.IsCallerInUse(id));
        // Both state and order come back as -2 when the caller has no history entry.
        Assert.False(sql.WriteNotedCallerStates(id, 0, 4, 3, true, true, false, false, false, out short state, out short order));
        Assert.Equal(new short[] { -2, -2 }, new[] { state, order });
        TH_History none = null, details = new TH_History();
        Assert.Equal(0, sql.WriteHistory(id, ref none, false));
        // Id 0 with details that name no caller gives 0 whether the flag is true or false, and id
        // 999 with true gives 0 too.
        Assert.Equal(0, sql.WriteHistory(0, ref details, false));
        Assert.Equal(0, sql.WriteHistory(0, ref details, true));
        Assert.Equal(0, sql.WriteHistory(999, ref details, true));
        // With the fifth type-3 value set to 1, writing a call returns false, again without any
        // message.
        Set(sql, 3, "0", "4", "0", "3", "1");
        Assert.False(Call(sql, "0301234567", id, 0, true, 60));
        Assert.Empty(messages);
    }

    [Fact]
    public void NewHistoryMarksANotedCallerInUse()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee");
        var entry = new TH_History { Topic = "quiz", Noted = true };
        // A noted entry marks the caller as in use and stores system 0, studio line bits 3 and
        // studio 1 from Open.
        Assert.True(sql.AddNewHistoryForCallerId(id, ref entry));
        Assert.True(sql.IsCallerInUse(id));
        Assert.True(sql.GetCallerInfoFromCallerId(id, out TH_History history, false));
        Assert.Equal(new object[] { entry.HistoryID, "quiz", (byte)0, 3, (byte)1 }, new object[] { history.HistoryID, history.Topic, history.SystemIndex, history.StudioLineBits, history.StudioID });
        Assert.Empty(messages);
    }

    [Fact]
    public void WriteHistoryAddsAndUpdatesByHistoryIdOrCaller()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee"), other = Caller(sql, "Bo", "Ek");
        var details = new TH_History { CallerID = id, Topic = "new" };
        // With id 0 and true, a new entry is made for the caller named in details.
        int historyId = sql.WriteHistory(0, ref details, true);
        Assert.True(historyId > 0);
        details = new TH_History { Prize = "CD" };
        // With true the first argument is a history id, with false a caller id; both reach the
        // same entry. Fields left unset keep their stored values, which is why Prize survives the
        // later topic write.
        Assert.Equal(historyId, sql.WriteHistory(historyId, ref details, true));
        details = new TH_History { Topic = "later" };
        Assert.Equal(historyId, sql.WriteHistory(id, ref details, false));
        Assert.True(sql.GetCallerInfoFromCallerId(id, out TH_History history, false));
        Assert.Equal(new[] { "later", "CD" }, new[] { history.Topic, history.Prize });
        // Type 1 returns the entry time of that history entry.
        Assert.True(sql.GetLastCallerInfoFromCallerId(id, 1, 0, out DateTime? shown));
        Assert.Equal(history.EntryDateTime, shown);
        details = new TH_History { Topic = "first of Bo" };
        // The other caller's first entry gets a new, higher id.
        int otherId = sql.WriteHistory(other, ref details, false);
        Assert.True(otherId > historyId);
        Assert.True(sql.GetCallerInfoFromCallerId(other, out history, false));
        Assert.Equal("first of Bo", history.Topic);
        Assert.Empty(messages);
    }

    [Fact]
    public void AutoLockWindowExpiresEntriesThatAreNotNoted()
    {
        string database = server.NewDatabase();
        var sql = Open(database);
        int id = Caller(sql, "Ann", "Lee"), noted = Caller(sql, "Bo", "Ek");
        var details = new TH_History { CallerID = id };
        int historyId = sql.WriteHistory(0, ref details, true);
        details = new TH_History { CallerID = noted, Noted = true };
        int notedId = sql.WriteHistory(0, ref details, true);
        // all entries made hours ago, then the entry written again by its id with an auto-lock time
        Func<int, string, int> Aged = (hours, autoLock) =>
        {
            // Every entry, noted or not, gets the same age. Then the database is reopened and sql
            // is replaced, so the lines after each Aged call use the connection it opened last.
            server.Execute(database, "UPDATE TH_History SET EntryDateTime = '" + DateTime.Now.AddHours(-hours).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'");
            sql = Open(database);
            Set(sql, 3, "0", autoLock, "0", "3", "0", "0", "1");
            var d = new TH_History();
            return sql.WriteHistory(historyId, ref d, true);
        };
        // An entry 3 hours old within a 4-hour lock keeps its id, while one 5 hours old gives -1.
        Assert.Equal(historyId, Aged(3, "4"));
        Assert.Equal(-1, Aged(5, "4"));
        details = new TH_History();
        // The noted entry is also 5 hours old but is still written by its id.
        Assert.Equal(notedId, sql.WriteHistory(notedId, ref details, true));
        details = new TH_History { Topic = "next show" };
        // Writing by caller id after the expiry starts a new entry.
        int newId = sql.WriteHistory(id, ref details, false);
        Assert.True(newId > notedId);
        // An auto-lock of 0 accepts even an entry 500 hours old.
        Assert.Equal(historyId, Aged(500, "0"));
        Assert.Empty(messages);
    }

    [Fact]
    public void NotedCallerStatesFollowTheLine()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee");
        var entry = new TH_History { Noted = true, NotedState = 3 }; // notified, connected
        Assert.True(sql.AddNewHistoryForCallerId(id, ref entry));
        // State 3 with 4 in the third position gives 3 | 32 = 35 and order 0; repeating the same
        // arguments then returns false.
        Assert.True(sql.WriteNotedCallerStates(id, 0, 4, 3, true, true, false, false, false, out short state, out short order));
        Assert.Equal(new short[] { 3 | 32, 0 }, new[] { state, order });       // on air
        Assert.False(sql.WriteNotedCallerStates(id, 0, 4, 3, true, true, false, false, false, out state, out order));
        // With 0 in that position, 256 and 512 are added: 3 | 32 | 256 | 512 = 803, and the stored
        // entry then shows 803.
        Assert.True(sql.WriteNotedCallerStates(id, 0, 0, 3, true, true, false, false, false, out state, out order));
        Assert.Equal(3 | 32 | 256 | 512, state);                              // obsolete, underway
        Assert.True(sql.GetCallerInfoFromCallerId(id, out TH_History history, false));
        Assert.Equal((short)(3 | 32 | 256 | 512), history.NotedState);
        Assert.Empty(messages);
    }

    [Fact]
    public void ShowProfileAndStudioSelectTheHistoryEntry()
    {
        var sql = Open(null);
        int id = Caller(sql, "Ann", "Lee");
        var entry = new TH_History();
        Assert.True(sql.AddNewHistoryForCallerId(id, ref entry));                 // no show, studio 1
        // With show profile 7 selected, the entry written with no show is still found.
        Set(sql, 6, "0", "7");
        Assert.True(sql.GetCallerInfoFromCallerId(id, out TH_History history, false));
        Set(sql, 3, "0", "4", "0", "3", "0", "1", "1");                           // second studio (2)
        // Studio 2 does not find the studio-1 entry, and a 0 in the last position finds it again.
        Assert.False(sql.GetCallerInfoFromCallerId(id, out history, false));
        Set(sql, 3, "0", "4", "0", "3", "0", "1", "0");                           // studio not cared about
        Assert.True(sql.GetCallerInfoFromCallerId(id, out history, false));
        Set(sql, 3, "0", "4", "0", "3", "0", "1", "1");
        entry = new TH_History { ShowProfileID = 7 };
        Assert.True(sql.AddNewHistoryForCallerId(id, ref entry));                 // show 7, studio 2
        Assert.True(sql.GetCallerInfoFromCallerId(id, out history, false));
        // With show 8 selected, neither entry is found.
        Set(sql, 6, "0", "8");
        Assert.False(sql.GetCallerInfoFromCallerId(id, out history, false));
        Assert.Empty(messages);
    }
}
