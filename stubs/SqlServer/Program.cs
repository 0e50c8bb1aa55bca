// Stands in for SQL Server: speaks the part of TDS that System.Data.SqlClient uses and runs each statement on SQLite, in memory, with a database attached as dbo.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Program
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        // Usage: <port> [<file.sql>...]; the files run before the first client is served.
        public static void Main(string[] args)
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand("ATTACH DATABASE ':memory:' AS dbo", db).ExecuteNonQuery();
            for (int i = 1; i < args.Length; i++)
            {
                new SqliteCommand(File.ReadAllText(args[i]), db).ExecuteNonQuery();
            }
            // Listens on loopback only, where SQL Server can also accept clients from other
            // machines.
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, db)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, SqliteConnection db)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    int type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);
                        if (type == 0x12)
                        {
                            // Pre-login: VERSION, then ENCRYPTION as NOT_SUP, so the client stays on plain TCP.
                            w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
                        }
                        else if (type == 0x10)
                        {
                            // Login: any user is let in; ENVCHANGE with the collation, LOGINACK for TDS 7.4, DONE.
                            w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                            w.Write(Collation);
                            w.Write((byte)0);
                            w.Write(new byte[] { 0xAD, 28, 0, 1, 0x74, 0, 0, 4 });
                            BVarChar(w, "SqlServer");
                            w.Write(new byte[] { 15, 0, 0, 0 });
                            Done(w, 0, 0);
                        }
                        else if (type == 0x01)
                        {
                            // SQL batch: the text follows the ALL_HEADERS block, whose first 4 bytes are its length.
                            int headers = BitConverter.ToInt32(message, 0);
                            // The batch text goes to SQLite as it is. T-SQL that SQLite does not
                            // accept fails here, although SQL Server would run it.
                            Run(w, new SqliteCommand(Encoding.Unicode.GetString(message, headers, message.Length - headers), db));
                        }
                        else if (type == 0x03)
                        {
                            Run(w, Rpc(message, db));
                        }
                        Send(stream, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out int type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                    return null;
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            } while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packet = 0;
            do
            {
                int size = Math.Min(data.Length - offset, 4088);
                byte status = (byte)(offset + size == data.Length ? 1 : 0);
                stream.Write(new byte[] { 4, status, (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, ++packet, 0 });
                stream.Write(data, offset, size);
                offset += size;
            } while (offset < data.Length);
        }

        // RPC sp_executesql (0xFFFF, proc id 10): the statement, its declaration, then the named parameters.
        private static SqliteCommand Rpc(byte[] message, SqliteConnection db)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message));
            // Skips the procedure's identity without checking it, so the first parameter is always
            // taken as the statement. SQL Server runs whichever procedure is named.
            r.ReadBytes(r.ReadInt32() - 4 + 6);
            SqliteCommand cmd = new SqliteCommand(null, db);
            while (r.BaseStream.Position < message.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                object value = ReadValue(r);
                if (cmd.CommandText == "")
                    cmd.CommandText = (string)value;
                else if (name != "")
                    cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            return cmd;
        }

        // NVARCHAR (0xE7), INTN (0x26) and FLTN (0x6D); null comes back as null.
        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type != 0xE7)
            {
                r.ReadByte();
                int size = r.ReadByte();
                if (size == 0)
                    return null;
                if (type == 0x6D)
                    return size == 4 ? r.ReadSingle() : r.ReadDouble();
                return size == 1 ? r.ReadByte() : size == 2 ? r.ReadInt16() : size == 4 ? r.ReadInt32() : r.ReadInt64();
            }
            int max = r.ReadUInt16();
            r.ReadBytes(5);
            if (max != 0xFFFF)
            {
                int length = r.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            // nvarchar(max) comes in chunks after its total length, which is all ones for null.
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            MemoryStream text = new MemoryStream();
            for (int length = r.ReadInt32(); length > 0; length = r.ReadInt32())
            {
                text.Write(r.ReadBytes(length));
            }
            return Encoding.Unicode.GetString(text.ToArray());
        }

        // Sends each result set as nvarchar columns, then the count of rows touched, or SQLite's error.
        private static void Run(BinaryWriter w, SqliteCommand cmd)
        {
            try
            {
                // Every client shares one SQLite connection and runs under this lock, one
                // statement at a time. SQL Server serves separate sessions at the same time.
                lock (cmd.Connection)
                {
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0)
                                continue;
                            w.Write((byte)0x81);
                            w.Write((short)reader.FieldCount);
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                w.Write(new byte[] { 0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F });
                                w.Write(Collation);
                                BVarChar(w, reader.GetName(i));
                            }
                            long rows = 0;
                            for (; reader.Read(); rows++)
                            {
                                w.Write((byte)0xD1);
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    // Every value goes out as text, so a client reads "2.5" where
                                    // SQL Server would return the column's own type.
                                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                                    w.Write(reader.IsDBNull(i) ? ushort.MaxValue : (ushort)text.Length);
                                    w.Write(text);
                                }
                            }
                            Done(w, 0x11, rows);
                        } while (reader.NextResult());
                        Done(w, 0x10, Math.Max(reader.RecordsAffected, 0));
                    }
                }
            }
            catch (SqliteException ex)
            {
                byte[] text = Encoding.Unicode.GetBytes(ex.Message);
                w.Write((byte)0xAA);
                w.Write((short)(text.Length + 14));
                // Every SQLite error goes out with the one number 50000, where SQL Server reports
                // a number for each kind of error.
                w.Write(50000);
                w.Write(new byte[] { 1, 16 });
                w.Write((short)ex.Message.Length);
                w.Write(text);
                w.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
                Done(w, 2, 0);
            }
        }

        private static void Done(BinaryWriter w, short status, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((short)0);
            w.Write(count);
        }

        private static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
