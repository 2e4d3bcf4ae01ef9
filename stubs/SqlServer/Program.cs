// Stand-in for SQL Server, which can't be had here. It speaks the part of TDS 7.4 that SqlClient uses
// for ralnoRel's own queries on a loopback port (PRELOGIN without encryption, LOGIN7, SQL batches, RPC,
// transactions) and hands every statement to SQLite (Microsoft.Data.Sqlite), one database file per
// database name, after rewriting the T-SQL that SQLite lacks. At start it loads the schema in src/Sql
// and the sample data in stubs/SqlServer/data (a file per database).
// Usage: SqlServer [repository root] [port, default 14330]
using System.Data.SqlTypes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

string root = args.Length > 0 ? args[0] : ".";
int port = args.Length > 1 ? int.Parse(args[1]) : 14330;
string dir = Path.Combine(Path.GetTempPath(), "ralnorel-sqlserver-" + port);
// Every start wipes the folder, so data lasts only until the process ends, whereas SQL Server
// keeps its databases between restarts.
if (Directory.Exists(dir)) Directory.Delete(dir, true);
Directory.CreateDirectory(dir);
var procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

SqliteConnection Open(string db)
{
    var con = new SqliteConnection("Data Source=" + Path.Combine(dir, db + ".db"));
    con.Open();
    // Only the two-argument CHARINDEX exists, with ordinal comparison; SQL Server also takes a
    // start position and compares by collation.
    con.CreateFunction("charindex", (string find, string text) => find == null || text == null ? 0 : text.IndexOf(find, StringComparison.Ordinal) + 1);
    return con;
}

foreach (var data in Directory.GetFiles(Path.Combine(root, "stubs", "SqlServer", "data"), "*.sql"))
{
    string db = Path.GetFileNameWithoutExtension(data);
    string schema = Path.Combine(root, "src", "Sql", db == "NorrevanMaster" ? "NorrevanMaster.sql" : "Company.sql");
    using var con = Open(db);
    foreach (var batch in Regex.Split(File.ReadAllText(schema) + "\nGO\n" + File.ReadAllText(data), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
    {
        // The database itself is the file; a procedure is kept by name and run when it is called.
        if (Regex.IsMatch(batch, @"^\s*(CREATE\s+DATABASE|USE)\b", RegexOptions.Multiline | RegexOptions.IgnoreCase)) continue;
        // The parameter list before AS is dropped, so a parameter the caller leaves out gets no
        // default, unlike in SQL Server.
        var proc = Regex.Match(batch, @"CREATE\s+PROCEDURE\s+(?:dbo\.)?(\w+).*?\bAS\s+BEGIN\b(.*)\bEND\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (proc.Success) procedures[db + "." + proc.Groups[1].Value] = proc.Groups[2].Value;
        else if (batch.Trim().Length > 0) Tds.Execute(con, batch, new List<(string, object)>(), null);
    }
}

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() =>
    {
        using (client)
            try { Tds.Serve(client.GetStream(), Open, procedures); }
            catch (Exception e) when (e is IOException || e is EndOfStreamException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
    });
}

static class Tds
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static void Serve(Stream s, Func<string, SqliteConnection> open, Dictionary<string, string> procedures)
    {
        SqliteConnection con = null;
        string db = "";
        try
        {
            while (true)
            {
                var (type, m) = Read(s);
                var o = new BinaryWriter(new MemoryStream());
                int pos = 0;
                if (type != 0x12 && type != 0x10) pos = BitConverter.ToInt32(m, 0); // ALL_HEADERS
                try
                {
                    switch (type)
                    {
                        case 0x12: // PRELOGIN: version, and encryption NOT_SUP
                            o.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
                            break;
                        case 0x10: // LOGIN7: the database it names is the one used
                            db = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
                            // Any user and password is accepted, and a missing database is created
                            // empty; SQL Server checks credentials and refuses an unknown
                            // database.
                            con = open(db);
                            EnvChange(o, 1, Ucs(db), Ucs("master"));
                            EnvChange(o, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
                            var ack = new BinaryWriter(new MemoryStream());
                            ack.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                            ack.Write(Ucs("Microsoft SQL Server"));
                            ack.Write(new byte[] { 15, 0, 7, 0xD0 });
                            Token(o, 0xAD, ack);
                            EnvChange(o, 4, Ucs("4096"), Ucs("4096"));
                            Done(o, 0, 0);
                            break;
                        case 0x01: // SQL batch
                            Execute(con, Encoding.Unicode.GetString(m, pos, m.Length - pos), new List<(string, object)>(), o);
                            break;
                        case 0x03: // RPC: sp_executesql, or a procedure by name
                            int nameLength = U16(m, ref pos);
                            // sp_executesql is the only procedure accepted by id; any other id
                            // gives an empty name and the not-found error.
                            string proc = nameLength == 0xFFFF ? (U16(m, ref pos) == 10 ? "sp_executesql" : "") : Text(m, ref pos, nameLength * 2, Encoding.Unicode);
                            pos += 2;
                            var pars = new List<(string, object)>();
                            while (pos < m.Length)
                            {
                                string name = Text(m, ref pos, m[pos++] * 2, Encoding.Unicode);
                                pos++;
                                pars.Add((name, Value(m, ref pos)));
                            }
                            if (proc == "sp_executesql") Execute(con, (string)pars[0].Item2, pars.Skip(2).ToList(), o);
                            else if (procedures.TryGetValue(db + "." + proc, out var body)) Execute(con, body, pars, o);
                            else throw new InvalidOperationException("Could not find stored procedure '" + proc + "'.");
                            break;
                        case 0x0E: // transaction manager: begin, commit, rollback
                            int request = U16(m, ref pos);
                            var descriptor = new byte[] { 8, 1, 0, 0, 0, 0, 0, 0, 0 };
                            // Every transaction gets the same descriptor, and other requests get
                            // only a done token; SQL Server gives each transaction its own
                            // descriptor.
                            if (request == 5) { Run(con, "BEGIN"); EnvChange(o, 8, descriptor, new byte[] { 0 }); }
                            else if (request == 7) { Run(con, "COMMIT"); EnvChange(o, 9, new byte[] { 0 }, descriptor); }
                            else if (request == 8) { Run(con, "ROLLBACK"); EnvChange(o, 10, new byte[] { 0 }, descriptor); }
                            Done(o, 0, 0);
                            break;
                        // Any other message type is answered with a bare done token and otherwise
                        // ignored.
                        default:
                            Done(o, 0x20, 0);
                            break;
                    }
                }
                catch (Exception e) when (e is SqliteException || e is InvalidOperationException)
                {
                    // Every failure goes out with one fixed error number, state and severity and
                    // SQLite's text, and other exception types drop the connection; SQL Server
                    // gives each error its own number.
                    var err = new BinaryWriter(new MemoryStream());
                    err.Write(50000);
                    err.Write(new byte[] { 1, 16 });
                    err.Write((ushort)e.Message.Length);
                    err.Write(Encoding.Unicode.GetBytes(e.Message));
                    err.Write(Ucs("ralnoRel"));
                    err.Write(Ucs(""));
                    err.Write(1);
                    o = new BinaryWriter(new MemoryStream());
                    Token(o, 0xAA, err);
                    Done(o, 2, 0);
                }
                Write(s, 0x04, ((MemoryStream)o.BaseStream).ToArray());
            }
        }
        finally { con?.Dispose(); }
    }

    static (byte, byte[]) Read(Stream s)
    {
        var message = new MemoryStream();
        byte type, status;
        do
        {
            var header = new byte[8];
            s.ReadExactly(header);
            type = header[0];
            status = header[1];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            s.ReadExactly(body);
            message.Write(body);
        } while ((status & 1) == 0);
        return (type, message.ToArray());
    }

    static void Write(Stream s, byte type, byte[] data)
    {
        for (int at = 0; at == 0 || at < data.Length; at += 4088)
        {
            int n = Math.Min(4088, data.Length - at);
            bool last = at + n >= data.Length;
            s.Write(new byte[] { type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
            s.Write(data, at, n);
        }
        s.Flush();
    }

    static void Run(SqliteConnection con, string sql)
    {
        using var cmd = con.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    /// <summary>Rewrites the T-SQL that SQLite lacks, runs it and writes its results to o when o is given.</summary>
    public static void Execute(SqliteConnection con, string sql, List<(string, object)> pars, BinaryWriter o)
    {
        const RegexOptions I = RegexOptions.IgnoreCase;
        sql = Regex.Replace(sql, @"SET\s+NOCOUNT\s+\w+\s*;?", "", I);
        sql = Regex.Replace(sql, @"@@ROWCOUNT", "changes()", I);
        sql = Regex.Replace(sql, @"scope_identity\(\)", "last_insert_rowid()", I);
        sql = Regex.Replace(sql, @"\bN'", "'");
        sql = Regex.Replace(sql, @"\(max\)", "", I);
        // Every CONVERT becomes text concatenation whatever its target type, so the value stays
        // text.
        sql = Regex.Replace(sql, @"CONVERT\(\w+(\(\d+\))?,", "(''||", I);
        // An identity becomes SQLite's rowid.
        sql = Regex.Replace(sql, @"bigint\s+IDENTITY\s*\(\d+,\s*\d+\)", "INTEGER", I);
        var top = Regex.Match(sql, @"\bTOP\s*\((\d+)\)", I);
        // Only the first TOP with brackets is handled, and its LIMIT goes at the end of the whole
        // batch.
        if (top.Success) sql = sql.Remove(top.Index, top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;

        using var cmd = con.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in pars) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        using var r = cmd.ExecuteReader();
        do
        {
            if (r.FieldCount == 0 || o == null) continue;
            // Column types come only from SQLite's declared names; anything not listed, varchar
            // included, is sent as nvarchar.
            var types = Enumerable.Range(0, r.FieldCount).Select(i => r.GetDataTypeName(i)).ToList();
            var rows = new List<object[]>();
            while (r.Read())
            {
                rows.Add(new object[r.FieldCount]);
                r.GetValues(rows[^1]);
            }
            // Types as SqlClient reads them. An expression's integer (SELECT @@ROWCOUNT) is an int, a declared INTEGER the identity.
            var kinds = types.Select((t, i) => t == "INTEGER" && r.GetName(i).EndsWith(")") ? 'i' : t.ToLowerInvariant() switch
            {
                "bigint" or "integer" => 'l', "int" => 'i', "bit" => 'b', "decimal" => 'd', "datetime" => 't', _ => 's'
            }).ToList();
            o.Write((byte)0x81);
            o.Write((ushort)r.FieldCount);
            for (int i = 0; i < r.FieldCount; i++)
            {
                o.Write(0);
                o.Write((ushort)1);
                o.Write(kinds[i] switch
                {
                    'l' => new byte[] { 0x26, 8 }, 'i' => new byte[] { 0x26, 4 }, 'b' => new byte[] { 0x68, 1 },
                    'd' => new byte[] { 0x6A, 17, 38, 2 }, 't' => new byte[] { 0x6F, 8 },
                    _ => new byte[] { 0xE7, 0x40, 0x1F }.Concat(Collation).ToArray()
                });
                o.Write(Ucs(r.GetName(i)));
            }
            foreach (var row in rows)
            {
                o.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    object v = row[i] is DBNull ? null : row[i];
                    var c = System.Globalization.CultureInfo.InvariantCulture;
                    switch (kinds[i])
                    {
                        case 'l': if (v == null) o.Write((byte)0); else { o.Write((byte)8); o.Write(Convert.ToInt64(v, c)); } break;
                        case 'i': if (v == null) o.Write((byte)0); else { o.Write((byte)4); o.Write(Convert.ToInt32(v, c)); } break;
                        case 'b': if (v == null) o.Write((byte)0); else { o.Write((byte)1); o.Write(Convert.ToBoolean(v, c)); } break;
                        case 'd':
                            if (v == null) { o.Write((byte)0); break; }
                            // Every decimal is sent with precision 38 and scale 2, whatever the
                            // column declares, unlike SQL Server.
                            var d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v, c)), 38, 2);
                            o.Write(new byte[] { 17, (byte)(d.IsPositive ? 1 : 0) });
                            foreach (int part in d.Data) o.Write(part);
                            break;
                        case 't':
                            if (v == null) { o.Write((byte)0); break; }
                            var t = Convert.ToDateTime(v, c) - new DateTime(1900, 1, 1);
                            o.Write((byte)8);
                            o.Write(t.Days);
                            o.Write((int)Math.Round((t - TimeSpan.FromDays(t.Days)).TotalMilliseconds * 0.3));
                            break;
                        default:
                            if (v == null) { o.Write((ushort)0xFFFF); break; }
                            var bytes = Encoding.Unicode.GetBytes(Convert.ToString(v, c));
                            o.Write((ushort)bytes.Length);
                            o.Write(bytes);
                            break;
                    }
                }
            }
            Done(o, 0x11, rows.Count);
        } while (r.NextResult());
        if (o != null) Done(o, 0x10, Math.Max(0, r.RecordsAffected));
    }

    /// <summary>Reads one RPC parameter's TYPE_INFO and value.</summary>
    static object Value(byte[] m, ref int pos)
    {
        byte type = m[pos++];
        switch (type)
        {
            case 0x26: // INTN
            case 0x68: // BITN
                pos++;
                int n = m[pos++];
                pos += n;
                return n == 0 ? null : type == 0x68 ? m[pos - 1] != 0 : n == 8 ? BitConverter.ToInt64(m, pos - 8) : n == 4 ? BitConverter.ToInt32(m, pos - 4) : n == 2 ? BitConverter.ToInt16(m, pos - 2) : m[pos - 1];
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
                byte precision = m[pos + 1], scale = m[pos + 2];
                int length = m[pos + 3];
                pos += 4 + length;
                if (length == 0) return null;
                var data = new int[4];
                Buffer.BlockCopy(m, pos - length + 1, data, 0, length - 1);
                return new SqlDecimal(precision, scale, m[pos - length] == 1, data).Value;
            case 0x6F: // DATETIMN
                pos++;
                if (m[pos++] == 0) return null;
                pos += 8;
                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, pos - 8)).AddMilliseconds(BitConverter.ToUInt32(m, pos - 4) / 0.3);
            case 0x2A: // DATETIME2N
                int digits = m[pos++], size = m[pos++];
                if (size == 0) return null;
                long time = 0;
                for (int i = size - 4; i >= 0; i--) time = time << 8 | m[pos + i];
                int days = m[pos + size - 3] | m[pos + size - 2] << 8 | m[pos + size - 1] << 16;
                pos += size;
                return new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - digits));
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
            case 0xA7: // BIGVARCHAR
            case 0xAF: // BIGCHAR
                var encoding = type >= 0xE7 ? Encoding.Unicode : Encoding.Latin1;
                int max = U16(m, ref pos);
                pos += 5;
                if (max != 0xFFFF)
                {
                    int len = U16(m, ref pos);
                    return len == 0xFFFF ? null : Text(m, ref pos, len, encoding);
                }
                if (BitConverter.ToUInt64(m, pos) == ulong.MaxValue) { pos += 8; return null; }
                pos += 8;
                var text = new StringBuilder();
                for (int chunk; (chunk = BitConverter.ToInt32(m, pos)) != 0; ) { pos += 4; text.Append(Text(m, ref pos, chunk, encoding)); }
                pos += 4;
                return text.ToString();
            default:
                // Parameter types outside this switch, such as binary or uniqueidentifier, are
                // refused, though SQL Server accepts them.
                throw new InvalidOperationException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
        }
    }

    static int U16(byte[] m, ref int pos) { pos += 2; return BitConverter.ToUInt16(m, pos - 2); }

    static string Text(byte[] m, ref int pos, int bytes, Encoding encoding) { pos += bytes; return encoding.GetString(m, pos - bytes, bytes); }

    /// <summary>B_VARCHAR: a length in characters, then UTF-16.</summary>
    static byte[] Ucs(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    static void Token(BinaryWriter o, byte token, BinaryWriter body)
    {
        var bytes = ((MemoryStream)body.BaseStream).ToArray();
        o.Write(token);
        o.Write((ushort)bytes.Length);
        o.Write(bytes);
    }

    static void EnvChange(BinaryWriter o, byte type, byte[] newValue, byte[] oldValue)
    {
        var body = new BinaryWriter(new MemoryStream());
        body.Write(type);
        body.Write(newValue);
        body.Write(oldValue);
        Token(o, 0xE3, body);
    }

    static void Done(BinaryWriter o, ushort status, long count)
    {
        o.Write((byte)0xFD);
        o.Write(status);
        o.Write((ushort)0xC1);
        o.Write(count);
    }
}
