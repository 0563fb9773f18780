// A stand-in for SQL Server, for the tests and the example only: it speaks just enough of SQL Server's TDS protocol
// (no TLS) for System.Data.SqlClient and hands every statement on to one in-memory SQLite database.
namespace SqlServer {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Microsoft.Data.Sqlite;

    public class Server {
        private static readonly byte[] _nvarcharMax = { 0xE7, 0xFF, 0xFF, 9, 4, 0xD0, 0, 0x34 };
        private readonly SqliteConnection _db = new SqliteConnection("Data Source=:memory:");
        private readonly TcpListener _listener;

        public Server(int port, params string[] scripts) {
            _db.Open();
            foreach (string script in scripts) {
                foreach (string batch in Regex.Split(File.ReadAllText(script), @"(?im)^\s*GO\s*$")) {
                    string sql = TSql(batch);
                    Match function = Regex.Match(sql, @"(?is)CREATE\s+FUNCTION\s+\[?(\w+)\]?\s*\((.*?)\).*?\bRETURN\s+(.*)\bEND");
                    if (function.Success) {
                        CreateFunction(function);
                    } else if (sql.Trim().Length > 0) {
                        using SqliteCommand cmd = new SqliteCommand(sql, _db);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public static void Main(string[] args) {
            Server server = new Server(int.Parse(args[0]), args.Skip(1).ToArray());
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start() {
            _listener.Start();
            new Thread(() => {
                while (true) {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void CreateFunction(Match function) {
            string[] parameters = Regex.Matches(function.Groups[2].Value, @"@\w+").Select(m => m.Value).ToArray();
            string expression = "SELECT " + function.Groups[3].Value;
            _db.CreateFunction(function.Groups[1].Value, (object[] args) => {
                using SqliteCommand cmd = new SqliteCommand(expression, _db);
                for (int i = 0; i < parameters.Length; i++) {
                    cmd.Parameters.AddWithValue(parameters[i], args[i]);
                }
                return cmd.ExecuteScalar();
            });
        }

        private static string TSql(string sql) {
            // Strips NOLOCK hints, [dbo]. prefixes and (MAX) outside string literals so SQLite
            // accepts the text; SQL Server honours them.
            return Regex.Replace(sql, @"('(?:[^']|'')*')|(?i)WITH\s*\(\s*NOLOCK\s*\)|\[dbo\]\.|\(MAX\)", m => m.Groups[1].Value);
        }

        private void Serve(TcpClient client) {
            using NetworkStream stream = client.GetStream();
            byte[] header = new byte[8];
            try {
                while (true) {
                    MemoryStream message = new MemoryStream();
                    do {
                        stream.ReadExactly(header);
                        byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                        stream.ReadExactly(payload);
                        message.Write(payload);
                    } while ((header[1] & 1) == 0);
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
                    if (header[0] == 0x12) {
                        w.Write(new byte[] { 1, 0, 6, 0, 1, 0xFF, 2 });
                    } else if (header[0] == 0x10) {
                        // Accepts every login whatever the user and password, unlike SQL Server,
                        // which rejects bad credentials.
                        w.Write(new byte[] { 0xAD, 10, 0, 1, 0x74, 0, 0, 4, 0, 16, 0, 0, 0, 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0 });
                        Done(w, 0, 0);
                    } else {
                        message.Position = BitConverter.ToInt32(message.GetBuffer(), 0);
                        Request(w, header[0], new BinaryReader(message));
                    }
                    byte[] bytes = reply.ToArray();
                    for (int at = 0; at < bytes.Length; at += 4088) {
                        int length = Math.Min(4088, bytes.Length - at);
                        stream.Write(new byte[] { 4, (byte)(at + length == bytes.Length ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
                        stream.Write(bytes, at, length);
                    }
                }
            } catch (Exception) {
                // the client has gone: the connection ends
            }
        }

        private void Request(BinaryWriter w, byte type, BinaryReader r) {
            List<(string Name, object Value)> parameters = new List<(string, object)>();
            if (type == 0x01) {
                Execute(w, Encoding.Unicode.GetString(r.ReadBytes((int)r.BaseStream.Length)), parameters);
                return;
            }
            r.ReadBytes(6);
            while (r.BaseStream.Position < r.BaseStream.Length) {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                object value = null;
                if (r.ReadBytes(2)[1] == 0x26) {
                    r.ReadByte();
                    value = r.ReadByte() == 0 ? null : r.ReadInt32();
                } else if (r.ReadUInt16() < 0xFFFF) {
                    r.ReadBytes(5);
                    int length = r.ReadUInt16();
                    value = length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                } else {
                    r.ReadBytes(13);
                    MemoryStream text = new MemoryStream();
                    for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32()) {
                        text.Write(r.ReadBytes(chunk));
                    }
                    value = Encoding.Unicode.GetString(text.ToArray());
                }
                parameters.Add((name, value));
            }
            Execute(w, (string)parameters[0].Value, parameters.Skip(2));
        }

        private void Execute(BinaryWriter w, string sql, IEnumerable<(string Name, object Value)> parameters) {
            // All connections share one SQLite database and run one statement at a time, unlike
            // SQL Server's concurrent sessions.
            lock (_db) {
                try {
                    using SqliteCommand cmd = new SqliteCommand(TSql(sql), _db);
                    foreach ((string Name, object Value) parameter in parameters) {
                        cmd.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
                    }
                    using SqliteDataReader reader = cmd.ExecuteReader();
                    if (reader.FieldCount > 0) {
                        Result(w, reader);
                    }
                    Done(w, 0x10, Math.Max(reader.RecordsAffected, 0));
                } catch (SqliteException e) {
                    // Every SQLite failure comes back with one fixed error number, while SQL
                    // Server sends a number specific to each error.
                    w.Write((byte)0xAA);
                    w.Write((ushort)(e.Message.Length * 2 + 14));
                    w.Write(50000);
                    w.Write(new byte[] { 1, 16 });
                    w.Write((ushort)e.Message.Length);
                    w.Write(e.Message.ToCharArray());
                    w.Write(new byte[6]);
                    Done(w, 2, 0);
                }
            }
        }

        private static void Result(BinaryWriter w, SqliteDataReader reader) {
            int count = reader.FieldCount;
            string[] declared = new string[count];
            List<object[]> rows = new List<object[]>();
            while (reader.Read()) {
                rows.Add(new object[count]);
                reader.GetValues(rows[^1]);
                for (int i = 0; i < count; i++) {
                    declared[i] ??= reader.GetDataTypeName(i);
                }
            }
            byte[] types = new byte[count];
            w.Write((byte)0x81);
            w.Write((ushort)count);
            for (int i = 0; i < count; i++) {
                types[i] = declared[i] == "BIT" ? (byte)0x68 : rows.All(row => row[i] is long || row[i] is DBNull) ? (byte)0x26 : (byte)0xE7;
                w.Write(new byte[6] { 0, 0, 0, 0, 1, 0 });
                w.Write(types[i] == 0xE7 ? _nvarcharMax : new byte[] { types[i], (byte)(types[i] == 0x68 ? 1 : 4) });
                w.Write((byte)reader.GetName(i).Length);
                w.Write(reader.GetName(i).ToCharArray());
            }
            foreach (object[] row in rows) {
                w.Write((byte)0xD1);
                for (int i = 0; i < count; i++) {
                    if (types[i] < 0xE7) {
                        w.Write((byte)(row[i] is DBNull ? 0 : types[i] == 0x68 ? 1 : 4));
                        if (row[i] is long value) {
                            w.Write(types[i] == 0x68 ? new byte[] { (byte)value } : BitConverter.GetBytes((int)value));
                        }
                    } else if (row[i] is DBNull) {
                        w.Write(ulong.MaxValue);
                    } else {
                        string text = Convert.ToString(row[i], CultureInfo.InvariantCulture);
                        w.Write((long)text.Length * 2);
                        if (text.Length > 0) {
                            w.Write(text.Length * 2);
                            w.Write(text.ToCharArray());
                        }
                        w.Write(0);
                    }
                }
            }
        }

        private static void Done(BinaryWriter w, int status, long count) {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(count);
        }
    }
}
