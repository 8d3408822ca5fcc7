// Stand-in for Microsoft SQL Server, for running the PelroZa library on machines that have none.
// It speaks the part of SQL Server's wire protocol (TDS 7.4) that System.Data.SqlClient uses for the
// library on 127.0.0.1: login with any user and password (TLS answered as not supported), SQL
// batches, sp_executesql calls with int, float and nvarchar parameters, result sets, row counts and
// errors. It leaves out TLS, MARS, transactions, attention, other data types and other procedures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SqlServer
{
    /// <summary>
    /// Listens on 127.0.0.1 and serves each connection on its own task; the statements of all
    /// connections run one request at a time on one Database.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpListener listener;
        private readonly Database database;

        /// <summary>
        /// The port listened on; a port of 0 given to the constructor takes a free one.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Starts serving at once; without dbFile the database lives in memory.
        /// </summary>
        public TdsServer(int port, string dbFile = null)
        {
            database = new Database(dbFile);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        /// <summary>
        /// dotnet run --project stubs/SqlServer -- PORT [DBFILE]: serves until ended.
        /// </summary>
        public static void Main(string[] args)
        {
            using (var server = new TdsServer(int.Parse(args[0]), args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine("Stand-in SQL Server listening on 127.0.0.1," + server.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Stop();
            database.Dispose();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        byte type;
                        byte[] payload = ReadMessage(stream, out type);
                        if (type == 0x12)
                            WriteMessage(stream, PreLoginAnswer());
                        else if (type == 0x10)
                            WriteMessage(stream, LoginAnswer());
                        else
                            WriteMessage(stream, Answer(type, payload));
                    }
                }
                catch (Exception)
                {
                    // The client went away or the server is ending.
                }
            }
        }

        /// <summary>
        /// Reads the packets of one request up to the one marked last, and joins their data.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var data = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] part = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(part);
                data.Write(part);
            }
            while ((header[1] & 0x01) == 0);
            type = header[0];
            return data.ToArray();
        }

        /// <summary>
        /// Sends an answer as tabular-result packets of at most 4096 bytes.
        /// </summary>
        private static void WriteMessage(Stream stream, byte[] answer)
        {
            byte packet = 1;
            for (int at = 0; at == 0 || at < answer.Length; at += 4088, packet++)
            {
                int size = Math.Min(4088, answer.Length - at);
                bool last = at + size >= answer.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packet, 0 });
                stream.Write(answer, at, size);
            }
        }

        /// <summary>
        /// VERSION, and ENCRYPTION 2 (not supported), so that the client stays in plain text.
        /// </summary>
        private static byte[] PreLoginAnswer()
        {
            return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 };
        }

        private static byte[] LoginAnswer()
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            string program = "Stand-in SQL Server";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + program.Length * 2));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            WriteName(w, program);
            w.Write(new byte[] { 16, 0, 0, 0 });
            WriteDone(w, 0, 0);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// Runs a batch or an sp_executesql call and answers with its results, ending in an error
        /// when a statement failed.
        /// </summary>
        private byte[] Answer(byte type, byte[] payload)
        {
            var w = new BinaryWriter(new MemoryStream());
            var results = new List<Outcome>();
            Exception failure = null;
            try
            {
                int at = BitConverter.ToInt32(payload, 0);
                if (type == 0x01)
                    database.Run(Encoding.Unicode.GetString(payload, at, payload.Length - at), new Dictionary<string, object>(), results);
                else if (type == 0x03)
                    RunProcedure(payload, at, results);
                else
                    throw new SqlError(50000, "The stand-in does not take packets of type " + type);
            }
            catch (Exception e)
            {
                failure = e;
            }
            foreach (Outcome outcome in results)
                WriteOutcome(w, outcome);
            if (failure != null)
                WriteError(w, (failure as SqlError)?.Number ?? 50000, failure.Message);
            WriteDone(w, (ushort)(failure == null ? 0 : 0x02), 0);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// sp_executesql: the statement, its declaration, then one value for each declared parameter.
        /// </summary>
        private void RunProcedure(byte[] b, int at, List<Outcome> results)
        {
            int nameLength = BitConverter.ToUInt16(b, at);
            at += nameLength == 0xFFFF ? 4 : 2 + nameLength * 2;
            at += 2;
            var values = new List<object>();
            var parameters = new Dictionary<string, object>();
            while (at < b.Length)
            {
                string name = Encoding.Unicode.GetString(b, at + 1, b[at] * 2);
                at += 1 + b[at] * 2;
                byte status = b[at++];
                object value = ReadValue(b, ref at);
                if (values.Count >= 2 && (status & 0x02) != 0)
                    throw new SqlError(8178, "The parameterized query '(" + values[1] + ")" + values[0] + "' expects the parameter '" + name + "', which was not supplied.");
                if (values.Count >= 2)
                    parameters[name] = value;
                values.Add(value);
            }
            database.Run((string)values[0], parameters, results);
        }

        /// <summary>
        /// Reads one parameter's TYPE_INFO and value: INTN, FLTN or NVARCHAR.
        /// </summary>
        private static object ReadValue(byte[] b, ref int at)
        {
            byte type = b[at++];
            if (type == 0x26 || type == 0x6D)
            {
                int size = b[at + 1];
                at += 2 + size;
                if (size == 0)
                    return DBNull.Value;
                if (type == 0x6D)
                    return BitConverter.ToDouble(b, at - size);
                return BitConverter.ToInt32(b, at - size);
            }
            if (type != 0xE7 || BitConverter.ToUInt16(b, at) == 0xFFFF)
                throw new SqlError(50000, "The stand-in takes only int, float and nvarchar(n) parameters.");
            int length = BitConverter.ToUInt16(b, at + 7);
            at += 9 + (length == 0xFFFF ? 0 : length);
            return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(b, at - length, length);
        }

        /// <summary>
        /// A result set, typed column by column from its values, or a row count.
        /// </summary>
        private static void WriteOutcome(BinaryWriter w, Outcome outcome)
        {
            if (outcome.Columns == null)
            {
                if (outcome.Count >= 0)
                    WriteDone(w, 0x11, outcome.Count);
                return;
            }
            char[] kinds = new char[outcome.Columns.Length];
            w.Write((byte)0x81);
            w.Write((ushort)kinds.Length);
            for (int c = 0; c < kinds.Length; c++)
            {
                IEnumerable<object> values = outcome.Rows.Select(r => r[c]);
                kinds[c] = values.Any(v => v is string) ? 's' : values.Any(v => v is double) ? 'f'
                    : values.Any(v => v is long l && (l < int.MinValue || l > int.MaxValue)) ? 'l' : 'i';
                w.Write(0);
                w.Write((ushort)1);
                if (kinds[c] == 's')
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                }
                else
                {
                    w.Write((byte)(kinds[c] == 'f' ? 0x6D : 0x26));
                    w.Write((byte)(kinds[c] == 'i' ? 4 : 8));
                }
                WriteName(w, outcome.Columns[c]);
            }
            foreach (object[] row in outcome.Rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < kinds.Length; c++)
                {
                    object v = row[c];
                    if (kinds[c] == 's')
                    {
                        byte[] text = v is DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                        w.Write((ushort)(text == null ? 0xFFFF : text.Length));
                        w.Write(text ?? new byte[0]);
                    }
                    else if (v is DBNull)
                        w.Write((byte)0);
                    else if (kinds[c] == 'f')
                    {
                        w.Write((byte)8);
                        w.Write(Convert.ToDouble(v));
                    }
                    else if (kinds[c] == 'l')
                    {
                        w.Write((byte)8);
                        w.Write((long)v);
                    }
                    else
                    {
                        w.Write((byte)4);
                        w.Write((int)(long)v);
                    }
                }
            }
            WriteDone(w, 0x11, outcome.Rows.Count);
        }

        private static void WriteError(BinaryWriter w, int number, string message)
        {
            string server = "stand-in";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            WriteName(w, server);
            WriteName(w, "");
            w.Write(1);
        }

        private static void WriteDone(BinaryWriter w, ushort status, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        private static void WriteName(BinaryWriter w, string name)
        {
            w.Write((byte)name.Length);
            w.Write(Encoding.Unicode.GetBytes(name));
        }
    }
}
