// SqlInterfaceExample: what a host does with SqlInterfaceClass. It connects (SQL authentication), sets the host's
// parameters, adds a caller with a phone number, finds the caller again by that number, writes a call into the call
// history and prints the call list; every SendMsgHandler message is printed.
// Usage: mono SqlInterfaceExample.exe [server [database [user [password]]]]   (defaults from App.config)
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using SqlInterface;

static class Program
{
    static int Main(string[] args)
    {
        string Setting(int i, string key) => args.Length > i ? args[i] : ConfigurationManager.AppSettings[key];
        string server = Setting(0, "Server"), database = Setting(1, "Database"), user = Setting(2, "User"), password = Setting(3, "Password");
        var sql = new SqlInterfaceClass();
        sql.SendMsgHandler += (s, e) => Console.WriteLine($"message {e.MsgType}/{e.Code}: {e.Message}");
        Install(sql.BuildConnectString(server, "master", user, password, ""), sql.BuildConnectString(server, database, user, password, ""), database);

        string error = "";
        if (!sql.ConnectServer(server, database, user, password, "", ref error))
        {
            Console.WriteLine("ConnectServer failed: " + error);
            return 1;
        }
        Console.WriteLine($"connected to {database} on {server}");
        // formatting (in-house label, local town, home country, country code id, area code), line interface SIP,
        // application setup (system index 0, auto lock 4 h)
        var parameters = new List<string> { "Internal", "Berlin", "Deutschland", "0", "030" };
        sql.SetParameter(0, ref parameters);
        parameters = new List<string> { "6", "3", "", "3", "" };
        sql.SetParameter(2, ref parameters);
        parameters = new List<string> { "0", "4", "0" };
        sql.SetParameter(3, ref parameters);

        var caller = new TH_Caller { FirstName = "Ann", LastName = "Lee", Email = "ann.lee@example.org" };
        string number = "+4930" + new Random().Next(1000000, 9999999);
        if (!sql.AddCallerInfo(ref caller, -1, out int callerId) || !sql.AddNewPhoneNumberForCallerId(callerId, number, 1, out int phoneId))
            return 1;
        Console.WriteLine($"added caller {callerId} with phone number {number} (id {phoneId})");

        var found = new List<TH_Caller>();
        sql.GetCallerInfoFromNumber(number, 1, 6, -1, false, ref found);
        foreach (var c in found) Console.WriteLine($"found by {number}: caller {c.CallerID} {c.FirstName} {c.LastName} {c.Email}");

        var end = DateTime.Now;
        sql.WriteCallHistory(number, callerId, 0, 16, 6, 0, end.AddMinutes(-3), end, true, 5, 0, 170, "Ann Lee", null, false, false, -1);
        var calls = new List<string>();
        sql.GetCallHistoryInfos(-1, end.AddDays(-1), 20, 0, 1, "", ref calls);
        Console.WriteLine($"call list ({calls.Count}):");
        foreach (var call in calls) Console.WriteLine("  " + call);
        sql.DisconnectServer();
        return found.Count > 0 && calls.Count > 0 ? 0 : 1;
    }

    // As an installer does: a database that does not exist yet is created and gets the base tables of CreateBaseTables.sql.
    // A database that exists (1801) or a refused login is left to ConnectServer, which reports it.
    static void Install(string master, string target, string database)
    {
        using (var c = new SqlConnection(master))
        {
            try
            {
                c.Open();
                new SqlCommand("CREATE DATABASE [" + database + "]", c).ExecuteNonQuery();
            }
            catch (SqlException e) when (e.Number == 1801 || e.Number == 18456) { return; }
        }
        using (var c = new SqlConnection(target))
        {
            c.Open();
            new SqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CreateBaseTables.sql")), c).ExecuteNonQuery();
        }
        Console.WriteLine($"created database {database} with the base tables");
    }
}
