// Stand-in for SQL Server: a plain TDS 7.4 server without TLS on 127.0.0.1 for the project's System.Data.SqlClient and
// LINQ to SQL code. It runs the T-SQL it receives on SQLite (one file per database in the data folder) and answers with
// SQL Server's data types, row counts, transactions and error numbers.
// Usage: dotnet SqlServer.dll <port> <dataDir> [<login>=<password> ...]   (without logins: sa=StandIn1!)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace SqlServerStandIn;

static class Program
{
    public static Dictionary<string, string> Logins;

    static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        Session.Dir = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(Session.Dir);
        Logins = args.Skip(2).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1], StringComparer.OrdinalIgnoreCase);
        if (Logins.Count == 0) Logins["sa"] = "StandIn1!";
        if (Session.Find("master") == null) Session.CreateDatabase("master");
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, data in {Session.Dir}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Connection(client).Run()) { IsBackground = true }.Start();
        }
    }
}

class SqlError : Exception
{
    public readonly int Number, Class;
    public SqlError(int number, string message, int cls = 16) : base(message) { Number = number; Class = cls; }
}

// One client connection: TDS packets in and out.
class Connection
{
    readonly TcpClient client;
    readonly NetworkStream net;
    int packetSize = 4096;
    Session session;

    public Connection(TcpClient c) { client = c; c.NoDelay = true; net = c.GetStream(); }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = Receive();
                var o = new Out();
                if (session != null && (status & 0x18) != 0) session.Reset();
                switch (type)
                {
                    case 0x12: Prelogin(o); break;
                    case 0x10: if (!Login(data, o)) { Send(o); return; } break;
                    case 0x01: session.Run(Encoding.Unicode.GetString(data, Headers(data), data.Length - Headers(data)), new(), o, false); break;
                    case 0x03: Rpc(data, o); break;
                    case 0x0E: session.Transaction(data, Headers(data), o); break;
                    // An attention packet is only acknowledged with a DONE token carrying the
                    // attention flag, because requests run one at a time and nothing is left
                    // running to cancel, unlike SQL Server, which stops the running batch.
                    case 0x06: o.Done(0x20, 0, 0); break;
                    default: throw new InvalidDataException("TDS packet type " + type);
                }
                Send(o);
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { session?.Dispose(); client.Close(); }
    }

    (int type, int status, byte[] data) Receive()
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        int type = 0, first = -1;
        do
        {
            net.ReadExactly(h);
            type = h[0];
            if (first < 0) first = h[1];
            var body = new byte[(h[2] << 8 | h[3]) - 8];
            net.ReadExactly(body);
            ms.Write(body);
        } while ((h[1] & 1) == 0);
        return (type, first, ms.ToArray());
    }

    void Send(Out o)
    {
        var p = o.ToArray();
        int off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(packetSize - 8, p.Length - off);
            bool last = off + n == p.Length;
            var packet = new byte[n + 8];
            // Every packet header carries the fixed SPID 51 for all connections, whereas SQL
            // Server puts each session's own server process ID there.
            new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, id++, 0 }.CopyTo(packet, 0);
            Array.Copy(p, off, packet, 8, n);
            net.Write(packet);
            off += n;
        } while (off < p.Length);
    }

    static int Headers(byte[] d) => BitConverter.ToInt32(d, 0);

    static void Prelogin(Out o)
    {
        // VERSION 11.0.2100, ENCRYPTION not supported, INSTOPT, THREADID, MARS off
        byte[][] opts = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            o.W.Write((byte)i);
            o.W.Write(UInt16BigEndian(off));
            o.W.Write(UInt16BigEndian(opts[i].Length));
            off += opts[i].Length;
        }
        o.W.Write((byte)0xFF);
        foreach (var x in opts) o.W.Write(x);
    }

    static byte[] UInt16BigEndian(int v) => new[] { (byte)(v >> 8), (byte)v };

    bool Login(byte[] d, Out o)
    {
        string Str(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        string user = Str(40), database = Str(68);
        var pw = new byte[BitConverter.ToUInt16(d, 46) * 2];
        for (int i = 0; i < pw.Length; i++)
        {
            int b = d[BitConverter.ToUInt16(d, 44) + i] ^ 0xA5;
            pw[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        // A login that asks for integrated (Windows) authentication is always refused here, while
        // SQL Server can accept it when Windows authentication is enabled.
        bool integrated = (d[25] & 0x80) != 0;
        if (integrated || !Program.Logins.TryGetValue(user, out var expected) || expected != Encoding.Unicode.GetString(pw))
        {
            o.Error(18456, integrated ? "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication." : $"Login failed for user '{user}'.", 14);
            o.Done(2, 0, 0);
            return false;
        }
        string db = Session.Find(database.Length == 0 ? "master" : database);
        if (db == null)
        {
            o.Error(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11);
            o.Error(18456, $"Login failed for user '{user}'.", 14);
            o.Done(2, 0, 0);
            return false;
        }
        session = new Session(user, db);
        o.EnvChange(1, db, "master");
        o.Error(5701, $"Changed database context to '{db}'.", 0, 0xAB);
        o.EnvChange(7, Out.Collation, Array.Empty<byte>());
        o.EnvChange(2, "us_english", "");
        o.Error(5703, "Changed language setting to us_english.", 0, 0xAB);
        var ack = new Out();
        ack.W.Write((byte)1);
        ack.W.Write(new byte[] { 0x74, 0, 0, 4 });
        ack.BVarChar("Microsoft SQL Server");
        ack.W.Write(new byte[] { 11, 0, 0x08, 0x34 });
        var a = ack.ToArray();
        o.W.Write((byte)0xAD);
        o.W.Write((ushort)a.Length);
        o.W.Write(a);
        int size = BitConverter.ToInt32(d, 8);
        packetSize = Math.Clamp(size == 0 ? 4096 : size, 512, 32767);
        o.EnvChange(4, packetSize.ToString(), "4096");
        o.Done(0, 0, 0);
        return true;
    }

    void Rpc(byte[] d, Out o)
    {
        var r = new In(d, Headers(d));
        int nameLen = r.U16();
        // Only procedure ID 10 (sp_executesql) is handled as itself; other numbered procedures
        // such as sp_prepare or sp_execute become a plain "EXEC #n" here, which SQL Server would
        // handle as the system procedures they are.
        string proc = nameLen == 0xFFFF ? "#" + r.U16() : r.Str(nameLen);
        r.U16();
        var ps = new List<(string Name, Param P)>();
        // Reading stops at the first batch separator, so only the first RPC of a batched RPC
        // request runs, whereas SQL Server runs each of them.
        while (r.Pos < d.Length && d[r.Pos] is not (0x80 or 0xFF or 0xFE))
        {
            string name = r.Str(r.U8());
            // The parameter status byte is skipped, so output parameters are treated as input
            // only, and no RETURNVALUE tokens are sent back as SQL Server would send them.
            r.U8();
            ps.Add((name, r.Param()));
        }
        if (proc is "#10" or "sp_executesql")
        {
            var named = ps.Skip(2).Select((p, i) => (Name: p.Name.Length > 0 ? p.Name : ParamName(ps[1].P.Value as string, i), p.P));
            session.Run((string)ps[0].P.Value, named.ToDictionary(p => p.Name, p => p.P, StringComparer.OrdinalIgnoreCase), o, true);
        }
        else
        {
            // A procedure called by name runs as "EXEC name @a = @a, ..."
            session.Run("EXEC " + proc + " " + string.Join(", ", ps.Select(p => p.Name + " = " + p.Name)), ps.ToDictionary(p => p.Name, p => p.P, StringComparer.OrdinalIgnoreCase), o, true);
        }
    }

    static string ParamName(string decl, int i) => TSql.Lex(decl ?? "").Where(t => t.Kind == K.Var).ElementAt(i).Text;
}

record Param(SqlType Type, object Value);

// Reads TDS request data (RPC parameters and their TYPE_INFO).
class In
{
    readonly byte[] d;
    public int Pos;
    public In(byte[] data, int pos) { d = data; Pos = pos; }
    public int U8() => d[Pos++];
    public int U16() { Pos += 2; return BitConverter.ToUInt16(d, Pos - 2); }
    public int I32() { Pos += 4; return BitConverter.ToInt32(d, Pos - 4); }
    public byte[] Bytes(int n) { Pos += n; return d[(Pos - n)..Pos]; }
    public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    static readonly Dictionary<int, (string Name, int Size)> Fixed = new()
    {
        [0x30] = ("tinyint", 1), [0x32] = ("bit", 1), [0x34] = ("smallint", 2), [0x38] = ("int", 4), [0x7F] = ("bigint", 8),
        [0x3E] = ("float", 8), [0x3B] = ("real", 4), [0x3D] = ("datetime", 8), [0x3A] = ("smalldatetime", 4), [0x3C] = ("money", 8), [0x7A] = ("smallmoney", 4)
    };

    public Param Param()
    {
        int tt = U8();
        if (Fixed.TryGetValue(tt, out var f)) return Value(new SqlType(f.Name), f.Size);
        switch (tt)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
            {
                int size = U8();
                var t = tt switch
                {
                    0x26 => new SqlType(size switch { 1 => "tinyint", 2 => "smallint", 4 => "int", _ => "bigint" }),
                    0x68 => new SqlType("bit"), 0x6D => new SqlType(size == 4 ? "real" : "float"),
                    0x6E => new SqlType(size == 4 ? "smallmoney" : "money"), 0x6F => new SqlType(size == 4 ? "smalldatetime" : "datetime"),
                    _ => new SqlType("uniqueidentifier")
                };
                int len = U8();
                return len == 0 ? new Param(t, null) : Value(t, len);
            }
            case 0x6A: case 0x6C:
            {
                U8();
                var t = new SqlType("decimal", 0, U8(), U8());
                int len = U8();
                return len == 0 ? new Param(t, null) : Value(t, len);
            }
            case 0x28: case 0x29: case 0x2A: case 0x2B:
            {
                var t = new SqlType(tt switch { 0x28 => "date", 0x29 => "time", 0x2A => "datetime2", _ => "datetimeoffset" }, 0, 0, tt == 0x28 ? 0 : U8());
                int len = U8();
                return len == 0 ? new Param(t, null) : Value(t, len);
            }
            case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF:
            {
                int max = U16();
                bool chars = tt is 0xA7 or 0xAF or 0xE7 or 0xEF, uni = tt is 0xE7 or 0xEF;
                if (chars) Bytes(5);
                var t = new SqlType(tt switch { 0xA5 => "varbinary", 0xA7 => "varchar", 0xAD => "binary", 0xAF => "char", 0xE7 => "nvarchar", _ => "nchar" }, max == 0xFFFF ? -1 : uni ? max / 2 : max);
                byte[] v;
                if (max == 0xFFFF)
                {
                    long total = BitConverter.ToInt64(Bytes(8));
                    if (total == -1) return new Param(t, null);
                    var ms = new MemoryStream();
                    for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
                    v = ms.ToArray();
                }
                else
                {
                    int len = U16();
                    if (len == 0xFFFF) return new Param(t, null);
                    v = Bytes(len);
                }
                return new Param(t, !chars ? v : uni ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v));
            }
            case 0x22: case 0x23: case 0x63:
            {
                I32();
                if (tt != 0x22) Bytes(5);
                var t = new SqlType(tt == 0x22 ? "image" : tt == 0x23 ? "text" : "ntext", -1);
                int len = I32();
                if (len == -1) return new Param(t, null);
                var v = Bytes(len);
                return new Param(t, tt == 0x22 ? v : tt == 0x63 ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v));
            }
        }
        // Types without a case above, such as xml, sql_variant or table-valued parameters, end in
        // this error, while SQL Server accepts them.
        throw new SqlError(8009, $"The incoming TDS RPC protocol stream has a parameter of data type 0x{tt:X2}, which the stand-in does not support.");
    }

    Param Value(SqlType t, int len)
    {
        var b = Bytes(len);
        // Money and decimal parameters become double, so digits beyond double precision are lost,
        // while SQL Server keeps them exactly. Date and time values become text in the format of
        // TSql.DateText.
        object v = t.Name switch
        {
            "tinyint" => (long)b[0],
            "bit" => b[0] != 0 ? 1L : 0L,
            "smallint" => (long)BitConverter.ToInt16(b),
            "int" => (long)BitConverter.ToInt32(b),
            "bigint" => BitConverter.ToInt64(b),
            "real" => (double)BitConverter.ToSingle(b),
            "float" => BitConverter.ToDouble(b),
            "money" => (double)((long)BitConverter.ToInt32(b) << 32 | BitConverter.ToUInt32(b, 4)) / 10000,
            "smallmoney" => BitConverter.ToInt32(b) / 10000.0,
            "datetime" => TSql.DateText(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)))),
            "smalldatetime" => TSql.DateText(new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))),
            "uniqueidentifier" => new Guid(b).ToString("D").ToUpperInvariant(),
            "decimal" => (double)((decimal)new BigInteger(b[1..], true) / (decimal)Math.Pow(10, t.Scale) * (b[0] == 1 ? 1 : -1)),
            _ => Dates(t, b)
        };
        return new Param(t, v);
    }

    static string Dates(SqlType t, byte[] b)
    {
        int tl = t.Name == "date" ? 0 : t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
        long Num(int from, int n) { long v = 0; for (int i = n - 1; i >= 0; i--) v = v << 8 | b[from + i]; return v; }
        var time = TimeSpan.FromTicks(Num(0, tl) * (long)Math.Pow(10, 7 - t.Scale));
        if (t.Name == "time") return time.ToString(@"hh\:mm\:ss\.fffffff");
        var dt = new DateTime(Num(tl, 3) * TimeSpan.TicksPerDay) + time;
        if (t.Name == "datetimeoffset")
        {
            var off = TimeSpan.FromMinutes(BitConverter.ToInt16(b, tl + 3));
            return TSql.DateText(dt + off) + (off < TimeSpan.Zero ? " -" : " +") + off.ToString(@"hh\:mm");
        }
        return TSql.DateText(dt);
    }
}

// Builds TDS response tokens.
class Out
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream m = new();
    public readonly BinaryWriter W;
    public Out() { W = new BinaryWriter(m); }
    public byte[] ToArray() => m.ToArray();

    public void BVarChar(string s) { W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string nv, string ov)
    {
        W.Write((byte)0xE3);
        W.Write((ushort)(3 + 2 * (nv.Length + ov.Length)));
        W.Write(type);
        BVarChar(nv);
        BVarChar(ov);
    }

    public void EnvChange(byte type, byte[] nv, byte[] ov)
    {
        W.Write((byte)0xE3);
        W.Write((ushort)(3 + nv.Length + ov.Length));
        W.Write(type);
        W.Write((byte)nv.Length); W.Write(nv);
        W.Write((byte)ov.Length); W.Write(ov);
    }

    public void Done(int status, int cmd, long rows, byte token = 0xFD)
    {
        W.Write(token); W.Write((ushort)status); W.Write((ushort)cmd); W.Write(rows);
    }

    public void Error(int number, string msg, int cls, byte token = 0xAA)
    {
        W.Write(token);
        W.Write((ushort)(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + 2 * "STANDIN".Length + 1 + 4));
        W.Write(number); W.Write((byte)1); W.Write((byte)cls);
        // Every error and info message reports an empty procedure name and line number 1, where
        // SQL Server reports the procedure and line that raised it.
        UsVarChar(msg); BVarChar("STANDIN"); BVarChar(""); W.Write(1);
    }

    public void ReturnStatus(int v) { W.Write((byte)0x79); W.Write(v); }

    public void Columns(List<(string Name, SqlType Type)> cols)
    {
        W.Write((byte)0x81);
        W.Write((ushort)cols.Count);
        foreach (var (name, t) in cols)
        {
            W.Write(t.Name == "timestamp" ? 0x50 : 0);
            W.Write((ushort)(t.Name == "timestamp" ? 0 : 9));
            TypeInfo(t);
            BVarChar(name);
        }
    }

    static int IntSize(string n) => n switch { "tinyint" => 1, "smallint" => 2, "int" => 4, _ => 8 };
    static int DecSize(int p) => p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17;

    void TypeInfo(SqlType t)
    {
        switch (t.Name)
        {
            case "tinyint": case "smallint": case "int": case "bigint": W.Write((byte)0x26); W.Write((byte)IntSize(t.Name)); break;
            case "bit": W.Write((byte)0x68); W.Write((byte)1); break;
            case "float": case "real": W.Write((byte)0x6D); W.Write((byte)(t.Name == "real" ? 4 : 8)); break;
            case "money": case "smallmoney": W.Write((byte)0x6E); W.Write((byte)(t.Name == "money" ? 8 : 4)); break;
            case "datetime": case "smalldatetime": W.Write((byte)0x6F); W.Write((byte)(t.Name == "datetime" ? 8 : 4)); break;
            case "decimal": case "numeric": W.Write((byte)(t.Name == "decimal" ? 0x6A : 0x6C)); W.Write((byte)(DecSize(t.Prec) - 1)); W.Write((byte)t.Prec); W.Write((byte)t.Scale); break;
            case "uniqueidentifier": W.Write((byte)0x24); W.Write((byte)16); break;
            case "date": W.Write((byte)0x28); break;
            case "time": case "datetime2": case "datetimeoffset": W.Write((byte)(t.Name == "time" ? 0x29 : t.Name == "datetime2" ? 0x2A : 0x2B)); W.Write((byte)t.Scale); break;
            case "timestamp": W.Write((byte)0xAD); W.Write((ushort)8); break;
            case "binary": W.Write((byte)0xAD); W.Write((ushort)t.Len); break;
            default:
                bool chars = t.IsText, fixedLen = t.Name is "char" or "nchar";
                W.Write((byte)(t.IsUnicode ? (fixedLen ? 0xEF : 0xE7) : chars ? (fixedLen ? 0xAF : 0xA7) : 0xA5));
                W.Write((ushort)(t.Len < 0 ? 0xFFFF : t.IsUnicode ? t.Len * 2 : t.Len));
                if (chars) W.Write(Collation);
                break;
        }
    }

    public void Row(List<(string Name, SqlType Type)> cols, object[] row)
    {
        W.Write((byte)0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, row[i]);
    }

    void Value(SqlType t, object v)
    {
        bool nul = v == null || v is DBNull;
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        switch (t.Name)
        {
            case "tinyint": case "smallint": case "int": case "bigint": case "bit":
                if (nul) { W.Write((byte)0); return; }
                long l = v is string s0 ? (long)decimal.Parse(s0, inv) : Convert.ToInt64(v is double d0 ? Math.Round(d0) : v);
                if (t.Name == "bit") { W.Write((byte)1); W.Write((byte)(l != 0 ? 1 : 0)); return; }
                int n = IntSize(t.Name);
                W.Write((byte)n);
                W.Write(BitConverter.GetBytes(l)[..n]);
                return;
            case "float": case "real":
                if (nul) { W.Write((byte)0); return; }
                double dv = Convert.ToDouble(v, inv);
                if (t.Name == "real") { W.Write((byte)4); W.Write((float)dv); } else { W.Write((byte)8); W.Write(dv); }
                return;
            case "money": case "smallmoney":
                if (nul) { W.Write((byte)0); return; }
                long mv = (long)Math.Round(Convert.ToDecimal(v, inv) * 10000);
                if (t.Name == "money") { W.Write((byte)8); W.Write((int)(mv >> 32)); W.Write((uint)mv); } else { W.Write((byte)4); W.Write((int)mv); }
                return;
            case "decimal": case "numeric":
            {
                if (nul) { W.Write((byte)0); return; }
                decimal dm = Math.Round(v is string s1 ? decimal.Parse(s1, System.Globalization.NumberStyles.Float, inv) : Convert.ToDecimal(v, inv), t.Scale);
                var mag = new BigInteger(Math.Abs(dm) * (decimal)Math.Pow(10, t.Scale)).ToByteArray(true);
                int size = DecSize(t.Prec) - 1;
                W.Write((byte)(size + 1)); W.Write((byte)(dm >= 0 ? 1 : 0));
                W.Write(mag.Concat(new byte[size]).Take(size).ToArray());
                return;
            }
            case "uniqueidentifier":
                if (nul) { W.Write((byte)0); return; }
                W.Write((byte)16);
                W.Write((v is byte[] gb ? new Guid(gb) : Guid.Parse(v.ToString())).ToByteArray());
                return;
            case "datetime": case "smalldatetime": case "date": case "time": case "datetime2": case "datetimeoffset":
                if (nul) { W.Write((byte)0); return; }
                DateValue(t, v.ToString());
                return;
        }
        byte[] b = nul ? null : t.IsText ? (t.IsUnicode ? Encoding.Unicode : Encoding.Latin1).GetBytes(v is double d2 ? d2.ToString("R", inv) : v.ToString())
            : v is byte[] bb ? bb : v is long lv ? BitConverter.GetBytes(lv).Reverse().ToArray() : Encoding.UTF8.GetBytes(v.ToString());
        if (t.Len < 0)
        {
            if (b == null) { W.Write(ulong.MaxValue); return; }
            W.Write((ulong)b.Length);
            if (b.Length > 0) { W.Write(b.Length); W.Write(b); }
            W.Write(0);
            return;
        }
        if (b == null) { W.Write((ushort)0xFFFF); return; }
        if (t.Name is "binary" or "timestamp" && b.Length < (t.Name == "timestamp" ? 8 : t.Len)) b = b.Concat(new byte[(t.Name == "timestamp" ? 8 : t.Len) - b.Length]).ToArray();
        W.Write((ushort)b.Length);
        W.Write(b);
    }

    void DateValue(SqlType t, string s)
    {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        TimeSpan off = TimeSpan.Zero;
        DateTime d;
        if (t.Name == "time") d = new DateTime(1900, 1, 1) + TimeSpan.Parse(s, inv);
        else if (t.Name == "datetimeoffset" || s.Length > 19 && (s[^6] == '+' || s[^6] == '-') && s[^3] == ':')
        {
            var dto = DateTimeOffset.Parse(s, inv);
            d = t.Name == "datetimeoffset" ? dto.UtcDateTime : dto.DateTime;
            off = dto.Offset;
        }
        else d = DateTime.Parse(s, inv, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
        switch (t.Name)
        {
            case "datetime":
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                W.Write((byte)8); W.Write((d.Date - new DateTime(1900, 1, 1)).Days + (int)(ticks / (300L * 86400))); W.Write((uint)(ticks % (300L * 86400)));
                return;
            case "smalldatetime":
                var m = d.AddSeconds(30);
                W.Write((byte)4); W.Write((ushort)(m.Date - new DateTime(1900, 1, 1)).Days); W.Write((ushort)(m.Hour * 60 + m.Minute));
                return;
        }
        long unit = (long)Math.Pow(10, 7 - t.Scale);
        d = new DateTime((d.Ticks + unit / 2) / unit * unit);
        int tl = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
        var bytes = new List<byte>();
        if (t.Name != "date") bytes.AddRange(BitConverter.GetBytes(d.TimeOfDay.Ticks / unit)[..tl]);
        if (t.Name != "time") bytes.AddRange(BitConverter.GetBytes(d.Date.Ticks / TimeSpan.TicksPerDay)[..3]);
        if (t.Name == "datetimeoffset") bytes.AddRange(BitConverter.GetBytes((short)off.TotalMinutes));
        W.Write((byte)bytes.Count);
        W.Write(bytes.ToArray());
    }
}
