// Stand-in for SQL Server (see Program.cs): DDL on the SQLite schema, T-SQL functions, system views and procedures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

partial class Session
{
    List<Column> Columns(string table)
    {
        var rows = new List<(string Name, string Decl, bool NotNull, string Default, int Pk)>();
        using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = $"PRAGMA table_info(\"{table}\")";
            using var r = cmd.ExecuteReader();
            while (r.Read()) rows.Add((r.GetString(1), r.GetString(2), r.GetBoolean(3), r.IsDBNull(4) ? null : r.GetString(4), r.GetInt32(5)));
        }
        return rows.Select(x =>
        {
            bool ident = x.Decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase) && x.Pk == 1 && rows.Count(y => y.Pk > 0) == 1 || x.Decl.Contains("identity", StringComparison.OrdinalIgnoreCase);
            var t = SqlType.FromDecl(x.Decl) ?? new SqlType("sql_variant");
            return new Column(x.Name, t, x.NotNull || ident || t.Name == "timestamp" || x.Pk > 0, x.Default, ident, x.Pk);
        }).ToList();
    }

    string Table(string name) => (string)Scalar("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @a0 COLLATE NOCASE", name);

    List<string> Tables()
    {
        var l = new List<string>();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE '$%' ORDER BY name";
        using var r = cmd.ExecuteReader();
        while (r.Read()) l.Add(r.GetString(0));
        return l;
    }

    static string Name(List<Tok> t, ref int i)
    {
        string n = t[i].Text;
        while (i + 2 < t.Count && t[i + 1].IsOp(".")) { i += t[i + 2].IsOp(".") ? 1 : 2; n = t[i].Text; }
        i++;
        return n;
    }

    (List<Column> Cols, List<string> Pk, List<(string Name, List<string> Cols)> Unique) ParseColumns(List<Tok> t, int open)
    {
        var cols = new List<Column>();
        var pk = new List<string>();
        var unique = new List<(string, List<string>)>();
        foreach (var it in TSql.Items(t, open + 1, TSql.Close(t, open)))
        {
            int i = it[0].Is("CONSTRAINT") ? 2 : 0;
            string cname = i == 2 ? it[1].Text : null;
            if (it[i].Is("PRIMARY")) pk.AddRange(KeyColumns(it, i));
            else if (it[i].Is("UNIQUE")) unique.Add((cname, KeyColumns(it, i)));
            else if (!it[i].Is("FOREIGN", "CHECK")) cols.Add(ParseColumn(it, pk, unique));
        }
        return (cols.Select(x => pk.Contains(x.Name, StringComparer.OrdinalIgnoreCase) ? x with { NotNull = true, Pk = pk.FindIndex(p => p.Equals(x.Name, StringComparison.OrdinalIgnoreCase)) + 1 } : x).ToList(), pk, unique);
    }

    static List<string> KeyColumns(List<Tok> it, int from)
    {
        int open = it.FindIndex(from, x => x.IsOp("("));
        return TSql.Items(it, open + 1, TSql.Close(it, open)).Select(x => x[0].Text).ToList();
    }

    Column ParseColumn(List<Tok> it, List<string> pk, List<(string, List<string>)> unique)
    {
        string name = it[0].Text;
        int i = 1;
        var type = SqlType.Read(it, ref i);
        bool notNull = false, ident = false;
        string def = null;
        while (i < it.Count)
        {
            var k = it[i];
            if (k.Is("NOT") && i + 1 < it.Count && it[i + 1].Is("NULL")) { notNull = true; i += 2; }
            else if (k.Is("IDENTITY")) { ident = true; i = i + 1 < it.Count && it[i + 1].IsOp("(") ? TSql.Close(it, i + 1) + 1 : i + 1; }
            else if (k.Is("PRIMARY")) { pk.Add(name); i += 2; }
            else if (k.Is("UNIQUE")) { unique.Add((null, new List<string> { name })); i++; }
            else if (k.Is("CONSTRAINT", "COLLATE")) i += 2;
            else if (k.Is("DEFAULT"))
            {
                int end = it[i + 1].IsOp("(") ? TSql.Close(it, i + 1) : it[i + 1].IsOp("-") ? i + 2 : i + 2 < it.Count && it[i + 2].IsOp("(") ? TSql.Close(it, i + 2) : i + 1;
                def = Sqlite(it.GetRange(i + 1, end - i), new());
                i = end + 1;
            }
            else if (k.IsOp("(")) i = TSql.Close(it, i) + 1;
            else i++;
        }
        return new Column(name, type, notNull || ident || type.Name == "timestamp", def, ident, 0);
    }

    static bool RowidKey(List<Column> cols) => cols.Count(x => x.Pk > 0) == 1 && cols.First(x => x.Pk > 0) is var k && k.Identity && k.Type.IsInt;

    static string ColumnSql(Column x, bool rowid) => rowid && x.Pk > 0 ? $"\"{x.Name}\" INTEGER PRIMARY KEY AUTOINCREMENT"
        : $"\"{x.Name}\" {x.Type.Decl}{(x.Identity ? " identity" : "")}{(x.NotNull && !x.Identity && x.Type.Name != "timestamp" ? " NOT NULL" : "")}{(x.Default != null ? $" DEFAULT ({x.Default})" : "")}{(x.Type.IsText ? " COLLATE NOCASE" : "")}";

    static string CreateSql(string qualified, string table, List<Column> cols, List<string> pk)
    {
        bool rowid = RowidKey(cols);
        var parts = cols.Select(x => ColumnSql(x, rowid)).ToList();
        if (!rowid && pk.Count > 0) parts.Add("PRIMARY KEY (" + string.Join(", ", pk.Select(p => $"\"{p}\"")) + ")");
        return $"CREATE TABLE {qualified} ({string.Join(", ", parts)})";
    }

    void Triggers(string table, List<Column> cols)
    {
        bool rowid = RowidKey(cols);
        foreach (var x in cols.Where(x => x.Identity && !(rowid && x.Pk > 0)))
            Exec($"CREATE TRIGGER \"{table}$identity\" AFTER INSERT ON \"{table}\" WHEN NEW.\"{x.Name}\" IS NULL BEGIN UPDATE \"{table}\" SET \"{x.Name}\" = (SELECT ifnull(max(\"{x.Name}\"), 0) + 1 FROM \"{table}\") WHERE rowid = NEW.rowid; END");
        foreach (var x in cols.Where(x => x.Type.Name == "timestamp"))
            foreach (var ev in new[] { "INSERT", "UPDATE" })
                Exec($"CREATE TRIGGER \"{table}$rowversion_{ev}\" AFTER {ev} ON \"{table}\" BEGIN UPDATE \"$dbts\" SET v = v + 1; UPDATE \"{table}\" SET \"{x.Name}\" = (SELECT unhex(printf('%016X', v)) FROM \"$dbts\") WHERE rowid = NEW.rowid; END");
        // binary(n) is padded with zeros when it is stored, as SQL Server does
        foreach (var x in cols.Where(x => x.Type.Name == "binary" && x.Type.Len > 0))
            foreach (var ev in new[] { "INSERT", $"UPDATE OF \"{x.Name}\"" })
                Exec($"CREATE TRIGGER \"{table}$pad_{x.Name}_{ev[..6]}\" AFTER {ev} ON \"{table}\" WHEN length(NEW.\"{x.Name}\") < {x.Type.Len} BEGIN UPDATE \"{table}\" SET \"{x.Name}\" = unhex(hex(NEW.\"{x.Name}\") || hex(zeroblob({x.Type.Len} - length(NEW.\"{x.Name}\")))) WHERE rowid = NEW.rowid; END");
    }

    void CreateTable(string table, List<Column> cols, List<string> pk, List<(string Name, List<string> Cols)> unique)
    {
        if (cols.GroupBy(x => x.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1) is { } dup)
            throw new SqlError(2705, $"Column names in each table must be unique. Column name '{dup.Key}' in table '{table}' is specified more than once.");
        Exec(CreateSql($"\"{table}\"", table, cols, pk));
        Triggers(table, cols);
        foreach (var u in unique) Index(table, u.Name ?? "UQ_" + table + "_" + string.Join("_", u.Cols), true, u.Cols.Select(x => $"\"{x}\"").ToList(), null);
    }

    // Rebuilds a table with a changed column list, keeping its rows, indexes, identity and rowversion values.
    void Rebuild(string table, List<Column> cols)
    {
        var old = Columns(table).Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        string keep = string.Join(", ", cols.Where(x => old.Contains(x.Name)).Select(x => $"\"{x.Name}\""));
        var indexes = new List<string>();
        using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = @t AND sql IS NOT NULL";
            cmd.Parameters.AddWithValue("@t", table);
            using var r = cmd.ExecuteReader();
            while (r.Read()) indexes.Add(r.GetString(0));
        }
        Exec("SAVEPOINT rebuild");
        try
        {
            Exec(CreateSql($"\"{table}$new\"", table, cols, cols.Where(x => x.Pk > 0).OrderBy(x => x.Pk).Select(x => x.Name).ToList()));
            Exec($"INSERT INTO \"{table}$new\" ({keep}) SELECT {keep} FROM \"{table}\"");
            Exec($"DROP TABLE \"{table}\"");
            Exec($"ALTER TABLE \"{table}$new\" RENAME TO \"{table}\"");
            Triggers(table, cols);
            indexes.ForEach(Exec);
            foreach (var x in cols.Where(x => x.Type.Name == "timestamp")) Exec($"UPDATE \"{table}\" SET \"{x.Name}\" = NULL WHERE \"{x.Name}\" IS NULL");
            Exec("RELEASE rebuild");
        }
        catch
        {
            Exec("ROLLBACK TO rebuild");
            Exec("RELEASE rebuild");
            throw;
        }
    }

    void Index(string table, string name, bool unique, List<string> cols, string where)
    {
        if (Scalar("SELECT 1 FROM sqlite_master WHERE type = 'index' AND name = @a0 COLLATE NOCASE", table + "$" + name) != null)
            throw new SqlError(1913, $"The operation failed because an index or statistics with name '{name}' already exists on table 'dbo.{table}'.");
        Exec($"CREATE {(unique ? "UNIQUE " : "")}INDEX \"{table}${name}\" ON \"{table}\" ({string.Join(", ", cols)}){(where != null ? " WHERE " + where : "")}");
    }

    string ExistingTable(string name, int number = 4902) => Table(name) ?? throw new SqlError(number, $"Cannot find the object \"{name}\" because it does not exist or you do not have permissions.");

    void Ddl(List<Tok> st, Dictionary<string, Param> vars)
    {
        Tok At(int k) => k < st.Count ? st[k] : new Tok(K.Op, "");
        int i = 2;
        if (st[0].Is("CREATE") && At(1).Is("TABLE"))
        {
            string table = Name(st, ref i);
            if (Table(table) != null) throw new SqlError(2714, $"There is already an object named '{table}' in the database.");
            var (cols, pk, unique) = ParseColumns(st, i);
            CreateTable(table, cols, pk, unique);
        }
        else if (st[0].Is("CREATE") && st.FindIndex(x => x.Is("INDEX")) is var ix and > 0 && ix < 5)
        {
            i = ix + 1;
            string name = Name(st, ref i);
            i++;
            string table = ExistingTable(Name(st, ref i), 1088);
            int close = TSql.Close(st, i);
            var cols = TSql.Items(st, i + 1, close).Select(x => $"\"{x[0].Text}\"" + (x.Count > 1 && x[1].Is("DESC") ? " DESC" : "")).ToList();
            int w = st.FindIndex(close, x => x.Is("WHERE"));
            string where = null;
            if (w > 0)
            {
                int end = st.FindIndex(w, x => x.Is("WITH", "ON") || x.IsOp(";"));
                where = Sqlite(st.GetRange(w + 1, (end < 0 ? st.Count : end) - w - 1), vars);
            }
            Index(table, name, st.Take(ix).Any(x => x.Is("UNIQUE")), cols, where);
        }
        else if (st[0].Is("CREATE", "DROP") && At(1).Is("DATABASE"))
        {
            string db = Name(st, ref i);
            string found = Find(db);
            if (st[0].Is("CREATE"))
            {
                if (found != null) throw new SqlError(1801, $"Database '{db}' already exists. Choose a different database name.");
                CreateDatabase(db);
                return;
            }
            if (found == null) throw new SqlError(3701, $"Cannot drop the database '{db}', because it does not exist or you do not have permission.");
            lock (All)
                if (All.Any(s => s.Db.Equals(found, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(3702, $"Cannot drop database \"{db}\" because it is currently in use.");
            foreach (var ext in new[] { "", "-wal", "-shm" }) File.Delete(PathOf(found) + ext);
        }
        else if (st[0].Is("DROP") && At(1).Is("TABLE"))
        {
            bool ifExists = At(2).Is("IF");
            foreach (var it in TSql.Items(st, ifExists ? 4 : 2, st.Count))
            {
                int j = 0;
                string name = Name(it, ref j);
                string table = Table(name);
                if (table == null && !ifExists) throw new SqlError(3701, $"Cannot drop the table '{name}', because it does not exist or you do not have permission.");
                if (table != null) Exec($"DROP TABLE \"{table}\"");
            }
        }
        else if (st[0].Is("DROP") && At(1).Is("INDEX"))
        {
            var parts = new List<string>();
            for (; i < st.Count && (st[i].IsName && !st[i].Is("ON") || st[i].IsOp(".")); i++) if (st[i].IsName) parts.Add(st[i].Text);
            i++;
            string name = parts[^1], table = parts.Count > 1 ? parts[^2] : Name(st, ref i);
            string real = Table(table);
            if (real == null || Scalar("SELECT 1 FROM sqlite_master WHERE type = 'index' AND name = @a0 COLLATE NOCASE", real + "$" + name) == null)
                throw new SqlError(3701, $"Cannot drop the index '{table}.{name}', because it does not exist or you do not have permission.");
            Exec($"DROP INDEX \"{real}${name}\"");
        }
        else if (st[0].Is("TRUNCATE"))
        {
            string table = ExistingTable(Name(st, ref i), 4701);
            Exec($"DELETE FROM \"{table}\"; DELETE FROM sqlite_sequence WHERE name = '{table.Replace("'", "''")}'");
        }
        else if (st[0].Is("ALTER") && At(1).Is("TABLE")) AlterTable(st, vars);
        else throw new SqlError(343, $"Unknown object type '{At(1).Text}' used in a CREATE, DROP, or ALTER statement.");
    }

    void AlterTable(List<Tok> st, Dictionary<string, Param> vars)
    {
        int i = 2;
        string table = ExistingTable(Name(st, ref i));
        var cols = Columns(table);
        Column Find(string n) => cols.FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
        if (st[i].Is("ADD"))
        {
            foreach (var it in TSql.Items(st, st[i + 1].Is("COLUMN") ? i + 2 : i + 1, st.Count))
            {
                int j = it[0].Is("CONSTRAINT") ? 2 : 0;
                string cname = j == 2 ? it[1].Text : null;
                if (it[j].Is("PRIMARY"))
                {
                    if (cols.Any(x => x.Pk > 0)) throw new SqlError(1779, $"Table '{table}' already has a primary key defined on it.");
                    var key = KeyColumns(it, j);
                    foreach (var k in key) if (Find(k) == null) throw new SqlError(1911, $"Column name '{k}' does not exist in the target table or view.");
                    cols = cols.Select(x => key.FindIndex(k => k.Equals(x.Name, StringComparison.OrdinalIgnoreCase)) is var p and >= 0 ? x with { Pk = p + 1, NotNull = true } : x).ToList();
                    Rebuild(table, cols);
                }
                else if (it[j].Is("UNIQUE")) Index(table, cname ?? "UQ_" + table, true, KeyColumns(it, j).Select(x => $"\"{x}\"").ToList(), null);
                else if (it[j].Is("DEFAULT"))
                {
                    int f = it.FindIndex(x => x.Is("FOR"));
                    var col = Find(it[f + 1].Text) ?? throw new SqlError(1752, $"Column '{it[f + 1].Text}' in table '{table}' is invalid for creating a default constraint.");
                    cols[cols.IndexOf(col)] = col with { Default = Sqlite(it.GetRange(j + 1, f - j - 1), vars) };
                    Rebuild(table, cols);
                }
                else if (!it[j].Is("FOREIGN", "CHECK"))
                {
                    var pk = new List<string>();
                    var unique = new List<(string Name, List<string> Cols)>();
                    var col = ParseColumn(it, pk, unique);
                    if (Find(col.Name) != null) throw new SqlError(2705, $"Column names in each table must be unique. Column name '{col.Name}' in table '{table}' is specified more than once.");
                    if (pk.Count > 0 && cols.Any(x => x.Pk > 0)) throw new SqlError(1779, $"Table '{table}' already has a primary key defined on it.");
                    col = col with { Pk = pk.Count > 0 ? 1 : 0, NotNull = col.NotNull || pk.Count > 0 };
                    bool constant = col.Default == null || !Regex.IsMatch(col.Default, @"[A-Za-z_]\s*\(");
                    if (!col.Identity && col.Type.Name is not ("timestamp" or "binary") && col.Pk == 0 && constant && (!col.NotNull || col.Default != null))
                        Exec($"ALTER TABLE \"{table}\" ADD COLUMN {ColumnSql(col, false)}");
                    else
                    {
                        if (col.NotNull && col.Default == null && !col.Identity && col.Type.Name != "timestamp" && Scalar($"SELECT 1 FROM \"{table}\" LIMIT 1") != null)
                            throw new SqlError(4901, $"ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. Column '{col.Name}' cannot be added to non-empty table '{table}' because it does not satisfy these conditions.");
                        cols.Add(col);
                        Rebuild(table, cols);
                    }
                    foreach (var u in unique) Index(table, "UQ_" + table + "_" + col.Name, true, new List<string> { $"\"{col.Name}\"" }, null);
                }
            }
        }
        else if (st[i].Is("ALTER") && st[i + 1].Is("COLUMN"))
        {
            var col = Find(st[i + 2].Text) ?? throw new SqlError(4924, $"ALTER TABLE ALTER COLUMN failed because column '{st[i + 2].Text}' does not exist in table '{table}'.");
            int j = i + 3;
            var type = SqlType.Read(st, ref j);
            bool notNull = j + 1 < st.Count && st[j].Is("NOT") && st[j + 1].Is("NULL");
            cols[cols.IndexOf(col)] = col with { Type = type, NotNull = notNull || col.Pk > 0 || col.Identity };
            Rebuild(table, cols);
        }
        else if (st[i].Is("DROP"))
        {
            bool constraint = st[i + 1].Is("CONSTRAINT");
            foreach (var it in TSql.Items(st, st[i + 1].Is("COLUMN", "CONSTRAINT") ? i + 2 : i + 1, st.Count))
            {
                string n = it[0].Text;
                if (constraint)
                {
                    if (Scalar("SELECT 1 FROM sqlite_master WHERE type = 'index' AND name = @a0 COLLATE NOCASE", table + "$" + n) != null) Exec($"DROP INDEX \"{table}${n}\"");
                    else if (n.StartsWith("PK", StringComparison.OrdinalIgnoreCase) && cols.Any(x => x.Pk > 0)) Rebuild(table, cols = cols.Select(x => x with { Pk = 0 }).ToList());
                    // A constraint name is passed over silently if it matches no index, and either
                    // lacks a PK prefix or the table has no primary key. SQL Server reports an
                    // error for such a name.
                    continue;
                }
                var col = Find(n) ?? throw new SqlError(4924, $"ALTER TABLE DROP COLUMN failed because column '{n}' does not exist in table '{table}'.");
                cols.Remove(col);
                Rebuild(table, cols);
            }
        }
        else throw new SqlError(102, $"Incorrect syntax near '{st[i].Text}'.", 15);
    }

    static readonly DateTime Started = DateTime.Now;
    static long sequential;

    void Functions()
    {
        // Text columns are COLLATE NOCASE: compared and sorted as SQL Server's case-insensitive collation does, also beyond ASCII
        c.CreateCollation("NOCASE", (x, y) => string.Compare(x, y, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CompareOptions.IgnoreCase));
        string Now() => TSql.DateText(DateTime.Now);
        c.CreateFunction("getdate", Now);
        c.CreateFunction("sysdatetime", Now);
        c.CreateFunction("current_timestamp", Now);
        c.CreateFunction("getutcdate", () => TSql.DateText(DateTime.UtcNow));
        c.CreateFunction("sysutcdatetime", () => TSql.DateText(DateTime.UtcNow));
        c.CreateFunction("newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant());
        c.CreateFunction("newsequentialid", () =>
        {
            var b = Guid.NewGuid().ToByteArray();
            BitConverter.GetBytes(Interlocked.Increment(ref sequential) + Started.Ticks / TimeSpan.TicksPerMillisecond).Reverse().Skip(2).ToArray().CopyTo(b, 10);
            return new Guid(b).ToString("D").ToUpperInvariant();
        });
        // is_member answers from a fixed list of role names and never looks at the login. SQL
        // Server checks the caller's actual membership. An unknown role gives null in both.
        c.CreateFunction("is_member", (string role) => role?.ToLowerInvariant() switch
        {
            "public" or "db_owner" or "db_datareader" or "db_datawriter" or "db_ddladmin" or "db_securityadmin" or "db_accessadmin" or "db_backupoperator" => 1L,
            "db_denydatareader" or "db_denydatawriter" => 0L,
            _ => (long?)null
        });
        c.CreateFunction("scope_identity", () => identity);
        c.CreateFunction("__identity", () => identity);
        c.CreateFunction("__rowcount", () => rowCount);
        c.CreateFunction("__trancount", () => tranId != 0 ? 1L : 0L);
        c.CreateFunction("__version", () => "Microsoft SQL Server 2012 - 11.0.2100 (stand-in on SQLite)");
        c.CreateFunction("len", (string s) => s == null ? (long?)null : s.TrimEnd(' ').Length);
        // Every value that is neither text nor binary counts as 8 bytes, and every string as 2
        // bytes per character. SQL Server gives the type's own size, such as 4 for int, and 1 byte
        // per character for varchar.
        c.CreateFunction("datalength", (object v) => v switch { null or DBNull => (long?)null, byte[] b => b.Length, string s => s.Length * 2L, _ => 8L });
        c.CreateFunction("charindex", (string find, string s) => find == null || s == null ? (long?)null : s.IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1);
        c.CreateFunction("left", (string s, long n) => s?[..(int)Math.Min(n, s.Length)]);
        c.CreateFunction("right", (string s, long n) => s?[(int)Math.Max(0, s.Length - n)..]);
        c.CreateFunction("str", (double? v) => v == null ? null : Math.Round(v.Value).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
        c.CreateFunction("datediff", (string part, string a, string b) =>
        {
            if (a == null || b == null) return (long?)null;
            DateTime x = DateTime.Parse(a, System.Globalization.CultureInfo.InvariantCulture), y = DateTime.Parse(b, System.Globalization.CultureInfo.InvariantCulture);
            // Parts not listed, such as week or quarter, fall through to a count of seconds. SQL
            // Server counts the boundaries of the named part.
            return part switch
            {
                "year" or "yy" or "yyyy" => y.Year - x.Year,
                "month" or "mm" or "m" => (y.Year - x.Year) * 12 + y.Month - x.Month,
                "day" or "dd" or "d" => (long)(y.Date - x.Date).TotalDays,
                "hour" or "hh" => (long)(y.Date.AddHours(y.Hour) - x.Date.AddHours(x.Hour)).TotalHours,
                "minute" or "mi" or "n" => y.Ticks / TimeSpan.TicksPerMinute - x.Ticks / TimeSpan.TicksPerMinute,
                "millisecond" or "ms" => (long)(y - x).TotalMilliseconds,
                _ => y.Ticks / TimeSpan.TicksPerSecond - x.Ticks / TimeSpan.TicksPerSecond
            };
        });
        c.CreateFunction("db_name", () => Db);
        // Database ids are positions in the sorted file list with master first, so they shift when
        // a database is added or dropped. In SQL Server a database keeps its id, and tempdb, model
        // and msdb hold ids 2 to 4.
        c.CreateFunction("db_name", (long id) => Databases().ElementAtOrDefault((int)id - 1));
        c.CreateFunction("db_id", () => (long)Databases().IndexOf(Db) + 1);
        // The database argument is ignored and each property has one fixed value. SQL Server
        // reports the named database's real settings.
        c.CreateFunction("databasepropertyex", (string db, string prop) => prop?.ToLowerInvariant() switch
        {
            "status" => "ONLINE", "updateability" => "READ_WRITE", "useraccess" => "MULTI_USER", "recovery" => "SIMPLE", "collation" => "SQL_Latin1_General_CP1_CI_AS", _ => null
        });
    }

    static List<string> Databases() => Directory.GetFiles(Dir, "*.sqlite").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n == "master" ? "" : n, StringComparer.OrdinalIgnoreCase).ToList();

    // System views are temporary tables of the session, filled from the SQLite files when a statement names them.
    static readonly Dictionary<string, string> SystemDefs = new()
    {
        ["INFORMATION_SCHEMA_COLUMNS"] = "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), COLUMN_NAME nvarchar(128), ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000), IS_NULLABLE varchar(3), DATA_TYPE nvarchar(128), CHARACTER_MAXIMUM_LENGTH int, NUMERIC_PRECISION tinyint, NUMERIC_SCALE int, DATETIME_PRECISION smallint",
        ["INFORMATION_SCHEMA_TABLES"] = "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), TABLE_TYPE varchar(10)",
        ["sys_databases"] = "name nvarchar(128), database_id int, create_date datetime, compatibility_level tinyint, state_desc nvarchar(60), user_access_desc nvarchar(60), recovery_model_desc nvarchar(60), page_verify_option_desc nvarchar(60), is_read_only bit, is_auto_close_on bit, is_auto_shrink_on bit, is_in_standby bit, is_cleanly_shutdown bit, is_fulltext_enabled bit, is_auto_create_stats_on bit, is_auto_update_stats_on bit",
        ["sys_master_files"] = "database_id int, file_id int, type_desc nvarchar(60), name nvarchar(128), physical_name nvarchar(260), size int",
        ["msdb_backupset"] = "backup_set_id int, database_name nvarchar(128), type char(1), backup_start_date datetime, backup_finish_date datetime",
        ["sys_schemas"] = "name nvarchar(128), schema_id int",
        ["sys_tables"] = "name nvarchar(128), object_id int, schema_id int, type char(2), is_ms_shipped bit",
        ["sys_indexes"] = "object_id int, name nvarchar(128), index_id int, type tinyint, is_primary_key bit",
        ["sys_partitions"] = "partition_id bigint, object_id int, index_id int, rows bigint",
        ["sys_allocation_units"] = "allocation_unit_id bigint, type tinyint, container_id bigint, total_pages bigint, used_pages bigint, data_pages bigint",
    };

    // A table's object id, rows and 8 KB pages (from the bytes of its stored values).
    (long Id, long Rows, long Pages, bool Pk) Figures(string t)
    {
        var cols = Columns(t);
        string bytes = string.Join(" + ", cols.Select(x => $"ifnull(length(CAST(\"{x.Name}\" AS BLOB)), 0)"));
        using var cmd = c.CreateCommand();
        cmd.CommandText = $"SELECT (SELECT rootpage FROM sqlite_master WHERE name = @t) + 1000, COUNT(*), ifnull(SUM({bytes}), 0) FROM \"{t}\"";
        cmd.Parameters.AddWithValue("@t", t);
        using var r = cmd.ExecuteReader();
        r.Read();
        return (r.GetInt64(0), r.GetInt64(1), (r.GetInt64(2) + r.GetInt64(1) * 11 + 8095) / 8096 + 1, cols.Any(x => x.Pk > 0));
    }

    IEnumerable<object[]> SystemRows(string view)
    {
        var dbs = Databases();
        switch (view)
        {
            case "sys_databases":
                foreach (var (n, i) in dbs.Select((n, i) => (n, i)))
                    yield return new object[] { n, i + 1, TSql.DateText(File.GetCreationTime(PathOf(n))), 110, "ONLINE", "MULTI_USER", "SIMPLE", "CHECKSUM", 0, 0, 0, 0, 1, 0, 1, 1 };
                break;
            case "sys_master_files":
                foreach (var (n, i) in dbs.Select((n, i) => (n, i)))
                    foreach (var (ext, type, file) in new[] { ("", "ROWS", 1), ("-wal", "LOG", 2) })
                    {
                        var f = new FileInfo(PathOf(n) + ext);
                        yield return new object[] { i + 1, file, type, n + (file == 2 ? "_log" : ""), f.FullName, f.Exists ? (f.Length + 8191) / 8192 : 0 };
                    }
                break;
            case "sys_schemas":
                // Only dbo is listed. SQL Server also lists sys, guest, INFORMATION_SCHEMA and the
                // fixed role schemas.
                yield return new object[] { "dbo", 1 };
                break;
            case "sys_tables": case "sys_indexes": case "sys_partitions": case "sys_allocation_units":
                foreach (var t in Tables())
                {
                    var (id, rows, pages, pk) = Figures(t);
                    yield return view switch
                    {
                        "sys_tables" => new object[] { t, id, 1, "U", 0 },
                        "sys_indexes" => new object[] { id, pk ? "PK_" + t : null, pk ? 1 : 0, pk ? 1 : 0, pk ? 1 : 0 },
                        "sys_partitions" => new object[] { id * 10, id, pk ? 1 : 0, rows },
                        _ => new object[] { id * 10, 1, id * 10, pages, pages, pages - 1 }
                    };
                }
                break;
            case "INFORMATION_SCHEMA_TABLES":
                foreach (var t in Tables()) yield return new object[] { Db, "dbo", t, "BASE TABLE" };
                break;
            case "INFORMATION_SCHEMA_COLUMNS":
                foreach (var t in Tables())
                    foreach (var (x, i) in Columns(t).Select((x, i) => (x, i)))
                    {
                        var y = x.Type;
                        yield return new object[]
                        {
                            Db, "dbo", t, x.Name, i + 1L, x.Default == null ? null : "(" + x.Default + ")", x.NotNull ? "NO" : "YES", y.Name,
                            y.HasLen ? y.Len : y.Name is "text" or "image" ? int.MaxValue : y.Name == "ntext" ? 1073741823 : null,
                            y.Name switch { "tinyint" => 3, "smallint" => 5, "int" => 10, "bigint" or "money" => 19, "smallmoney" => 10, "float" => 53, "real" => 24, "decimal" or "numeric" => y.Prec, _ => (int?)null },
                            y.IsInt && y.Name != "bit" ? 0 : y.Name is "decimal" or "numeric" ? y.Scale : y.Name is "money" or "smallmoney" ? 4 : null,
                            y.Name switch { "datetime" => 3, "smalldatetime" or "date" => 0, "datetime2" or "time" or "datetimeoffset" => y.Scale, _ => (int?)null }
                        };
                    }
                break;
        }
    }

    void SystemTables(string sql)
    {
        foreach (var (view, def) in SystemDefs)
        {
            if (!sql.Contains("\"" + view + "\"", StringComparison.OrdinalIgnoreCase)) continue;
            var (cols, _, _) = ParseColumns(TSql.Lex("(" + def + ")"), 0);
            Exec($"DROP TABLE IF EXISTS temp.\"{view}\"; " + CreateSql($"temp.\"{view}\"", view, cols, new()));
            foreach (var row in SystemRows(view).ToList())
            {
                using var cmd = c.CreateCommand();
                cmd.CommandText = $"INSERT INTO temp.\"{view}\" VALUES ({string.Join(", ", row.Select((_, i) => "@v" + i))})";
                for (int i = 0; i < row.Length; i++) cmd.Parameters.AddWithValue("@v" + i, row[i] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }
    }

    void Procedure(List<Tok> st, Dictionary<string, Param> vars, Out o, byte done)
    {
        int i = st[0].Is("EXEC", "EXECUTE") ? 1 : 0;
        string name = Name(st, ref i);
        var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (it, n) in TSql.Items(st, i, st.Count).Where(x => x.Count > 0).Select((x, n) => (x, n)))
        {
            var e = it.Count > 2 && it[1].IsOp("=") ? it.Skip(2).ToList() : it;
            args[it.Count > 2 && it[1].IsOp("=") ? it[0].Text : "#" + n] = Query("SELECT " + Sqlite(e, vars), e, vars, null).Rows[0][0];
        }
        switch (name.ToLowerInvariant())
        {
            // Only the whole-database form is served. A table name passed as the first argument
            // lands in args but is ignored, where SQL Server would report that table's space.
            case "sp_spaceused":
                SpaceUsed(args, o);
                break;
            default:
                throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        }
        o.Done(0x11, 0xC1, 1, done);
    }

    long Pragma(string p) => (long)Scalar("PRAGMA " + p);

    // sp_spaceused for the whole database, from the SQLite file's pages.
    void SpaceUsed(Dictionary<string, object> args, Out o)
    {
        long page = Pragma("page_size"), pages = Pragma("page_count"), free = Pragma("freelist_count");
        string Kb(long bytes) => (bytes / 1024) + " KB";
        string Mb(long bytes) => (bytes / 1048576.0).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " MB";
        var cols = new List<(string, SqlType)> { ("database_name", new("nvarchar", 128)), ("database_size", new("varchar", 18)), ("unallocated space", new("varchar", 18)) };
        var row = new List<object> { Db, Mb(pages * page), Mb(free * page) };
        var second = new List<(string, SqlType)> { ("reserved", new("varchar", 18)), ("data", new("varchar", 18)), ("index_size", new("varchar", 18)), ("unused", new("varchar", 18)) };
        // data equals reserved and index_size is always 0 KB. SQL Server splits reserved space
        // among data, index and unused pages.
        var row2 = new List<object> { Kb((pages - free) * page), Kb((pages - free) * page), Kb(0), Kb(free * page) };
        if (Convert.ToInt64(args.GetValueOrDefault("@oneresultset") ?? 0L) == 1)
        {
            cols.AddRange(second);
            row.AddRange(row2);
            o.Columns(cols);
            o.Row(cols, row.ToArray());
            return;
        }
        o.Columns(cols);
        o.Row(cols, row.ToArray());
        o.Done(0x11, 0xC1, 1, 0xFF);
        o.Columns(second);
        o.Row(second, row2.ToArray());
    }
}
