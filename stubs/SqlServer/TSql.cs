// Stand-in for SQL Server (see Program.cs): T-SQL tokens, SQL Server types, and the rewriting of T-SQL into SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

enum K { Word, Quoted, Str, Num, Var, Op, Raw }

record Tok(K Kind, string Text, bool N = false)
{
    public bool Is(params string[] w) => Kind == K.Word && w.Any(x => x.Equals(Text, StringComparison.OrdinalIgnoreCase));
    public bool IsOp(string o) => Kind == K.Op && Text == o;
    public bool IsName => Kind is K.Word or K.Quoted;
    public override string ToString() => Kind switch
    {
        K.Str => "'" + Text.Replace("'", "''") + "'",
        K.Quoted => "\"" + Text.Replace("\"", "\"\"") + "\"",
        K.Num when Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) => "X'" + (Text.Length % 2 == 1 ? "0" : "") + Text[2..] + "'",
        _ => Text
    };
}

// A SQL Server data type; Len is in characters or bytes, -1 for (max).
record SqlType(string Name, int Len = 0, int Prec = 0, int Scale = 0)
{
    static readonly string[] Chars = { "char", "varchar", "text", "nchar", "nvarchar", "ntext" };
    public bool IsText => Chars.Contains(Name);
    public bool IsUnicode => Name is "nchar" or "nvarchar" or "ntext";
    public bool IsBinary => Name is "binary" or "varbinary" or "image" or "timestamp";
    public bool IsDate => Name is "datetime" or "smalldatetime" or "datetime2" or "date" or "time" or "datetimeoffset";
    public bool IsInt => Name is "tinyint" or "smallint" or "int" or "bigint" or "bit";
    public bool HasLen => IsText && Name is not ("text" or "ntext") || Name is "binary" or "varbinary";
    public string Decl => Name + (HasLen ? $"({Len})" : Name is "decimal" or "numeric" ? $"({Prec},{Scale})" : Name is "datetime2" or "time" or "datetimeoffset" ? $"({Scale})" : "");
    public string Affinity => IsInt ? "INTEGER" : IsText || IsDate || Name == "uniqueidentifier" ? "TEXT" : IsBinary ? "BLOB" : Name is "float" or "real" ? "REAL" : "NUMERIC";

    public static SqlType Of(string name, string a1 = null, string a2 = null, bool inCast = false)
    {
        name = name.ToLowerInvariant() switch
        {
            "integer" => "int", "rowversion" => "timestamp", "dec" => "decimal", "double" => "float", "character" => "char",
            var n => n
        };
        if (name == "sysname") return new SqlType("nvarchar", 128);
        int len = a1 == null ? (inCast ? 30 : 1) : a1.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(a1);
        return name switch
        {
            "char" or "varchar" or "nchar" or "nvarchar" or "binary" or "varbinary" => new SqlType(name, len),
            "text" or "ntext" or "image" => new SqlType(name, -1),
            "decimal" or "numeric" => new SqlType(name, 0, a1 == null ? 18 : int.Parse(a1), a2 == null ? 0 : int.Parse(a2)),
            "datetime2" or "time" or "datetimeoffset" => new SqlType(name, 0, 0, a1 == null ? 7 : int.Parse(a1)),
            "float" => new SqlType(a1 != null && int.Parse(a1) <= 24 ? "real" : "float"),
            _ => new SqlType(name)
        };
    }

    // Reads "nvarchar(50)", "[int]", "decimal(18, 2)" or "nvarchar(max)" at t[i]; i ends after the type.
    public static SqlType Read(List<Tok> t, ref int i, bool inCast = false)
    {
        string name = t[i++].Text;
        string a1 = null, a2 = null;
        if (i < t.Count && t[i].IsOp("("))
        {
            a1 = t[i + 1].Text; i += 2;
            if (t[i].IsOp(",")) { a2 = t[i + 1].Text; i += 2; }
            i++;
        }
        return Of(name, a1, a2, inCast);
    }

    // Parses a SQLite declared type as written by this stand-in ("nvarchar(50)", "int identity", "INTEGER").
    public static SqlType FromDecl(string decl)
    {
        if (string.IsNullOrEmpty(decl)) return null;
        var t = TSql.Lex(decl.Replace("identity", "", StringComparison.OrdinalIgnoreCase).Replace("(-1)", "(max)"));
        int i = 0;
        try { return Read(t, ref i); } catch { return null; }
    }
}

static class TSql
{
    static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "CREATE", "ALTER", "DROP", "USE", "BEGIN", "COMMIT", "ROLLBACK", "EXEC", "EXECUTE", "PRINT", "TRUNCATE" };

    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        char At(int k) => k < n ? s[k] : '\0';
        while (i < n)
        {
            char c = s[i];
            int st = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(i + 1) == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && At(i + 1) == '*') { i = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = i < 0 ? n : i + 2; continue; }
            bool uni = (c == 'N' || c == 'n') && At(i + 1) == '\'';
            if (c == '\'' || uni)
            {
                i += uni ? 2 : 1;
                var sb = new StringBuilder();
                while (i < n && !(s[i] == '\'' && At(i + 1) != '\'')) { if (s[i] == '\'') i++; sb.Append(s[i++]); }
                i++;
                r.Add(new Tok(K.Str, sb.ToString(), uni));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < n && !(s[i] == close && At(i + 1) != close)) { if (s[i] == close) i++; sb.Append(s[i++]); }
                i++;
                r.Add(new Tok(K.Quoted, sb.ToString()));
            }
            else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                r.Add(new Tok(c == '@' ? K.Var : K.Word, s[st..i]));
            }
            else if (char.IsDigit(c) || c == '.' && char.IsDigit(At(i + 1)))
            {
                if (c == '0' && (At(i + 1) | 0x20) == 'x') { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
                else
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] | 0x20) == 'e' && (char.IsDigit(At(i + 1)) || At(i + 1) is '+' or '-')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                }
                r.Add(new Tok(K.Num, s[st..i]));
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                i += two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" ? 2 : 1;
                r.Add(new Tok(K.Op, s[st..i]));
            }
        }
        return r;
    }

    // Splits a batch into statements: at ';' and at a statement keyword on depth 0 that does not continue the current one.
    public static List<List<Tok>> Split(List<Tok> t)
    {
        var all = new List<List<Tok>>();
        var cur = new List<Tok>();
        int depth = 0;
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            if (k.IsOp("(")) depth++;
            if (k.IsOp(")")) depth--;
            if (depth == 0 && k.IsOp(";")) { if (cur.Count > 0) all.Add(cur); cur = new(); continue; }
            if (depth == 0 && cur.Count > 0 && k.Kind == K.Word && Starts.Contains(k.Text) && !Continues(cur, k, i + 1 < t.Count ? t[i + 1] : null))
            { all.Add(cur); cur = new(); }
            cur.Add(k);
        }
        if (cur.Count > 0) all.Add(cur);
        return all;
    }

    static bool Continues(List<Tok> cur, Tok k, Tok next)
    {
        if (cur[^1].Is("UNION", "ALL", "EXCEPT", "INTERSECT")) return true;
        if (k.Is("SELECT")) return cur[0].Is("INSERT") && !cur.Any(x => x.Is("VALUES", "SELECT"));
        if (k.Is("SET")) return cur[0].Is("UPDATE") && !cur.Any(x => x.Is("SET"));
        return k.Is("ALTER") && next != null && next.Is("COLUMN");
    }

    public static int Close(List<Tok> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].IsOp("(")) d++;
            else if (t[i].IsOp(")") && --d == 0) return i;
        }
        return t.Count;
    }

    // Top-level items of a comma list t[from..to).
    public static List<List<Tok>> Items(List<Tok> t, int from, int to)
    {
        var r = new List<List<Tok>> { new() };
        int d = 0;
        for (int i = from; i < to; i++)
        {
            if (t[i].IsOp("(")) d++;
            if (t[i].IsOp(")")) d--;
            if (d == 0 && t[i].IsOp(",")) r.Add(new());
            else r[^1].Add(t[i]);
        }
        return r;
    }

    static readonly Regex SlashDate = new(@"^\d{4}/\d{1,2}/\d{1,2}( |$)");
    static readonly Regex IsoT = new(@"^\d{4}-\d{2}-\d{2}T\d");
    static readonly HashSet<string> ExprEnd = new(StringComparer.OrdinalIgnoreCase)
    { "AS", "FROM", "WHERE", "AND", "OR", "NOT", "WHEN", "THEN", "ELSE", "END", "ON", "SELECT", "SET", "VALUES", "ORDER", "GROUP", "BY", "HAVING", "LIKE", "IN", "IS", "BETWEEN", "LIMIT", "CASE", "JOIN", "LEFT", "INNER", "RIGHT", "FULL", "OUTER", "UNION", "INTO", "OUTPUT", "DESC", "ASC" };

    // Rewrites T-SQL expressions and clauses into SQLite; tableVars are names declared as table variables;
    // textParams are parameters bound as text (for string '+').
    public static string ToSqlite(List<Tok> src, ICollection<string> tableVars, ICollection<string> textParams)
    {
        var t = new List<Tok>();
        for (int i = 0; i < src.Count; i++)
        {
            var k = src[i];
            Tok Next(int d = 1) => i + d < src.Count ? src[i + d] : null;
            // Multi-part names: db.dbo.T, db..T, dbo.T -> T; sys.T, INFORMATION_SCHEMA.T, msdb..T -> the stand-in's tables
            if (k.IsName && Next()?.IsOp(".") == true)
            {
                var parts = new List<Tok> { k };
                int j = i;
                while (j + 2 < src.Count && src[j + 1].IsOp("."))
                {
                    if (src[j + 2].IsOp(".")) { parts.Add(null); j++; }
                    else if (src[j + 2].IsName) { parts.Add(src[j + 2]); j += 2; }
                    else break;
                }
                if (parts.Count > 1 && parts[^1] != null)
                {
                    string q = parts[^2]?.Text.ToLowerInvariant(), name = parts[^1].Text;
                    // The database part is dropped, so db.dbo.T reads table T of the one SQLite
                    // database, whereas SQL Server would look in database db; only msdb keeps its
                    // own prefix here.
                    Tok r = parts.Count > 2 && parts[^3]?.Text.ToLowerInvariant() == "msdb" ? new Tok(K.Quoted, "msdb_" + name)
                        : q is null or "dbo" ? parts[^1]
                        : q == "sys" ? new Tok(K.Quoted, "sys_" + name.ToLowerInvariant())
                        : q == "information_schema" ? new Tok(K.Quoted, "INFORMATION_SCHEMA_" + name.ToUpperInvariant()) : null;
                    if (r != null) { t.Add(r); i = j; continue; }
                }
            }
            if (k.Kind == K.Str)
            {
                string v = k.Text;
                if (SlashDate.IsMatch(v)) v = DateText(DateTime.Parse(v, CultureInfo.InvariantCulture));
                else if (IsoT.IsMatch(v)) v = v.Replace('T', ' ');
                t.Add(new Tok(K.Str, v));
                continue;
            }
            if (k.Kind == K.Var)
            {
                if (k.Text.StartsWith("@@")) t.Add(new Tok(K.Raw, "__" + k.Text[2..].ToLowerInvariant() + "()"));
                else t.Add(tableVars.Contains(k.Text) ? new Tok(K.Quoted, k.Text) : k);
                continue;
            }
            if (k.Is("ISNULL") && Next()?.IsOp("(") == true) { t.Add(new Tok(K.Word, "ifnull")); continue; }
            // Any collation name becomes SQLite's NOCASE, which ignores case only for ASCII
            // letters. A case-sensitive SQL Server collation therefore compares without case here,
            // and a case-insensitive one still matches non-ASCII letters by case.
            if (k.Is("COLLATE") && Next() != null) { t.Add(k); t.Add(new Tok(K.Word, "NOCASE")); i++; continue; }
            if (k.Is("DATEDIFF", "DATEADD", "DATEPART", "DATENAME") && Next()?.IsOp("(") == true && Next(2)?.IsName == true)
            { t.Add(k); t.Add(Next()); t.Add(new Tok(K.Str, Next(2).Text.ToLowerInvariant())); i += 2; continue; }
            // Table hints are removed, so NOLOCK, UPDLOCK and the other hints change no locking or
            // isolation here, as they would in SQL Server.
            if (k.Is("WITH") && Next()?.IsOp("(") == true && Next(2)?.Is("NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "INDEX") == true) { i = Close(src, i + 1); continue; }
            t.Add(k);
        }
        // CONVERT(type, x[, style]) and CAST(x AS type)
        for (int i = t.Count - 1; i >= 0; i--)
        {
            if (!(t[i].Is("CONVERT", "CAST", "TRY_CONVERT", "TRY_CAST") && i + 1 < t.Count && t[i + 1].IsOp("("))) continue;
            int close = Close(t, i + 1);
            var args = Items(t, i + 2, close);
            List<Tok> expr; SqlType type; string style = null;
            if (t[i].Is("CONVERT", "TRY_CONVERT"))
            {
                int j = 0; type = SqlType.Read(args[0], ref j, true);
                expr = args[1];
                if (args.Count > 2) style = args[2][0].Text;
            }
            else
            {
                var a = args[0];
                int asAt = a.FindLastIndex(x => x.Is("AS"));
                expr = a.Take(asAt).ToList();
                int j = asAt + 1; type = SqlType.Read(a, ref j, true);
            }
            string e = Join(expr);
            // Style 121 gives no fractional seconds here, where SQL Server's style 121 keeps
            // milliseconds, and styles not listed are ignored instead of applied. A cast to a date
            // type passes the value through unchanged, so CAST(x AS date) keeps a time part that
            // SQL Server would drop. Decimal and money become a rounded REAL rather than SQL
            // Server's exact decimal, and money has Scale 0 here, so it rounds to whole units
            // where SQL Server keeps four decimals.
            string r = style is "103" or "104" or "108" or "112" or "120" or "121" ? $"strftime('{style switch { "103" => "%d/%m/%Y", "104" => "%d.%m.%Y", "108" => "%H:%M:%S", "112" => "%Y%m%d", _ => "%Y-%m-%d %H:%M:%S" }}', {e})"
                : type.IsDate || type.Name == "uniqueidentifier" ? $"({e})"
                : type.IsText ? (type.Len > 0 ? $"substr(CAST({e} AS TEXT), 1, {type.Len})" : $"CAST({e} AS TEXT)")
                : type.Name is "decimal" or "numeric" or "money" or "smallmoney" ? $"round(CAST({e} AS REAL), {type.Scale})"
                : $"CAST({e} AS {type.Affinity})";
            t.RemoveRange(i, close - i + 1);
            t.Insert(i, new Tok(K.Raw, r));
        }
        // TOP n / TOP (n) -> LIMIT n at the end of that SELECT
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("TOP") || i == 0 || !t[i - 1].Is("SELECT", "DISTINCT", "ALL")) continue;
            int end = t[i + 1].IsOp("(") ? Close(t, i + 1) : i + 1;
            string n = Join(t.GetRange(i + 1, end - i));
            t.RemoveRange(i, end - i + 1);
            int d = 0, j = i;
            for (; j < t.Count; j++)
            {
                if (t[j].IsOp("(")) d++;
                if (t[j].IsOp(")") && --d < 0) break;
                if (d == 0 && t[j].Is("UNION", "EXCEPT", "INTERSECT")) break;
            }
            t.Insert(j, new Tok(K.Raw, "LIMIT " + n));
        }
        // string '+' -> '||' within an expression that has a text operand next to a '+'
        bool IsText(Tok x) => x.Kind == K.Str || x.Kind == K.Var && textParams.Contains(x.Text) || x.Kind == K.Raw && (x.Text.StartsWith("CAST(") && x.Text.EndsWith(" AS TEXT)") || x.Text.StartsWith("strftime(") || x.Text.StartsWith("substr(CAST("));
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].IsOp("+")) continue;
            int a = i - 1, b = i + 1;
            // Only a literal, a text-bound parameter, a cast or format to text, or one of the
            // listed functions marks a '+' as concatenation. A '+' between two text columns stays
            // numeric addition in SQLite, whereas SQL Server concatenates any two strings.
            if (!(a >= 0 && IsText(t[a]) || b < t.Count && (IsText(t[b]) || t[b].Is("LTRIM", "RTRIM", "LOWER", "UPPER", "STR", "SUBSTRING", "LEFT", "RIGHT", "REPLACE")))) continue;
            // mark every '+' of this expression
            int d = 0, s = i;
            for (; s > 0; s--) { if (t[s - 1].IsOp(")")) d++; else if (t[s - 1].IsOp("(")) { if (d == 0) break; d--; } else if (d == 0 && (t[s - 1].IsOp(",") || ExprEnd.Contains(t[s - 1].Text) && t[s - 1].Kind == K.Word || Cmp(t[s - 1]))) break; }
            d = 0;
            for (int e = s; e < t.Count; e++)
            {
                if (t[e].IsOp("(")) d++; else if (t[e].IsOp(")")) { if (d == 0) break; d--; }
                else if (d == 0 && (t[e].IsOp(",") || ExprEnd.Contains(t[e].Text) && t[e].Kind == K.Word && !t[e].Is("CASE", "WHEN", "THEN", "ELSE", "END") || Cmp(t[e]))) break;
                if (d == 0 && t[e].IsOp("+")) t[e] = new Tok(K.Op, "||");
            }
        }
        return Join(t);
    }

    static bool Cmp(Tok x) => x.Kind == K.Op && x.Text is "=" or "<" or ">" or "<=" or ">=" or "<>" or "!=";
    public static string Join(IEnumerable<Tok> t) => string.Join(" ", t);

    public static string DateText(DateTime d) => d.ToString(d.Ticks % TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
}
