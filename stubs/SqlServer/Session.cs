// Stand-in for SQL Server (see Program.cs): one login's session, running T-SQL statements on the database's SQLite file.
// The SQLite schema is the catalog: columns are declared with their SQL Server types ("nvarchar(50)", "nvarchar(-1)"
// for max, "int identity"); identity and rowversion values come from triggers, the rowversion counter from "$dbts".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

record Column(string Name, SqlType Type, bool NotNull, string Default, bool Identity, int Pk);

partial class Session : IDisposable
{
    public static string Dir;
    static readonly List<Session> All = new();
    static long tranIds;
    readonly string login, loginDb;
    public string Db;
    SqliteConnection c;
    long tranId, rowCount;
    object identity;
    readonly HashSet<string> tableVars = new(StringComparer.OrdinalIgnoreCase);

    public Session(string login, string db)
    {
        this.login = login;
        loginDb = db;
        Open(db);
        lock (All) All.Add(this);
    }

    public void Dispose()
    {
        lock (All) All.Remove(this);
        c?.Dispose();
    }

    static string PathOf(string db) => Path.Combine(Dir, db + ".sqlite");

    public static string Find(string db) => Directory.GetFiles(Dir, "*.sqlite").Select(Path.GetFileNameWithoutExtension)
        .FirstOrDefault(n => n.Equals(db.Trim(), StringComparison.OrdinalIgnoreCase));

    public static void CreateDatabase(string db)
    {
        using var n = new SqliteConnection($"Data Source={PathOf(db)};Pooling=False");
        n.Open();
        Exec(n, "PRAGMA journal_mode=WAL; CREATE TABLE \"$dbts\"(v INTEGER NOT NULL); INSERT INTO \"$dbts\" VALUES (2000);");
    }

    static void Exec(SqliteConnection n, string sql)
    {
        using var cmd = n.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    void Exec(string sql) => Exec(c, sql);

    object Scalar(string sql, params object[] args)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@a" + i, args[i] ?? DBNull.Value);
        var v = cmd.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    void Open(string db)
    {
        c?.Dispose();
        c = new SqliteConnection($"Data Source={PathOf(db)};Pooling=False;Default Timeout=30");
        c.Open();
        Db = db;
        Functions();
    }

    public void Reset()
    {
        if (tranId != 0) { Exec("ROLLBACK"); tranId = 0; }
        if (!Db.Equals(loginDb, StringComparison.OrdinalIgnoreCase)) Open(loginDb);
    }

    // Runs a batch (or the statement of sp_executesql) and writes its results, ending with DONE (or DONEPROC).
    public void Run(string sql, Dictionary<string, Param> ps, Out o, bool rpc)
    {
        var vars = new Dictionary<string, Param>(ps, StringComparer.OrdinalIgnoreCase);
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        int status = 0;
        identity = null;
        try
        {
            foreach (var st in TSql.Split(TSql.Lex(sql))) Statement(st, vars, o, done);
        }
        catch (Exception e) when (e is SqlError or SqliteException)
        {
            var err = e as SqlError ?? Map((SqliteException)e);
            o.Error(err.Number, err.Message, err.Class);
            status = 2;
        }
        finally
        {
            foreach (var tv in tableVars) Exec($"DROP TABLE IF EXISTS temp.\"{tv}\"");
            tableVars.Clear();
        }
        if (rpc) { o.ReturnStatus(status == 0 ? 0 : -6); o.Done(status, 0, 0, 0xFE); }
        else o.Done(status, 0, 0);
    }

    void Statement(List<Tok> st, Dictionary<string, Param> vars, Out o, byte done)
    {
        Tok At(int i) => i < st.Count ? st[i] : new Tok(K.Op, "");
        // Only the statement kinds matched below are run; any other leading keyword, such as IF,
        // WHILE or RETURN, raises error 156 in this stub, whereas SQL Server runs those
        // statements.
        var f = st[0];
        if (f.Is("SELECT") && At(1).Kind == K.Var && At(2).IsOp("=")) { Assign(st, vars); o.Done(0x11, 0xC1, rowCount, done); return; }
        if (f.Is("SELECT", "INSERT", "UPDATE", "DELETE")) { Dml(st, vars, o, done); return; }
        if (f.Is("SET"))
        {
            if (At(1).Kind == K.Var)
            {
                // SQL Server converts a value assigned with SET to the variable's declared type,
                // but here the declared type is kept and the value is stored unconverted, whereas
                // DECLARE and SELECT assignment pass it through Coerce.
                var v = Query("SELECT " + Sqlite(st.Skip(3).ToList(), vars), st.Skip(3).ToList(), vars, null).Rows.FirstOrDefault();
                vars[At(1).Text] = new Param(vars.GetValueOrDefault(At(1).Text)?.Type, v?[0]);
            }
        }
        else if (f.Is("DECLARE")) Declare(st, vars);
        else if (f.Is("USE"))
        {
            string db = Find(At(1).Text) ?? throw new SqlError(911, $"Database '{At(1).Text}' does not exist. Make sure that the name is entered correctly.");
            // SQL Server lets USE switch the database while a transaction is open; this stub
            // refuses it with error 3902, since the transaction belongs to the current SQLite
            // connection and Open would dispose it.
            if (tranId != 0) throw new SqlError(3902, "The stand-in does not change the database inside a transaction.");
            string old = Db;
            Open(db);
            o.EnvChange(1, db, old);
            o.Error(5701, $"Changed database context to '{db}'.", 0, 0xAB);
        }
        else if (f.Is("BEGIN") && At(1).Is("TRAN", "TRANSACTION")) Begin(o);
        else if (f.Is("COMMIT", "ROLLBACK")) End(f.Is("COMMIT"), o);
        else if (f.Is("CREATE", "ALTER", "DROP", "TRUNCATE")) Ddl(st, vars);
        else if (f.Is("EXEC", "EXECUTE") || f.Kind is K.Word or K.Quoted && f.Text.StartsWith("sp_", StringComparison.OrdinalIgnoreCase)) Procedure(st, vars, o, done);
        else if (f.Is("PRINT")) o.Error(0, Query("SELECT " + Sqlite(st.Skip(1).ToList(), vars), st.Skip(1).ToList(), vars, null).Rows[0][0]?.ToString() ?? "", 0, 0xAB);
        else throw new SqlError(156, $"Incorrect syntax near the keyword '{f.Text}'.");
        o.Done(1, 0, 0, done);
    }

    string Sqlite(List<Tok> t, Dictionary<string, Param> vars) =>
        TSql.ToSqlite(t, tableVars, vars.Where(v => v.Value.Type?.IsText == true || v.Value.Value is string && v.Value.Type == null).Select(v => v.Key).ToHashSet(StringComparer.OrdinalIgnoreCase));

    void Declare(List<Tok> st, Dictionary<string, Param> vars)
    {
        foreach (var item in TSql.Items(st, 1, st.Count))
        {
            int i = item.Count > 1 && item[1].Is("AS") ? 2 : 1;
            string name = item[0].Text;
            if (item[i].Is("TABLE"))
            {
                var (cols, pk, _) = ParseColumns(item, i + 1);
                tableVars.Add(name);
                Exec(CreateSql("temp.\"" + name + "\"", name, cols, pk));
                continue;
            }
            var type = SqlType.Read(item, ref i);
            object v = null;
            if (i < item.Count && item[i].IsOp("="))
            {
                var e = item.Skip(i + 1).ToList();
                v = Query("SELECT " + Sqlite(e, vars), e, vars, null).Rows[0][0];
            }
            vars[name] = new Param(type, Coerce(type, v));
        }
    }

    void Assign(List<Tok> st, Dictionary<string, Param> vars)
    {
        int end = st.FindIndex(1, t => t.Is("FROM", "WHERE", "ORDER", "GROUP"));
        if (end < 0) end = st.Count;
        var items = TSql.Items(st, 1, end);
        var q = new List<Tok> { st[0] };
        foreach (var it in items) { if (q.Count > 1) q.Add(new Tok(K.Op, ",")); q.AddRange(it.Skip(2)); }
        q.AddRange(st.Skip(end));
        var r = Query(Sqlite(q, vars), q, vars, null);
        if (r.Rows.Count > 0)
            for (int i = 0; i < items.Count; i++)
            {
                string n = items[i][0].Text;
                var type = vars.GetValueOrDefault(n)?.Type;
                vars[n] = new Param(type, Coerce(type, r.Rows[^1][i]));
            }
        rowCount = r.Rows.Count;
    }

    record Result(List<(string Name, SqlType Type)> Cols, List<object[]> Rows, int Affected);

    // Runs one SQLite statement; src is its T-SQL (for the types of computed columns).
    Result Query(string sql, List<Tok> src, Dictionary<string, Param> vars, Dictionary<string, object> coerced)
    {
        SystemTables(sql);
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        foreach (var v in src.Where(t => t.Kind == K.Var && !t.Text.StartsWith("@@") && !tableVars.Contains(t.Text)).Select(t => t.Text).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!vars.TryGetValue(v, out var p)) throw new SqlError(137, $"Must declare the scalar variable \"{v}\".", 15);
            cmd.Parameters.AddWithValue(v, (coerced != null && coerced.TryGetValue(v, out var cv) ? cv : p.Value) ?? DBNull.Value);
        }
        var rows = new List<object[]>();
        using var r = cmd.ExecuteReader();
        var names = Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToList();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            r.GetValues(row);
            rows.Add(row.Select(x => x is DBNull ? null : x).ToArray());
        }
        int affected = r.RecordsAffected;
        var cols = new List<(string, SqlType)>();
        if (names.Count > 0)
        {
            var decl = DeclTypes(sql);
            var hints = Hints(src);
            for (int i = 0; i < names.Count; i++)
                cols.Add((names[i], SqlType.FromDecl(decl.ElementAtOrDefault(i)) ?? (hints?.Count == names.Count ? hints[i] : null) ?? FromValues(rows, i)));
        }
        return new Result(cols, rows, affected);
    }

    List<string> DeclTypes(string sql)
    {
        var l = new List<string>();
        if (raw.sqlite3_prepare_v2(c.Handle, sql, out var stmt) != 0) return l;
        using (stmt)
            for (int i = 0; i < raw.sqlite3_column_count(stmt); i++) l.Add(raw.sqlite3_column_decltype(stmt, i).utf8_to_string());
        return l;
    }

    // Types of computed select items, read from their T-SQL: CONVERT/CAST, COUNT, GETDATE() and the like.
    List<SqlType> Hints(List<Tok> src)
    {
        if (!src[0].Is("SELECT")) return null;
        int i = 1;
        if (src[i].Is("DISTINCT", "ALL")) i++;
        if (src[i].Is("TOP")) i += src[i + 1].IsOp("(") ? TSql.Close(src, i + 1) - i + 1 : 2;
        int end = i, d = 0;
        for (; end < src.Count; end++)
        {
            if (src[end].IsOp("(")) d++;
            if (src[end].IsOp(")")) d--;
            if (d == 0 && src[end].Is("FROM", "WHERE", "INTO", "ORDER", "GROUP", "UNION", "HAVING")) break;
        }
        return TSql.Items(src, i, end).Select(it => Hint(src, it)).ToList();
    }

    SqlType Hint(List<Tok> src, List<Tok> it)
    {
        var f = it[0];
        int j = 2;
        if (f.IsOp("(") && it.Count > 1 && !it[1].Is("SELECT")) return Hint(src, it.GetRange(1, TSql.Close(it, 0) - 1));
        if (f.Is("CONVERT", "TRY_CONVERT")) return SqlType.Read(it, ref j, true);
        if (f.Is("CAST", "TRY_CAST"))
        {
            int close = TSql.Close(it, 1);
            j = it.FindLastIndex(close, x => x.Is("AS")) + 1;
            return SqlType.Read(it, ref j, true);
        }
        if (f.Is("COUNT", "LEN", "CHARINDEX", "DATEDIFF", "IS_MEMBER", "DB_ID", "OBJECT_ID", "DATALENGTH") || f.Text is "@@ROWCOUNT" or "@@TRANCOUNT" or "@@SPID") return new SqlType("int");
        if (f.Is("COUNT_BIG")) return new SqlType("bigint");
        if (f.Is("GETDATE", "GETUTCDATE", "CURRENT_TIMESTAMP")) return new SqlType("datetime");
        if (f.Is("SYSDATETIME", "SYSUTCDATETIME")) return new SqlType("datetime2", 0, 0, 7);
        if (f.Is("SCOPE_IDENTITY", "IDENT_CURRENT") || f.Text == "@@IDENTITY") return new SqlType("numeric", 0, 38, 0);
        if (f.Is("NEWID", "NEWSEQUENTIALID")) return new SqlType("uniqueidentifier");
        if (f.Kind == K.Str && (it.Count == 1 || it[1].Is("AS"))) return new SqlType(f.N ? "nvarchar" : "varchar", Math.Max(1, f.Text.Length));
        if (f.Is("SUM", "MIN", "MAX", "ISNULL", "COALESCE") && it.Count > 2 && it[1].IsOp("("))
        {
            var arg = TSql.Items(it, 2, TSql.Close(it, 1))[0];
            var t = arg.Count == 1 && arg[0].IsName ? ColumnType(src, null, arg[0].Text) : arg.Count == 3 && arg[1].IsOp(".") ? ColumnType(src, arg[0].Text, arg[2].Text) : null;
            return f.Is("SUM") && t != null && t.Name is "tinyint" or "smallint" or "bit" ? new SqlType("int") : t;
        }
        return null;
    }

    // The declared type of column col (of the table named or aliased alias) among the tables of a statement's FROM clauses.
    SqlType ColumnType(List<Tok> src, string alias, string col)
    {
        for (int i = 0; i < src.Count - 1; i++)
        {
            if (!src[i].Is("FROM", "JOIN") || !src[i + 1].IsName) continue;
            int j = i + 1;
            while (j + 2 < src.Count && src[j + 1].IsOp(".")) j += src[j + 2].IsOp(".") ? 1 : 2;
            string table = TSql.ToSqlite(src.GetRange(i + 1, j - i), tableVars, Array.Empty<string>()).Trim('"');
            var a = j + 1 < src.Count && src[j + 1].Is("AS") ? src[j + 2] : j + 1 < src.Count ? src[j + 1] : null;
            if (alias != null && !alias.Equals(a?.IsName == true && !a.Is("ON", "WHERE", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "JOIN", "GROUP", "ORDER") ? a.Text : table, StringComparison.OrdinalIgnoreCase)) continue;
            if (Table(table) == null && !tableVars.Contains(table) && !SystemDefs.ContainsKey(table)) continue;
            if (Columns(table).FirstOrDefault(x => x.Name.Equals(col, StringComparison.OrdinalIgnoreCase)) is Column c) return c.Type;
        }
        return null;
    }

    static SqlType FromValues(List<object[]> rows, int i)
    {
        var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
        if (vals.Count == 0) return new SqlType("int");
        return vals[0] switch
        {
            long => vals.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? new SqlType("int") : new SqlType("bigint"),
            double => new SqlType("float"),
            byte[] => new SqlType("varbinary", vals.Max(v => ((byte[])v).Length) is var n && n <= 8000 ? Math.Max(n, 1) : -1),
            _ => new SqlType("nvarchar", vals.Max(v => v.ToString().Length) is var m && m <= 4000 ? Math.Max(m, 1) : -1)
        };
    }

    void Send(Result r, Out o)
    {
        o.Columns(r.Cols);
        foreach (var row in r.Rows) o.Row(r.Cols, row);
    }

    // SELECT, INSERT, UPDATE, DELETE; OUTPUT INSERTED.x [INTO @t] becomes RETURNING.
    void Dml(List<Tok> st, Dictionary<string, Param> vars, Out o, byte done)
    {
        var f = st[0];
        st = st.ToList();
        if (f.Is("INSERT") && !st[1].Is("INTO")) st.Insert(1, new Tok(K.Word, "INTO"));
        int ti = f.Is("INSERT") || f.Is("DELETE") && st[1].Is("FROM") ? 2 : 1;
        string table = f.Is("SELECT") ? null : Name(st, ref ti);
        List<string> output = null;
        string into = null;
        int oi = st.FindIndex(t => t.Is("OUTPUT"));
        if (oi > 0)
        {
            int end = st.FindIndex(oi, t => t.Is("INTO", "VALUES", "SELECT", "DEFAULT", "WHERE", "FROM"));
            output = TSql.Items(st, oi + 1, end).Select(it => it[^1].Text).ToList();
            int cut = end;
            if (st[end].Is("INTO")) { into = st[end + 1].Text; cut = end + 2; if (st[cut].IsOp("(")) cut = TSql.Close(st, cut) + 1; }
            st.RemoveRange(oi, cut - oi);
        }
        var cols = table != null && !tableVars.Contains(table) ? Columns(table) : null;
        string sql = Sqlite(st, vars);
        if (output != null) sql += " RETURNING " + string.Join(", ", output.Select(n => $"\"{n}\""));
        var r = Query(sql, st, vars, cols == null ? null : Coerced(st, ti, vars, cols));
        int cmd = f.Is("SELECT") ? 0xC1 : f.Is("INSERT") ? 0xC3 : f.Is("DELETE") ? 0xC4 : 0xC5;
        if (output != null)
        {
            r = r with { Cols = output.Select((n, i) => (n, cols?.FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase))?.Type ?? r.Cols[i].Type)).ToList() };
            if (into != null)
                foreach (var row in r.Rows)
                    Query($"INSERT INTO temp.\"{into}\" VALUES ({string.Join(", ", row.Select((_, i) => "@o" + i))})", row.Select((_, i) => new Tok(K.Var, "@o" + i)).ToList(),
                        row.Select((v, i) => ("@o" + i, new Param(null, v))).ToDictionary(x => x.Item1, x => x.Item2), null);
            else Send(r, o);
        }
        else if (f.Is("SELECT")) Send(r, o);
        rowCount = f.Is("SELECT") ? r.Rows.Count : r.Affected;
        if (f.Is("INSERT") && rowCount > 0 && cols?.FirstOrDefault(x => x.Identity) is Column id)
            identity = Scalar($"SELECT \"{id.Name}\" FROM \"{table}\" WHERE rowid = last_insert_rowid()");
        o.Done(0x11, cmd, rowCount, done);
    }

    // Parameters stored into a column take that column's type: dates are rounded to its precision, GUIDs upper case.
    Dictionary<string, object> Coerced(List<Tok> st, int open, Dictionary<string, Param> vars, List<Column> cols)
    {
        var r = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        void Pair(Tok col, List<Tok> e)
        {
            if (e.Count == 1 && e[0].Kind == K.Var && vars.TryGetValue(e[0].Text, out var p) && cols.FirstOrDefault(x => x.Name.Equals(col.Text, StringComparison.OrdinalIgnoreCase)) is Column c)
                r[e[0].Text] = Coerce(c.Type, p.Value);
        }
        if (st[0].Is("INSERT") && open < st.Count && st[open].IsOp("("))
        {
            int close = TSql.Close(st, open);
            int vi = st.FindIndex(close, t => t.Is("VALUES"));
            if (vi > 0 && st[vi + 1].IsOp("("))
            {
                var names = TSql.Items(st, open + 1, close);
                var values = TSql.Items(st, vi + 2, TSql.Close(st, vi + 1));
                for (int i = 0; i < Math.Min(names.Count, values.Count); i++) Pair(names[i][^1], values[i]);
            }
        }
        if (st[0].Is("UPDATE"))
        {
            int s = st.FindIndex(t => t.Is("SET")), w = st.FindIndex(s, t => t.Is("WHERE", "FROM", "OUTPUT"));
            foreach (var it in TSql.Items(st, s + 1, w < 0 ? st.Count : w))
                if (it.Count > 2 && it[^2].IsOp("=")) Pair(it[^3], it.Skip(it.Count - 1).ToList());
        }
        return r;
    }

    static object Coerce(SqlType t, object v)
    {
        if (v == null || t == null) return v;
        var inv = CultureInfo.InvariantCulture;
        if (t.Name == "uniqueidentifier" && v is string g && Guid.TryParse(g, out var guid)) return guid.ToString("D").ToUpperInvariant();
        if (t.IsDate && t.Name is not ("datetimeoffset" or "time") && v is string s && DateTime.TryParse(s, inv, DateTimeStyles.None, out var d))
        {
            if (t.Name == "datetime") return TSql.DateText(d.Date.AddTicks((long)Math.Round(Math.Round(d.TimeOfDay.Ticks * 3e-5) / 3e-5)));
            long unit = t.Name switch { "date" => TimeSpan.TicksPerDay, "smalldatetime" => TimeSpan.TicksPerMinute, _ => (long)Math.Pow(10, 7 - t.Scale) };
            return TSql.DateText(new DateTime((d.Ticks + unit / 2) / unit * unit));
        }
        if (t.Name == "bit" && v is long l) return l != 0 ? 1L : 0L;
        if (t.IsInt && v is string si && long.TryParse(si, out var li)) return li;
        return v;
    }

    // Maps SQLite's errors onto SQL Server's numbers.
    static SqlError Map(SqliteException e)
    {
        string m = e.Message.Replace("SQLite Error " + e.SqliteErrorCode + ": ", "").Trim('\'', ' ', '.');
        string After(string p) => m.Substring(m.IndexOf(p, StringComparison.Ordinal) + p.Length).Trim();
        if (m.Contains("no such table:")) return new SqlError(208, $"Invalid object name '{After("no such table:").Replace("main.", "")}'.");
        if (m.Contains("no such column:")) return new SqlError(207, $"Invalid column name '{After("no such column:").Split('.')[^1]}'.");
        if (m.Contains("UNIQUE constraint failed:"))
        {
            var tc = After("UNIQUE constraint failed:").Split(", ")[0].Split('.');
            return e.SqliteExtendedErrorCode == raw.SQLITE_CONSTRAINT_PRIMARYKEY
                ? new SqlError(2627, $"Violation of PRIMARY KEY constraint 'PK_{tc[0]}'. Cannot insert duplicate key in object 'dbo.{tc[0]}'.", 14)
                : new SqlError(2601, $"Cannot insert duplicate key row in object 'dbo.{tc[0]}' with unique index on '{tc[^1]}'.", 14);
        }
        if (m.Contains("NOT NULL constraint failed:"))
        {
            var tc = After("NOT NULL constraint failed:").Split('.');
            return new SqlError(515, $"Cannot insert the value NULL into column '{tc[^1]}', table 'dbo.{tc[0]}'; column does not allow nulls. INSERT fails.");
        }
        if (m.Contains("ambiguous column name:")) return new SqlError(209, $"Ambiguous column name '{After("ambiguous column name:").Split('.')[^1]}'.");
        // SQL Server reports error 102 as "Incorrect syntax near" the offending token; this stub
        // embeds SQLite's own message instead, so the wording differs.
        if (m.Contains("syntax error") || m.Contains("incomplete input")) return new SqlError(102, $"Incorrect syntax ({m}).", 15);
        if (m.Contains("database is locked")) return new SqlError(1222, "Lock request time out period exceeded.");
        return new SqlError(50000, m);
    }

    // Transaction manager requests: 5 begin, 7 commit, 8 rollback, 9 save.
    public void Transaction(byte[] d, int at, Out o)
    {
        var r = new In(d, at);
        int req = r.U16();
        try
        {
            switch (req)
            {
                case 5: Begin(o); break;
                case 7: case 8:
                    string name = r.Str(r.U8());
                    bool again = r.Pos < d.Length && (r.U8() & 1) != 0;
                    if (req == 8 && name.Length > 0) { Exec($"ROLLBACK TO \"{name}\""); break; }
                    End(req == 7, o);
                    if (again) Begin(o);
                    break;
                case 9: Exec($"SAVEPOINT \"{r.Str(r.U8())}\""); break;
                default: throw new SqlError(50000, "Transaction manager request " + req + " is not supported.");
            }
            o.Done(0, 0, 0);
        }
        catch (Exception e) when (e is SqlError or SqliteException)
        {
            var err = e as SqlError ?? Map((SqliteException)e);
            o.Error(err.Number, err.Message, err.Class);
            o.Done(2, 0, 0);
        }
    }

    void Begin(Out o)
    {
        // SQL Server allows nested BEGIN TRANSACTION and counts the depth in @@TRANCOUNT; this
        // stub keeps a single tranId per session and throws while one is already open.
        if (tranId != 0) throw new SqlError(50000, "The stand-in does not nest transactions.");
        Exec("BEGIN");
        tranId = Interlocked.Increment(ref tranIds);
        o.EnvChange(8, BitConverter.GetBytes(tranId), Array.Empty<byte>());
    }

    void End(bool commit, Out o)
    {
        if (tranId == 0) throw new SqlError(commit ? 3902 : 3903, $"The {(commit ? "COMMIT" : "ROLLBACK")} TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        Exec(commit ? "COMMIT" : "ROLLBACK");
        o.EnvChange((byte)(commit ? 9 : 10), Array.Empty<byte>(), BitConverter.GetBytes(tranId));
        tranId = 0;
    }
}
