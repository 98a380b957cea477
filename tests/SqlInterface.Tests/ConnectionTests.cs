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
        var sql = server.Connect(null, messages);
        Assert.True(sql.IsDatabaseOpen());
        Assert.True(sql.TestConnection(false));
        Assert.True(sql.ReconnectServer());
        sql.DisconnectServer();
        Assert.False(sql.IsDatabaseOpen());
        Assert.Empty(messages);
    }

    [Fact]
    public void SchemaUpdateOnNewDatabaseThenNothingToDo()
    {
        var messages = new List<string>();
        string database = server.NewDatabase();
        var sql = server.Connect(database, messages);
        Assert.Empty(messages);
        Assert.False(sql.DatabaseTableUpdateCheck());
        var db = new CallerDataContext(sql.BuildConnectString(server.DataSource, database, SqlServerFixture.User, SqlServerFixture.Password, ""));
        foreach (var table in db.Mapping.GetTables())
            db.GetTable(table.RowType.Type).Cast<object>().FirstOrDefault();
        Assert.Equal(175, db.ExecuteQuery<int>("SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'TH_CallHistory' and COLUMN_NAME = 'PhoneNumber'").Single());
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
        Assert.False(sql.ConnectServer(server.DataSource, database ?? server.NewDatabase(), SqlServerFixture.User, password, "", ref error));
        Assert.Contains(expected, error);
        Assert.Contains(messages, m => m.Contains(expected));
    }
}
