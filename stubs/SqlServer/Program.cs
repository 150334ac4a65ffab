// SQL Server stand-in for CalvaZa's tests and example: not SQL Server, and not the maker's code.
// It answers the managed SqlClient over TDS 7.4 on 127.0.0.1 and hands the T-SQL to SQLite
// (Microsoft.Data.Sqlite), one SQLite connection and transaction for each client connection.
// It holds only what CalvaZa's SqlClient calls need.
// Usage: SqlServer <port> <database file> <schema file>   (the schema runs when the file is new)
// With STANDIN_TRACE set, it prints each batch it receives to standard error.
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length < 3)
		{
			Console.Error.WriteLine("usage: SqlServer <port> <database file> <schema file>");
			return 2;
		}
		string connectionString = new SqliteConnectionStringBuilder { DataSource = args[1], DefaultTimeout = 30 }.ToString();
		bool isNew = !File.Exists(args[1]);
		using (var db = new SqliteConnection(connectionString))
		{
			db.Open();
			using var wal = db.CreateCommand();
			wal.CommandText = "PRAGMA journal_mode=WAL";
			wal.ExecuteNonQuery();
			if (isNew)
			{
				foreach (string statement in TSql.Statements(File.ReadAllText(args[2])))
				{
					using var cmd = db.CreateCommand();
					cmd.CommandText = statement;
					cmd.ExecuteNonQuery();
				}
			}
		}
		var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => new Session(client, connectionString).Run()) { IsBackground = true }.Start();
		}
	}
}

// T-SQL as this project sends it, turned into SQLite statements.
static class TSql
{
	static readonly HashSet<string> Starters = new() { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "CREATE", "DROP" };

	public static List<string> Statements(string sql)
	{
		// String literals and [names] are set aside, so that nothing below reads inside them;
		// N'' loses its N, comments go.
		var saved = new List<string>();
		string code = Regex.Replace(sql, @"('(?:[^']|'')*'|\[[^\]]*\])|\bN(?=')|--[^\n]*|/\*.*?\*/", m =>
		{
			if (!m.Groups[1].Success) return m.Value == "N" ? "" : " ";
			saved.Add(m.Value);
			return "\u0001" + (saved.Count - 1) + "\u0001";
		}, RegexOptions.Singleline);
		code = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
		code = Regex.Replace(code, @"@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
		code = Regex.Replace(code, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY\b", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
		code = Regex.Replace(code, @"\(\s*MAX\s*\)", "(-1)", RegexOptions.IgnoreCase);

		// Statements may follow each other with no semicolon: a new one starts at a leading
		// keyword outside parentheses (not the SET of an UPDATE, nor the SELECT of an INSERT).
		var statements = new List<string>();
		int depth = 0, start = 0;
		string first = null;
		bool seenSet = false, seenValues = false;
		void Add(int end)
		{
			string s = Regex.Replace(code.Substring(start, end - start), "\u0001(\\d+)\u0001", m => saved[int.Parse(m.Groups[1].Value)]).Trim();
			if (s.Length > 0) statements.Add(s);
		}
		foreach (Match m in Regex.Matches(code, @"[A-Za-z_]\w*|[();]"))
		{
			string t = m.Value.ToUpperInvariant();
			if (t == "(") depth++;
			else if (t == ")") depth--;
			if (depth > 0 || t == "(" || t == ")") continue;
			if (t == ";" || (first != null && Starters.Contains(t)
				&& !(t == "SET" && first == "UPDATE" && !seenSet) && !(t == "SELECT" && first == "INSERT" && !seenValues)))
			{
				Add(m.Index);
				start = t == ";" ? m.Index + 1 : m.Index;
				first = null;
				seenSet = seenValues = false;
				if (t == ";") continue;
			}
			first ??= t;
			seenSet |= t == "SET";
			seenValues |= t == "VALUES";
		}
		Add(code.Length);
		return statements;
	}

	// SQLite holds a DATETIME as text, in the one form that every write and read uses.
	public static string DateText(DateTime d)
	{
		return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
	}
}

// Little-endian TDS writer.
sealed class Buf
{
	public readonly MemoryStream S = new();
	public void U8(int v) => S.WriteByte((byte)v);
	public void U16(int v) { U8(v); U8(v >> 8); }
	public void U32(long v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
	public void U64(ulong v) { U32((long)(v & 0xFFFFFFFF)); U32((long)(v >> 32)); }
	public void Bytes(byte[] b) => S.Write(b);
	public void BVarchar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
	public void UsVarchar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
	public void Token(int type, Action<Buf> body)
	{
		var inner = new Buf();
		body(inner);
		U8(type);
		U16((int)inner.S.Length);
		Bytes(inner.S.ToArray());
	}
}

enum Kind { Int, Bit, DateTime, NVarChar }

sealed class Column
{
	public string Name, Table, BaseName;
	public bool Key, Identity;
	public Kind Kind;
	public int MaxBytes; // 0xFFFF: nvarchar(max)
}

sealed class Session
{
	const int PacketSize = 4096, More = 0x01, Error = 0x02, Count = 0x10;
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	static long lastTransaction;

	readonly TcpClient client;
	readonly NetworkStream net;
	readonly SqliteConnection db;
	Buf reply = new();
	long lastDone = -1, transaction;
	bool fmtOnly, noBrowse;

	public Session(TcpClient client, string connectionString)
	{
		this.client = client;
		client.NoDelay = true;
		net = client.GetStream();
		db = new SqliteConnection(connectionString);
	}

	public void Run()
	{
		try
		{
			using (client)
			using (db)
			{
				db.Open();
				while (true)
				{
					var (type, status, body) = ReadMessage();
					if (body == null) return;
					if ((status & 0x08) != 0) Reset();
					switch (type)
					{
						case 0x12: PreLogin(); break;
						case 0x10: Login(); break;
						case 0x01: Run(Encoding.Unicode.GetString(body, BitConverter.ToInt32(body, 0), body.Length - BitConverter.ToInt32(body, 0)), new List<(string, object)>(), false); break;
						case 0x03: Rpc(body); break;
						case 0x0E: TransactionRequest(body); break;
						case 0x06: Done(0x20, 0, 0); break;
						default: SqlError("unsupported request type " + type); Done(Error, 0, 0); break;
					}
					Send();
				}
			}
		}
		catch (IOException) { }
		catch (SocketException) { }
	}

	(int, int, byte[]) ReadMessage()
	{
		var body = new MemoryStream();
		var head = new byte[8];
		int type = 0, status = 0;
		do
		{
			if (!ReadExact(head)) return (0, 0, null);
			type = head[0];
			status |= head[1];
			var part = new byte[((head[2] << 8) | head[3]) - 8];
			if (!ReadExact(part)) return (0, 0, null);
			body.Write(part);
		} while ((head[1] & 0x01) == 0);
		return (type, status, body.ToArray());
	}

	bool ReadExact(byte[] b)
	{
		for (int got = 0, n; got < b.Length; got += n)
			if ((n = net.Read(b, got, b.Length - got)) == 0) return false;
		return true;
	}

	void Send()
	{
		if (lastDone >= 0)
		{
			// The last DONE of a reply says that nothing more follows.
			byte[] all = reply.S.GetBuffer();
			all[lastDone] &= unchecked((byte)~More);
		}
		byte[] data = reply.S.ToArray();
		int id = 1;
		for (int offset = 0; offset < data.Length || offset == 0; offset += PacketSize - 8)
		{
			int len = Math.Min(PacketSize - 8, data.Length - offset);
			bool last = offset + len >= data.Length;
			net.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, (byte)id++, 0 });
			net.Write(data, offset, len);
			if (last) break;
		}
		reply = new Buf();
		lastDone = -1;
	}

	void Reset()
	{
		if (transaction != 0) Exec("ROLLBACK");
		transaction = 0;
		fmtOnly = noBrowse = false;
	}

	void Exec(string sql)
	{
		using var cmd = db.CreateCommand();
		cmd.CommandText = sql;
		cmd.ExecuteNonQuery();
	}

	void PreLogin()
	{
		// VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off)
		byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
		int offset = options.Length * 5 + 1;
		for (int i = 0; i < options.Length; i++)
		{
			reply.Bytes(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
			offset += options[i].Length;
		}
		reply.U8(0xFF);
		foreach (byte[] o in options) reply.Bytes(o);
	}

	void Login()
	{
		// Any login succeeds, because the login packet is never read, so user name, password and
		// requested database are all ignored, unlike SQL Server, which checks credentials and
		// opens the requested database.
		reply.Token(0xE3, b => { b.U8(1); b.BVarchar("CalvaZa"); b.BVarchar("master"); });
		reply.Token(0xE3, b => { b.U8(7); b.U8(Collation.Length); b.Bytes(Collation); b.U8(0); });
		// The packet size is fixed at 4096 whatever the login asks for, unlike SQL Server, which
		// accepts the size the client requests.
		reply.Token(0xE3, b => { b.U8(4); b.BVarchar(PacketSize.ToString()); b.BVarchar(PacketSize.ToString()); });
		reply.Token(0xAD, b => { b.U8(1); b.Bytes(new byte[] { 0x74, 0, 0, 0x04 }); b.BVarchar("CalvaZa SQL Server stand-in"); b.Bytes(new byte[] { 15, 0, 0x07, 0xD0 }); });
		Done(0, 0, 0);
	}

	void Done(int status, int command, long count, int token = 0xFD)
	{
		reply.U8(token);
		lastDone = reply.S.Length;
		reply.U16(status);
		reply.U16(command);
		reply.U64((ulong)count);
	}

	void SqlError(string message)
	{
		Console.Error.WriteLine("stand-in: " + message);
		// Every error is sent as number 50000, state 1 and severity 16 with the SQLite message as
		// its text, unlike SQL Server, whose errors carry their own numbers and messages.
		reply.Token(0xAA, b => { b.U32(50000); b.U8(1); b.U8(16); b.UsVarchar(message); b.BVarchar("CalvaZa"); b.BVarchar(""); b.U32(1); });
	}

	void TransactionRequest(byte[] body)
	{
		int request = BitConverter.ToUInt16(body, BitConverter.ToInt32(body, 0));
		byte[] descriptor = BitConverter.GetBytes(transaction);
		try
		{
			if (request == 5)
			{
				Exec("BEGIN");
				transaction = Interlocked.Increment(ref lastTransaction);
				reply.Token(0xE3, b => { b.U8(8); b.U8(8); b.Bytes(BitConverter.GetBytes(transaction)); b.U8(0); });
			}
			else if (request == 7 || request == 8)
			{
				Exec(request == 7 ? "COMMIT" : "ROLLBACK");
				transaction = 0;
				reply.Token(0xE3, b => { b.U8(request == 7 ? 9 : 10); b.U8(0); b.U8(8); b.Bytes(descriptor); });
			}
			Done(0, 0, 0);
		}
		catch (SqliteException e)
		{
			SqlError(e.Message);
			Done(Error, 0, 0);
		}
	}

	void Rpc(byte[] body)
	{
		int pos = BitConverter.ToInt32(body, 0);
		int nameLength = BitConverter.ToUInt16(body, pos);
		pos += 2;
		string proc = nameLength == 0xFFFF ? (BitConverter.ToUInt16(body, pos) == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(body, pos, nameLength * 2);
		pos += (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
		var values = new List<(string, object)>();
		while (pos < body.Length && body[pos] != 0x80 && body[pos] != 0xFF)
		{
			string name = Encoding.Unicode.GetString(body, pos + 1, body[pos] * 2);
			pos += 1 + body[pos] * 2 + 1;
			values.Add((name, ReadValue(body, ref pos)));
		}
		// Only sp_executesql is run, and any other procedure is answered with an error, unlike SQL
		// Server, which runs stored procedures by name.
		if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
		{
			SqlError("unsupported procedure " + proc);
			Done(Error, 0, 0, 0xFE);
			return;
		}
		// The second parameter, the declaration list, is skipped, so values keep the types they
		// were sent with, unlike SQL Server, which converts them to the declared types.
		if (Run((string)values[0].Item2, values.Skip(2).ToList(), true))
		{
			reply.U8(0x79);
			reply.U32(0);
			Done(0, 0, 0, 0xFE);
		}
	}

	// A parameter's value, as SQLite keeps it.
	static object ReadValue(byte[] b, ref int pos)
	{
		int type = b[pos++];
		if (type == 0xE7 || type == 0xA7)
		{
			int max = BitConverter.ToUInt16(b, pos);
			pos += 2 + 5;
			Encoding encoding = type == 0xE7 ? Encoding.Unicode : Encoding.Latin1;
			if (max != 0xFFFF)
			{
				int len = BitConverter.ToUInt16(b, pos);
				pos += 2;
				if (len == 0xFFFF) return DBNull.Value;
				pos += len;
				return encoding.GetString(b, pos - len, len);
			}
			ulong total = BitConverter.ToUInt64(b, pos);
			pos += 8;
			if (total == ulong.MaxValue) return DBNull.Value;
			var text = new MemoryStream();
			for (int chunk; (chunk = BitConverter.ToInt32(b, pos)) != 0; pos += chunk)
			{
				pos += 4;
				text.Write(b, pos, chunk);
			}
			pos += 4;
			return encoding.GetString(text.ToArray());
		}
		pos++; // maximum length
		int length = b[pos++];
		pos += length;
		int at = pos - length;
		if (length == 0) return DBNull.Value;
		switch (type)
		{
			case 0x26:
				return length == 8 ? BitConverter.ToInt64(b, at) : length == 4 ? BitConverter.ToInt32(b, at) : length == 2 ? BitConverter.ToInt16(b, at) : b[at];
			case 0x68:
				return b[at] != 0 ? 1L : 0L;
			case 0x6F:
				DateTime day = new DateTime(1900, 1, 1).AddDays(length == 8 ? BitConverter.ToInt32(b, at) : BitConverter.ToUInt16(b, at));
				return TSql.DateText(length == 8
					? day.AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, at + 4) * 10 / 3.0))
					: day.AddMinutes(BitConverter.ToUInt16(b, at + 2)));
			case 0x6D:
				return length == 8 ? BitConverter.ToDouble(b, at) : BitConverter.ToSingle(b, at);
			default:
				throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
		}
	}

	// Runs a batch; false when a statement failed (the error is in the reply).
	bool Run(string sql, List<(string, object)> parameters, bool inProcedure)
	{
		List<string> statements = TSql.Statements(sql);
		if (Environment.GetEnvironmentVariable("STANDIN_TRACE") != null) Console.Error.WriteLine("SQL: " + sql + " | " + string.Join(", ", parameters.Select(p => p.Item1 + "=" + p.Item2)));
		foreach (string statement in statements)
		{
			string first = Regex.Match(statement, @"^\w+").Value.ToUpperInvariant();
			// Every SET statement is consumed here and only FMTONLY and NO_BROWSETABLE are kept as
			// state; other options such as NOCOUNT have no effect, unlike SQL Server, which
			// applies them.
			if (first == "SET")
			{
				Match option = Regex.Match(statement, @"^SET\s+(\w+)\s+(ON|OFF)", RegexOptions.IgnoreCase);
				bool on = option.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
				if (option.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase)) fmtOnly = on;
				if (option.Groups[1].Value.Equals("NO_BROWSETABLE", StringComparison.OrdinalIgnoreCase)) noBrowse = on;
				continue;
			}
			if (fmtOnly && first != "SELECT") continue;
			try
			{
				using var cmd = db.CreateCommand();
				cmd.CommandText = statement;
				foreach ((string name, object value) in parameters) cmd.Parameters.AddWithValue(name, value);
				using SqliteDataReader reader = cmd.ExecuteReader();
				if (reader.FieldCount > 0)
				{
					ResultSet(reader);
				}
				else
				{
					int command = first == "INSERT" ? 0xC3 : first == "DELETE" ? 0xC4 : first == "UPDATE" ? 0xC5 : 0;
					Done(More | (command != 0 ? Count : 0), command, Math.Max(reader.RecordsAffected, 0));
				}
			}
			catch (Exception e) when (e is SqliteException || e is InvalidOperationException || e is FormatException)
			{
				SqlError(e.Message);
				Done(Error, 0, 0, inProcedure ? 0xFE : 0xFD);
				return false;
			}
		}
		if (lastDone < 0 && !inProcedure) Done(0, 0, 0);
		return true;
	}

	void ResultSet(SqliteDataReader reader)
	{
		DataTable schema = reader.GetSchemaTable();
		var columns = new Column[reader.FieldCount];
		for (int i = 0; i < columns.Length; i++)
		{
			DataRow info = schema.Rows[i];
			var c = columns[i] = new Column
			{
				Name = reader.GetName(i),
				Table = info["BaseTableName"] as string ?? "",
				BaseName = info["BaseColumnName"] as string ?? "",
				Key = info["IsKey"] is true,
				Identity = info["IsAutoIncrement"] is true
			};
			string type = reader.GetDataTypeName(i);
			if (c.Table != "")
			{
				// The declared type with its length, which the reader leaves out.
				using var pragma = db.CreateCommand();
				pragma.CommandText = "SELECT type FROM pragma_table_info(@t) WHERE name=@c";
				pragma.Parameters.AddWithValue("@t", c.Table);
				pragma.Parameters.AddWithValue("@c", c.BaseName);
				type = pragma.ExecuteScalar() as string ?? type;
			}
			type = type.ToUpperInvariant();
			// Columns are described only as int, bit, datetime or nvarchar, so any other SQLite
			// type, real included, is sent as nvarchar text, unlike SQL Server, which describes
			// each column by its own type.
			c.Kind = type.Contains("INT") ? Kind.Int : type.Contains("BIT") ? Kind.Bit : type.Contains("DATE") ? Kind.DateTime : Kind.NVarChar;
			Match size = Regex.Match(type, @"\((-?\d+)\)");
			int chars = size.Success ? int.Parse(size.Groups[1].Value) : 4000;
			c.MaxBytes = chars < 0 || chars > 4000 ? 0xFFFF : chars * 2;
		}

		reply.U8(0x81);
		reply.U16(columns.Length);
		foreach (Column c in columns)
		{
			reply.U32(0);
			reply.U16(0x01 | (c.Table != "" ? 0x08 : 0) | (c.Identity ? 0x10 : 0));
			switch (c.Kind)
			{
				case Kind.Int: reply.U8(0x26); reply.U8(4); break;
				case Kind.Bit: reply.U8(0x68); reply.U8(1); break;
				case Kind.DateTime: reply.U8(0x6F); reply.U8(8); break;
				default: reply.U8(0xE7); reply.U16(c.MaxBytes); reply.Bytes(Collation); break;
			}
			reply.BVarchar(c.Name);
		}
		if (noBrowse)
		{
			// Browse-mode metadata: the base tables and, per column, its table and key flag.
			List<string> tables = columns.Where(c => c.Table != "").Select(c => c.Table).Distinct().ToList();
			reply.Token(0xA4, b => { foreach (string t in tables) { b.U8(1); b.UsVarchar(t); } });
			reply.Token(0xA5, b =>
			{
				for (int i = 0; i < columns.Length; i++)
				{
					Column c = columns[i];
					bool renamed = c.Table != "" && c.BaseName != c.Name;
					b.U8(i + 1);
					b.U8(tables.IndexOf(c.Table) + 1);
					b.U8((c.Table == "" ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (renamed ? 0x20 : 0));
					if (renamed) b.BVarchar(c.BaseName);
				}
			});
		}

		long rows = 0;
		while (!fmtOnly && reader.Read())
		{
			rows++;
			reply.U8(0xD1);
			for (int i = 0; i < columns.Length; i++)
				WriteValue(columns[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
		}
		Done(More | Count, 0xC1, rows);
	}

	void WriteValue(Column c, object v)
	{
		if (v == null)
		{
			if (c.Kind != Kind.NVarChar) reply.U8(0);
			else if (c.MaxBytes == 0xFFFF) reply.U64(ulong.MaxValue);
			else reply.U16(0xFFFF);
			return;
		}
		switch (c.Kind)
		{
			case Kind.Int:
				reply.U8(4);
				reply.U32(Convert.ToInt32(v) & 0xFFFFFFFFL);
				break;
			case Kind.Bit:
				reply.U8(1);
				reply.U8(Convert.ToInt64(v) != 0 ? 1 : 0);
				break;
			case Kind.DateTime:
				DateTime d = DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
				reply.U8(8);
				reply.U32((d.Date - new DateTime(1900, 1, 1)).Days + ticks / (300L * 86400));
				reply.U32(ticks % (300L * 86400));
				break;
			default:
				byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
				if (c.MaxBytes != 0xFFFF)
				{
					reply.U16(text.Length);
				}
				else
				{
					reply.U64((ulong)text.Length);
					if (text.Length > 0) reply.U32(text.Length);
				}
				reply.Bytes(text);
				if (c.MaxBytes == 0xFFFF) reply.U32(0);
				break;
		}
	}
}
