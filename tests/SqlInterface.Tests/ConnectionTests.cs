/*
 * Tests connecting SqlInterfaceClass to SQL Server: connecting, testing, reconnecting and
 * disconnecting; creating the schema on a new database and upgrading an older one; and the error
 * text for a bad login or a missing database. Connections come from server.Connect or from
 * ConnectServer directly. Messages from SendMsgHandler are collected to check what the upgrade and
 * the failures report.
 */
using System.Collections.Generic;
using System.Linq;
using SqlInterface;
using Xunit;

[Collection("SqlServer")]
public class ConnectionTests
{
    readonly SqlServerFixture server;
    public ConnectionTests(SqlServerFixture server) { this.server = server; }

    [Fact]
    public void ConnectTestReconnectAndDisconnect()
    {
        var messages = new List<string>();
        // A null database name connects without a per-test database.
        var sql = server.Connect(null, messages);
        Assert.True(sql.IsDatabaseOpen());
        Assert.True(sql.TestConnection(false));
        Assert.True(sql.ReconnectServer());
        sql.DisconnectServer();
        Assert.False(sql.IsDatabaseOpen());
        Assert.Empty(messages);
        // An instance that was never connected returns false here.
        Assert.False(new SqlInterfaceClass().UpdateMessageTable());
    }

    [Fact]
    public void SchemaUpdateOnNewDatabaseThenNothingToDo()
    {
        var messages = new List<string>();
        string database = server.NewDatabase();
        var sql = server.Connect(database, messages);
        Assert.Empty(messages);
        // A schema just created by connecting needs no update, so the check returns false.
        Assert.False(sql.DatabaseTableUpdateCheck());
        var db = new CallerDataContext(sql.BuildConnectString(server.DataSource, database, SqlServerFixture.User, SqlServerFixture.Password, ""));
        // Reading one row from every mapped table throws if a mapping and its table disagree.
        foreach (var table in db.Mapping.GetTables())
            db.GetTable(table.RowType.Type).Cast<object>().FirstOrDefault();
        Assert.Equal(175, db.ExecuteQuery<int>("SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TH_CallHistory' and COLUMN_NAME = 'PhoneNumber'").Single());
    }

    [Fact]
    public void SchemaUpdateOnAnOlderDatabase()
    {
        var messages = new List<string>();
        string database = server.NewDatabase();
        // An old TH_Layouts table and two empty numbers exist before connecting, so the connect
        // runs the upgrade on them.
        server.Execute(database, "CREATE TABLE TH_Layouts(ID int PRIMARY KEY IDENTITY, FieldName nvarchar(255)); INSERT INTO TH_Layouts (FieldName) VALUES (N'Name')");
        server.Execute(database, "INSERT INTO TH_PhoneNumber (CallerID, PhoneNumber) VALUES (7, ''), (7, NULL)");
        var sql = server.Connect(database, messages);
        // The empty-string number is replaced and the NULL number deleted, with one message each.
        Assert.Equal(new[] { "Eliminated empty PhoneNumber for CallerId:7", "Deleted empty PhoneNumber for CallerId:7" }, messages);
        var db = new CallerDataContext(sql.BuildConnectString(server.DataSource, database, SqlServerFixture.User, SqlServerFixture.Password, ""));
        // The remaining row of caller 7 holds the placeholder "***".
        Assert.Equal("***", db.TH_PhoneNumbers.Single(n => n.CallerID == 7).PhoneNumber);
        bool updated = false;
        // A later call still returns true.
        Assert.True(sql.EliminatateEmptyPhoneNumbersIfAvailable(ref updated));
        // only the entry that is wrong is moved to a new id
        db.ExecuteCommand("UPDATE TH_PhoneType SET ConnectionType = 0 WHERE PhoneTypeID = 6");
        Assert.True(sql.ReconnectServer());
        // ReconnectServer runs the upgrade again; afterwards the types above id 3 read TEAMS,
        // WhatsApp and WhatsApp.
        Assert.Equal(new[] { "TEAMS", "WhatsApp", "WhatsApp" }, db.TH_PhoneTypes.Where(t => t.PhoneTypeID > 3).Select(t => t.PhoneType).ToArray());
        // The reconnect adds no messages to the two from the first connect.
        Assert.Equal(2, messages.Count);
    }

    [Theory]
    [InlineData("wrong", null, "Login failed")]
    [InlineData(SqlServerFixture.Password, "NoSuchDatabase", "Cannot open database")]
    public void WrongPasswordOrDatabaseIsReported(string password, string database, string expected)
    {
        var messages = new List<string>();
        var sql = new SqlInterfaceClass();
        sql.SendMsgHandler += (s, e) => messages.Add(e.Message);
        string error = null;
        // A null database is replaced by a new one, so that in the first case only the password is
        // wrong.
        Assert.False(sql.ConnectServer(server.DataSource, database ?? server.NewDatabase(), SqlServerFixture.User, password, "", ref error));
        Assert.Contains(expected, error);
        // The same text appears in the returned error and in a sent message.
        Assert.Contains(messages, m => m.Contains(expected));
    }
}
