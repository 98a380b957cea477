/*
 * Exercises the content-filter, WebRTC invitation, social media account and database-information
 * calls of SqlInterfaceClass against a server process shared through the SqlServer collection
 * fixture, plus a second class of helpers that need no server. Each server test gets its own fresh
 * database through SqlServerFixture.Connect or NewDatabase, then reads results back either through
 * the library's own list calls or directly through a CallerDataContext built by Context. The
 * helpers Cf, Records, Write and Invitations wrap the out- and ref-parameter calls so that
 * assertions compare one tuple or list. Records and Invitations also check that each returned
 * count equals the list length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BraviRix;
using SqlInterface;
using Xunit;

// Content filters, WebRTC invitations, social media accounts and database information against the SQL Server stand-in.
[Collection("SqlServer")]
public class FilterInvitationTests
{
    /// <summary>
    /// xUnit injects the same fixture into every test of the collection, so the tests share one
    /// server process but isolate their data by using separate databases.
    /// </summary>
    readonly SqlServerFixture server;
    public FilterInvitationTests(SqlServerFixture server) { this.server = server; }

    /// <summary>
    /// Packs the result flag and the four out values of ContentFilterIo into one tuple; omitted
    /// arguments default to null strings and zero integers, so each call names only what it sets,
    /// with p5 carrying a filter id where one is needed.
    /// </summary>
    static (bool Ok, int Id, string Out1, string Out2, int Out3) Cf(SqlInterfaceClass sql, int function, string p1 = null, string p2 = null, string p3 = null, int p4 = 0, int p5 = 0)
    {
        bool ok = sql.ContentFilterIo(function, p1, p2, p3, p4, p5, out int id, out string o1, out string o2, out int o3);
        return (ok, id, o1, o2, o3);
    }

    /// <summary>
    /// An id of 0 reads every filter (17 after one is added to the 16 defaults), while an unknown
    /// id such as 99 gives an empty list.
    /// </summary>
    static List<ContentFilterItem> Records(SqlInterfaceClass sql, int id = 0)
    {
        var records = new List<ContentFilterItem>();
        int count = sql.GetContentFilterRecords(id, ref records);
        Assert.Equal(records.Count, count);
        return records;
    }

    /// <summary>
    /// Opens a separate data context on the same database, used to read or change rows without
    /// going through the SqlInterfaceClass instance under test.
    /// </summary>
    CallerDataContext Context(string db) => new CallerDataContext(new SqlInterfaceClass().BuildConnectString(server.DataSource, db, SqlServerFixture.User, SqlServerFixture.Password, ""));

    [Fact]
    public void ContentFilterLoginListAssignAndClear()
    {
        var sql = server.Connect(null, new List<string>());
        // Function 5 without an id in p5 adds a filter, and the new one gets id 17 because the 16
        // default filters come first.
        var added = Cf(sql, 5, "Kids", "kid", "secret");
        Assert.Equal((true, 17), (added.Ok, added.Id));
        var list = Cf(sql, 2);
        // Function 2 lists only filters that have a login, each id and title ending in U+2000,
        // with Out3 counting them; the defaults have none, so only the new filter appears.
        Assert.Equal((true, "17\u2000", "Kids\u2000", 1), (list.Ok, list.Out1, list.Out2, list.Out3));
        // A wrong password and an unknown login name both fail.
        Assert.False(Cf(sql, 0, "kid", "wrong").Ok);
        Assert.False(Cf(sql, 0, "nobody", "secret").Ok);
        // Function 3 reports the current filter, which is 0 before any login.
        Assert.Equal(0, Cf(sql, 3).Id);
        var login = Cf(sql, 0, "kid", "secret");
        Assert.Equal((true, 17, "Kids"), (login.Ok, login.Id, login.Out1));
        Assert.Equal("Kids", Cf(sql, 3).Out1);
        // Function 1 clears the current filter back to id 0 and an empty title.
        var cleared = Cf(sql, 1);
        Assert.Equal((true, 0, ""), (cleared.Ok, cleared.Id, cleared.Out1));
        // Function 7 selects a filter by the id in p5; for the unknown id 99 the title falls back
        // to "Filter ID " plus the number.
        var assigned = Cf(sql, 7, p5: 3);
        Assert.Equal((3, "Filter 3"), (assigned.Id, assigned.Out1));
        Assert.Equal("Filter ID 99", Cf(sql, 7, p5: 99).Out1);
        Assert.False(Cf(sql, 4).Ok);
        // The 16 defaults plus the one added filter.
        Assert.Equal(17, Records(sql).Count);
        var record = Records(sql, 17).Single();
        Assert.Equal(("Kids", "kid", "secret"), (record.Title, record.LoginName, record.PasswordHash));
        Assert.Empty(Records(sql, 99));
    }

    [Fact]
    public void ContentFilterEditChangesLoginAndPassword()
    {
        var sql = server.Connect(null, new List<string>());
        int id = Cf(sql, 5, "Kids", "kid", "secret").Id;
        // Passing the existing id in p5 turns function 5 into an edit that replaces title, login
        // name and password.
        Assert.True(Cf(sql, 5, "Teens", "teen", "new", 0, id).Ok);
        // After the edit, the old password no longer logs in under the new login name.
        Assert.False(Cf(sql, 0, "teen", "secret").Ok);
        Assert.Equal("Teens", Cf(sql, 0, "teen", "new").Out1);
        // Storing an empty password lets the login succeed with any password.
        Assert.True(Cf(sql, 5, "Teens", "teen", "", 0, id).Ok);
        Assert.True(Cf(sql, 0, "teen", "any").Ok);
        // A new filter reusing an existing login name is refused.
        Assert.False(Cf(sql, 5, "Twins", "teen", "").Ok);
        // The non-short-circuit & makes both adds run: empty login names may repeat.
        Assert.True(Cf(sql, 5, "Open", "", "").Ok & Cf(sql, 5, "Open too", "", "").Ok);
        // A null login name is stored as null, and from then on no login under the old name
        // succeeds.
        Assert.True(Cf(sql, 5, "Teens", null, "", 0, id).Ok);
        var record = Records(sql, id).Single();
        Assert.Equal(("Teens", null, ""), (record.Title, record.LoginName, record.PasswordHash));
        Assert.False(Cf(sql, 0, "teen", "any").Ok);
        // No filter has a login any more, so the list count is 0.
        Assert.Equal(0, Cf(sql, 2).Out3);
    }

    [Fact]
    public void ContentFilterDeleteAndCountTouchOnlyTheirFilter()
    {
        string db = server.NewDatabase();
        var sql = server.Connect(db, new List<string>());
        // Two callers on filter 2, one on filter 3 and one without a filter.
        foreach (int? filter in new int?[] { 2, 2, 3, null })
        {
            var caller = new TH_Caller { LastName = "Lee", FilterID = filter };
            Assert.True(sql.AddCallerInfo(ref caller, -1, out _));
        }
        var setup = new List<string> { "0", "4", "0", "-1", "1" };
        sql.SetParameter(3, ref setup);
        // Whole seconds: the datetime2(0) columns would round a DateTime.Now and the delete would then meet a change conflict.
        foreach (int filter in new[] { 2, 3 })
            Assert.True(sql.WriteCallHistory("030123" + filter, 0, 0, 16, 6, 0, DateTime.Today, DateTime.Today.AddMinutes(1), true, 0, 0, 60, null, null, false, false, filter));
        // Function 8 counts the callers per filter, with 0 counting those without one: filter 0
        // gives 1, filter 2 gives 2, filter 3 gives 1.
        Assert.Equal(new[] { 1, 2, 1 }, new[] { 0, 2, 3 }.Select(f => Cf(sql, 8, p5: f).Out3));
        // Function 6 deletes filter 2.
        Assert.True(Cf(sql, 6, p5: 2).Ok);
        // Filter 0 still counts 1, so the callers of the deleted filter are not moved to "no
        // filter"; filter 2 now counts 0.
        Assert.Equal(new[] { 1, 0, 1 }, new[] { 0, 2, 3 }.Select(f => Cf(sql, 8, p5: f).Out3));
        // The call history row written for filter 2 goes with it, and only filter 3's row remains.
        Assert.Equal(new int?[] { 3 }, Context(db).TH_CallHistories.Select(h => h.FilterID).ToArray());
    }

    [Fact]
    public void ContentFilterDefaultsAndResetRestoreFilters()
    {
        string db = server.NewDatabase();
        var messages = new List<string>();
        var sql = server.Connect(db, messages);
        // Adds a filter with id 17, renames default filter 2 and removes default filter 5 directly
        // in the database.
        Cf(sql, 5, "Kids", "kid", "secret");
        Cf(sql, 5, "Renamed", "", "", 0, 2);
        Context(db).ExecuteCommand("DELETE FROM TH_ContentFilter WHERE FilterID = {0}", 5);
        // The update puts back the missing default 5, keeping both the rename and the added
        // filter, in id order.
        Assert.True(sql.UpdateContentFilterDefaultData());
        var defaults = Enumerable.Range(1, 16).Select(n => "Filter " + n).ToList();
        Assert.Equal(defaults.Select(t => t == "Filter 2" ? "Renamed" : t).Concat(new[] { "Kids" }), Records(sql).Select(f => f.Title));
        sql = server.Connect(db, messages); // the filters as read back from the database
        // Function 9 with p4 = 1 resets to exactly the 16 defaults: it undoes the rename and drops
        // the added filter.
        Assert.True(Cf(sql, 9, p4: 1).Ok);
        Assert.Equal(defaults, Records(sql).Select(f => f.Title));
        // Neither the update nor the reset sends a message.
        Assert.Empty(messages);
    }

    /// <summary>
    /// Records every non-null error with its source before passing it on to the base handler.
    /// </summary>
    class Recorder : SqlInterfaceClass
    {
        public readonly List<(string Source, Exception Error)> Errors = new List<(string, Exception)>();
        public override void SendErrorMsg(Exception e, string source) { if (e != null) Errors.Add((source, e)); base.SendErrorMsg(e, source); }
    }

    [Fact]
    public void ContentFilterResetReportsTheErrorOfItsRetry()
    {
        string db = server.NewDatabase(), error = null;
        var sql = new Recorder();
        Assert.True(sql.ConnectServer(server.DataSource, db, SqlServerFixture.User, SqlServerFixture.Password, "", ref error));
        // Reading the filters first and then changing two of their rows directly leaves the
        // instance holding outdated rows for the reset.
        Records(sql);
        Context(db).ExecuteCommand("UPDATE TH_ContentFilter SET Title = {0} WHERE FilterID < 3", "changed elsewhere");
        Cf(sql, 9, p4: 1);
        // The reset reports under two sources, and the distinct exception objects show that the
        // second report is a new error rather than the first one sent again.
        Assert.Equal(new[] { "ResetContentFilterData2", "ResetContentFilterData3" }, sql.Errors.Select(e => e.Source));
        Assert.NotSame(sql.Errors[0].Error, sql.Errors[1].Error);
    }

    /// <summary>
    /// Parameter set 4 takes the device name as its second entry, and the invitation is written
    /// under that device; the returned string is the invitation id.
    /// </summary>
    static string Write(SqlInterfaceClass sql, string device, TH_WebRTC invitation)
    {
        var parameters = new List<string> { "0", device };
        sql.SetParameter(4, ref parameters);
        Assert.True(sql.WriteWebRtcInvitation(ref invitation, out string id));
        return id;
    }

    /// <summary>
    /// type selects the kind of list, filter the subset of invitations and text the search; fields
    /// are joined with '|', and ids receives one number per line.
    /// </summary>
    static List<string> Invitations(SqlInterfaceClass sql, int type, int filter = 0, string text = null, List<int> ids = null)
    {
        var lines = new List<string>();
        ids = ids ?? new List<int>();
        int count = sql.GetWebRtcInvitations(type, 0, null, null, filter, 100, 0, text, ref lines, ref ids, '|');
        Assert.Equal(lines.Count, count);
        return lines;
    }

    // Ann Lee (a caller) invited as "Nick Stage"; Bob expired, Cid expires tomorrow, Dan is on another device.
    SqlInterfaceClass InvitationData(out int annId)
    {
        var sql = server.Connect(null, new List<string>());
        var ann = new TH_Caller { FirstName = "Ann", LastName = "Lee", Email = "ann@example.org" };
        // An index of -1 adds a new caller, and its id links the second invitation to that caller.
        sql.AddCallerInfo(ref ann, -1, out annId);
        Write(sql, "Desk2", new TH_WebRTC { Label = "Elsewhere", FullName = "Dan Dole", Email = "dan@example.org" });
        Write(sql, "Desk1", new TH_WebRTC { Label = "Morning", FullName = "Nick Stage", Email = "stage@example.org", CallerID = annId, TalkbackSupport = 1, TalkbackLabel = "TB1" });
        Write(sql, "Desk1", new TH_WebRTC { Label = "Guests", FullName = "Bob Brown", Email = "bob@example.org", ExpirationUtc = DateTime.UtcNow.AddDays(-1) });
        Write(sql, "Desk1", new TH_WebRTC { Label = "Guests", FullName = "Cid Cole", Email = "cid@example.org", ExpirationUtc = DateTime.UtcNow.AddDays(1) });
        return sql;
    }

    [Fact]
    public void InvitationListsPerItemType()
    {
        var sql = InvitationData(out int annId);
        var ids = new List<int>();
        // Type 1 lists this device's unexpired invitations by full name, in name order; ids gets
        // the linked caller id per line, 0 when none is linked.
        Assert.Equal(new[] { "Cid Cole| (|cid@example.org|, )|", "Nick Stage| (|stage@example.org|, )|" }, Invitations(sql, 1, ids: ids));
        Assert.Equal(new[] { 0, annId }, ids);
        // Type 2 lists emails and says whether the invitation is linked to a caller.
        Assert.Equal(new[] { "cid@example.org| (|Cid Cole|, not in DB)|", "stage@example.org| (|Nick Stage|, in DB)|" }, Invitations(sql, 2));
        // Type 3 lists distinct labels across every device and expiry, so the other device's label
        // and the expired invitation's label both appear.
        Assert.Equal(new[] { "Elsewhere", "Guests", "Morning" }, Invitations(sql, 3));
        Assert.Equal(new[] { "TB1" }, Invitations(sql, 4));
        ids.Clear();
        // Type 5 gives full detail lines ordered by invitation id, with the full name in field 6
        // and the invitation ids collected in ids.
        var details = Invitations(sql, 5, ids: ids).Select(l => l.Split('|')).ToList();
        Assert.Equal(new[] { "Nick Stage", "Cid Cole" }, details.Select(d => d[6]));
        Assert.Equal(new[] { 2, 4 }, ids);
        // Field 0 is the invitation id, 2 the caller id, 4 the email, 5 the label, 17 the talkback
        // support and 18 the talkback label; field 16 is "-1" for the invitation without an expiry
        // and "0" for the one with an expiry.
        Assert.Equal(new[] { "2", annId.ToString(), "stage@example.org", "Morning", "-1", "1", "TB1" }, new[] { 0, 2, 4, 5, 16, 17, 18 }.Select(i => details[0][i]));
        Assert.Equal("0", details[1][16]);
    }

    [Fact]
    public void InvitationFiltersAndSearchText()
    {
        var sql = InvitationData(out _);
        // Filter 0 gives the active invitations, 1 the expired one and 2 the one linked to a
        // caller; 3 and 7 give the same rows as 0 for this data.
        Assert.Equal(new[] { "Cid Cole", "Nick Stage" }, Invitations(sql, 1, 0).Select(l => l.Split('|')[0]));
        Assert.Equal(new[] { "Bob Brown" }, Invitations(sql, 1, 1).Select(l => l.Split('|')[0]));
        Assert.Equal(new[] { "Nick Stage" }, Invitations(sql, 1, 2).Select(l => l.Split('|')[0]));
        Assert.Equal(new[] { "Cid Cole", "Nick Stage" }, Invitations(sql, 1, 3).Select(l => l.Split('|')[0]));
        Assert.Equal(new[] { "Cid Cole", "Nick Stage" }, Invitations(sql, 1, 7).Select(l => l.Split('|')[0]));
        // The search is case-insensitive and also matches the linked caller's last name, which
        // none of the invitation's own fields contain.
        Assert.Equal(new[] { "Nick Stage" }, Invitations(sql, 1, 0, "lee").Select(l => l.Split('|')[0]));
        // The caller's email is matched, but the line shows the invitation's own email.
        Assert.Equal(new[] { "stage@example.org" }, Invitations(sql, 2, 0, "ann@").Select(l => l.Split('|')[0]));
        Assert.Equal(new[] { "Guests" }, Invitations(sql, 3, 0, "gue"));
        // Type 5 searches the linked caller's first name too.
        Assert.Equal(new[] { "Nick Stage" }, Invitations(sql, 5, 0, "Ann").Select(l => l.Split('|')[6]));
        Assert.Equal(new[] { "Cid Cole" }, Invitations(sql, 5, 0, "cid@").Select(l => l.Split('|')[6]));
        Assert.Empty(Invitations(sql, 5, 0, "nobody"));
        var culture = CultureInfo.CurrentCulture;
        // The type 1 list must return the same rows when the current culture formats dates
        // differently.
        CultureInfo.CurrentCulture = new CultureInfo("fi-FI"); // '.' separates date and time parts
        try { Assert.Equal(new[] { "Cid Cole", "Nick Stage" }, Invitations(sql, 1).Select(l => l.Split('|')[0])); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void InvitationWriteEditAndDelete()
    {
        var sql = server.Connect(null, new List<string>());
        var early = new TH_WebRTC { Label = "Before the device is set", FullName = "Eve Early" };
        // An invitation written before any device is set is still stored and listed.
        Assert.True(sql.WriteWebRtcInvitation(ref early, out _));
        Assert.Equal("Eve Early", Invitations(sql, 5).Single().Split('|')[6]);
        var invitation = new TH_WebRTC { Label = "Morning", FullName = "Nick Stage" };
        string id = Write(sql, "Desk1", invitation);
        // Reusing the ClusterID that the first write filled in through ref edits that invitation
        // and returns the same id.
        var edit = new TH_WebRTC { ClusterID = invitation.ClusterID, Label = "Evening", FullName = "Nick Stage" };
        Assert.True(sql.WriteWebRtcInvitation(ref edit, out string editId));
        Assert.Equal(id, editId);
        var line = Invitations(sql, 5).Single().Split('|');
        // Field 1 holds the id returned by the write.
        Assert.Equal((id, "Evening"), (line[1], line[5]));
        // Deleting an unknown id still reports success, while an empty id fails and deletes
        // nothing.
        Assert.True(sql.DeleteWebRtcInvitation(Guid.NewGuid().ToString()));
        Assert.False(sql.DeleteWebRtcInvitation(""));
        Assert.Single(Invitations(sql, 5));
        Assert.True(sql.DeleteWebRtcInvitation(id));
        Assert.Empty(Invitations(sql, 5));
    }

    [Fact]
    public void SocialMediaAccountsByApplicationType()
    {
        string db = server.NewDatabase();
        var sql = server.Connect(db, new List<string>());
        var context = Context(db);
        // Two accounts of type 1 and one of type 2, inserted directly in the database.
        context.TH_SocialMediaAccounts.InsertAllOnSubmit(new[] { ("Twitter Main", 1), ("Facebook", 2), ("Twitter Second", 1) }.Select(a => new TH_SocialMediaAccount { ApplicationName = a.Item1, ApplicationType = a.Item2 }));
        context.SubmitChanges();
        var names = new List<string>();
        string current = "Twitter Second";
        // Type 0 counts all accounts.
        Assert.Equal(3, sql.GetSocialMediaAccounts(0, ref current, ref names, out string found));
        Assert.Equal(2, sql.GetSocialMediaAccounts(1, ref current, ref names, out found));
        Assert.Equal(new[] { "Twitter Main", "Twitter Second" }, names.OrderBy(n => n));
        // found echoes the current name because it is among the listed accounts.
        Assert.Equal("Twitter Second", found);
        // An unknown type lists nothing and leaves found empty.
        Assert.Equal((0, ""), (sql.GetSocialMediaAccounts(9, ref current, ref names, out found), found));
    }

    [Fact]
    public void DatabaseInternals()
    {
        string db = server.NewDatabase();
        var sql = server.Connect(db, new List<string>());
        var info = new Dictionary<string, string>();
        int count = sql.GetDatabaseInternals(ref info);
        Assert.Equal(info.Count, count);
        // The keys come back as strings: the database name, its state, one data file and one log
        // file, and yes/no membership flags.
        Assert.Equal(new[] { db, "ONLINE", "1", "1", "yes", "no" }, new[] { "database_name", "Status", "DataFiles", "LogFiles", "db_owner", "db_denydatareader" }.Select(k => info[k]));
        Assert.EndsWith(" KB", info["reserved"]);
    }

    [Fact]
    public void TableSizes()
    {
        var sql = server.Connect(null, new List<string>());
        var sizes = new List<string>();
        int count = sql.GetTableSizes(ref sizes);
        Assert.Equal(sizes.Count, count);
        // The first line is a tab-separated header ending in a tab and a newline.
        Assert.Equal("TableName\tSchemaName\trows\tTotalSpaceKB\tTotalSpaceMB\tUsedSpaceKB\tUsedSpaceMB\tUnusedSpaceKB\tUnusedSpaceMB\t\n", sizes[0]);
        // The base script fills TH_ContentFilter with the 16 default rows.
        Assert.Contains(sizes, l => l.StartsWith("TH_ContentFilter\tdbo\t16\t"));
    }
}

// The helpers the library offers, which need no server.
public class LibraryHelperTests
{
    [Fact]
    public void UrlEncodeString()
    {
        var sql = new SqlInterfaceClass();
        // The returned 18 is the length of the encoded text, and ä is escaped as its two UTF-8
        // bytes.
        Assert.Equal(18, sql.UrlEncodeString("a b&c/ä", out string encoded, false));
        Assert.Equal("a%20b%26c%2F%C3%A4", encoded);
        sql.UrlEncodeString("x\\u00e4 &amp; y", out encoded, true);
        Assert.Equal("x%C3%A4%20%26%20y", encoded);
    }

    [Fact]
    public void DecodeEncodedNonAsciiCharacters()
    {
        Assert.Equal("<b> ü\n/ x<", SqlInterfaceClass.DecodeEncodedNonAsciiCharacters("&lt;b&gt; \\u00fc\\n\\/ \\ud83c\\udf89x\\ufe0f&amp;lt;"));
        // These two escaped surrogate pairs are kept and come back as the characters they encode.
        Assert.Equal("\ud83d\udfe0 \ud83c\udc04", SqlInterfaceClass.DecodeEncodedNonAsciiCharacters("\\ud83d\\udfe0 \\ud83c\\udc04"));
    }

    [Fact]
    public void CrcAndHexCrypt()
    {
        // Checked against a fixed value for the input "123456789".
        Assert.Equal(0x906E, CryptHelper.garvidexCrc(Encoding.ASCII.GetBytes("123456789")));
        string crypted = CryptHelper.CryptString("Hallo Welt");
        Assert.Equal("Hallo Welt", CryptHelper.DecryptString(crypted));
        // Changing the first ciphertext character alters only the first decoded character, here to
        // NUL.
        Assert.Equal("\0allo Welt", CryptHelper.DecryptString("0" + crypted.Substring(1)));
        Assert.Equal("Zeile 1\r\nZeile 2", CryptHelper.DecryptString(CryptHelper.CryptString("Zeile 1\r\nZeile 2")));
    }

    [Fact]
    public void AesTextAndBytes()
    {
        string hex = CryptHelper.CryptStringAes("Hallo Welt", "key1");
        // A wrong key gives an empty string rather than an exception.
        Assert.Equal(("Hallo Welt", ""), (CryptHelper.DecryptStringAes(hex, "key1"), CryptHelper.DecryptStringAes(hex, "key2")));
        Assert.Equal("Hallo Welt", CryptHelper.DecryptStringAesFromBytes(CryptHelper.CryptStringAesToBytes("Hallo Welt", "key1"), "key1"));
        byte[] key = null, iv = null;
        // InitKey fills both key and iv from the passphrase through ref.
        Assert.True(AesExtension.InitKey("CHANGEME", ref key, ref iv));
        byte[] bytes = AesExtension.TextToBytes("täst", ref key, ref iv);
        Assert.Equal("täst", AesExtension.BytesToText(bytes, 0, bytes.Length, ref key, ref iv));
    }

    [Fact]
    public void Sha256PasswordHashAndCheck()
    {
        // The token salts the hash, so the check fails with another password or with a null token.
        byte[] token = { 1, 2 }, hash = CryptHelper.GetSha256PasswordHash("pw", token);
        Assert.True(CryptHelper.CheckSha256PasswordHash(hash, "pw", token));
        Assert.False(CryptHelper.CheckSha256PasswordHash(hash, "pX", token));
        Assert.False(CryptHelper.CheckSha256PasswordHash(hash, "pw", null));
        // A hash made without a token checks out without one.
        Assert.True(CryptHelper.CheckSha256PasswordHash(CryptHelper.GetSha256PasswordHash("pw", (byte[])null), "pw", null));
        Assert.Equal("ba7636373b41d9e2f21ad155e806639ad2ece9a3b7841b1c721466f4d865d212", CryptHelper.GetSha256PasswordHash("c", "ab"));
    }

    class Source { public int X { get; set; } public string S { get; set; } public object O { get; set; } public string Inner { get; set; } public int Fixed => 5; }
    /// <summary>
    /// Target differs in O's type, Fixed's private setter, an extra Y and an internal setter on
    /// Inner.
    /// </summary>
    class Target { public int X { get; set; } public string S { get; set; } public string O { get; set; } public int Fixed { get; private set; } public long Y { get; set; } public string Inner { get; internal set; } }

    [Fact]
    public void ReflectionCopyProperties()
    {
        var target = new Target { O = "kept", Y = 9 };
        new Source { X = 3, S = "s", O = "o", Inner = "i" }.CopyProperties(target);
        // CopyProperties copies X, S and Inner, keeps O because its type differs, leaves Fixed at
        // 0 since its setter is private, and does not touch Y.
        Assert.Equal((3, "s", "kept", 0, 9L, "i"), (target.X, target.S, target.O, target.Fixed, target.Y, target.Inner));
        new Source { X = 4, Inner = "j" }.LinqCopyPropertiesIfAvailable(target);
        // The IfAvailable variant skips null source values, so S keeps "s".
        Assert.Equal((4, "s", "j"), (target.X, target.S, target.Inner));
        new Source { X = 5 }.LinqCopyProperties(target);
        // LinqCopyProperties copies nulls too, clearing S and Inner, and O is again kept.
        Assert.Equal((5, (string)null, "kept", (string)null), (target.X, target.S, target.O, target.Inner));
    }
}
