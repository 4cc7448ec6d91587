using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>One client connection: TDS messages in, token streams out.</summary>
    internal class Session
    {
        private const byte PacketSqlBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketAttention = 0x06,
            PacketLogin7 = 0x10, PacketPrelogin = 0x12;
        /// <summary>
        /// Every reply is cut into packets of this fixed size, and LOGIN7 is answered with it as
        /// both the new and the old packet size whatever the client asked for, where SQL Server
        /// grants the size the client requests within its limits.
        /// </summary>
        private const int PacketSize = 4096;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // 1033, CI_AS, CP1252
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Database db;
        private readonly string user, password;

        public Session(TcpClient client, Database db, string user, string password)
        {
            this.client = client;
            stream = client.GetStream();
            this.db = db;
            this.user = user;
            this.password = password;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    // Message types not listed here, such as transaction manager requests, get no
                    // reply at all and the session goes on reading, whereas SQL Server answers
                    // them.
                    switch (type)
                    {
                        case PacketPrelogin: Send(Prelogin()); break;
                        case PacketLogin7:
                            if (!Login(message)) return;
                            break;
                        case PacketSqlBatch: Batch(message); break;
                        case PacketRpc: Rpc(message); break;
                        // An attention is acknowledged at once but cuts nothing short, because
                        // each batch has already run to its end before the next message is read.
                        case PacketAttention: Send(Done(0xFD, DoneAttention, 0, 0)); break;
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        #region packets

        private byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = ReadExactly(8);
                if (header == null) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = ReadExactly(length - 8);
                if (body == null) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }

        private void Send(byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + chunk == payload.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = PacketReply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, chunk);
                stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < payload.Length);
        }

        #endregion

        #region login

        private static byte[] Prelogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS; then their data
            byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            Tokens t = new Tokens();
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                t.Byte(tokens[i]).UShortBE(offset).UShortBE(data[i].Length);
                offset += data[i].Length;
            }
            t.Byte(0xFF);
            foreach (byte[] d in data) t.Bytes(d);
            return t.ToArray();
        }

        private bool Login(byte[] m)
        {
            string loginUser = LoginString(m, 40);
            // The database named in LOGIN7 is not looked up: any name is echoed back as the
            // current database, where SQL Server refuses a login to a database it does not have
            // and uses the login's default when none is named.
            string database = LoginString(m, 68);
            byte[] pw = new byte[BitConverter.ToUInt16(m, 46) * 2];
            Buffer.BlockCopy(m, BitConverter.ToUInt16(m, 44), pw, 0, pw.Length);
            for (int i = 0; i < pw.Length; i++)
            {
                int b = pw[i] ^ 0xA5;
                pw[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
            }
            if (loginUser != user || Encoding.Unicode.GetString(pw) != password)
            {
                Tokens e = Error(18456, 14, string.Format("Login failed for user '{0}'.", loginUser));
                Send(e.Bytes(Done(0xFD, DoneError, 0, 0)).ToArray());
                return false;
            }

            Tokens t = new Tokens();
            t.EnvChange(1, BVarChar(database), BVarChar("master"));
            t.EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
            t.EnvChange(4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
            byte[] ack = new Tokens().Byte(1).Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 })
                .Bytes(BVarChar("SQL Server stand-in")).Bytes(new byte[] { 15, 0, 0x07, 0xD0 }).ToArray();
            t.Byte(0xAD).UShort(ack.Length).Bytes(ack);
            t.Bytes(Done(0xFD, 0, 0, 0));
            Send(t.ToArray());
            return true;
        }

        private static string LoginString(byte[] m, int at)
        {
            return Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
        }

        #endregion

        #region requests

        private void Batch(byte[] m)
        {
            int pos = (int)BitConverter.ToUInt32(m, 0);   // ALL_HEADERS
            string sql = Encoding.Unicode.GetString(m, pos, m.Length - pos);
            Send(Execute(sql, new KeyValuePair<string, object>[0], false));
        }

        private void Rpc(byte[] m)
        {
            Reader r = new Reader(m, (int)BitConverter.ToUInt32(m, 0));
            int nameLength = r.UShort();
            string proc = nameLength == 0xFFFF ? "#" + r.UShort() : r.UnicodeChars(nameLength);
            r.UShort();   // option flags
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            try
            {
                while (!r.End)
                {
                    string name = r.UnicodeChars(r.Byte());
                    r.Byte();   // status
                    parameters.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
                }
                // Only sp_executesql, whether named or sent as procedure ID 10, is served; any
                // other procedure gets error 50000, where SQL Server would run it.
                if (proc != "#10" && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new NotSupportedException("Only sp_executesql is served: " + proc);
            }
            catch (Exception ex)
            {
                Send(Error(50000, 16, ex.Message).Bytes(Done(0xFE, DoneError, 0, 0)).ToArray());
                return;
            }
            Send(Execute((string)parameters[0].Value, parameters.Skip(2), true));
        }

        private byte[] Execute(string sql, IEnumerable<KeyValuePair<string, object>> parameters, bool rpc)
        {
            Tokens t = new Tokens();
            try
            {
                int affected;
                foreach (ResultSet rs in db.Execute(sql, parameters, out affected))
                {
                    WriteResultSet(t, rs);
                    t.Bytes(Done(rpc ? (byte)0xFF : (byte)0xFD, (ushort)(DoneCount | DoneMore), 0xC1, rs.Rows.Count));
                }
                if (rpc)
                {
                    t.Byte(0x79).Int(0);   // RETURNSTATUS
                    t.Bytes(Done(0xFE, DoneCount, 0, affected));
                }
                else
                {
                    t.Bytes(Done(0xFD, DoneCount, 0, affected));
                }
                return t.ToArray();
            }
            catch (Exception ex)
            {
                // Every failure goes back as error number 50000 at severity 16 carrying SQLite's
                // message, so SQL Server's own error numbers never reach the client.
                return Error(50000, 16, ex.Message).Bytes(Done(rpc ? (byte)0xFE : (byte)0xFD, DoneError, 0, 0)).ToArray();
            }
        }

        #endregion

        #region result sets

        private enum ColumnType { SmallInt, Int, BigInt, DateTime, NVarChar, NVarCharMax }

        private static ColumnType TypeOf(ResultSet rs, int column)
        {
            string declared = rs.DeclaredTypes[column].ToLowerInvariant();
            int paren = declared.IndexOf('(');
            if (paren >= 0) declared = declared.Substring(0, paren);
            switch (declared.Trim())
            {
                case "smallint": return ColumnType.SmallInt;
                case "int": case "integer": return ColumnType.Int;
                case "bigint": return ColumnType.BigInt;
                case "datetime": return ColumnType.DateTime;
            }
            // text columns, and expressions without a declared type: by their values
            object first = rs.Rows.Select(row => row[column]).FirstOrDefault(v => v != null);
            if (declared == "" && (first is long || first is int))
                return rs.Rows.All(row => row[column] == null || Math.Abs(Convert.ToInt64(row[column])) <= int.MaxValue) ? ColumnType.Int : ColumnType.BigInt;
            // Columns with any other declared type, such as bit or decimal, go out as nvarchar
            // text, unlike SQL Server, which reports each column's own type.
            return rs.Rows.Any(row => row[column] != null && Text(row[column]).Length > 4000) ? ColumnType.NVarCharMax : ColumnType.NVarChar;
        }

        private static void WriteResultSet(Tokens t, ResultSet rs)
        {
            ColumnType[] types = Enumerable.Range(0, rs.Names.Length).Select(i => TypeOf(rs, i)).ToArray();
            t.Byte(0x81).UShort(types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                t.Int(0).UShort(0x0001);   // user type, nullable
                switch (types[i])
                {
                    case ColumnType.SmallInt: t.Byte(0x26).Byte(2); break;
                    case ColumnType.Int: t.Byte(0x26).Byte(4); break;
                    case ColumnType.BigInt: t.Byte(0x26).Byte(8); break;
                    case ColumnType.DateTime: t.Byte(0x6F).Byte(8); break;
                    case ColumnType.NVarChar: t.Byte(0xE7).UShort(8000).Bytes(Collation); break;
                    case ColumnType.NVarCharMax: t.Byte(0xE7).UShort(0xFFFF).Bytes(Collation); break;
                }
                t.Bytes(BVarChar(rs.Names[i]));
            }
            foreach (object[] row in rs.Rows)
            {
                t.Byte(0xD1);
                for (int i = 0; i < types.Length; i++) WriteValue(t, types[i], row[i]);
            }
        }

        private static void WriteValue(Tokens t, ColumnType type, object value)
        {
            if (value == null)
            {
                if (type == ColumnType.NVarChar) t.UShort(0xFFFF);
                else if (type == ColumnType.NVarCharMax) t.Bytes(BitConverter.GetBytes(ulong.MaxValue));
                else t.Byte(0);
                return;
            }
            switch (type)
            {
                case ColumnType.SmallInt: t.Byte(2).Bytes(BitConverter.GetBytes(Convert.ToInt16(value))); break;
                case ColumnType.Int: t.Byte(4).Int(Convert.ToInt32(value)); break;
                case ColumnType.BigInt: t.Byte(8).Bytes(BitConverter.GetBytes(Convert.ToInt64(value))); break;
                case ColumnType.DateTime:
                    DateTime d = value is DateTime ? (DateTime)value : DateTime.Parse(Text(value), CultureInfo.InvariantCulture);
                    t.Byte(8).Int((d.Date - BaseDate).Days).Int((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case ColumnType.NVarChar:
                    byte[] text = Encoding.Unicode.GetBytes(Text(value));
                    t.UShort(text.Length).Bytes(text);
                    break;
                case ColumnType.NVarCharMax:
                    byte[] plp = Encoding.Unicode.GetBytes(Text(value));
                    t.Bytes(BitConverter.GetBytes((ulong)plp.Length));
                    if (plp.Length > 0) t.Int(plp.Length).Bytes(plp);
                    t.Int(0);
                    break;
            }
        }

        private static string Text(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region tokens

        private static byte[] Done(byte token, ushort status, ushort command, long count)
        {
            return new Tokens().Byte(token).UShort(status).UShort(command).Bytes(BitConverter.GetBytes(count)).ToArray();
        }

        private static Tokens Error(int number, byte severity, string message)
        {
            byte[] body = new Tokens().Int(number).Byte(1).Byte(severity)
                .UShort(message.Length).Bytes(Encoding.Unicode.GetBytes(message))
                .Bytes(BVarChar("SQLSTANDIN")).Bytes(BVarChar("")).Int(1).ToArray();
            return new Tokens().Byte(0xAA).UShort(body.Length).Bytes(body);
        }

        private static byte[] BVarChar(string s)
        {
            return new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
        }

        /// <summary>Little-endian writer for token streams.</summary>
        private class Tokens
        {
            private readonly MemoryStream ms = new MemoryStream();

            public Tokens Byte(byte b) { ms.WriteByte(b); return this; }
            public Tokens Bytes(byte[] b) { ms.Write(b, 0, b.Length); return this; }
            public Tokens UShort(int v) { return Bytes(BitConverter.GetBytes((ushort)v)); }
            public Tokens UShortBE(int v) { return Byte((byte)(v >> 8)).Byte((byte)v); }
            public Tokens Int(int v) { return Bytes(BitConverter.GetBytes(v)); }
            public Tokens EnvChange(byte type, byte[] newValue, byte[] oldValue)
            {
                return Byte(0xE3).UShort(1 + newValue.Length + oldValue.Length).Byte(type).Bytes(newValue).Bytes(oldValue);
            }
            public byte[] ToArray() { return ms.ToArray(); }
        }

        /// <summary>Reads RPC parameters and their TYPE_INFO.</summary>
        private class Reader
        {
            private readonly byte[] m;
            private int pos;

            public Reader(byte[] m, int pos) { this.m = m; this.pos = pos; }

            public bool End { get { return pos >= m.Length; } }
            public byte Byte() { return m[pos++]; }
            public int UShort() { pos += 2; return BitConverter.ToUInt16(m, pos - 2); }
            public byte[] Take(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(m, pos, b, 0, n); pos += n; return b; }
            public string UnicodeChars(int n) { return Encoding.Unicode.GetString(Take(n * 2)); }

            public object TypedValue()
            {
                byte type = Byte();
                switch (type)
                {
                    case 0x26:   // INTN
                        Byte();
                        byte[] v = Take(Byte());
                        if (v.Length == 0) return null;
                        return v.Length == 1 ? v[0] : v.Length == 2 ? BitConverter.ToInt16(v, 0) : v.Length == 4 ? BitConverter.ToInt32(v, 0) : (object)BitConverter.ToInt64(v, 0);
                    case 0xE7:   // NVARCHAR
                        int max = UShort();
                        Take(5);
                        byte[] data = max == 0xFFFF ? Plp() : Sized();
                        return data == null ? null : Encoding.Unicode.GetString(data);
                    case 0x63:   // NTEXT (a long statement)
                        Take(4 + 5);
                        int length = BitConverter.ToInt32(Take(4), 0);
                        return length < 0 ? null : Encoding.Unicode.GetString(Take(length));
                    // Parameter types other than INTN, NVARCHAR and NTEXT, such as bit, datetime
                    // or decimal, are refused here, though SQL Server accepts them.
                    default:
                        throw new NotSupportedException(string.Format("Parameter type 0x{0:X2} is not served.", type));
                }
            }

            private byte[] Sized()
            {
                int length = UShort();
                return length == 0xFFFF ? null : Take(length);
            }

            private byte[] Plp()
            {
                ulong total = BitConverter.ToUInt64(Take(8), 0);
                if (total == ulong.MaxValue) return null;
                MemoryStream ms = new MemoryStream();
                int chunk;
                while ((chunk = BitConverter.ToInt32(Take(4), 0)) != 0) ms.Write(Take(chunk), 0, chunk);
                return ms.ToArray();
            }
        }

        #endregion
    }
}
