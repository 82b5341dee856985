// Plain stand-in for SQL Server, written for this project's tests: reads T-SQL into tokens and
// statements, and translates the T-SQL forms that the project's statements use into PostgreSQL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn;

enum K { Word, Quoted, Str, Num, Var, Op }

sealed class Tok
{
	public K K; public string T; public int Pos; public string Src;
	public string L => T.ToLowerInvariant();
	public bool Is(string w) => K == K.Word && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
	public bool IsOp(string o) => K == K.Op && T == o;
	public bool IsName => K == K.Word || K == K.Quoted;
}

/// <summary>A statement: simple tokens, IF with its condition, or a BEGIN … END block.</summary>
sealed class Stmt
{
	public string Kind = "simple"; public List<Tok> T; public Stmt Then, Else; public List<Stmt> Block;
}

static class TSql
{
	public static List<Tok> Lex(string s)
	{
		var r = new List<Tok>(); int i = 0, n = s.Length;
		while (i < n)
		{
			char c = s[i];
			if (char.IsWhiteSpace(c)) { i++; continue; }
			if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
			if (c == '/' && i + 1 < n && s[i + 1] == '*')
			{
				int d = 0;
				do
				{
					if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { d++; i += 2; }
					else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { d--; i += 2; }
					else i++;
				} while (d > 0 && i < n);
				continue;
			}
			int st = i; K k; string t;
			if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
			if (c == '\'') { t = Delim(s, ref i, '\''); k = K.Str; }
			else if (c == '[') { t = Delim(s, ref i, ']'); k = K.Quoted; }
			else if (c == '"') { t = Delim(s, ref i, '"'); k = K.Quoted; }
			else if (c == '@') { i++; while (i < n && (IsId(s[i]) || s[i] == '@')) i++; t = s[st..i]; k = K.Var; }
			else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
			{
				if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
				else
				{
					while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
					if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || s[i + 1] == '+' || s[i + 1] == '-'))
					{ i += 2; while (i < n && char.IsDigit(s[i])) i++; }
				}
				t = s[st..i]; k = K.Num;
			}
			else if (IsId(c)) { while (i < n && IsId(s[i])) i++; t = s[st..i]; k = K.Word; }
			else
			{
				string two = i + 1 < n ? s.Substring(i, 2) : "";
				if (two is "<=" or ">=" or "<>" or "!=" or "::" or "||") { t = two; i += 2; } else { t = c.ToString(); i++; }
				k = K.Op;
			}
			r.Add(new Tok { K = k, T = t, Pos = st, Src = s });
		}
		return r;
	}

	static bool IsId(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';

	static string Delim(string s, ref int i, char close)
	{
		var sb = new StringBuilder(); i++;
		while (i < s.Length)
		{
			if (s[i] == close)
			{
				if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
				i++; return sb.ToString();
			}
			sb.Append(s[i++]);
		}
		throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
	}

	/// <summary>Index of the ')' that closes the '(' at i.</summary>
	public static int Close(List<Tok> t, int i)
	{
		for (int d = 0; i < t.Count; i++)
		{
			if (t[i].IsOp("(")) d++;
			else if (t[i].IsOp(")") && --d == 0) return i;
		}
		throw new SqlError(102, "Incorrect syntax: missing ')'.");
	}

	/// <summary>Splits t[a..b) at the commas outside parentheses.</summary>
	public static List<List<Tok>> Split(List<Tok> t, int a, int b)
	{
		var r = new List<List<Tok>> { new List<Tok>() };
		for (int i = a; i < b; i++)
		{
			if (t[i].IsOp("(")) { int j = Close(t, i); r[^1].AddRange(t.GetRange(i, j - i + 1)); i = j; }
			else if (t[i].IsOp(",")) r.Add(new List<Tok>());
			else r[^1].Add(t[i]);
		}
		return r;
	}

	// ---- statements ----

	static readonly HashSet<string> Starts = new HashSet<string> { "select", "insert", "update", "delete", "create", "drop", "alter",
		"exec", "execute", "if", "else", "begin", "end", "declare", "set", "print", "return", "use", "backup", "while",
		"truncate", "raiserror", "throw", "commit", "rollback", "grant", "break", "continue" };

	public static List<Stmt> Parse(List<Tok> t)
	{
		int i = 0; var r = new List<Stmt>();
		while (i < t.Count) { if (t[i].IsOp(";")) { i++; continue; } r.Add(One(t, ref i)); }
		return r;
	}

	static string W(List<Tok> t, int i) => i < t.Count && t[i].K == K.Word ? t[i].L : "";

	static Stmt One(List<Tok> t, ref int i)
	{
		string w = W(t, i);
		if (w == "begin" && W(t, i + 1) is not ("tran" or "transaction"))
		{
			i++; var b = new List<Stmt>();
			while (i < t.Count && W(t, i) != "end") { if (t[i].IsOp(";")) { i++; continue; } b.Add(One(t, ref i)); }
			if (i >= t.Count) throw new SqlError(102, "Incorrect syntax: BEGIN without END.");
			i++;
			return new Stmt { Kind = "block", Block = b };
		}
		if (w == "if")
		{
			i++; var s = new Stmt { Kind = w, T = Until(t, ref i, true) };
			if (i >= t.Count) throw new SqlError(102, "Incorrect syntax near 'IF'.");
			s.Then = One(t, ref i);
			while (i < t.Count && t[i].IsOp(";")) i++;
			if (W(t, i) == "else") { i++; s.Else = One(t, ref i); }
			return s;
		}
		if (w is "end" or "else") throw new SqlError(156, "Incorrect syntax near the keyword '" + w.ToUpperInvariant() + "'.");
		return new Stmt { T = Until(t, ref i, false) };
	}

	/// <summary>Tokens up to where the next statement starts (T-SQL needs no semicolons).</summary>
	static List<Tok> Until(List<Tok> t, ref int i, bool cond)
	{
		int a = i; string k0 = cond ? "" : W(t, i);
		string k1 = W(t, i + 1) == "or" ? W(t, i + 3) : W(t, i + 1);
		if ((k0 is "create" or "alter") && k1 is "proc" or "procedure" or "function" or "view" or "trigger")
		{ i = t.Count; return t.GetRange(a, i - a); }
		if (!cond) i++;
		int depth = 0, cases = 0; bool sel = false, set = false;
		for (; i < t.Count; i++)
		{
			var k = t[i];
			if (k.IsOp("(")) { depth++; continue; }
			if (k.IsOp(")")) { depth--; continue; }
			if (depth > 0) continue;
			if (k.IsOp(";")) break;
			if (k.K != K.Word) continue;
			string w = k.L, prev = i > 0 && t[i - 1].K == K.Word ? t[i - 1].L : "";
			if (w == "case") { cases++; continue; }
			if (cases > 0) { if (w == "end") cases--; continue; }
			if (!Starts.Contains(w)) continue;
			if (w == "select" && (prev is "union" or "all" or "except" or "intersect" or "as" or "for" || (k0 is "insert" or "with" && !sel)))
			{ sel = true; continue; }
			if (w == "set" && k0 is "update" or "alter" && !set) { set = true; continue; }
			if (w is "update" or "delete" && prev is "on" or "for") continue;
			if (w is "exec" or "execute" && k0 == "insert") continue;
			if (w == "if" && k0 == "drop" && prev is "table" or "view" or "procedure" or "proc" or "function" or "database" or "synonym") continue;
			break;
		}
		return t.GetRange(a, i - a);
	}

	// ---- values as SQL literals ----

	public static string Lit(object v)
	{
		switch (v)
		{
			case null: case DBNull: return "NULL";
			case string s: return "'" + s.Replace("'", "''") + "'";
			case bool b: return b ? "1" : "0";
			case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'::timestamp";
			case DateOnly d: return "'" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'::date";
			case Guid g: return "'" + g + "'";
			case byte[] by: return "'\\x" + Convert.ToHexString(by) + "'::bytea";
			case IFormattable fm: return fm.ToString(null, CultureInfo.InvariantCulture);
			default: return Lit(v.ToString());
		}
	}
}

/// <summary>Translates one statement's tokens to PostgreSQL. Names are folded to lower case as
/// PostgreSQL does; Names keeps each name's spelling as the statement wrote it.</summary>
sealed class Translator
{
	readonly Session se; readonly Func<string, string> var;
	public readonly Dictionary<string, string> Names = new Dictionary<string, string>();
	public Translator(Session se, Func<string, string> var) { this.se = se; this.var = var; }

	/// <summary>
	/// The tinyint entry maps to smallint, which accepts negative values and values above 255. SQL
	/// Server's tinyint rejects both.
	/// </summary>
	static readonly Dictionary<string, string> Types = new Dictionary<string, string> {
		["int"] = "int", ["integer"] = "int", ["bigint"] = "bigint", ["smallint"] = "smallint", ["tinyint"] = "smallint",
		["bit"] = "boolean", ["nvarchar"] = "varchar", ["varchar"] = "varchar", ["nchar"] = "char", ["char"] = "char",
		["ntext"] = "text", ["text"] = "text", ["datetime"] = "timestamp(3)", ["smalldatetime"] = "timestamp(0)",
		["datetime2"] = "timestamp", ["date"] = "date", ["decimal"] = "numeric", ["numeric"] = "numeric", ["money"] = "numeric(19,4)",
		["float"] = "float8", ["real"] = "real", ["uniqueidentifier"] = "uuid", ["xml"] = "text", ["varbinary"] = "bytea" };
	static readonly HashSet<string> NotTypeAfter = new HashSet<string> { "select", "where", "and", "or", "on", "by", "set",
		"from", "when", "then", "else", "distinct", "join", "not", "in", "is", "like", "top", "exists", "case", "into", "values" };
	static readonly HashSet<string> EndSelectList = new HashSet<string> { "from", "into", "where", "group", "order", "having",
		"union", "except", "intersect", "for", "option" };

	public string Sql(List<Tok> t) => Sql(t, 0, t.Count);
	public string Sql(List<Tok> t, int a, int b)
	{
		var o = new StringBuilder(); string limit = null, alias = null; bool list = false, item = false;
		void E(string s) { if (o.Length > 0 && o[^1] != '.' && o[^1] != '(' && s is not ("," or ")") && s[0] != '.') o.Append(' '); o.Append(s); }
		void EndItem() { if (alias != null) { E("as"); E(alias); alias = null; } }
		for (int i = a; i < b; i++)
		{
			var k = t[i]; bool wasItem = item; item = false;
			string next = i + 1 < b && t[i + 1].K == K.Word ? t[i + 1].L : "";
			bool call = i + 1 < b && t[i + 1].IsOp("(");
			if (k.IsOp("("))
			{
				int j = TSql.Close(t, i);
				o.Append(o.Length > 0 && o[^1] != '(' ? " (" : "(").Append(Sql(t, i + 1, j)).Append(')'); i = j; continue;
			}
			if (k.IsOp(",")) { if (list) { EndItem(); item = true; } E(","); continue; }
			if (list && wasItem && (k.IsName || k.K == K.Str || k.K == K.Var) && i + 2 < b && t[i + 1].IsOp("=") && !t[i + 2].IsOp("="))
			{
				alias = k.K == K.Var ? Quote(k.T.ToLowerInvariant()) : Ident(k, true); i++; continue;
			}
			switch (k.K)
			{
				case K.Str:
					if (i > a && t[i - 1].Is("as")) E(Ident(k, true)); else E(TSql.Lit(k.T));
					continue;
				case K.Num:
					E(k.T.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? "'\\x" + k.T.Substring(2) + "'::bytea" : k.T);
					continue;
				case K.Var: E(var(k.T)); continue;
				case K.Op: E(k.T); continue;
			}
			string w = k.K == K.Word ? k.L : "";
			if (i + 1 < b && t[i + 1].IsOp(".")) { i = Chain(t, i, b, E); continue; }
			if (TypeAt(t, i, b, a, out var ty, out int end)) { E(ty); i = end; continue; }
			if (k.K == K.Quoted) { E(Ident(k)); continue; }
			if (list && EndSelectList.Contains(w)) { EndItem(); list = false; }
			switch (w)
			{
				case "select":
					E("select"); list = true; item = true;
					if (next is "distinct" or "all") { E(next); i++; }
					if (i + 1 < b && t[i + 1].Is("top"))
					{
						i += 2;
						if (t[i].IsOp("(")) { int j = TSql.Close(t, i); limit = Sql(t, i + 1, j); i = j; } else limit = Sql(t, i, i + 1);
						// TOP n PERCENT drops the limit altogether here, so every row comes back,
						// whereas SQL Server returns only that percentage of the rows.
						if (i + 1 < b && t[i + 1].Is("percent")) { limit = null; i++; }
						// WITH TIES is skipped and only the plain limit is kept, so rows that tie
						// with the last one are cut off, unlike SQL Server, which returns them
						// too.
						if (i + 2 < b && t[i + 1].Is("with") && t[i + 2].Is("ties")) i += 2;
					}
					continue;
				case "insert" when next != "into": E("insert into"); continue;
				case "like": E("ilike"); continue;
				case "identity":
					E("generated by default as identity"); if (call) i = TSql.Close(t, i + 1);
					continue;
				case "system_user" when !call: E("system_user()"); continue;
				case "isnull" when call: E("coalesce"); continue;
				case "convert" when call:
				{
					int j = TSql.Close(t, i + 1); var args = TSql.Split(t, i + 2, j);
					// Only the type and value arguments are used. A third style argument is
					// ignored here, while SQL Server formats dates and numbers by that style.
					E("cast(" + Sql(args[1]) + " as " + (TypeAt(args[0], 0, args[0].Count, -1, out var ct, out _) ? ct : Sql(args[0])) + ")"); i = j; continue;
				}
				case "datediff" when call:
				{
					int j = TSql.Close(t, i + 1); var args = TSql.Split(t, i + 2, j);
					E($"datediff('{args[0][0].L}', {Sql(args[1])}, {Sql(args[2])})"); i = j; continue;
				}
			}
			E(Ident(k));
		}
		EndItem();
		if (limit != null) E("limit " + limit);
		return o.ToString();
	}

	/// <summary>Multi-part names: db..t and db.dbo.t go to schema db, dbo.t to the current
	/// database, sys.x to the stand-in's _tds.x.</summary>
	int Chain(List<Tok> t, int i, int b, Action<string> E)
	{
		var p = new List<Tok> { t[i] }; int j = i + 1;
		while (j < b && t[j].IsOp("."))
		{
			j++;
			if (j < b && (t[j].IsName || t[j].IsOp("*"))) p.Add(t[j++]);
			else if (j < b && t[j].IsOp(".")) p.Add(null);
			else break;
			if (p[^1] != null && p[^1].IsOp("*")) break;
		}
		// A four-part name loses its server part and runs against the local data, whereas SQL
		// Server would go to that linked server.
		if (p.Count == 4) p.RemoveAt(0);
		if (p[^1] == null) throw new SqlError(102, "Incorrect syntax near '.'.");
		string first = p[0].L, last = p[^1].IsOp("*") ? "*" : Ident(p[^1]);
		if (p.Count >= 3 && first == "dbo") E(Ident(p[1]) + "." + last);
		else if (p.Count >= 3 && first == "master" && p[^1].L is "sysprocesses") E("_tds." + p[^1].L);
		else if (p.Count >= 3) E(Quote(se.DbSchema(p[0].T) ?? p[0].T) + "." + last);
		else if (first == "dbo") E(last);
		else if (first == "sys") E("_tds." + last);
		else E(Ident(p[0]) + "." + last);
		return j - 1;
	}

	/// <summary>A T-SQL type name at t[i] (with its (n) or (max)) in PostgreSQL's spelling.</summary>
	public bool TypeAt(List<Tok> t, int i, int b, int a, out string ty, out int end)
	{
		ty = null; end = i;
		if (!t[i].IsName || !Types.TryGetValue(t[i].L, out var pg)) return false;
		if (a >= 0)
		{
			if (i == a) return false;
			var pv = t[i - 1];
			if (!(pv.K == K.Var || pv.K == K.Quoted || (pv.K == K.Word && (pv.L is "as" or "returns" || !NotTypeAfter.Contains(pv.L))))) return false;
			if (t[i].K == K.Quoted && pv.K == K.Word && pv.L is "as") return false;
		}
		ty = pg;
		if (i + 1 < b && t[i + 1].IsOp("("))
		{
			end = TSql.Close(t, i + 1);
			if (pg is "varchar" or "char" && t[i + 2].Is("max")) ty = "text";
			else if (pg is "varchar" or "char" or "numeric") ty = pg + "(" + Sql(t, i + 2, end) + ")";
		}
		return true;
	}

	public string Ident(Tok k, bool quote = false)
	{
		string l = k.T.ToLowerInvariant();
		if (!Names.ContainsKey(l)) Names[l] = k.T;
		if (!quote && k.K == K.Word && l.All(c => c < 128 && (char.IsLetterOrDigit(c) || c == '_' || c == '$'))) return l;
		return Quote(l);
	}

	public static string Quote(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";
}
