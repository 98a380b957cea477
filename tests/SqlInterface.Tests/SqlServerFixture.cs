/*
 * Runs one server process for the whole SqlServer test collection. The constructor picks a free
 * loopback port, starts the built server DLL under dotnet with that port, a temporary data folder
 * and the login, and waits until the port accepts connections. NewDatabase creates numbered
 * databases and applies the base table script batch by batch, Connect hands out a connected
 * SqlInterfaceClass, and Dispose stops the process and deletes the data folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using SqlInterface;
using Xunit;

// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port with a fresh data folder, once for all tests
// of the "SqlServer" collection, and stops it afterwards.
public sealed class SqlServerFixture : IDisposable
{
    public const string User = "sa", Password = "Test1234!";
    /// <summary>
    /// Static and incremented with Interlocked, so database names stay unique across threads and
    /// instances.
    /// </summary>
    static int databases;
    readonly Process server;
    readonly string dataDir = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
    public readonly string DataSource;

    public SqlServerFixture()
    {
        // Port 0 lets the system choose a free port; the listener is stopped again so the server
        // can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // SQL Server data sources take host and port separated by a comma.
        DataSource = "127.0.0.1," + port;
        server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(Root, "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll")}\" {port} \"{dataDir}\" {User}={Password}") { UseShellExecute = false });
        // Polls every 100 ms; the exception filter lets the SocketException escape after 20
        // seconds, so construction fails instead of waiting forever.
        for (var until = DateTime.Now.AddSeconds(20); ; Thread.Sleep(100))
            try { using (new TcpClient("127.0.0.1", port)) break; }
            catch (SocketException) when (DateTime.Now < until) { }
    }

    public static string Root
    {
        get
        {
            // Walks up from the test output folder until it finds the directory holding "stubs",
            // which is used as the root for the server DLL and the SQL script.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    // A new database with the base schema script applied, as an installer does it.
    public string NewDatabase()
    {
        string name = "CallerTest" + Interlocked.Increment(ref databases);
        Execute("master", "CREATE DATABASE [" + name + "]");
        // GO is a batch separator, not a SQL statement, so the script is split on lines holding
        // only GO and each non-blank batch is run alone.
        foreach (var batch in Regex.Split(File.ReadAllText(Path.Combine(Root, "002_SqlInterface/sql/CreateBaseTables.sql")), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            if (batch.Trim().Length > 0) Execute(name, batch);
        return name;
    }

    public void Execute(string database, string sql)
    {
        using (var c = new SqlConnection(new SqlInterfaceClass().BuildConnectString(DataSource, database, User, Password, "")))
        using (var cmd = new SqlCommand(sql, c))
        {
            c.Open();
            cmd.ExecuteNonQuery();
        }
    }

    // A SqlInterfaceClass connected to the database (a new one when null), its messages collected in messages.
    public SqlInterfaceClass Connect(string database, List<string> messages)
    {
        var sql = new SqlInterfaceClass();
        sql.SendMsgHandler += (s, e) => messages.Add(e.Message);
        string error = null;
        // On failure the assertion shows the error and every collected message.
        Assert.True(sql.ConnectServer(DataSource, database ?? NewDatabase(), User, Password, "", ref error), error + string.Join("\n", messages));
        return sql;
    }

    public void Dispose()
    {
        // Kills the server only if it still runs, and waits up to five seconds for it to end so
        // the data folder can be freed.
        if (!server.HasExited) server.Kill();
        server.WaitForExit(5000);
        // A folder still in use stays behind rather than failing the run.
        try { Directory.Delete(dataDir, true); } catch (IOException) { }
    }
}

/// <summary>
/// Binds the fixture to the collection name used by the test classes.
/// </summary>
[CollectionDefinition("SqlServer")]
public class SqlServerCollection : ICollectionFixture<SqlServerFixture> { }
