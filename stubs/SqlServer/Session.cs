// Plain stand-in for SQL Server, written for this project's tests: one client connection. It logs
// the client in, runs batches and RPC calls statement by statement (IF … ELSE, BEGIN … END, EXEC and
// procedures itself; the rest translated and handed on to PostgreSQL), and does the server's own
// parts: databases as schemas, sp_helpdb, BACKUP DATABASE, its connections for sysprocesses.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn;

sealed class Ctx
{
	public Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
	public Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // DECLAREd variables
	public bool Proc;
}

sealed class Session
{
	public static Settings S; public static NpgsqlDataSource Admin;
	public static readonly ConcurrentDictionary<string, string> NameMap = new ConcurrentDictionary<string, string>();
	static readonly ConcurrentDictionary<int, Session> All = new ConcurrentDictionary<int, Session>();
	static int lastSpid = 50;

	readonly TcpClient client; readonly Stream net; readonly TdsWriter w;
	readonly int spid = Interlocked.Increment(ref lastSpid);
	NpgsqlConnection pg; public string Db; string loginDb, login = "";
	int packet = 4096; uint tds; bool rpc;

	public Session(TcpClient c) { client = c; c.NoDelay = true; net = c.GetStream(); w = new TdsWriter(net); }

	public void Run()
	{
		var h = new byte[8];
		try
		{
			while (true)
			{
				var ms = new MemoryStream(); byte type = 0, status = 0;
				do
				{
					if (!Fill(h)) return;
					if (ms.Length == 0) { type = h[0]; status = h[1]; }
					var body = new byte[(h[2] << 8 | h[3]) - 8];
					if (!Fill(body)) return;
					ms.Write(body);
				} while ((h[1] & 1) == 0);
				var d = ms.ToArray();
				if (type == 18) { w.PreLogin(S.Ver); w.Flush(4096); continue; }
				if (type == 16) { if (!Login(d)) return; w.Flush(packet); continue; }
				if (pg == null) return;
				// A reset only restores the login's database. The temporary tables, SET options
				// and transactions that SQL Server's reset clears are left as they are.
				if ((status & 0x08) != 0 && Db != loginDb) SetDb(loginDb); // reset connection
				// ALL_HEADERS opens with its own total length, so the request starts that many
				// bytes in; the headers themselves are skipped unread.
				int at = tds >= 0x72000000 && type is 1 or 3 ? BitConverter.ToInt32(d, 0) : 0; // ALL_HEADERS
				if (type == 1) Top(() => RunText(Encoding.Unicode.GetString(d, at, d.Length - at), new Ctx()), false);
				else if (type == 3) Rpc(new Buf(d, at));
				else if (type == 6) w.Done(0x20, 0);
				else Top(() => throw new SqlError(40000, $"The stand-in does not take TDS messages of type {type}."), false);
				w.Flush(packet);
			}
		}
		catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
		catch (Exception e) { Console.Error.WriteLine($"[{spid}] {e}"); }
		finally
		{
			All.TryRemove(spid, out _);
			try { if (pg != null) AdminExec("delete from _tds.sessions where spid = " + spid); } catch (Exception) { }
			pg?.Dispose(); client.Close();
		}
	}

	/// <summary>False once the client has closed its side, even before this session has read the end.</summary>
	bool Open => !(client.Client.Poll(0, SelectMode.SelectRead) && client.Client.Available == 0);

	bool Fill(byte[] b)
	{
		for (int o = 0, k; o < b.Length; o += k) if ((k = net.Read(b, o, b.Length - o)) == 0) return false;
		return true;
	}

	/// <summary>LOGIN7: the SQL login and password (de-obfuscated) checked against the settings.</summary>
	bool Login(byte[] d)
	{
		tds = BitConverter.ToUInt32(d, 4);
		packet = Math.Clamp((int)BitConverter.ToUInt32(d, 8), 512, 32767);
		string F(int at, bool pw = false)
		{
			var b = d.AsSpan(BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2).ToArray();
			if (pw) for (int k = 0; k < b.Length; k++) { int x = b[k] ^ 0xA5; b[k] = (byte)(x << 4 | x >> 4); }
			return Encoding.Unicode.GetString(b);
		}
		string host = F(36), password = F(44, true), app = F(48), dbName = F(68); login = F(40);
		string db = dbName == "" ? "master" : DbSchema(dbName);
		// Only SQL logins from the settings are accepted. Integrated authentication sends no login
		// name, so it matches none unless the settings hold an empty one.
		if (!S.Logins.Any(l => string.Equals(l.Key, login, StringComparison.OrdinalIgnoreCase) && l.Value == password) || db == null)
		{
			if (db == null) w.Message(4060, $"Cannot open database \"{dbName}\" requested by the login. The login failed.", 11);
			w.Message(18456, $"Login failed for user '{login}'.", 14);
			w.Done(2, 0); w.Flush(packet);
			if (S.Log) Console.WriteLine($"[{spid}] login failed for {login}");
			return false;
		}
		pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(S.Postgres) { CommandTimeout = 0, ApplicationName = "tds:" + spid, Pooling = false }.ConnectionString);
		pg.Open();
		try { Query("select set_config('TimeZone', $1, false)", out _, TimeZoneInfo.Local.Id); } catch (PostgresException) { } // getdate() is this machine's time
		string[] cfg = { "tds.host", host, "tds.login", login, "tds.productversion", S.ProductVersion, "tds.collation", S.Collation, "tds.edition", S.Edition };
		Query("select " + string.Join(", ", Enumerable.Range(0, cfg.Length / 2).Select(k => $"set_config(${2 * k + 1}, ${2 * k + 2}, false)")), out _, cfg);
		All[spid] = this; loginDb = db;
		AdminExec("insert into _tds.sessions (spid, dbname, hostname, program_name, loginame) values ($1, $2, $3, $4, $5)", spid, db, host, app, login);
		if (S.Collation.StartsWith("Hungarian", StringComparison.OrdinalIgnoreCase)) w.Collation = new byte[] { 0x0E, 0x04, 0xD0, 0x00, 0x00 };
		SetDb(db);
		w.EnvCollation();
		w.EnvChange(2, "us_english", "");
		w.Message(5703, "Changed language setting to us_english.", 0, true);
		w.LoginAck(tds is 0x71000001 or 0x72090002 or 0x730A0003 or 0x730B0003 or 0x74000004 ? tds : 0x74000004, S.Ver);
		w.EnvChange(4, packet.ToString(), packet.ToString());
		w.Done(0, 0);
		if (S.Log) Console.WriteLine($"[{spid}] login {login} from {host} ({app}), database {db}");
		return true;
	}

	/// <summary>The current database: its schema leads PostgreSQL's search path.</summary>
	void SetDb(string db)
	{
		SearchPath(db);
		w.EnvChange(1, db, Db ?? "master");
		w.Message(5701, $"Changed database context to '{db}'.", 0, true);
		Db = db;
		AdminExec("update _tds.sessions set dbname = $1 where spid = $2", db, spid);
	}

	void SearchPath(string db) => Query("select set_config('search_path', $1, false)", out _, Translator.Quote(db) + ", _tds");

	/// <summary>The schema of a database, found case-insensitively; null when there is none.</summary>
	public string DbSchema(string name)
	{
		using var cmd = Admin.CreateCommand("select name from _tds.databases where lower(name) = lower($1)");
		cmd.Parameters.Add(new NpgsqlParameter { Value = name });
		return cmd.ExecuteScalar() as string;
	}

	static void AdminExec(string sql, params object[] args) { using var cmd = Admin.CreateCommand(sql); foreach (var a in args) cmd.Parameters.Add(new NpgsqlParameter { Value = a ?? DBNull.Value }); cmd.ExecuteNonQuery(); }

	static SqlError NoDb(string name) => new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");

	/// <summary>Runs one request; an error ends it with an ERROR token and a DONE with the error flag.</summary>
	void Top(Action a, bool isRpc)
	{
		rpc = isRpc; bool err = false;
		try { a(); }
		catch (Exception e) when (e is not IOException) { err = true; Error(e); }
		if (isRpc) { w.ReturnStatus(err ? -6 : 0); w.Done(err ? 2 : 0, 0, 0xFE, 0xE0); }
		else w.Done(err ? 2 : 0, 0);
	}

	void Error(Exception e)
	{
		if (S.Log) Console.WriteLine($"[{spid}] error: {e.Message}");
		if (e is SqlError se) { w.Message(se.Number, se.Message, se.Class); return; }
		if (e is not PostgresException pe)
		{
			if (e is not NpgsqlException) Console.Error.WriteLine($"[{spid}] {e}");
			w.Message(50000, e.Message); return;
		}
		// The name is the first quoted part of PostgreSQL's text: relation "orders" does not exist
		// gives Invalid object name 'orders'.
		string q = pe.MessageText.Split('"').ElementAtOrDefault(1) ?? "";
		// Unmapped states go out as 50000 with PostgreSQL's text, and a unique-index breach, which
		// SQL Server reports as 2601, comes out as 2627.
		var (n, m) = pe.SqlState switch
		{
			"42P01" => (208, $"Invalid object name '{q}'."),
			"42703" => (207, $"Invalid column name '{q}'."),
			"42P07" or "42P06" or "42723" => (2714, $"There is already an object named '{q}' in the database."),
			"23505" => (2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint '{pe.ConstraintName}'. {pe.Detail}"),
			"22012" => (8134, "Divide by zero error encountered."),
			_ => (50000, pe.MessageText)
		};
		w.Message(n, m);
	}

	/// <summary>RPC: sp_executesql (its statement, its declaration, then the values), or a procedure by name.</summary>
	void Rpc(Buf b)
	{
		int nl = b.U16(); string name = nl == 0xFFFF ? null : b.UStr(nl); int id = nl == 0xFFFF ? b.U16() : 0;
		b.U16();
		Top(() =>
		{
			var ps = new List<(string name, object value)>();
			// The status byte that carries the output flag is skipped, so output parameters get no
			// value back.
			while (!b.End && b.Peek() != 0xFF && b.Peek() != 0x80) { string n = b.BStr(); b.U8(); ps.Add((n, b.Value())); }
			if (id == 10 || string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
			{
				var c = new Ctx();
				// The declaration in the second value is not read, so each value keeps the type it
				// came with rather than the declared one.
				foreach (var p in ps.Skip(2)) c.Vars[p.name] = p.value;
				RunText(ps[0].value as string ?? "", c);
			}
			else if (name == null) throw new SqlError(2812, $"The stand-in does not take RPC procedure id {id}.");
			else Call(TSql.Lex(name), ps.Select(p => (p.name == "" ? null : p.name, TSql.Lit(p.value))).ToList());
		}, true);
	}

	void RunText(string sql, Ctx c)
	{
		// Any error ends the whole batch, even one such as a duplicate key, after which SQL Server
		// would run the next statement.
		foreach (var s in TSql.Parse(TSql.Lex(sql))) if (!Exec(s, c)) break;
	}

	/// <summary>One statement; false after RETURN.</summary>
	bool Exec(Stmt s, Ctx c)
	{
		var tr = new Translator(this, v => !c.Vars.TryGetValue(v, out var val) ? throw NoVar(v)
			: c.Types.TryGetValue(v, out var ty) ? $"cast({TSql.Lit(val)} as {ty})" : TSql.Lit(val));
		if (s.Kind == "block") return s.Block.All(x => Exec(x, c));
		if (s.Kind == "if")
		{
			var br = Equals(Scalar("select case when (" + tr.Sql(s.T) + ") then 1 else 0 end"), 1) ? s.Then : s.Else;
			return br == null || Exec(br, c);
		}
		var t = s.T;
		switch (t[0].K == K.Word ? t[0].L : "")
		{
			case "set" when t.Count > 1 && t[1].K == K.Var: case "select" when t.Count > 2 && t[1].K == K.Var && t[2].IsOp("="): Assign(t, c, tr); return true;
			case "set": return true; // SET NOCOUNT ON and the like change nothing here
			case "declare":
				foreach (var (n, ty, def) in Params(t, 1, t.Count, tr))
				{
					if (n[0] != '@' || ty.StartsWith("table")) throw new SqlError(40000, "The stand-in takes DECLARE @variable type [= value] only.");
					c.Types[n] = ty; c.Vars[n] = def == null ? null : Scalar($"select cast(({def}) as {ty})");
				}
				return true;
			case "return": return false;
			case "use": SetDb(DbSchema(t[1].T) ?? throw NoDb(t[1].T)); return true;
			case "exec": case "execute": ExecCall(t, tr); return true;
			case "backup": Backup(t, c); return true;
			case "create": case "alter": case "drop": if (Ddl(t, tr)) return true; break;
		}
		Run(t, c, tr);
		return true;
	}

	/// <summary>SET @v = expr, or SELECT @v = expr, … [FROM …]: each row assigns in turn, so the value of the
	/// last row stays, and @v = @v + expr adds up (strings join) over the rows.</summary>
	void Assign(List<Tok> t, Ctx c, Translator tr)
	{
		int end = 1;
		for (; end < t.Count && !t[end].Is("from"); end++) if (t[end].IsOp("(")) end = TSql.Close(t, end);
		var items = TSql.Split(t, 1, end);
		var q = new List<Tok> { new Tok { K = K.Word, T = "select" } };
		foreach (var it in items)
		{
			if (it.Count < 3 || it[0].K != K.Var || !it[1].IsOp("=")) throw new SqlError(102, "The stand-in takes SET/SELECT @variable = expression only.");
			if (!c.Vars.ContainsKey(it[0].T)) throw NoVar(it[0].T);
			if (q.Count > 1) q.Add(new Tok { K = K.Op, T = "," });
			// Only @v = @v + expr keeps a running total. Anywhere else, @v is its value from
			// before the query on every row, so @v = expr + @v does not add up.
			q.AddRange(it.Skip(Acc(it) ? 4 : 2));
		}
		q.AddRange(t.Skip(end));
		foreach (var row in Query(tr.Sql(q), out _)?.Rows ?? new List<object[]>())
			for (int k = 0; k < items.Count; k++)
			{
				string n = items[k][0].T; object v = row[k], old = c.Vars[n];
				c.Vars[n] = !Acc(items[k]) ? v : old == null || v == null ? null : old is string s ? s + v : Convert.ToDecimal(old) + Convert.ToDecimal(v);
			}
	}

	static bool Acc(List<Tok> it) => it.Count > 4 && it[2].K == K.Var && string.Equals(it[2].T, it[0].T, StringComparison.OrdinalIgnoreCase) && it[3].IsOp("+");

	static SqlError NoVar(string v) => new SqlError(137, $"Must declare the scalar variable \"{v}\".", 15);

	// ---- PostgreSQL ----

	Result Query(string sql, out int count, params object[] args)
	{
		if (S.Log) Console.WriteLine($"[{spid}] {sql}");
		using var cmd = new NpgsqlCommand(sql, pg);
		foreach (var a in args) cmd.Parameters.Add(new NpgsqlParameter { Value = a ?? DBNull.Value }); // $1, $2, …: one statement only
		using var r = cmd.ExecuteReader();
		Result res = null;
		do
		{
			if (r.FieldCount == 0) continue;
			int n = r.FieldCount; res = new Result { Types = Enumerable.Range(0, n).Select(r.GetDataTypeName).ToArray() };
			while (r.Read())
			{
				var row = new object[n];
				for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
				res.Rows.Add(row);
			}
			for (int i = 0; i < n; i++) res.Cols.Add(ColFor(r.GetName(i), res.Types[i], res.Rows, i));
		} while (r.NextResult());
		count = r.RecordsAffected;
		return res;
	}

	object[] Row(string sql, params object[] args) => Query(sql, out _, args)?.Rows.FirstOrDefault();
	object Scalar(string sql, params object[] args) => Row(sql, args)?.FirstOrDefault();

	/// <summary>The TDS column type for a PostgreSQL type name such as "character varying(50)".</summary>
	static Col ColFor(string name, string pgType, List<object[]> rows, int i)
	{
		var c = new Col { Name = name, Kind = 's', Size = -1 };
		var m = Regex.Match(pgType, @"\((\d+)(?:,(\d+))?\)");
		int a = m.Success ? int.Parse(m.Groups[1].Value) : -1, b = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
		switch (pgType.Split('(')[0].Trim())
		{
			case "integer": c.Kind = 'i'; c.Size = 4; break;
			case "smallint": c.Kind = 'i'; c.Size = 2; break;
			case "bigint": c.Kind = 'i'; c.Size = 8; break;
			case "boolean": c.Kind = 'b'; break;
			case "real": c.Kind = 'f'; c.Size = 4; break;
			case "double precision": c.Kind = 'f'; c.Size = 8; break;
			case "numeric":
				c.Kind = 'd'; c.Prec = (byte)(a > 0 ? Math.Min(a, 38) : 38);
				// Without a precision in the type, 38 is sent and the scale is the largest among
				// the rows: 1.5 and 2.25 give 2, and no rows give 0.
				c.Scale = (byte)(a > 0 ? b : rows.Select(r => r[i] is decimal d ? (int)d.Scale : 0).DefaultIfEmpty(0).Max());
				break;
			case "date": c.Kind = 'D'; break;
			case "uuid": c.Kind = 'g'; break;
			case "bytea": c.Kind = 'x'; break;
			case "character varying": case "character": c.Size = a > 0 && a <= 4000 ? a : -1; break;
			default: if (pgType.StartsWith("timestamp")) c.Kind = 't'; break;
		}
		return c;
	}

	/// <summary>Translates and runs one statement; sends its rows, or its count for INSERT, UPDATE, DELETE.</summary>
	void Run(List<Tok> t, Ctx c, Translator tr)
	{
		var res = Query(tr.Sql(t), out int count);
		string w0 = t[0].L;
		if (res != null)
		{
			foreach (var col in res.Cols)
				col.Name = col.Name == "?column?" ? "" : tr.Names.GetValueOrDefault(col.Name) ?? NameMap.GetValueOrDefault(col.Name) ?? col.Name;
			w.Rows(res); Done(res.Rows.Count, c, 0xC1);
		}
		else if (w0 is "insert" or "update" or "delete") Done(count, c, w0 == "insert" ? 0xC3 : w0 == "delete" ? 0xC4 : 0xC5);
		if (w0 is "create" or "alter") Remember(tr);
	}

	/// <summary>DONE (DONEINPROC in procedures and RPC) with the count of a SELECT (0xC1), INSERT (0xC3),
	/// DELETE (0xC4) or UPDATE (0xC5).</summary>
	void Done(long count, Ctx c, int cmd) => w.Done(0x11, count, c.Proc || rpc ? 0xFF : 0xFD, cmd);

	/// <summary>Keeps the spelling of the names a CREATE wrote, for result column names (PostgreSQL folds them).</summary>
	void Remember(Translator tr)
	{
		foreach (var (l, s) in tr.Names)
		{
			if (l == s || s == s.ToUpperInvariant() && !s.Any(char.IsDigit) || NameMap.GetValueOrDefault(l) == s) continue; // keywords are written in capitals
			NameMap[l] = s;
			AdminExec("insert into _tds.names values ($1, $2) on conflict (lname) do update set name = excluded.name", l, s);
		}
	}

	// ---- CREATE / ALTER / DROP of databases, procedures, functions, views, synonyms ----

	/// <summary>name, dbo.name, db.dbo.name or db..name: the database's schema and the name.</summary>
	(string db, Tok name) ObjName(List<Tok> t, ref int i)
	{
		var p = new List<Tok> { t[i++] };
		// db..t gives db, null, t. With fewer than three parts the current database is used, so
		// the schema in dbo.t is never read.
		while (i < t.Count && t[i].IsOp(".")) { i++; if (t[i].IsOp(".")) { p.Add(null); continue; } p.Add(t[i++]); }
		return (p.Count < 3 ? Db : DbSchema(p[^3].T) ?? throw NoDb(p[^3].T), p[^1]);
	}

	bool Ddl(List<Tok> t, Translator tr)
	{
		int i = 1; bool alter = t[0].Is("alter"), drop = t[0].Is("drop");
		if (t[1].Is("or") && t[2].Is("alter")) { alter = true; i = 3; }
		string what = t[i++].L;
		bool ifExists = drop && t.Count > i + 1 && t[i].Is("if") && t[i + 1].Is("exists");
		if (ifExists) i += 2;
		if (what == "database" && drop)
		{
			foreach (var part in TSql.Split(t, i, t.Count))
			{
				string n = part[0].T, db = DbSchema(n);
				if (db == null && ifExists) continue;
				if (db == null) throw new SqlError(3701, $"Cannot drop the database '{n}', because it does not exist or you do not have permission.");
				if (All.Values.Any(s => s.Db == db && s.Open)) throw new SqlError(3702, $"Cannot drop database \"{n}\" because it is currently in use.");
				Query($"drop schema {Translator.Quote(db)} cascade", out _);
				Query("delete from _tds.procs where db = $1", out _, db); Query("delete from _tds.syn where db = $1", out _, db);
			}
			return true;
		}
		if (what == "database")
		{
			// ALTER DATABASE does nothing.
			if (alter) return true;
			if (DbSchema(t[i].T) != null) throw new SqlError(1801, $"Database '{t[i].T}' already exists. Choose a different database name.");
			string q = Translator.Quote(t[i].T);
			// The schema's comment holds the creation time that sp_helpdb reads back as created.
			Query($"create schema {q}; comment on schema {q} is {TSql.Lit(DateTime.Now.ToString("s"))}", out _);
			return true;
		}
		if (what is not ("proc" or "procedure" or "function" or "view" or "synonym")) return false;
		var (sch, obj) = ObjName(t, ref i);
		string full = Translator.Quote(sch) + "." + tr.Ident(obj), key = "db = $1 and name = $2";
		// A synonym is a view over its target, so it can stand only for tables and views.
		if (drop && what == "synonym") { Query($"drop view {(ifExists ? "if exists " : "")}{full}", out _); Query("delete from _tds.syn where db = $1 and lower(name) = $2", out _, sch, obj.L); }
		else if (drop && what is "proc" or "procedure")
		{
			Query($"delete from _tds.procs where {key}", out int n, sch, obj.L);
			if (n == 0 && !ifExists) throw new SqlError(3701, $"Cannot drop the procedure '{obj.T}', because it does not exist or you do not have permission.");
		}
		else if (drop) return false;
		else if (what == "synonym")
		{
			if (!t[i].Is("for")) throw new SqlError(156, "Incorrect syntax: CREATE SYNONYM name FOR object.");
			Query($"create view {full} as select * from {tr.Sql(t, i + 1, t.Count)}", out _);
			Query("insert into _tds.syn values ($1, $2, $3)", out _, sch, obj.T, string.Concat(t.Skip(i + 1).Select(x => x.IsName ? "[" + x.T.Replace("]", "]]") + "]" : x.T)));
		}
		else if (what == "view") { Query($"create {(alter ? "or replace " : "")}view {full} {tr.Sql(t, i, t.Count)}", out _); Remember(tr); }
		else
		{
			int asAt = i;
			for (int d = 0; asAt < t.Count && !(d == 0 && t[asAt].Is("as")); asAt++) d += t[asAt].IsOp("(") ? 1 : t[asAt].IsOp(")") ? -1 : 0;
			if (asAt + 1 >= t.Count) throw new SqlError(156, $"Incorrect syntax: AS and a body expected in CREATE {what.ToUpperInvariant()}.");
			if (what == "function") { CreateFunction(t, i, asAt, sch, full, alter, tr); return true; }
			// A procedure is kept as its T-SQL text and run by the stand-in when EXEC calls it.
			int end = t.FindIndex(i, x => x.Is("with")); if (end < 0 || end > asAt) end = asAt;
			string src = t[0].Src, pars = src[t[i].Pos..t[end].Pos], body = src[t[asAt + 1].Pos..];
			TSql.Parse(TSql.Lex(body));
			if (!alter && Scalar($"select 1 from _tds.procs where {key}", sch, obj.L) != null) throw new SqlError(2714, $"There is already an object named '{obj.T}' in the database.");
			Query("insert into _tds.procs (db, name, params, body) values ($1, $2, $3, $4) " +
				"on conflict (db, name) do update set params = excluded.params, body = excluded.body", out _, sch, obj.L, pars, body);
		}
		return true;
	}

	/// <summary>Parameters as CREATE PROCEDURE/FUNCTION write them: name, PostgreSQL type, default.</summary>
	static List<(string name, string type, string def)> Params(List<Tok> t, int a, int b, Translator tr)
	{
		var r = new List<(string, string, string)>();
		if (a < b && t[a].IsOp("(") && TSql.Close(t, a) == b - 1) { a++; b--; }
		if (a < b)
			foreach (var p in TSql.Split(t, a, b))
			{
				int k = p.Count > 1 && p[1].Is("as") ? 2 : 1, end = p.FindIndex(x => x.Is("output") || x.Is("out") || x.Is("readonly"));
				if (end < 0) end = p.Count;
				int e = p.FindIndex(x => x.IsOp("=")); if (e < 0) e = end;
				r.Add((p[0].T, tr.TypeAt(p, k, e, -1, out var ty, out _) ? ty : tr.Sql(p, k, e), e < end ? tr.Sql(p, e + 1, end) : null));
			}
		return r;
	}

	/// <summary>CREATE FUNCTION … RETURNS type AS BEGIN RETURN (…) END, or … RETURNS TABLE AS RETURN (select …):
	/// a PostgreSQL SQL function in the database's schema, its columns found by running the select.</summary>
	void CreateFunction(List<Tok> t, int i, int asAt, string sch, string full, bool alter, Translator tr)
	{
		int ret = t.FindIndex(i, x => x.Is("returns")), a = asAt + 1, b = t.Count;
		if (ret < 0 || ret > asAt) throw new SqlError(156, "Incorrect syntax: RETURNS expected in CREATE FUNCTION.");
		var ps = Params(t, i, ret, tr);
		bool table = t[ret + 1].Is("table");
		string returns = table ? null : tr.TypeAt(t, ret + 1, asAt, -1, out var ty, out _) ? ty : tr.Sql(t, ret + 1, asAt);
		while (b > a && t[b - 1].IsOp(";")) b--;
		if (t[a].Is("begin") && t[b - 1].Is("end")) { a++; b--; }
		while (b > a && t[b - 1].IsOp(";")) b--;
		if (!t[a++].Is("return") || t[ret + 1].K == K.Var || a >= b)
			throw new SqlError(156, "The stand-in takes CREATE FUNCTION … AS [BEGIN] RETURN (…) [END] only.");
		if (t[a].IsOp("(") && TSql.Close(t, a) == b - 1) { a++; b--; }
		int P(string v) => ps.FindIndex(p => string.Equals(p.name, v, StringComparison.OrdinalIgnoreCase)) is int k and >= 0 ? k : throw NoVar(v);
		var ft = new Translator(this, v => "$" + (P(v) + 1));
		string body = ft.Sql(t, a, b);
		if (table)
		{
			var d = Query($"select * from ({new Translator(this, v => "NULL::" + ps[P(v)].type).Sql(t, a, b)}) q limit 0", out _);
			returns = "table(" + string.Join(", ", d.Cols.Select((c, k) => Translator.Quote(c.Name) + " " + d.Types[k])) + ")";
		}
		else body = "select (" + body + ")";
		if (alter) Query($"drop function if exists {full}", out _);
		Query($"create function {full}({string.Join(", ", ps.Select(p => p.type + (p.def != null ? " default " + p.def : "")))}) returns {returns} " +
			$"language sql set search_path = {Translator.Quote(sch)}, _tds as $f$ {body} $f$", out _);
		foreach (var n in ft.Names) tr.Names.TryAdd(n.Key, n.Value);
		Remember(tr);
	}

	// ---- EXEC ----

	/// <summary>EXEC name arg, @p = arg, …</summary>
	void ExecCall(List<Tok> t, Translator tr)
	{
		int i = 1;
		while (i + 1 < t.Count && t[i + 1].IsOp(".")) i += t[i + 2].IsOp(".") ? 1 : 2;
		var args = new List<(string, string)>();
		if (i + 1 < t.Count)
			foreach (var a in TSql.Split(t, i + 1, t.Count))
			{
				int e = a.Count > 1 && a[0].K == K.Var && a[1].IsOp("=") ? 2 : 0, end = a[^1].Is("output") || a[^1].Is("out") ? a.Count - 1 : a.Count;
				args.Add((e == 2 ? a[0].T : null, tr.Sql(a, e, end)));
			}
		Call(t.GetRange(1, i), args);
	}

	/// <summary>Runs sp_executesql's text, sp_helpdb or a procedure made by CREATE PROCEDURE, in its database; the arguments
	/// are cast to the declared parameter types.</summary>
	void Call(List<Tok> name, List<(string name, string sql)> args)
	{
		int i = 0; var (db, obj) = ObjName(name, ref i);
		// Arguments after the statement are not used, so a parameter the statement names fails as
		// an undeclared variable.
		if (obj.L == "sp_executesql") { RunText(args.Count > 0 ? Convert.ToString(Scalar("select " + args[0].sql)) : "", new Ctx { Proc = true }); return; }
		if (obj.L == "sp_helpdb") { HelpDb(args.Count > 0 ? Convert.ToString(Scalar("select " + args[0].sql)) : null); return; }
		var row = Row("select params, body from _tds.procs where db = $1 and name = $2", db, obj.L)
			?? throw new SqlError(2812, $"Could not find stored procedure '{obj.T}'.");
		var pt = TSql.Lex((string)row[0]);
		var ps = Params(pt, 0, pt.Count, new Translator(this, v => throw NoVar(v)));
		var exprs = new string[ps.Count];
		for (int k = 0; k < args.Count; k++)
		{
			// A positional argument after a named one still takes its own position, where SQL
			// Server refuses it.
			int at = args[k].name == null ? k : ps.FindIndex(p => string.Equals(p.name, args[k].name, StringComparison.OrdinalIgnoreCase));
			if (at < 0 || at >= ps.Count) throw new SqlError(8145, $"{args[k].name ?? "An argument"} is not a parameter for procedure {obj.T}.");
			exprs[at] = args[k].sql;
		}
		for (int k = 0; k < ps.Count; k++)
			exprs[k] = $"cast(({exprs[k] ?? ps[k].def ?? throw new SqlError(201, $"Procedure or function '{obj.T}' expects parameter '{ps[k].name}', which was not supplied.")}) as {ps[k].type})";
		var ctx = new Ctx { Proc = true };
		var vals = ps.Count > 0 ? Row("select " + string.Join(", ", exprs)) : null;
		for (int k = 0; k < ps.Count; k++) ctx.Vars[ps[k].name] = vals[k];
		string back = Db;
		if (db != back) SearchPath(db);
		try { RunText((string)row[1], ctx); }
		finally { if (db != back) SearchPath(back); }
	}

	// ---- the server's own parts ----

	/// <summary>sp_helpdb: name, db_size (PostgreSQL's sizes of the schema's tables), owner, dbid, created,
	/// status, compatibility_level.</summary>
	void HelpDb(string name)
	{
		var r = Query("select d.name, coalesce(sum(pg_total_relation_size(c.oid)), 0)::bigint, pg_get_userbyid(n.nspowner)::text, d.database_id, " +
			"obj_description(n.oid, 'pg_namespace'), d.compatibility_level from _tds.databases d join pg_namespace n on n.oid = d.database_id " +
			"left join pg_class c on c.relnamespace = n.oid and c.relkind in ('r', 'm', 'p') " +
			(name != null ? "where lower(d.name) = lower($1) " : "") +
			"group by d.name, n.nspowner, d.database_id, n.oid, d.compatibility_level order by 1", out _, name != null ? new object[] { name } : new object[0]);
		if (name != null && r.Rows.Count == 0)
			throw new SqlError(15010, $"The database '{name}' does not exist. Supply a valid database name. To see available databases, use sys.databases.");
		var res = new Result();
		foreach (var (n, k, size) in new[] { ("name", 's', 128), ("db_size", 's', 13), ("owner", 's', 128), ("dbid", 'i', 2), ("created", 's', 11),
			("status", 's', 600), ("compatibility_level", 'i', 1) })
			res.Cols.Add(new Col { Name = n, Kind = k, Size = size });
		var inv = CultureInfo.InvariantCulture;
		// The status text is the same for every database.
		foreach (var x in r.Rows)
			res.Rows.Add(new[] { x[0], string.Format(inv, "{0,10:F2} MB", Convert.ToInt64(x[1]) / 1048576.0), x[2], x[3],
				DateTime.TryParse(x[4] as string, inv, DateTimeStyles.None, out var cr) ? cr.ToString("MMM dd yyyy", inv) : null,
				"Status=ONLINE, Updateability=READ_WRITE, UserAccess=MULTI_USER", x[5] });
		w.Rows(res); Done(res.Rows.Count, new Ctx(), 0xC1);
	}

	/// <summary>BACKUP DATABASE db TO DISK = 'path' [WITH …]: writes the database's tables and rows as SQL text.</summary>
	void Backup(List<Tok> t, Ctx c)
	{
		// The file is T-SQL text, not a backup set RESTORE can read. It holds tables and rows
		// only, with no keys or indexes, and uses PostgreSQL's column types such as character
		// varying(50).
		int disk = t.FindIndex(x => x.Is("disk"));
		if (!t[1].Is("database") || disk < 0 || disk + 2 >= t.Count || !t[disk + 1].IsOp("="))
			throw new SqlError(155, "The stand-in takes BACKUP DATABASE name TO DISK = 'path' [WITH …] only.");
		string V(Tok k) => k.K == K.Var ? Convert.ToString(c.Vars.GetValueOrDefault(k.T)) : k.T;
		// A relative path starts from this process's working directory, not from SQL Server's
		// backup directory.
		string name = V(t[2]), path = V(t[disk + 2]).Replace('\\', '/'), db = DbSchema(name), dir = Path.GetDirectoryName(path);
		var abort = new SqlError(3013, "BACKUP DATABASE is terminating abnormally.");
		if (db == null) { var e = NoDb(name); w.Message(e.Number, e.Message); throw abort; }
		var clock = System.Diagnostics.Stopwatch.StartNew();
		var sb = new StringBuilder($"-- Backup of database [{db}] made by the SQL Server stand-in, {DateTime.Now:s}\n");
		string Sp(object l) => "[" + (NameMap.GetValueOrDefault((string)l) ?? (string)l) + "]";
		static string L(object v) => v switch { string s => "N" + TSql.Lit(s), DateTime d => $"'{d:yyyy-MM-ddTHH:mm:ss.fff}'", byte[] b => "0x" + Convert.ToHexString(b), _ => TSql.Lit(v) };
		foreach (var tab in Query("select c.oid::int, c.relname::text from pg_class c join pg_namespace n on n.oid = c.relnamespace where n.nspname = $1 and c.relkind in ('r', 'p') order by 2", out _, db).Rows)
		{
			var cols = Query($"select attname::text, format_type(atttypid, atttypmod) from pg_attribute where attrelid = {tab[0]} and attnum > 0 and not attisdropped order by attnum", out _).Rows;
			sb.Append($"CREATE TABLE {Sp(tab[1])} ({string.Join(", ", cols.Select(x => Sp(x[0]) + " " + x[1]))});\n");
			string names = string.Join(", ", cols.Select(x => Sp(x[0])));
			foreach (var row in Query($"select * from {Translator.Quote(db)}.{Translator.Quote((string)tab[1])}", out _).Rows)
				sb.Append($"INSERT INTO {Sp(tab[1])} ({names}) VALUES ({string.Join(", ", row.Select(L))});\n");
		}
		try
		{
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) throw new DirectoryNotFoundException();
			// The file is overwritten each time, whereas SQL Server appends a backup set unless
			// WITH INIT is given; no WITH option is read.
			File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
		}
		catch (Exception e) when (e is IOException or UnauthorizedAccessException)
		{
			w.Message(3201, $"Cannot open backup device '{path}'. Operating system error " +
				(e is DirectoryNotFoundException ? "3(The system cannot find the path specified.)." : $"5({e.Message})."));
			throw abort;
		}
		// The file's length in 8 KB pages, rounded up and at least one: 20000 bytes give 3.
		long pages = Math.Max(1, (new FileInfo(path).Length + 8191) / 8192); double secs = Math.Max(clock.Elapsed.TotalSeconds, 0.001);
		w.Message(4035, $"Processed {pages} pages for database '{db}', file '{db}' on file 1.", 0, true);
		w.Message(3014, string.Format(CultureInfo.InvariantCulture, "BACKUP DATABASE successfully processed {0} pages in {1:0.000} seconds ({2:0.000} MB/sec).",
			pages, secs, pages * 8192 / 1048576.0 / secs), 0, true);
	}
}
