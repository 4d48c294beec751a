// SQL Server stand-in, for the library's tests and example only: it is not SQL Server.
// These machines have no SQL Server, so this small program takes its place for
// System.Data.SqlClient. It answers the SQL Server Browser (UDP 1434 on 127.0.0.1) for the
// instance SQLEXPRESS, and on its TCP port speaks the part of TDS 7.4 that the library's calls
// use: PRELOGIN (encryption not supported, so the client goes on in clear), LOGIN7, SQL batches,
// RPC sp_executesql with parameters, and transaction manager requests. Each statement goes
// unchanged to PostgreSQL through Npgsql, one PostgreSQL connection a client connection; setup.sql
// gives PostgreSQL the SQL Server names the library's SQL uses. The password of a LOGIN7 is NOT
// checked: any login may use any database that PostgreSQL has.
// Settings (environment): STANDIN_PORT, the TCP port (default 1433); STANDIN_PG_PORT,
// STANDIN_PG_USER and STANDIN_PG_PASSWORD, the login to PostgreSQL on 127.0.0.1
// (defaults 5432, standin, standin).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

static class Program
{
    const string Instance = "SQLEXPRESS";

    static string Setting(string name, string fallback) =>
        Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : fallback;

    static async Task Main()
    {
        int port = int.Parse(Setting("STANDIN_PORT", "1433"));
        var postgres = new NpgsqlConnectionStringBuilder
        {
            Host = "127.0.0.1",
            Port = int.Parse(Setting("STANDIN_PG_PORT", "5432")),
            Username = Setting("STANDIN_PG_USER", "standin"),
            Password = Setting("STANDIN_PG_PASSWORD", "standin"),
        }.ConnectionString;

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = Task.Run(() => AnswerBrowser(port));
        Console.WriteLine($"SQL Server stand-in: instance {Instance} on 127.0.0.1:{port}, handing SQL to PostgreSQL");
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => new TdsSession(client, postgres).Run());
        }
    }

    // SQL Server Browser: 0x04 + instance name asks for the instance's TCP port.
    static async Task AnswerBrowser(int port)
    {
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
        while (true)
        {
            UdpReceiveResult request = await udp.ReceiveAsync();
            byte[] b = request.Buffer;
            // Only the single-instance request for SQLEXPRESS gets an answer; the SQL Server
            // Browser also answers enumeration requests, which this stub drops.
            if (b.Length < 2 || b[0] != 0x04
                || !Encoding.ASCII.GetString(b, 1, b.Length - 1).TrimEnd('\0').Equals(Instance, StringComparison.OrdinalIgnoreCase))
                continue;
            // The version is fixed text here; the SQL Server Browser reports the installed
            // instance's own version.
            byte[] text = Encoding.ASCII.GetBytes(
                $"ServerName;{Dns.GetHostName()};InstanceName;{Instance};IsClustered;No;Version;15.0.2000.5;tcp;{port};;");
            byte[] answer = new byte[text.Length + 3];
            answer[0] = 0x05;
            BitConverter.TryWriteBytes(answer.AsSpan(1), (ushort)text.Length);
            text.CopyTo(answer, 3);
            await udp.SendAsync(answer, answer.Length, request.RemoteEndPoint);
        }
    }
}

// One client connection: reads TDS messages, answers each with a token stream.
sealed class TdsSession
{
    const int PacketSize = 4096;
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General CI_AS
    static int lastSpid = 50;
    static long lastTransaction;

    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string postgres;
    readonly int spid = Interlocked.Increment(ref lastSpid);
    NpgsqlConnection db;
    NpgsqlTransaction tx;
    byte[] txDescriptor;

    public TdsSession(TcpClient client, string postgres)
    {
        this.client = client;
        this.postgres = postgres;
        net = client.GetStream();
    }

    public async Task Run()
    {
        try
        {
            while (true)
            {
                var (type, status, payload) = await ReadMessage();
                // A pooled connection's first request after reuse asks for a reset.
                if ((status & 0x18) != 0 && tx != null)
                    await EndTransaction(commit: false);
                var w = new Tokens();
                switch (type)
                {
                    case 0x12: await Send(PreLogin()); continue;
                    case 0x10:
                        bool ok = await Login(payload, w);
                        await Send(w.ToArray());
                        if (!ok) return;
                        continue;
                    case 0x01: await Batch(payload, w); break;
                    case 0x03: await Rpc(payload, w); break;
                    case 0x0E: await TransactionRequest(payload, w); break;
                    // Attention is only acknowledged. Each request has already run to its end
                    // before the next message is read, so nothing is cancelled, whereas SQL Server
                    // stops the running request.
                    case 0x06: w.Done(Done, 0x20, 0, 0); break; // attention
                    default:
                        w.Error(50000, 16, $"The stand-in does not take TDS messages of type 0x{type:X2}.");
                        w.Done(Done, DoneError, 0, 0);
                        break;
                }
                await Send(w.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or SocketException) { }
        finally
        {
            tx?.Dispose();
            db?.Dispose();
            client.Dispose();
        }
    }

    async Task<(byte type, byte status, byte[] payload)> ReadMessage()
    {
        var body = new MemoryStream();
        byte[] header = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            await net.ReadExactlyAsync(header);
            byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
            await net.ReadExactlyAsync(data);
            body.Write(data);
            if (first)
                (type, status) = (header[0], header[1]);
            if ((header[1] & 0x01) != 0)
                return (type, status, body.ToArray());
        }
    }

    async Task Send(byte[] data)
    {
        int offset = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - offset);
            byte[] packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + n == data.Length ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[4] = (byte)(spid >> 8);
            packet[5] = (byte)spid;
            packet[6] = id++;
            Buffer.BlockCopy(data, offset, packet, 8, n);
            await net.WriteAsync(packet);
            offset += n;
        } while (offset < data.Length);
    }

    // Options VERSION, ENCRYPTION (0x02: not supported), INSTOPT (0: instance matches), MARS (off).
    static byte[] PreLogin()
    {
        var options = new (byte token, byte[] data)[]
        {
            (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
            (0x01, new byte[] { 0x02 }),
            (0x02, new byte[] { 0x00 }),
            (0x04, new byte[] { 0x00 }),
        };
        var head = new MemoryStream();
        var data = new MemoryStream();
        int offset = options.Length * 5 + 1;
        foreach (var (token, bytes) in options)
        {
            head.Write(new[] { token, (byte)(offset >> 8), (byte)offset, (byte)(bytes.Length >> 8), (byte)bytes.Length });
            data.Write(bytes);
            offset += bytes.Length;
        }
        head.WriteByte(0xFF);
        data.WriteTo(head);
        return head.ToArray();
    }

    async Task<bool> Login(byte[] p, Tokens w)
    {
        string LoginString(int at) =>
            Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), 2 * BitConverter.ToUInt16(p, at + 2));
        string user = LoginString(40), database = LoginString(68);
        try
        {
            db = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(postgres) { Database = database }.ConnectionString);
            await db.OpenAsync();
        }
        catch (Exception e)
        {
            if (e is PostgresException { SqlState: "3D000" })
                w.Error(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            else
                w.Error(18456, 14, $"Login failed for user '{user}'. {e.Message}");
            w.Done(Done, DoneError, 0, 0);
            return false;
        }
        w.EnvChange(1, Tokens.BVarChar(database), Tokens.BVarChar("master"));
        w.EnvChange(7, Tokens.BVarByte(Collation), Tokens.BVarByte());
        var ack = new Tokens();
        // The acknowledged TDS version is always 7.4, whatever LOGIN7 asked for; SQL Server
        // answers with a version both sides support.
        ack.Bytes(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
        ack.Bytes(Tokens.BVarChar("Microsoft SQL Server"));
        ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.Sized(0xAD, ack);
        // The packet size is always 4096, while SQL Server takes the size the client's login
        // requests.
        w.EnvChange(4, Tokens.BVarChar(PacketSize.ToString()), Tokens.BVarChar(PacketSize.ToString()));
        w.Done(Done, 0, 0, 0);
        return true;
    }

    static int SkipHeaders(byte[] p) => BitConverter.ToInt32(p, 0);

    Task Batch(byte[] p, Tokens w)
    {
        int at = SkipHeaders(p);
        return Execute(Encoding.Unicode.GetString(p, at, p.Length - at), new List<NpgsqlParameter>(), w, false);
    }

    // RPC: only sp_executesql (statement, parameter declarations, then the named values).
    async Task Rpc(byte[] p, Tokens w)
    {
        var r = new Reader(p, SkipHeaders(p));
        ushort nameLength = r.U16();
        // Procedure ID 10 is the only one taken. Every other ID, and every named procedure but
        // sp_executesql, ends in error 2812, where SQL Server would run it.
        string procedure = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Text(nameLength);
        r.U16(); // option flags
        var values = new List<(string name, object value)>();
        try
        {
            while (!r.End)
            {
                string name = r.Text(r.U8());
                r.U8(); // status flags
                values.Add((name, r.Value()));
            }
        }
        catch (NotSupportedException e)
        {
            w.Error(50000, 16, e.Message);
            w.Done(DoneProc, DoneError, 0, 0);
            return;
        }
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
        {
            w.Error(2812, 16, $"Could not find stored procedure '{procedure}'.");
            w.Done(DoneProc, DoneError, 0, 0);
            return;
        }
        // Values go as untyped text, so PostgreSQL converts each to its column's type as SQL Server does.
        var parameters = new List<NpgsqlParameter>();
        // values[1], the parameter declarations, is skipped, so declared types and OUTPUT markings
        // have no effect here.
        for (int i = 2; i < values.Count; i++)
            parameters.Add(new NpgsqlParameter(values[i].name.TrimStart('@'), NpgsqlDbType.Unknown)
            {
                Value = values[i].value == null ? DBNull.Value : Convert.ToString(values[i].value, CultureInfo.InvariantCulture),
            });
        await Execute((string)values[0].value, parameters, w, true);
    }

    // Runs one request's SQL. Inside a transaction it runs under a savepoint, so that a failing
    // statement leaves the transaction going, as in SQL Server.
    async Task Execute(string sql, List<NpgsqlParameter> parameters, Tokens w, bool rpc)
    {
        var results = new Tokens();
        ushort status = 0;
        long count = 0;
        if (tx != null)
            await tx.SaveAsync("standin_statement");
        try
        {
            using (var command = new NpgsqlCommand(sql, db, tx))
            {
                command.Parameters.AddRange(parameters.ToArray());
                using var reader = await command.ExecuteReaderAsync();
                do
                {
                    if (reader.FieldCount > 0)
                        results.Done(rpc ? DoneInProc : Done, DoneMore | DoneCount, 0xC1, await ResultSet(reader, results));
                } while (await reader.NextResultAsync());
                reader.Close();
                count = reader.RecordsAffected;
            }
            if (tx != null)
                await tx.ReleaseAsync("standin_statement");
            w.Bytes(results.ToArray());
            status = count >= 0 ? DoneCount : (ushort)0;
        }
        catch (Exception e) when (e is NpgsqlException or InvalidCastException or NotSupportedException)
        {
            if (tx != null)
                await tx.RollbackAsync("standin_statement");
            Match drop = Regex.Match(sql, @"^\s*DROP\s+TABLE\s+([^\s;]+)", RegexOptions.IgnoreCase);
            // Only a DROP TABLE of a missing table gets a SQL Server number (3701). Every other
            // failure becomes 50000 with PostgreSQL's text, where SQL Server gives its own number,
            // such as 208 for a missing object or 2714 for an existing one.
            if (e is PostgresException { SqlState: "42P01" } && drop.Success)
                w.Error(3701, 11, $"Cannot drop the table '{drop.Groups[1].Value}', because it does not exist or you do not have permission.");
            else
                w.Error(50000, 16, e is PostgresException pg ? pg.MessageText : e.Message);
            status = DoneError;
            count = 0;
        }
        if (rpc)
        {
            w.Bytes(new byte[] { 0x79, 0, 0, 0, 0 }); // RETURNSTATUS 0
            w.Done(DoneProc, status, 0, count);
        }
        else
            w.Done(Done, status, 0, count);
    }

    // COLMETADATA and ROWs: uuid as uniqueidentifier, integers as int, bool as bit, floats as float,
    // everything else as nvarchar.
    static async Task<long> ResultSet(NpgsqlDataReader reader, Tokens w)
    {
        int n = reader.FieldCount;
        var types = new Type[n];
        w.U8(0x81);
        w.U16((ushort)n);
        for (int i = 0; i < n; i++)
        {
            types[i] = reader.GetFieldType(i);
            w.Bytes(new byte[] { 0, 0, 0, 0, 0x01, 0x00 }); // user type, flags: nullable
            if (types[i] == typeof(Guid)) w.Bytes(new byte[] { 0x24, 16 });
            else if (types[i] == typeof(short)) w.Bytes(new byte[] { 0x26, 2 });
            else if (types[i] == typeof(int)) w.Bytes(new byte[] { 0x26, 4 });
            else if (types[i] == typeof(long)) w.Bytes(new byte[] { 0x26, 8 });
            else if (types[i] == typeof(bool)) w.Bytes(new byte[] { 0x68, 1 });
            else if (types[i] == typeof(float) || types[i] == typeof(double)) w.Bytes(new byte[] { 0x6D, 8 });
            else
            {
                types[i] = typeof(string);
                // Every text column is described as nvarchar(4000), whatever its declared type and
                // length, unlike SQL Server, which reports the column's real type.
                w.Bytes(new byte[] { 0xE7, 0x40, 0x1F }); // nvarchar(4000)
                w.Bytes(Collation);
            }
            w.Bytes(Tokens.BVarChar(reader.GetName(i)));
        }
        long rows = 0;
        while (await reader.ReadAsync())
        {
            rows++;
            w.U8(0xD1);
            for (int i = 0; i < n; i++)
            {
                bool isNull = reader.IsDBNull(i);
                if (types[i] == typeof(string))
                {
                    byte[] text = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                    w.U16(isNull ? (ushort)0xFFFF : (ushort)text.Length);
                    if (!isNull) w.Bytes(text);
                    continue;
                }
                object value = isNull ? null : reader.GetValue(i);
                byte[] bytes = value switch
                {
                    null => Array.Empty<byte>(),
                    Guid g => g.ToByteArray(),
                    short s => BitConverter.GetBytes(s),
                    int v => BitConverter.GetBytes(v),
                    long l => BitConverter.GetBytes(l),
                    bool b => new[] { (byte)(b ? 1 : 0) },
                    _ => BitConverter.GetBytes(Convert.ToDouble(value)),
                };
                w.U8((byte)bytes.Length);
                w.Bytes(bytes);
            }
        }
        return rows;
    }

    // Begin (5), commit (7) and rollback (8) of the connection's one transaction.
    async Task TransactionRequest(byte[] p, Tokens w)
    {
        var r = new Reader(p, SkipHeaders(p));
        ushort request = r.U16();
        try
        {
            // The begin request's isolation level and name are not read, so the transaction runs
            // at PostgreSQL's default isolation, while SQL Server applies the level the request
            // names.
            if (request == 5 && tx == null)
            {
                tx = await db.BeginTransactionAsync();
                txDescriptor = BitConverter.GetBytes(Interlocked.Increment(ref lastTransaction));
                w.EnvChange(8, Tokens.BVarByte(txDescriptor), Tokens.BVarByte());
            }
            else if ((request == 7 || request == 8) && tx != null && r.Text(r.U8()) == "")
            {
                await EndTransaction(commit: request == 7);
                w.EnvChange(request == 7 ? (byte)9 : (byte)10, Tokens.BVarByte(), Tokens.BVarByte(txDescriptor));
            }
            else
            {
                w.Error(3902, 16, $"The stand-in cannot carry out transaction request {request} here.");
                w.Done(Done, DoneError, 0, 0);
                return;
            }
        }
        catch (NpgsqlException e)
        {
            tx = null;
            w.Error(50000, 16, e.Message);
            w.Done(Done, DoneError, 0, 0);
            return;
        }
        w.Done(Done, 0, 0, 0);
    }

    async Task EndTransaction(bool commit)
    {
        NpgsqlTransaction ending = tx;
        tx = null;
        using (ending)
        {
            if (commit)
                await ending.CommitAsync();
            else
                await ending.RollbackAsync();
        }
    }
}

// Reads the values of an RPC request.
sealed class Reader
{
    readonly byte[] p;
    int at;

    public Reader(byte[] p, int at) { this.p = p; this.at = at; }

    public bool End => at >= p.Length;
    public byte U8() => p[at++];
    public ushort U16() { at += 2; return BitConverter.ToUInt16(p, at - 2); }
    public string Text(int chars) { at += 2 * chars; return Encoding.Unicode.GetString(p, at - 2 * chars, 2 * chars); }
    byte[] Take(int n) { at += n; return p.AsSpan(at - n, n).ToArray(); }

    // TYPE_INFO then the value; null for a NULL.
    public object Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x30: return (long)U8();
            case 0x34: return (long)BitConverter.ToInt16(Take(2));
            case 0x38: return (long)BitConverter.ToInt32(Take(4));
            case 0x7F: return BitConverter.ToInt64(Take(8));
            case 0x32: return U8() != 0;
            case 0x26: case 0x68: case 0x6D: case 0x24:
                U8(); // maximum length
                byte length = U8();
                byte[] b = Take(length);
                if (length == 0) return null;
                if (type == 0x24) return new Guid(b);
                if (type == 0x68) return b[0] != 0;
                if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                return length switch { 1 => (long)b[0], 2 => (long)BitConverter.ToInt16(b), 4 => (long)BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                ushort max = U16();
                Take(5); // collation
                byte[] text;
                if (max == 0xFFFF)
                {
                    // PLP: total length, then chunks ended by a zero-length one.
                    if (BitConverter.ToUInt64(Take(8)) == ulong.MaxValue) return null;
                    var chunks = new MemoryStream();
                    for (int n; (n = BitConverter.ToInt32(Take(4))) != 0;)
                        chunks.Write(Take(n));
                    text = chunks.ToArray();
                }
                else
                {
                    ushort size = U16();
                    if (size == 0xFFFF) return null;
                    text = Take(size);
                }
                // varchar and char are decoded as ISO-8859-1 whatever the skipped collation says;
                // SQL Server uses the collation's code page.
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
            default:
                throw new NotSupportedException($"The stand-in does not take parameters of TDS type 0x{type:X2}.");
        }
    }
}

// Builds a TDS token stream.
sealed class Tokens
{
    readonly MemoryStream s = new MemoryStream();

    public byte[] ToArray() => s.ToArray();
    public void Bytes(byte[] b) => s.Write(b);
    public void U8(byte b) => s.WriteByte(b);
    public void U16(ushort v) => s.Write(BitConverter.GetBytes(v));

    public static byte[] BVarChar(string text)
    {
        byte[] r = new byte[1 + 2 * text.Length];
        r[0] = (byte)text.Length;
        Encoding.Unicode.GetBytes(text, 0, text.Length, r, 1);
        return r;
    }

    public static byte[] BVarByte(byte[] b = null)
    {
        b ??= Array.Empty<byte>();
        byte[] r = new byte[b.Length + 1];
        r[0] = (byte)b.Length;
        b.CopyTo(r, 1);
        return r;
    }

    // A token whose body follows a 2-byte length.
    public void Sized(byte token, Tokens body)
    {
        byte[] b = body.ToArray();
        U8(token);
        U16((ushort)b.Length);
        Bytes(b);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        var body = new Tokens();
        body.U8(type);
        body.Bytes(newValue);
        body.Bytes(oldValue);
        Sized(0xE3, body);
    }

    public void Error(int number, byte severity, string message)
    {
        var body = new Tokens();
        body.Bytes(BitConverter.GetBytes(number));
        body.U8(1); // state
        body.U8(severity);
        body.U16((ushort)message.Length);
        body.Bytes(Encoding.Unicode.GetBytes(message));
        body.Bytes(BVarChar(Dns.GetHostName()));
        body.Bytes(BVarChar(""));
        // The state and line number are always 1, whereas SQL Server reports the real ones.
        body.Bytes(BitConverter.GetBytes(1)); // line number
        Sized(0xAA, body);
    }

    public void Done(byte token, ushort status, ushort command, long count)
    {
        U8(token);
        U16(status);
        U16(command);
        Bytes(BitConverter.GetBytes(count));
    }
}
