// Stand-in for SQL Server, for this project's tests and runs; it is not SQL Server.
// It speaks the part of TDS that SqlClient uses (pre-login without encryption, login without any check of the
// user, SQL batch, RPC sp_executesql, result sets, row counts, errors) on 127.0.0.1 and runs the statements on
// one SQLite file (see TSql.cs for the T-SQL forms it rewrites).
// Usage: SqlServer <port> <sqlite file> [script.sql ...]   (each script is run on the file first, as SQLite SQL)
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

if (args.Length < 2 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: SqlServer <port> <sqlite file> [script.sql ...]");
    return 2;
}
using (var db = TSql.Open(args[1]))
{
    using var cmd = db.CreateCommand();
    cmd.CommandText = "PRAGMA journal_mode=WAL;";
    cmd.ExecuteNonQuery();
    foreach (var script in args.Skip(2))
    {
        cmd.CommandText = File.ReadAllText(script);
        cmd.ExecuteNonQuery();
    }
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, database {args[1]}");
int sessions = 50;
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    var spid = Interlocked.Increment(ref sessions);
    _ = Task.Run(() =>
    {
        try { new Session(client, args[1], spid).Serve(); }
        catch (Exception e) when (e is IOException or SocketException or EndOfStreamException) { }
        catch (Exception e) { Console.Error.WriteLine($"session {spid}: {e}"); }
        finally { client.Dispose(); }
    });
}

sealed class Session(TcpClient client, string file, int spid)
{
    static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";
    readonly NetworkStream net = client.GetStream();
    uint tdsVersion = 0x74000004;
    int packetSize = 4096;
    string database = "master";
    bool V72 => tdsVersion >= 0x72000000;

    public void Serve()
    {
        using var db = TSql.Open(file);
        db.CreateFunction("db_name", () => database);   // DB_NAME(): the database named at login
        var sql = new TSql(db);
        while (Read() is (byte type, byte[] body))
        {
            if (Trace) Console.WriteLine($"<{spid} type {type:X2}: {Convert.ToHexString(body.AsSpan(0, Math.Min(body.Length, 256)))}");
            var w = new Tokens(V72);
            try
            {
                switch (type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10: Login(body, w); break;
                    case 0x01: Respond(w, sql.Batch(Encoding.Unicode.GetString(body, Headers(body), body.Length - Headers(body)), new()), false); break;
                    case 0x03: Rpc(body, sql, w); break;
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break; // attention: nothing is running any more
                    default: Error(w, 0xFD, $"TDS message type {type} is not supported by the stand-in"); break;
                }
            }
            catch (Exception e) when (type is 0x01 or 0x03)   // a request that could not be read
            {
                w = new Tokens(V72);
                Error(w, type == 0x03 ? (byte)0xFE : (byte)0xFD, e.Message);
            }
            Write(w.ToArray());
        }
    }

    int Headers(byte[] body) => V72 && body.Length >= 4 ? BitConverter.ToInt32(body, 0) : 0;

    void PreLogin(Tokens w)
    {
        // VERSION, ENCRYPTION = not supported, INSTOPT = "", MARS = off
        (byte Id, byte[] Data)[] opts = [(0, [16, 0, 0x03, 0xE8, 0, 0]), (1, [2]), (2, [0]), (4, [0])];
        int offset = opts.Length * 5 + 1;
        foreach (var (id, data) in opts)
        {
            w.Byte(id); w.BE16(offset); w.BE16(data.Length);
            offset += data.Length;
        }
        w.Byte(0xFF);
        foreach (var (_, data) in opts) w.Bytes(data);
    }

    void Login(byte[] b, Tokens w)
    {
        tdsVersion = BitConverter.ToUInt32(b, 4);
        packetSize = BitConverter.ToInt32(b, 8) is >= 512 and <= 32767 and var size ? size : 4096;
        // Any database name is accepted and only recorded for DB_NAME() and the ENVCHANGE, and
        // every statement runs on the one SQLite file. SQL Server refuses a login to a database
        // that does not exist.
        database = Encoding.Unicode.GetString(b, BitConverter.ToUInt16(b, 68), BitConverter.ToUInt16(b, 70) * 2);
        // An empty name means master in this stub; SQL Server uses the login's default database
        // instead.
        if (database.Length == 0) database = "master";
        w.V72 = V72;
        w.EnvChange(1, Tokens.BVarChar(database), Tokens.BVarChar("master"));
        w.EnvChange(7, [5, .. Tokens.Collation], [0]);
        var prog = Tokens.BVarChar("SQL Server stand-in");
        w.Byte(0xAD); w.U16(1 + 4 + prog.Length + 4);
        w.Byte(1); w.BE32(tdsVersion); w.Bytes(prog); w.Bytes([16, 0, 0x03, 0xE8]);
        w.EnvChange(4, Tokens.BVarChar(packetSize.ToString(CultureInfo.InvariantCulture)), Tokens.BVarChar("4096"));
        w.Done(0xFD, 0, 0, 0);
    }

    void Rpc(byte[] b, TSql sql, Tokens w)
    {
        var r = new BinaryReader(new MemoryStream(b));
        r.BaseStream.Position = Headers(b);
        int nameLen = r.ReadUInt16();
        var proc = nameLen == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
        r.ReadUInt16(); // option flags
        var args = new List<(string? Name, object? Value)>();
        while (r.BaseStream.Position < b.Length && b[r.BaseStream.Position] is not (0x80 or 0xFF))
        {
            var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte(); // status flags (output parameters are not returned)
            args.Add((name.Length == 0 ? null : name, Values.Read(r)));
        }
        if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || args.Count == 0)
        {
            Error(w, 0xFE, $"Could not find stored procedure '{proc}' (the stand-in runs sp_executesql only).");
            return;
        }
        var stmt = Convert.ToString(args[0].Value, CultureInfo.InvariantCulture) ?? "";
        var decl = args.Count > 1 ? Convert.ToString(args[1].Value, CultureInfo.InvariantCulture) : null;
        Respond(w, sql.ExecuteSql(stmt, decl, args.Skip(2)), true);
    }

    /// <summary>Writes column metadata + rows + done for each statement; an error ends the batch.</summary>
    void Respond(Tokens w, IEnumerable<Result> results, bool proc)
    {
        byte done = proc ? (byte)0xFF : (byte)0xFD;
        try
        {
            foreach (var res in results)
            {
                if (res.Names != null)
                {
                    var cols = Columns.Of(res);
                    w.Metadata(res.Names, cols);
                    foreach (var row in res.Rows) w.Row(row, cols);
                    w.Done(done, 0x11, 0xC1, res.Rows.Count);
                }
                else if (res.Verb is "INSERT" or "UPDATE" or "DELETE")
                    w.Done(done, 0x11, res.Verb == "INSERT" ? 0xC3 : res.Verb == "DELETE" ? 0xC4 : 0xC5, Math.Max(res.Affected, 0));
                else w.Done(done, 0x01, 0, 0);
            }
        }
        catch (Exception e)
        {
            // SQLite's own message, without the provider's "SQLite Error n: '...'." around it
            var se = e as SqliteException;
            var message = se == null ? e.Message : Regex.Replace(se.Message, @"^SQLite Error \d+: '(.*)'\.$", "$1", RegexOptions.Singleline);
            // The error number is SQLite's result code, or 50000 for other failures, never a SQL
            // Server number. A client checking for one, such as 2627 for a primary key violation,
            // will not match it.
            Error(w, proc ? (byte)0xFE : done, message, se?.SqliteErrorCode ?? 50000);
            return;
        }
        w.EndLastDone(proc);
        if (proc)
        {
            w.Byte(0x79); w.I32(0);   // RETURNSTATUS
            w.Done(0xFE, 0, 0, 0);
        }
    }

    void Error(Tokens w, byte doneToken, string message, int number = 50000)
    {
        if (Trace) Console.WriteLine($"!{spid} {message}");
        var text = message.Length > 4000 ? message[..4000] : message;
        var server = Tokens.BVarChar("stand-in");
        w.Byte(0xAA);
        w.U16(4 + 1 + 1 + 2 + text.Length * 2 + server.Length + 1 + (V72 ? 4 : 2));
        // Every error gets severity 16 and state 1, and the line number written below is always 1.
        // SQL Server reports each error's own severity, state and line in the batch.
        w.I32(number); w.Byte(1); w.Byte(16);
        w.U16(text.Length); w.Bytes(Encoding.Unicode.GetBytes(text));
        w.Bytes(server); w.Byte(0);
        if (V72) w.I32(1); else w.U16(1);
        w.Done(doneToken, 0x02, 0, 0);
    }

    (byte, byte[])? Read()
    {
        var body = new MemoryStream();
        byte type;
        var head = new byte[8];
        do
        {
            if (!Fill(head)) return null;
            type = head[0];
            var part = new byte[BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2)) - 8];
            if (!Fill(part)) return null;
            body.Write(part);
        } while ((head[1] & 1) == 0);
        return (type, body.ToArray());
    }

    bool Fill(byte[] buf)
    {
        for (int n = 0; n < buf.Length;)
        {
            int got = net.Read(buf, n, buf.Length - n);
            if (got == 0) return false;
            n += got;
        }
        return true;
    }

    void Write(byte[] data)
    {
        int chunk = packetSize - 8, id = 1, pos = 0;
        var packet = new byte[packetSize];
        do
        {
            int len = Math.Min(chunk, data.Length - pos);
            packet[0] = 0x04;
            packet[1] = (byte)(pos + len >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(len + 8));
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), (ushort)spid);
            packet[6] = (byte)id++;
            packet[7] = 0;
            Array.Copy(data, pos, packet, 8, len);
            net.Write(packet, 0, len + 8);
            pos += len;
        } while (pos < data.Length);
        if (Trace) Console.WriteLine($">{spid} {Convert.ToHexString(data.AsSpan(0, Math.Min(data.Length, 256)))}");
    }
}

/// <summary>The TDS type of a result column: from the declared type, else from the values.</summary>
enum Col { Int, BigInt, Decimal, DateTime, NVarChar }

static class Columns
{
    public static (Col Type, byte Scale)[] Of(Result r) =>
        Enumerable.Range(0, r.Names!.Length).Select(i => Pick(r.Types![i]?.ToUpperInvariant() ?? "", r.Rows.Select(row => row[i]).Where(v => v != null).ToList())).ToArray();

    static (Col, byte) Pick(string decl, List<object?> vals)
    {
        // INTEGER/REAL/TEXT/BLOB are what SQLite names an expression's value: these follow the values.
        bool byValue = decl is "" or "INTEGER" or "REAL" or "TEXT" or "BLOB";
        if (byValue)
            decl = vals.Count == 0 || vals.Any(v => v is not (long or double)) ? "NVARCHAR" : vals.All(v => v is long) ? "INT" : "DECIMAL";
        if (decl.Contains("INT") && vals.All(v => AsLong(v) != null))
            return (decl.Contains("BIGINT") || vals.Any(v => AsLong(v) is < int.MinValue or > int.MaxValue) ? Col.BigInt : Col.Int, 0);
        if ((decl.StartsWith("DEC") || decl.StartsWith("NUMERIC") || decl.Contains("MONEY") || decl is "FLOAT" or "DOUBLE" or "REAL")
            && vals.All(v => AsDecimal(v) != null))
            return (Col.Decimal, (byte)Math.Min(10, vals.Select(v => (int)AsDecimal(v)!.Value.Scale).DefaultIfEmpty(0).Max()));
        if ((decl.Contains("DATE") || decl.Contains("TIME")) && vals.All(v => v is string s && TSql.ParseDate(s) != null))
            return (Col.DateTime, 0);
        return (Col.NVarChar, 0);
    }

    public static long? AsLong(object? v) => v switch
    {
        long l => l,
        double d when d == Math.Floor(d) && Math.Abs(d) < 9e18 => (long)d,
        string s when long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) => l,
        _ => null
    };

    public static decimal? AsDecimal(object? v) => v switch
    {
        long l => l,
        double d when Math.Abs(d) < 7.9e28 => (decimal)d,
        string s when decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var m) => m,
        _ => null
    };
}

/// <summary>A TDS token stream being written.</summary>
sealed class Tokens(bool v72)
{
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // Latin1 general, case-insensitive
    readonly MemoryStream ms = new();
    public bool V72 { get => v72; set => v72 = value; }
    int lastDone = -1;

    public byte[] ToArray() => ms.ToArray();
    public void Byte(int b) => ms.WriteByte((byte)b);
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); ms.Write(b); }
    public void BE16(int v) { Byte(v >> 8); Byte(v); }
    public void BE32(uint v) { BE16((int)(v >> 16)); BE16((int)v); }
    public static byte[] BVarChar(string s) => [(byte)s.Length, .. Encoding.Unicode.GetBytes(s)];

    public void EnvChange(int type, byte[] now, byte[] old)
    {
        Byte(0xE3); U16(1 + now.Length + old.Length); Byte(type); Bytes(now); Bytes(old);
    }

    public void Done(byte token, int status, int curCmd, long count)
    {
        Byte(token);
        lastDone = (int)ms.Position;
        U16(status); U16(curCmd);
        if (v72) U64((ulong)count); else I32((int)count);
    }

    /// <summary>Clears DONE_MORE on the last DONE written: it closes the batch.</summary>
    public void EndLastDone(bool proc)
    {
        if (lastDone >= 0) ms.GetBuffer()[lastDone] &= 0xFE;
        else if (!proc) Done(0xFD, 0, 0, 0);
    }

    public void Metadata(string[] names, (Col Type, byte Scale)[] cols)
    {
        Byte(0x81); U16(names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            if (v72) I32(0); else U16(0);   // user type
            U16(0x0001);                    // nullable
            // Only five column types are ever sent, and every column is flagged nullable: int,
            // bigint, decimal with precision 38, datetime, and nvarchar(max) (nvarchar of at most
            // 8000 bytes before TDS 7.2). SQL Server sends each column's declared type, length and
            // nullability.
            switch (cols[i].Type)
            {
                case Col.Int: Byte(0x26); Byte(4); break;
                case Col.BigInt: Byte(0x26); Byte(8); break;
                case Col.Decimal: Byte(0x6A); Byte(17); Byte(38); Byte(cols[i].Scale); break;
                case Col.DateTime: Byte(0x6F); Byte(8); break;
                default: Byte(0xE7); U16(v72 ? 0xFFFF : 8000); Bytes(Collation); break;
            }
            var name = names[i].Length > 128 ? names[i][..128] : names[i];
            Bytes(BVarChar(name));
        }
    }

    public void Row(object?[] row, (Col Type, byte Scale)[] cols)
    {
        Byte(0xD1);
        for (int i = 0; i < row.Length; i++)
        {
            var v = row[i];
            switch (cols[i].Type)
            {
                case Col.Int when v != null: Byte(4); I32((int)Columns.AsLong(v)!.Value); break;
                case Col.BigInt when v != null: Byte(8); U64((ulong)Columns.AsLong(v)!.Value); break;
                case Col.Decimal when v != null:
                    {
                        var d = Math.Round(Columns.AsDecimal(v)!.Value, cols[i].Scale, MidpointRounding.AwayFromZero);
                        var bits = decimal.GetBits(d);
                        var mant = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                        mant *= BigInteger.Pow(10, cols[i].Scale - d.Scale);
                        var bytes = new byte[16];
                        mant.TryWriteBytes(bytes, out _, isUnsigned: true);
                        Byte(17); Byte(d < 0 ? 0 : 1); Bytes(bytes);
                        break;
                    }
                case Col.DateTime when v != null:
                    {
                        var d = TSql.ParseDate((string)v)!.Value;
                        Byte(8);
                        I32((d.Date - new DateTime(1900, 1, 1)).Days);
                        I32((int)Math.Min(25919999, Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3)));
                        break;
                    }
                case Col.NVarChar when v != null:
                    {
                        var s = v switch
                        {
                            byte[] b => Convert.ToHexString(b),
                            double d => d.ToString("R", CultureInfo.InvariantCulture),
                            _ => Convert.ToString(v, CultureInfo.InvariantCulture)!
                        };
                        var bytes = Encoding.Unicode.GetBytes(s);
                        if (!v72) { U16(Math.Min(bytes.Length, 8000)); Bytes(bytes.AsSpan(0, Math.Min(bytes.Length, 8000))); break; }
                        U64((ulong)bytes.Length);    // PLP: total length, one chunk, terminator
                        if (bytes.Length > 0) { I32(bytes.Length); Bytes(bytes); }
                        I32(0);
                        break;
                    }
                case Col.NVarChar: if (v72) U64(ulong.MaxValue); else U16(0xFFFF); break;
                default: Byte(0); break;
            }
        }
    }
}

/// <summary>Reads an RPC parameter (TYPE_INFO + value) into what SQLite binds.</summary>
static class Values
{
    public static object? Read(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x30: return (long)r.ReadByte();               // INT1
            case 0x34: return (long)r.ReadInt16();              // INT2
            case 0x38: return (long)r.ReadInt32();              // INT4
            case 0x7F: return r.ReadInt64();                    // INT8
            case 0x32: return (long)r.ReadByte();               // BIT
            case 0x3B: return (double)r.ReadSingle();           // FLT4
            case 0x3E: return r.ReadDouble();                   // FLT8
            case 0x3D: return DateTime(r.ReadInt32(), r.ReadUInt32());
            case 0x3A: return SmallDateTime(r.ReadUInt16(), r.ReadUInt16());
            case 0x3C: return Money(r, 8);
            case 0x7A: return Money(r, 4);
            case 0x26 or 0x68 or 0x6D or 0x6F or 0x6E or 0x24:
                {
                    r.ReadByte();
                    int len = r.ReadByte();
                    if (len == 0) return null;
                    return type switch
                    {
                        0x26 => len switch { 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() },
                        0x68 => (long)r.ReadByte(),
                        0x6D => len == 4 ? r.ReadSingle() : r.ReadDouble(),
                        0x6F => len == 4 ? SmallDateTime(r.ReadUInt16(), r.ReadUInt16()) : DateTime(r.ReadInt32(), r.ReadUInt32()),
                        0x6E => Money(r, len),
                        _ => (object)new Guid(r.ReadBytes(16)).ToString().ToUpperInvariant()
                    };
                }
            case 0x6A or 0x6C:                                   // DECIMALN / NUMERICN
                {
                    r.ReadByte(); r.ReadByte();
                    int scale = r.ReadByte(), len = r.ReadByte();
                    if (len == 0) return null;
                    bool positive = r.ReadByte() == 1;
                    var m = new BigInteger(r.ReadBytes(len - 1), isUnsigned: true);
                    // Decimal and numeric parameters become a double, so digits beyond double
                    // precision are lost; SQL Server keeps the exact value.
                    return (double)m / Math.Pow(10, scale) * (positive ? 1 : -1);
                }
            case 0x28: { int len = r.ReadByte(); return len == 0 ? null : TSql.DateText(Date(r)); }
            case 0x29 or 0x2A or 0x2B:                           // TIME / DATETIME2 / DATETIMEOFFSET
                {
                    int scale = r.ReadByte(), len = r.ReadByte();
                    if (len == 0) return null;
                    int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    var raw = r.ReadBytes(timeLen);
                    long units = 0;
                    for (int i = timeLen - 1; i >= 0; i--) units = units << 8 | raw[i];
                    var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                    if (type == 0x29) return time.ToString("c", CultureInfo.InvariantCulture);
                    var d = Date(r) + time;
                    if (type == 0x2B) d += TimeSpan.FromMinutes(r.ReadInt16());
                    return TSql.DateText(d);
                }
            case 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD:  // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
                {
                    int max = r.ReadUInt16();
                    if (type is not (0xA5 or 0xAD)) r.ReadBytes(5);
                    byte[]? data;
                    if (max == 0xFFFF) data = Plp(r);
                    else { int len = r.ReadUInt16(); data = len == 0xFFFF ? null : r.ReadBytes(len); }
                    return data == null ? null : type is 0xA5 or 0xAD ? data
                        : type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
            case 0x63 or 0x23 or 0x22:                           // NTEXT / TEXT / IMAGE
                {
                    r.ReadInt32();
                    if (type != 0x22) r.ReadBytes(5);
                    int len = r.ReadInt32();
                    if (len < 0) return null;
                    var data = r.ReadBytes(len);
                    return type == 0x22 ? data : type == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
            default: throw new InvalidOperationException($"Parameter type 0x{type:X2} is not supported by the stand-in");
        }
    }

    static byte[]? Plp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n));
        return ms.ToArray();
    }

    static string DateTime(int days, uint ticks300) =>
        TSql.DateText(new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks300 / 0.3)));

    static string SmallDateTime(int days, int minutes) => TSql.DateText(new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes));

    /// <summary>
    /// Money parameters are likewise handed on as a double, not as the exact value SQL Server
    /// keeps.
    /// </summary>
    static double Money(BinaryReader r, int len) =>
        (len == 4 ? r.ReadInt32() : (long)r.ReadInt32() << 32 | r.ReadUInt32()) / 10000.0;

    static DateTime Date(BinaryReader r)
    {
        var b = r.ReadBytes(3);
        return new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16);
    }
}
