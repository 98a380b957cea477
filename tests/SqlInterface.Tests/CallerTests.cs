/*
 * xUnit tests that run SqlInterfaceClass against a new SQL Server database per test and check
 * caller records, their phone numbers, finding callers by a dialled number or WebRTC id, the
 * country and city tables, content filters and concurrent edits. Each test connects through Open,
 * which sets the same five parameter groups a host would, then drives the public methods and at
 * times checks the tables directly through CallerDataContext or raw SQL via server.Execute.
 * Messages raised through SendMsgHandler are collected, and most tests end by asserting that none
 * were sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlInterface;
using Xunit;

// Callers, their phone numbers, finding a caller by number, countries and cities.
[Collection("SqlServer")]
public class CallerTests
{
    /// <summary>
    /// Shared by the "SqlServer" collection; it supplies the data source and fresh databases, and
    /// runs raw SQL.
    /// </summary>
    readonly SqlServerFixture server;
    public CallerTests(SqlServerFixture server) { this.server = server; }

    /// <summary>
    /// Exists only to read _nLocalTownId from outside, so CountriesAndCities can check which city
    /// the local settings resolved to.
    /// </summary>
    class Host : SqlInterfaceClass { public int LocalTownId => _nLocalTownId; }

    /// <summary>
    /// SetParameter takes its List by ref, so the params array is first copied into a list; type
    /// picks the parameter group that the values fill.
    /// </summary>
    static void Set(SqlInterfaceClass sql, int type, params string[] values) { var list = values.ToList(); sql.SetParameter(type, ref list); }

    // Connected as the host does it: Berlin (030), SIP line with 3-digit extensions behind PBX 0305555.
    Host Open(string db, List<string> messages, string contentFilter = "0")
    {
        var sql = new Host();
        // Every message the class sends lands here, which is what the closing Assert.Empty checks
        // rely on.
        sql.SendMsgHandler += (s, e) => messages.Add(e.Message);
        string error = null;
        // On failure ConnectServer returns false and fills error, which then becomes the assertion
        // message.
        Assert.True(sql.ConnectServer(server.DataSource, db, SqlServerFixture.User, SqlServerFixture.Password, "", ref error), error);
        // The first value is the label shown before internal numbers ("Intern 123"), and 030 is
        // the area code that local numbers such as 1234567 are completed with.
        Set(sql, 0, "Intern", "Berlin", "Deutschland", "0", "030");
        Set(sql, 1, "anonym;privat", "1", "Anonymity requested");
        Set(sql, 2, "6", "3", "0301234", "3", "0305555");
        // The last value controls the content filter: "0" by default, while
        // ContentFilterKeepsCallersOfOtherFiltersApart passes "1" so that lookups honour filter
        // ids.
        Set(sql, 3, "0", "4", "0", "-1", contentFilter);
        Set(sql, 4, "0", "Desk1");
        return sql;
    }

    /// <summary>
    /// The second AddCallerInfo argument is a filter id (the filter test passes 5 and 7 there).
    /// Each number is attached with type 1, and the new caller id is returned.
    /// </summary>
    static int Caller(SqlInterfaceClass sql, string lastName, params string[] numbers)
    {
        var caller = new TH_Caller { LastName = lastName };
        Assert.True(sql.AddCallerInfo(ref caller, -1, out int id));
        foreach (var number in numbers) Assert.True(sql.AddNewPhoneNumberForCallerId(id, number, 1, out _));
        return id;
    }

    /// <summary>
    /// Only the numbers are returned. With formatted false they come in stored international form,
    /// and with true in display form, as PhoneNumbersOfACaller compares.
    /// </summary>
    static List<string> Numbers(SqlInterfaceClass sql, int callerId, bool formatted)
    {
        List<string> numbers = new List<string>(); List<int> types = new List<int>(), ids = new List<int>();
        sql.GetCallerPhoneNumbersFromCallerId(callerId, ref numbers, ref types, ref ids, formatted, false);
        return numbers;
    }

    [Fact]
    public void AddReadWriteCallersAndTheirDataPrivacy()
    {
        var messages = new List<string>();
        var sql = Open(server.NewDatabase(), messages);
        TH_Caller ann = new TH_Caller { FirstName = "Ann", LastName = "Lee", Field0 = "" }, bob = new TH_Caller { FirstName = "Bob", LastName = "Ray" };
        // Single & rather than &&, so that Bob is added even if adding Ann fails.
        Assert.True(sql.AddCallerInfo(ref ann, -1, out int annId) & sql.AddCallerInfo(ref bob, -1, out int bobId));
        Assert.True(sql.IsCallerIdAvailable(bobId));
        // A fresh database holds only these two callers, so an id 100 above Bob's does not exist.
        Assert.False(sql.IsCallerIdAvailable(bobId + 100));
        Assert.True(sql.GetCallerInfoFromCallerId(annId, -1, false, out TH_Caller read, false));
        // Field0 was written as an empty string and reads back as null.
        Assert.Equal(("Ann", "Lee", null), (read.FirstName, read.LastName, read.Field0));
        Assert.NotNull(read.LastChange);
        Numbers(sql, annId, false); // renews the data context: the edit goes into the row of annId all the same
        // With both names emptied, the stored last name later reads back as "UNKNOWN".
        read.FirstName = read.LastName = "";
        Assert.True(sql.WriteCallerInfo(annId, -1, ref read));
        Assert.True(sql.WriteDataPrivacyValue(bobId, true));
        // Writing the privacy flag for a caller that does not exist returns false.
        Assert.False(sql.WriteDataPrivacyValue(bobId + 100, true));
        Assert.True(sql.GetCallerInfoFromCallerId(annId, -1, false, out read, false));
        Assert.Equal("UNKNOWN", read.LastName);
        Assert.True(sql.GetCallerInfoFromCallerId(bobId, -1, false, out read, false));
        Assert.True(read.DataPrivacy);
        Assert.False(sql.GetCallerInfoFromCallerId(bobId + 100, -1, false, out read, false));
        // A failed read leaves the out parameter null.
        Assert.Null(read);
        Assert.Empty(messages);
    }

    [Fact]
    public void DeleteCallerClearsEverythingOfThatCallerOnly()
    {
        var messages = new List<string>();
        string db = server.NewDatabase();
        var sql = Open(db, messages);
        int gone = Caller(sql, "Gone", "030 111222"), kept = Caller(sql, "Kept", "030 333444");
        sql.GetPhoneNumberIdFromCallerId(gone, out var gonePhones, false);
        sql.GetPhoneNumberIdFromCallerId(kept, out var keptPhones, false);
        // Both callers get one row in each of these CallerID-keyed tables, so the counts
        // afterwards show which rows went with the deleted caller.
        foreach (var table in new[] { "TH_History", "TH_CallerFlags", "TH_Group", "TH_CallOut" })
            server.Execute(db, $"INSERT INTO {table} (CallerID) VALUES ({gone}), ({kept})");
        // Channels hold phone-number ids: the deleted caller's phone is in two channels and the
        // kept caller's phone is in one.
        server.Execute(db, $"INSERT INTO TH_PreselectedLine (ListName, Channel1, Channel2, Channel16) VALUES ('Show', {gonePhones[0]}, {keptPhones[0]}, {gonePhones[0]})");
        Assert.True(sql.DeleteCallerInfo(gone, false));
        // Deleting an id that does not exist still returns true.
        Assert.True(sql.DeleteCallerInfo(kept + 100, false));
        Assert.False(sql.IsCallerIdAvailable(gone));
        using (var ctx = new CallerDataContext(sql.BuildConnectString(server.DataSource, db, SqlServerFixture.User, SqlServerFixture.Password, "")))
        {
            // Row counts in a fixed order: callers, phone numbers, call history, history, flags,
            // groups, call-outs.
            int[] Rows(int id) => new[] { ctx.TH_Callers.Count(x => x.CallerID == id), ctx.TH_PhoneNumbers.Count(x => x.CallerID == id), ctx.TH_CallHistories.Count(x => x.CallerID == id),
                ctx.TH_Histories.Count(x => x.CallerID == id), ctx.TH_CallerFlags.Count(x => x.CallerID == id), ctx.TH_Groups.Count(x => x.CallerID == id), ctx.TH_CallOuts.Count(x => x.CallerID == id) };
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0 }, Rows(gone));
            // The kept caller has one row in every table, call history included, although the test
            // never inserts into it directly.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, Rows(kept));
            var line = ctx.TH_PreselectedLines.Single();
            // Both channels that held the deleted caller's phone id now read 1, while the kept
            // caller's channel is untouched.
            Assert.Equal(new int?[] { 1, keptPhones[0], 1 }, new[] { line.Channel1, line.Channel2, line.Channel16 });
        }
        Assert.Empty(messages);
    }

    [Fact]
    public void PhoneNumbersOfACaller()
    {
        var messages = new List<string>();
        string db = server.NewDatabase();
        var sql = Open(db, messages);
        int id = Caller(sql, "Lee");
        Assert.True(sql.AddNewPhoneNumberForCallerId(id, "030 1234567", 1, out int home));
        Assert.True(sql.AddNewPhoneNumberForCallerId(id, "+49 171 7654321", 2, out int mobile));
        // In Berlin, +49301234567 is the same number as 030 1234567, so instead of adding a second
        // row the call returns the existing phone id.
        Assert.True(sql.AddNewPhoneNumberForCallerId(id, "+49301234567", 1, out int again));
        Assert.Equal(home, again);
        // Stored form is international without spaces, listed in the order the numbers were added.
        Assert.Equal(new[] { "+49301234567", "+491717654321" }, Numbers(sql, id, false));
        // Read on a second connection: the local number keeps its typed spacing, and the mobile is
        // shown nationally as 01717654321.
        Assert.Equal(new[] { "030 1234567", "01717654321" }, Numbers(Open(db, messages), id, true));
        // The ids passed are 0, yet the existing rows are matched and keep their ids, as the next
        // assertions show.
        Assert.True(sql.WritePhoneNumbersForCallerId(id, new List<string> { "030 1234567", "0171 7654321" }, new List<int> { 1, 2 }, new List<int> { 0, 0 }));
        Assert.Equal(2, sql.GetPhoneNumberIdFromCallerId(id, out var phoneIds, false));
        Assert.Equal(new[] { home, mobile }, phoneIds);
        Assert.True(sql.GetCallerIdFromPhoneNumberId(mobile, out int owner));
        Assert.Equal(id, owner);
        Assert.False(sql.GetCallerIdFromPhoneNumberId(mobile + 100, out owner));
        Assert.Equal(0, owner);

        // The third list carries phone ids: mobile keeps its row under a changed number, 123 and
        // the Austrian number come with 0 as new entries, and home is not listed.
        Assert.True(sql.WritePhoneNumbersForCallerId(id, new List<string> { "0171 7654322", "123", "0043 1 234567" }, new List<int> { 2, 1, 3 }, new List<int> { mobile, 0, 0 }));
        // 123 is shown with the internal label "Intern" and comes first, the mobile is national,
        // and the Austrian number is international.
        Assert.Equal(new[] { "Intern 123", "01717654322", "+431234567" }, Numbers(sql, id, true));
        List<string> shown = new List<string>(); List<int> types = new List<int>(), shownIds = new List<int>(), found = new List<int>();
        sql.GetCallerPhoneNumbersFromCallerId(id, ref shown, ref types, ref shownIds, true, false);
        // Writing back the formatted list stores the same numbers again; "Intern 123" goes back to
        // plain 123.
        Assert.True(sql.WritePhoneNumbersForCallerId(id, shown, types, shownIds));
        Assert.Equal(new[] { "123", "+491717654322", "+431234567" }, Numbers(sql, id, false));
        // The internal number 123 resolves to exactly one caller, this one.
        Assert.Equal(1, sql.GetCallerIdFromNumber("123", 1, 6, -1, ref found));
        sql.GetPhoneNumberIdFromCallerId(id, out phoneIds, false);
        Assert.Contains(mobile, phoneIds);
        // Home was left out of the earlier write, so its row is gone.
        Assert.DoesNotContain(home, phoneIds);
        // 0301234567 no longer belongs to this caller; the call still returns true and removes the
        // two numbers that match.
        Assert.True(sql.DeletePhoneNumbersForCallerId(id, new List<string> { "123", "+491717654322", "0301234567" }));
        Assert.Equal(new[] { "+431234567" }, Numbers(sql, id, false));
        // An empty list leaves the single placeholder row "***" rather than no row at all.
        Assert.True(sql.WritePhoneNumbersForCallerId(id, new List<string>(), new List<int>(), new List<int>()));
        Assert.Equal(new[] { "***" }, Numbers(sql, id, false));
        // more numbers than ids: the new number replaces the anonymous row, whose calls lose the caller
        Assert.True(sql.WritePhoneNumbersForCallerId(id, new List<string> { "030 7654321" }, new List<int> { 1 }, new List<int>()));
        Assert.Equal(new[] { "+49307654321" }, Numbers(sql, id, false));
        // No call history row of this caller still points at the "***" number.
        using (var ctx = new CallerDataContext(sql.BuildConnectString(server.DataSource, db, SqlServerFixture.User, SqlServerFixture.Password, "")))
            Assert.Equal(0, ctx.TH_CallHistories.Count(h => h.CallerID == id && h.PhoneNumber == "***"));
        Assert.Empty(messages);
    }

    [Fact]
    public void FindCallerByNumberAsTheLineDeliversItOrByWebRtcId()
    {
        var messages = new List<string>();
        var sql = Open(server.NewDatabase(), messages);
        int ann = Caller(sql, "Ann", "030 1234567"), bob = Caller(sql, "Bob", "+49 171 7654321"), eve = Caller(sql, "Eve", "0305555123"), dan = Caller(sql, "Dan", "124");
        // Each input form maps to the caller it must find, or to null for no match. 1234567 is
        // completed with 030 to reach Ann, 123 is extension 123 behind 0305555 and finds Eve, and
        // 124 finds Dan both as typed and as 0305555124.
        var expected = new Dictionary<string, int?>
        {
            ["0301234567"] = ann, ["+49301234567"] = ann, ["0049 30 1234567"] = ann, ["030 123 45 67"] = ann, ["1234567"] = ann,
            ["01717654321"] = bob, ["+49 171 7654321"] = bob, ["123"] = eve, ["+49 30 5555 123"] = eve, ["0305555124"] = dan, ["124"] = dan,
            ["0301234568"] = null, ["anonymous"] = null, [""] = null, ["webrtc." + Guid.NewGuid()] = null,
        };
        foreach (var search in expected)
        {
            List<int> ids = new List<int>(), phoneIds = new List<int>();
            var callers = new List<TH_Caller>();
            var want = search.Value == null ? new int[0] : new[] { search.Value.Value };
            // All three lookups must agree on the count and on the caller found.
            Assert.Equal(want.Length, sql.GetCallerIdFromNumber(search.Key, 1, 6, -1, ref ids));
            Assert.Equal(want, ids);
            Assert.Equal(want.Length, sql.GetPhoneNumberIdFromNumber(search.Key, 1, 6, -1, ref phoneIds));
            // Phone ids are turned back into their owners, so that they can be compared with the
            // caller ids.
            Assert.Equal(want, phoneIds.Select(p => sql.GetCallerIdFromPhoneNumberId(p, out int owner) ? owner : 0));
            Assert.Equal(want.Length, sql.GetCallerInfoFromNumber(search.Key, 1, 6, -1, false, ref callers));
            Assert.Equal(want, callers.Select(c => c.CallerID));
        }

        // The first invitation has no caller, and the second is linked to Ann through CallerID.
        TH_WebRTC door = new TH_WebRTC { FullName = "Door One", Email = "door@example.org", Label = "Studio cam" }, annsDoor = new TH_WebRTC { FullName = "Ann's door", CallerID = ann, Label = "Ann cam" };
        // Each invitation gets a string id, which is then looked up as "webrtc." plus that id.
        Assert.True(sql.WriteWebRtcInvitation(ref door, out string doorId) & sql.WriteWebRtcInvitation(ref annsDoor, out string annsDoorId));
        var found = new List<int>();
        var infos = new List<TH_Caller>();
        Assert.Equal(1, sql.GetCallerIdFromNumber("webrtc." + doorId, 1, 6, -1, ref found));
        // An invitation with no caller yields the anonymous invalid caller id instead of no
        // result.
        Assert.Equal(SqlInterfaceClass.INVALID_CALLER_ID_ANONYMOUS, found.Single());
        Assert.Equal(1, sql.GetCallerInfoFromNumber("webrtc." + doorId, 1, 6, -1, true, ref infos));
        // The invitation's FullName, Email and Label come back as LastName, Email and Field0.
        Assert.Equal((SqlInterfaceClass.INVALID_CALLER_ID_ANONYMOUS, "Door One", "door@example.org", "Studio cam"), (infos[0].CallerID, infos[0].LastName, infos[0].Email, infos[0].Field0));
        // The prefix also matches when its case differs, as in "WebRTC.".
        Assert.Equal(1, sql.GetCallerInfoFromNumber("WebRTC." + annsDoorId, 1, 6, -1, true, ref infos));
        // A linked invitation returns Ann's caller id and last name, with Field0 taken from the
        // invitation's label.
        Assert.Equal((ann, "Ann", "Ann cam"), (infos[0].CallerID, infos[0].LastName, infos[0].Field0));
        // With that flag true, a plain number that does match Ann returns no caller.
        Assert.Equal(0, sql.GetCallerInfoFromNumber("0301234567", 1, 6, -1, true, ref infos));
        Assert.Empty(messages);
    }

    [Fact]
    public void CountriesAndCities()
    {
        var messages = new List<string>();
        var sql = Open(server.NewDatabase(), messages);
        // With true the name is read as an ISO code, with false as a country name in any case; an
        // unknown name gives 0.
        Assert.Equal((2L, 2L, 0L), (sql.GetCountryCodeIdFromName("at", true), sql.GetCountryCodeIdFromName("ÖSTERREICH", false), sql.GetCountryCodeIdFromName("Atlantis", false)));
        // An unknown id gives "<national>" as its name.
        Assert.Equal(("AT", "Österreich", "<national>"), (sql.GetCountryNameFromCountryCodeId(2, true), sql.GetCountryNameFromCountryCodeId(2, false), sql.GetCountryNameFromCountryCodeId(99, false)));
        // An unknown id gives an empty country code.
        Assert.Equal(("+41", ""), (sql.GetCountryCodeFromCountryCodeId(3), sql.GetCountryCodeFromCountryCodeId(99)));
        List<string> names = new List<string>(); List<int> ids = new List<int>();
        // The mode argument picks the form of each entry: mode 3 is "Name (ISO)", ordered AT, CH,
        // DE, so ids 2, 3, 1.
        Assert.Equal(3, sql.GetCountriesFromName("*", 3, ref names, ref ids));
        Assert.Equal(new[] { "Österreich (AT)", "Schweiz (CH)", "Deutschland (DE)" }, names);
        Assert.Equal(new[] { 2, 3, 1 }, ids);
        // Mode 0 gives bare names in alphabetical order.
        Assert.Equal(3, sql.GetCountriesFromName("*", 0, ref names, ref ids));
        Assert.Equal(new[] { "Deutschland", "Österreich", "Schweiz" }, names);
        // A leading part of the name matches, and mode 1 adds the dialling code.
        Assert.Equal(1, sql.GetCountriesFromName("Sch", 1, ref names, ref ids));
        Assert.Equal(new[] { "Schweiz (+41)" }, names);
        // Mode 2 returns only the ISO code; "D" matches Deutschland alone.
        Assert.Equal(1, sql.GetCountriesFromName("D", 2, ref names, ref ids));
        Assert.Equal(new[] { "DE" }, names);

        Assert.True(sql.AddNewCityFromCityName("Berlin", 30, out int berlin, false));
        // The second argument may be null, as it is for Bern.
        Assert.True(sql.AddNewCityFromCityName("Bern", null, out int bern, false));
        // A name that differs only in case counts as a duplicate: the call returns false with id
        // 0.
        Assert.False(sql.AddNewCityFromCityName("BERLIN", null, out int again, false));
        Assert.Equal(0, again);
        Assert.True(sql.GetCityIdFromCityName("berlin", out int found, false));
        Assert.Equal(berlin, found);
        Assert.False(sql.GetCityIdFromCityName("Paris", out found, false));
        Assert.Equal(0, found);
        // Setting group 0 again resolves the local city name to a city id.
        Set(sql, 0, "Intern", "Bern", "Schweiz", "3", "031");
        Assert.Equal(bern, sql.LocalTownId);
        // The partial name "Ber" resolves to Berlin, not Bern.
        Set(sql, 0, "Intern", "Ber", "Deutschland", "0", "030");
        Assert.Equal(berlin, sql.LocalTownId);
        Assert.Empty(messages);
    }

    [Fact]
    public void NumbersAreStoredFoundAndShownPerSetting()
    {
        var messages = new List<string>();
        var sql = Open(server.NewDatabase(), messages);
        // Local settings become Vienna with area code 01, and "Hausruf" as the internal label.
        Set(sql, 0, "Hausruf", "Wien", "Österreich", "2", "01");
        Set(sql, 2, "6", "3", "01999", "3", "0305555");
        // 234567 is completed to +431234567, 0316 123456 becomes +43316123456, 123 stays internal
        // and the German number stays as it is.
        int id = Caller(sql, "Gruber", "234567", "0316 123456", "+49 30 1234567", "123");
        Assert.Equal(new[] { "+431234567", "+43316123456", "+49301234567", "123" }, Numbers(sql, id, false));
        // The local number is shown with its area code and a space, the other Austrian number
        // nationally, the German one internationally, and 123 with the label.
        Assert.Equal(new[] { "01 234567", "0316123456", "+49301234567", "Hausruf 123" }, Numbers(sql, id, true));
        var found = new List<int>();
        Assert.Equal(1, sql.GetCallerIdFromNumber("0043 1 234567", 1, 6, -1, ref found));
        // The same number is found when the fourth argument is 0 but not when it is 6.
        Assert.Equal(1, sql.GetCallerIdFromNumber("01 999 123", 1, 0, -1, ref found));
        Assert.Equal(0, sql.GetCallerIdFromNumber("01 999 123", 1, 6, -1, ref found));
        // With the two extra values, the Vienna and German numbers of a new caller are shown in
        // international form and 123 bare, while the 0316 number is not added this time.
        Set(sql, 0, "Hausruf", "Wien", "Österreich", "2", "01", "+43", "1");
        Assert.Equal(new[] { "+431234567", "+49301234567", "123" }, Numbers(sql, Caller(sql, "Huber", "234567", "+49 30 1234567", "123"), true));
        Assert.Empty(messages);
    }

    [Fact]
    public void ContentFilterKeepsCallersOfOtherFiltersApart()
    {
        var messages = new List<string>();
        string db = server.NewDatabase();
        var sql = Open(db, messages, contentFilter: "1");
        TH_Caller a = new TH_Caller { LastName = "Five" }, b = new TH_Caller { LastName = "Seven" };
        // The filter id passed when adding is stored in the caller's FilterID.
        Assert.True(sql.AddCallerInfo(ref a, 5, out int five) & sql.AddCallerInfo(ref b, 7, out int seven));
        Assert.Equal(new int?[] { 5, 7 }, new[] { a.FilterID, b.FilterID });
        // Both callers get the same number, so only the filter can tell them apart.
        foreach (var id in new[] { five, seven }) Assert.True(sql.AddNewPhoneNumberForCallerId(id, "030 999888", 1, out _));
        foreach (var (filter, id, other) in new[] { (5, five, 7), (7, seven, 5) })
        {
            List<int> ids = new List<int>(), phoneIds = new List<int>();
            var callers = new List<TH_Caller>();
            // Under each filter, all three lookups find just that filter's caller, whatever form
            // the number is given in.
            Assert.Equal(1, sql.GetCallerIdFromNumber("030999888", 1, 6, filter, ref ids));
            Assert.Equal(1, sql.GetPhoneNumberIdFromNumber("+4930999888", 1, 6, filter, ref phoneIds));
            Assert.Equal(1, sql.GetCallerInfoFromNumber("030 999 888", 1, 6, filter, false, ref callers));
            Assert.Equal(new[] { id, id, id }, new[] { ids[0], sql.GetCallerIdFromPhoneNumberId(phoneIds[0], out int owner) ? owner : 0, callers[0].CallerID });
            Assert.True(sql.GetCallerInfoFromCallerId(id, filter, false, out _, false));
            // Reading another filter's caller fails unless the third argument is true.
            Assert.False(sql.GetCallerInfoFromCallerId(id, other, false, out _, false));
            Assert.True(sql.GetCallerInfoFromCallerId(id, other, true, out _, false));
        }
        var all = new List<TH_Caller>();
        // A connection opened with content filter "0" finds both callers even though filter 5 is
        // passed.
        Assert.Equal(2, Open(db, new List<string>()).GetCallerInfoFromNumber("030999888", 1, 6, 5, false, ref all));
        Assert.Empty(messages);
    }

    [Fact]
    public void ConcurrentEditsAndDeleteOfOneCallerAreResolved()
    {
        List<string> messagesA = new List<string>(), messagesB = new List<string>();
        string db = server.NewDatabase();
        SqlInterfaceClass a = Open(db, messagesA), b = Open(db, messagesB);
        int id = Caller(a, "Lee");
        // Both connections hold the same caller row before either writes.
        Assert.True(a.GetCallerInfoFromCallerId(id, -1, false, out TH_Caller forA, false) & b.GetCallerInfoFromCallerId(id, -1, false, out TH_Caller forB, false));
        forB.FirstName = "Anne";
        forB.Email = "anne@example.org";
        Assert.True(b.WriteCallerInfo(id, -1, ref forB));
        forA.LastName = "Leigh";
        // A writes its stale copy after B's change, yet the merged row keeps B's first name and
        // email alongside A's new last name.
        Assert.True(a.WriteCallerInfo(id, -1, ref forA));
        // A new connection reads what is actually stored.
        Assert.True(Open(db, messagesB).GetCallerInfoFromCallerId(id, -1, false, out TH_Caller merged, false));
        Assert.Equal(("Anne", "Leigh", "anne@example.org"), (merged.FirstName, merged.LastName, merged.Email));
        Assert.True(b.WriteDataPrivacyValue(id, true));
        // A deletes after B changed the privacy flag; the delete still succeeds.
        Assert.True(a.DeleteCallerInfo(id, true));
        // A reports its conflicts as two "Row not found or changed" messages, while B sends none.
        Assert.Equal(2, messagesA.Count(m => m.Contains("Row not found or changed")));
        Assert.False(Open(db, messagesB).IsCallerIdAvailable(id));
        Assert.Empty(messagesB);
    }
}
