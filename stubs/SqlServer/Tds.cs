// Stands in for Microsoft SQL Server: the TDS 7.4 side of one client connection (PRELOGIN, LOGIN7,
// SQL batches, RPC sp_executesql, transaction manager requests, attention) and the result tokens.
using System.Net.Sockets;
using System.Numerics;
using System.Text;

partial class Session
{
    readonly Server srv;
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly int spid;
    int packetSize = 4096;
    string user, loginDb;
    long tranId;
    static readonly Encoding Ansi = Encoding.GetEncoding(Server.CodePage);

    public Session(Server srv, TcpClient client, int spid) { this.srv = srv; this.client = client; net = client.GetStream(); this.spid = spid; }

    public void Run()
    {
        try
        {
            while (Read(out byte type, out byte status, out byte[] msg))
            {
                // reset connection (pooled connection reused): a fresh session on the login database
                if ((status & 0x08) != 0 || ((status & 0x10) != 0 && tranId == 0 && db != null)) { Open(loginDb); tranId = 0; }
                var w = new W();
                switch (type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10: if (!Login(w, msg)) { Send(w); return; } break;
                    case 0x01: Batch(w, Encoding.Unicode.GetString(msg, Headers(msg), msg.Length - Headers(msg)), null, false); break;
                    case 0x03: Rpc(w, new R(msg, Headers(msg))); break;
                    case 0x0E: Tran(w, new R(msg, Headers(msg))); break;
                    case 0x06: Done(w, 0xFD, 0x20, 0, 0); break; // attention: the whole answer was already sent
                    default: Console.WriteLine($"#{spid} unsupported packet type {type}"); return;
                }
                Send(w);
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.WriteLine($"#{spid} {e}"); }
        finally { db?.Dispose(); client.Close(); }
    }

    static int Headers(byte[] msg) => msg.Length >= 4 ? BitConverter.ToInt32(msg, 0) : 0; // ALL_HEADERS length

    bool Read(out byte type, out byte status, out byte[] msg)
    {
        var all = new MemoryStream();
        var head = new byte[8];
        type = status = 0;
        for (bool first = true; ; first = false)
        {
            if (!Fill(head)) { msg = null; return false; }
            if (first) { type = head[0]; status = head[1]; }
            var body = new byte[(head[2] << 8 | head[3]) - 8];
            if (!Fill(body)) { msg = null; return false; }
            all.Write(body);
            if ((head[1] & 1) != 0) break;
        }
        msg = all.ToArray();
        return true;
    }

    bool Fill(byte[] b)
    {
        for (int n = 0, k; n < b.Length; n += k)
            if ((k = net.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    void Send(W w, byte type = 0x04)
    {
        byte[] data = w.Bytes;
        int max = packetSize - 8, id = 1;
        for (int off = 0; off < data.Length || off == 0; off += max)
        {
            int n = Math.Min(max, data.Length - off);
            var p = new byte[n + 8];
            p[0] = type; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[4] = (byte)(spid >> 8); p[5] = (byte)spid; p[6] = (byte)id++;
            Array.Copy(data, off, p, 8, n);
            net.Write(p);
            if (data.Length == 0) break;
        }
    }

    void PreLogin(W w)
    {
        // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT = 0 (instance ok), MARS = 0 (off)
        byte[][] opts = { new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] ids = { 0, 1, 2, 4 };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++) { w.U8(ids[i]).U8(off >> 8).U8(off).U8(0).U8(opts[i].Length); off += opts[i].Length; }
        w.U8(0xFF);
        foreach (var o in opts) w.B(o);
    }

    bool Login(W w, byte[] p)
    {
        string Str(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        int size = BitConverter.ToInt32(p, 8);
        user = Str(40);
        var pw = new byte[BitConverter.ToUInt16(p, 46) * 2];
        for (int i = 0; i < pw.Length; i++)
        {
            int b = p[BitConverter.ToUInt16(p, 44) + i] ^ 0xA5;
            pw[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        string dbName = Str(68);
        if (dbName.Length == 0) dbName = "master";
        Console.WriteLine($"#{spid} login '{user}' database '{dbName}'");
        // Only the single login held by the server, with its password compared as plain text, is
        // accepted here; SQL Server checks the name against its own logins or uses Windows
        // authentication.
        bool ok = user.Equals(srv.Login, StringComparison.OrdinalIgnoreCase) && Encoding.Unicode.GetString(pw) == srv.Password;
        if (ok && srv.Find(dbName) == null)
        {
            Error(w, new SqlError(4060, $"Cannot open database \"{dbName}\" requested by the login. The login failed.", 11));
            ok = false;
        }
        if (!ok)
        {
            Error(w, new SqlError(18456, $"Login failed for user '{user}'.", 14));
            Done(w, 0xFD, 0x02, 0, 0);
            return false;
        }
        Open(dbName);
        loginDb = db.Name;
        EnvChange(w, 1, Bv(db.Name), Bv("master"));
        EnvChange(w, 7, new W().U8(5).B(Server.CollationBytes).Bytes, null);
        var ack = new W().U8(1).U8(0x74).U8(0).U8(0).U8(4).BVar("Microsoft SQL Server").U8(16).U8(0).U8(0x03).U8(0xE8);
        w.U8(0xAD).U16(ack.Bytes.Length).B(ack.Bytes);
        if (size >= 512 && size <= 32767) packetSize = size;
        EnvChange(w, 4, Bv(packetSize.ToString()), Bv("4096"));
        Done(w, 0xFD, 0, 0, 0);
        return true;
    }

    static byte[] Bv(string s) => new W().BVar(s).Bytes;

    /// <summary>ENVCHANGE token; values already carry their length prefix (old null = empty).</summary>
    static void EnvChange(W w, int type, byte[] value, byte[] old)
    {
        old ??= new byte[] { 0 };
        w.U8(0xE3).U16(1 + value.Length + old.Length).U8(type).B(value).B(old);
    }

    static void Done(W w, byte token, int status, int cmd, long count) => w.U8(token).U16(status).U16(cmd).I64(count);

    void Error(W w, SqlError e)
    {
        Console.WriteLine($"#{spid}   error {e.Number}: {e.Message}");
        // State and line number are always sent as 1 in this stub, while SQL Server sends the
        // error's real state and the line of the failing statement.
        var b = new W().I32(e.Number).U8(1).U8(e.Class).UsVar(e.Message).BVar(Environment.MachineName).BVar("").I32(1);
        w.U8(0xAA).U16(b.Bytes.Length).B(b.Bytes);
    }

    /// <summary>Transaction manager request: begin, commit or rollback, each with its ENVCHANGE and descriptor.</summary>
    void Tran(W w, R r)
    {
        int req = r.U16();
        var desc = new W().U8(8).I64(tranId).Bytes;
        try
        {
            switch (req)
            {
                case 5: // TM_BEGIN_XACT
                    db.Run("BEGIN IMMEDIATE");
                    tranId = DateTime.UtcNow.Ticks;
                    EnvChange(w, 8, new W().U8(8).I64(tranId).Bytes, null);
                    break;
                case 7: // TM_COMMIT_XACT
                case 8: // TM_ROLLBACK_XACT
                    if (!db.AutoCommit) db.Run(req == 7 ? "COMMIT" : "ROLLBACK");
                    tranId = 0;
                    EnvChange(w, req == 7 ? 9 : 10, new byte[] { 0 }, desc);
                    break;
                // Any other request, such as a save point or a distributed transaction, gets error
                // 3902 in this stub; SQL Server serves those requests.
                default: throw new SqlError(3902, $"Transaction manager request {req} is not supported.");
            }
            Console.WriteLine($"#{spid} [{db.Name}] {(req == 5 ? "BEGIN" : req == 7 ? "COMMIT" : "ROLLBACK")} TRANSACTION");
            Done(w, 0xFD, 0, 0, 0);
        }
        catch (SqlError e) { Error(w, e); Done(w, 0xFD, 0x02, 0, 0); }
    }

    /// <summary>RPC: only sp_executesql (ProcID 10): statement, declarations, then named parameters.</summary>
    void Rpc(W w, R r)
    {
        int nameLen = r.U16();
        string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Str(nameLen);
        r.U16(); // option flags
        var args = new List<object>();
        var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        while (r.More)
        {
            string name = r.Str(r.U8());
            r.U8(); // status flags
            object v = r.Value();
            if (name.Length > 0 && args.Count >= 2) named[name] = v; else args.Add(v);
        }
        // Any procedure other than sp_executesql is refused with error 2812 here, unlike SQL
        // Server, which runs any procedure the login may execute, sp_prepare and sp_execute among
        // them.
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || args.Count == 0 || args[0] is not string sql)
        {
            Error(w, new SqlError(2812, $"Could not find stored procedure '{proc}'."));
            Done(w, 0xFE, 0x02, 0, 0);
            return;
        }
        Batch(w, sql, named, true);
    }

    /// <summary>COLMETADATA for the result columns.</summary>
    static void ColMetadata(W w, List<Col> cols)
    {
        w.U8(0x81).U16(cols.Count);
        foreach (var c in cols)
        {
            // Every column is declared nullable and updatable in this stub, whatever the query's
            // source column allows; SQL Server reports each column's actual flags.
            w.I32(0).U16(0x09).U8(c.Type); // user type, flags: nullable, read/write
            switch (c.Type)
            {
                case 0x26: case 0x6D: case 0x68: case 0x6F: w.U8(c.Len); break;
                case 0x6A: w.U8(17).U8(c.Prec).U8(c.Scale); break;
                case 0xAF: case 0xA7: case 0xE7: w.U16(c.Len).B(Server.CollationBytes); break;
                case 0xAD: case 0xA5: w.U16(c.Len); break;
                case 0x22: w.I32(int.MaxValue).U8(1).UsVar(c.Table ?? ""); break;
            }
            w.BVar(c.Name);
        }
    }

    /// <summary>One ROW token, each value in its column's TDS type.</summary>
    static void Row(W w, List<Col> cols, object[] row)
    {
        w.U8(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            Col c = cols[i];
            object v = row[i];
            bool nul = v == null;
            switch (c.Type)
            {
                case 0x26: // INTN
                    if (nul) { w.U8(0); break; }
                    long l = Convert.ToInt64(v, System.Globalization.CultureInfo.InvariantCulture);
                    w.U8(c.Len);
                    for (int k = 0; k < c.Len; k++) w.U8((int)(l >> (8 * k)));
                    break;
                case 0x68: if (nul) w.U8(0); else w.U8(1).U8(Convert.ToInt64(v) != 0 ? 1 : 0); break;
                case 0x6D: if (nul) w.U8(0); else w.U8(8).B(BitConverter.GetBytes(Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture))); break;
                case 0x6A: // DECIMALN: sign, then the scaled magnitude in 16 bytes
                    if (nul) { w.U8(0); break; }
                    decimal d = Math.Round(Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture), c.Scale);
                    var mag = new BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale)).ToByteArray();
                    w.U8(17).U8(d < 0 ? 0 : 1).B(mag.Take(16).ToArray()).B(new byte[16 - Math.Min(16, mag.Length)]);
                    break;
                case 0x6F: // DATETIMN: days since 1900, 1/300 seconds
                    if (nul) { w.U8(0); break; }
                    var t = (DateTime)v;
                    w.U8(8).I32((t.Date - new DateTime(1900, 1, 1)).Days).I32((int)(t.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case 0x22: // IMAGE: text pointer, timestamp, then the data
                    if (nul) { w.U8(0); break; }
                    var img = Blob(v);
                    w.U8(16).B(new byte[16]).B(new byte[8]).I32(img.Length).B(img);
                    break;
                default:
                    if (nul) { w.U16(0xFFFF); break; }
                    byte[] b = c.Type switch
                    {
                        0xAF => Ansi.GetBytes(Text(v).PadRight(c.Len)),          // char(n): padded to n
                        0xA7 => Ansi.GetBytes(Text(v)),
                        0xE7 => Encoding.Unicode.GetBytes(Text(v)),
                        0xAD => Blob(v).Concat(new byte[Math.Max(0, c.Len - Blob(v).Length)]).ToArray(), // binary(n): zero padded
                        _ => Blob(v),
                    };
                    w.U16(b.Length).B(b);
                    break;
            }
        }
    }

    static string Text(object v) => v is byte[] b ? Ansi.GetString(b) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
    static byte[] Blob(object v) => v as byte[] ?? Ansi.GetBytes(Text(v));
}

/// <summary>Builds a token stream (little-endian).</summary>
class W
{
    readonly MemoryStream m = new();
    public byte[] Bytes => m.ToArray();
    public int Length => (int)m.Length;
    public W U8(int v) { m.WriteByte((byte)v); return this; }
    public W U16(int v) => U8(v).U8(v >> 8);
    public W I32(int v) => U16(v).U16(v >> 16);
    public W I64(long v) => I32((int)v).I32((int)(v >> 32));
    public W B(byte[] b) { m.Write(b); return this; }
    public W BVar(string s) => U8(s.Length).B(Encoding.Unicode.GetBytes(s));
    public W UsVar(string s) => U16(s.Length).B(Encoding.Unicode.GetBytes(s));
    public void Patch(int at, int v) { var b = m.GetBuffer(); b[at] = (byte)v; b[at + 1] = (byte)(v >> 8); }
}

/// <summary>Reads a client message: RPC parameters with their TYPE_INFO and value.</summary>
class R
{
    readonly byte[] b; int p;
    public R(byte[] b, int p) { this.b = b; this.p = p; }
    public bool More => p < b.Length;
    public int U8() => b[p++];
    public int U16() { p += 2; return BitConverter.ToUInt16(b, p - 2); }
    public int I32() { p += 4; return BitConverter.ToInt32(b, p - 4); }
    public byte[] Take(int n) { var r = b.AsSpan(p, n).ToArray(); p += n; return r; }
    public string Str(int chars) => Encoding.Unicode.GetString(Take(chars * 2));

    static readonly Encoding Ansi = Encoding.GetEncoding(Server.CodePage);

    public object Value()
    {
        int type = U8();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
            {
                U8();
                int n = U8();
                if (n == 0) return null;
                var v = Take(n);
                return type switch
                {
                    0x68 => v[0] != 0,
                    0x6D => n == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v),
                    0x6F => n == 8 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddMilliseconds(BitConverter.ToUInt32(v, 4) / 0.3)
                                   : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2)),
                    _ => n == 1 ? v[0] : n == 2 ? BitConverter.ToInt16(v) : n == 4 ? BitConverter.ToInt32(v) : (object)BitConverter.ToInt64(v),
                };
            }
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
            {
                U8(); U8();
                int scale = U8(), n = U8();
                if (n == 0) return null;
                bool pos = U8() == 1;
                decimal d = (decimal)new BigInteger(Take(n - 1), isUnsigned: true) / (decimal)Math.Pow(10, scale);
                return pos ? d : -d;
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD: // (n)(var)char, (var)binary
            {
                int max = U16();
                if (type != 0xA5 && type != 0xAD) Take(5); // collation
                byte[] v;
                if (max == 0xFFFF) // PLP (max types)
                {
                    p += 8;
                    if (BitConverter.ToUInt64(b, p - 8) == ulong.MaxValue) return null;
                    var all = new MemoryStream();
                    for (int n; (n = I32()) != 0;) all.Write(Take(n));
                    v = all.ToArray();
                }
                else
                {
                    int n = U16();
                    if (n == 0xFFFF) return null;
                    v = Take(n);
                }
                return Decode(type, v);
            }
            case 0x23: case 0x63: case 0x22: // text, ntext, image
            {
                I32();
                if (type != 0x22) Take(5);
                int n = I32();
                return n == -1 ? null : Decode(type, Take(n));
            }
            default: throw new SqlError(8016, $"The incoming RPC has a parameter of type 0x{type:X2}, which this server does not take.");
        }
    }

    static object Decode(int type, byte[] v) => type switch
    {
        0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(v),
        0xA7 or 0xAF or 0x23 => Ansi.GetString(v),
        _ => v,
    };
}
