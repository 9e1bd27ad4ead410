// Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1 for System.Data.SqlClient, answering
// from TSqlEngine. Pre-login without encryption, login with any user, SQL batches and RPC procedure
// calls, result sets, output parameters and errors; nothing else of the protocol.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsServer : IDisposable
{
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly DateTime Epoch = new(1900, 1, 1);

    readonly TSqlEngine engine = new();
    readonly TcpListener listener;

    /// <summary>Runs the T-SQL script, then listens on 127.0.0.1 (port 0 takes a free one).</summary>
    public TdsServer(int port, string scriptPath)
    {
        engine.RunBatch(File.ReadAllText(scriptPath));
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = Accept();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public static void Main(string[] args)
    {
        using var server = new TdsServer(int.Parse(args[0]), args[1]);
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{server.Port}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => listener.Stop();

    async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (SocketException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            _ = Task.Run(() => Serve(client));
        }
    }

    void Serve(TcpClient client)
    {
        client.NoDelay = true;
        using (client)
        using (var stream = client.GetStream())
        {
            try
            {
                while (true)
                {
                    var (type, payload) = Receive(stream);
                    lock (engine)
                        Send(stream, Reply(w => Answer(w, type, payload)));
                }
            }
            catch (Exception e) when (e is EndOfStreamException or IOException)
            {
            }
        }
    }

    void Answer(BinaryWriter w, byte type, byte[] payload)
    {
        switch (type)
        {
            case 0x12: // pre-login: encryption not supported
                w.Write(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
                break;
            case 0x10: // login: collation, LOGINACK, DONE
                w.Write([0xE3, 8, 0, 7, 5, .. Collation, 0]);
                const string program = "SQL Server stand-in";
                w.Write((byte)0xAD);
                w.Write((ushort)(10 + 2 * program.Length));
                w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
                BVarChar(w, program);
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                Done(w, 0xFD, 0, 0);
                break;
            case 0x01: // SQL batch
                Respond(w, 0xFD, () => engine.RunBatch(Encoding.Unicode.GetString(payload[HeadersLength(payload)..])));
                break;
            case 0x03: // RPC
                Respond(w, 0xFE, () => Call(payload));
                break;
            default:
                // Any other message, an attention or a transaction manager request among them,
                // gets a plain DONE and changes nothing, where SQL Server would cancel the request
                // or act on the transaction.
                Done(w, 0xFD, 0, 0);
                break;
        }
    }

    static int HeadersLength(byte[] payload) => BitConverter.ToInt32(payload, 0);

    List<object> Call(byte[] payload)
    {
        var r = new BinaryReader(new MemoryStream(payload));
        r.BaseStream.Position = HeadersLength(payload);
        int nameLength = r.ReadUInt16();
        if (nameLength == 0xFFFF)
            throw new NotSupportedException("Well-known procedure ids are not supported by the SQL Server stand-in.");
        string name = Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16(); // option flags
        var args = new List<(string Name, bool Output, object? Value)>();
        while (r.BaseStream.Position < payload.Length)
        {
            string parameter = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            bool output = (r.ReadByte() & 1) != 0;
            args.Add((parameter, output, ReadValue(r)));
        }
        return engine.RunProcedure(name, args);
    }

    static object? ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26 or 0x68 or 0x6D or 0x6F: // INTN, BITN, FLTN, DATETIMEN
                r.ReadByte();
                byte[] b = r.ReadBytes(r.ReadByte());
                if (b.Length == 0)
                    return null;
                return type switch
                {
                    0x26 => b.Length switch { 8 => BitConverter.ToInt64(b), 4 => BitConverter.ToInt32(b), 2 => BitConverter.ToInt16(b), _ => b[0] },
                    0x68 => b[0] != 0,
                    0x6D => b.Length == 8 ? BitConverter.ToDouble(b) : BitConverter.ToSingle(b),
                    _ => Epoch.AddDays(BitConverter.ToInt32(b)).AddTicks(BitConverter.ToUInt32(b, 4) * TimeSpan.TicksPerSecond / 300),
                };
            case 0x6A or 0x6C: // DECIMALN, NUMERICN
                r.ReadBytes(2);
                byte scale = r.ReadByte();
                int length = r.ReadByte();
                if (length == 0)
                    return null;
                bool positive = r.ReadByte() == 1;
                var digits = new int[4];
                Buffer.BlockCopy(r.ReadBytes(length - 1), 0, digits, 0, length - 1);
                return new decimal(digits[0], digits[1], digits[2], !positive, scale);
            case 0xA7 or 0xAF or 0xE7 or 0xEF: // VARCHAR, CHAR, NVARCHAR, NCHAR
                r.ReadBytes(7);
                int size = r.ReadUInt16();
                if (size == 0xFFFF)
                    return null;
                byte[] text = r.ReadBytes(size);
                return type >= 0xE7 ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
            default:
                throw new NotSupportedException($"TDS type 0x{type:X2} is not supported by the SQL Server stand-in.");
        }
    }

    static void Respond(BinaryWriter w, byte done, Func<List<object>> run)
    {
        byte inner = done == 0xFE ? (byte)0xFF : done;
        try
        {
            // run() returns only after the whole batch or call succeeds, so on an error the result
            // sets and counts of earlier statements are not sent, where SQL Server sends them
            // before the error.
            foreach (var result in run())
            {
                switch (result)
                {
                    case ResultSet set:
                        w.Write((byte)0x81);
                        w.Write((ushort)set.Columns.Count);
                        foreach (var (name, type) in set.Columns)
                        {
                            w.Write(0u);
                            w.Write((ushort)1);
                            TypeInfo(w, type);
                            BVarChar(w, name);
                        }
                        foreach (var row in set.Rows)
                        {
                            w.Write((byte)0xD1);
                            for (int i = 0; i < row.Length; i++)
                                Value(w, set.Columns[i].Type, row[i]);
                        }
                        Done(w, inner, 0x11, set.Rows.Count);
                        break;
                    case long count:
                        Done(w, inner, 0x11, count);
                        break;
                    case ReturnValue output:
                        w.Write((byte)0xAC);
                        w.Write((ushort)output.Ordinal);
                        BVarChar(w, output.Name);
                        w.Write((byte)1);
                        w.Write(0u);
                        w.Write((ushort)0);
                        TypeInfo(w, output.Type);
                        Value(w, output.Type, output.Value);
                        break;
                }
            }
            Done(w, done, 0, 0);
        }
        catch (Exception e)
        {
            var body = Reply(b =>
            {
                // Every error goes out as number 50000, state 1, class 16, so SqlException.Number
                // is 50000 even where SQL Server gives its own number, such as 2812 for a missing
                // procedure.
                b.Write(50000);
                b.Write((byte)1);
                b.Write((byte)16);
                b.Write((ushort)e.Message.Length);
                b.Write(Encoding.Unicode.GetBytes(e.Message));
                BVarChar(b, "stand-in");
                BVarChar(b, "");
                b.Write(1);
            });
            w.Write((byte)0xAA);
            w.Write((ushort)body.Length);
            w.Write(body);
            Done(w, done, 0x02, 0);
        }
    }

    static void TypeInfo(BinaryWriter w, string type)
    {
        switch (TSqlEngine.Kind(type))
        {
            case 'L': w.Write(new byte[] { 0x26, 8 }); break;
            case 'I': w.Write(new byte[] { 0x26, 4 }); break;
            case 'B': w.Write(new byte[] { 0x68, 1 }); break;
            case 'F': w.Write(new byte[] { 0x6D, 8 }); break;
            // Every date type, DATE and DATETIME2 included, goes out as DATETIME, so values are
            // rounded to 1/300 second.
            case 'T': w.Write(new byte[] { 0x6F, 8 }); break;
            // DECIMAL and MONEY are described with precision 38 whatever was declared; MONEY has
            // no comma, so its scale is 0 and its values go out rounded to whole units, where SQL
            // Server keeps four decimal places.
            case 'D': w.Write(new byte[] { 0x6A, 17, 38, Scale(type) }); break;
            // All text, VARCHAR and NVARCHAR(MAX) included, is described as NVARCHAR(4000).
            default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
        }
    }

    // The scale of DECIMAL(p,s); 0 where the type gives none.
    static byte Scale(string type) => byte.Parse(type.Contains(',') ? type[(type.IndexOf(',') + 1)..].TrimEnd(')', ' ') : "0");

    static void Value(BinaryWriter w, string type, object? value)
    {
        char kind = TSqlEngine.Kind(type);
        if (value == null)
        {
            if (kind == 'S')
                w.Write((ushort)0xFFFF);
            else
                w.Write((byte)0);
            return;
        }
        switch (kind)
        {
            case 'L': w.Write((byte)8); w.Write((long)value); break;
            case 'I': w.Write((byte)4); w.Write((int)value); break;
            case 'B': w.Write((byte)1); w.Write((bool)value); break;
            case 'F': w.Write((byte)8); w.Write((double)value); break;
            case 'T':
                var time = (DateTime)value;
                w.Write((byte)8);
                w.Write((time.Date - Epoch).Days);
                w.Write((uint)Math.Round(time.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                break;
            case 'D':
                decimal number = (decimal)value;
                int scale = Scale(type);
                int[] bits = decimal.GetBits(decimal.Truncate(Math.Abs(Math.Round(number, scale)) * (decimal)Math.Pow(10, scale)));
                w.Write((byte)17);
                w.Write((byte)(number < 0 ? 0 : 1));
                w.Write(bits[0]);
                w.Write(bits[1]);
                w.Write(bits[2]);
                w.Write(0);
                break;
            default:
                byte[] text = Encoding.Unicode.GetBytes((string)value);
                w.Write((ushort)text.Length);
                w.Write(text);
                break;
        }
    }

    static void Done(BinaryWriter w, byte token, ushort status, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(count);
    }

    static void BVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }

    static byte[] Reply(Action<BinaryWriter> write)
    {
        var buffer = new MemoryStream();
        using (var w = new BinaryWriter(buffer))
            write(w);
        return buffer.ToArray();
    }

    static (byte Type, byte[] Payload) Receive(Stream stream)
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            payload.Write(body);
        }
        while ((header[1] & 1) == 0);
        return (header[0], payload.ToArray());
    }

    // Replies go out as packets of at most 4096 bytes, the last one marked end of message.
    static void Send(Stream stream, byte[] payload)
    {
        int offset = 0;
        byte id = 1;
        do
        {
            int length = Math.Min(4088, payload.Length - offset);
            bool last = offset + length == payload.Length;
            stream.Write([0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0]);
            stream.Write(payload, offset, length);
            offset += length;
        }
        while (offset < payload.Length);
    }
}
