// Plain stand-in for SQL Server, written for this project's tests: the TDS layer (packets, the
// tokens the server sends, and the values that clients send as RPC parameters).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>An error that goes back to the client as a TDS ERROR token.</summary>
sealed class SqlError : Exception
{
	public readonly int Number; public readonly byte Class;
	public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
}

/// <summary>A result column: Kind i=int, b=bit, f=float, d=decimal, t=datetime, D=date, g=guid,
/// s=nvarchar (Size chars, -1 = max), x=varbinary(max).</summary>
sealed class Col
{
	public string Name; public char Kind; public int Size; public byte Prec, Scale;
}

sealed class Result
{
	public List<Col> Cols = new List<Col>(); public List<object[]> Rows = new List<object[]>(); public string[] Types;
}

/// <summary>Cursor over a received message.</summary>
sealed class Buf
{
	readonly byte[] b; public int P;
	public Buf(byte[] b, int p = 0) { this.b = b; P = p; }
	public bool End => P >= b.Length;
	public byte Peek() => b[P];
	public byte U8() => b[P++];
	public ushort U16() { var v = BitConverter.ToUInt16(b, P); P += 2; return v; }
	public uint U32() { var v = BitConverter.ToUInt32(b, P); P += 4; return v; }
	public ulong U64() { var v = BitConverter.ToUInt64(b, P); P += 8; return v; }
	public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, P, r, 0, n); P += n; return r; }
	public string UStr(int chars) { var s = Encoding.Unicode.GetString(b, P, chars * 2); P += chars * 2; return s; }
	public string BStr() => UStr(U8());

	/// <summary>Reads one RPC parameter value (TYPE_INFO then the value) into a CLR value: the
	/// nullable types SqlClient sends (INTN, BITN, FLTN, DECIMALN, DATETIMN, DATEN, DATETIME2N,
	/// GUID, NVARCHAR/NCHAR, VARCHAR/CHAR, VARBINARY/BINARY).</summary>
	public object Value()
	{
		byte t = U8();
		switch (t)
		{
			case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
			{
				U8(); int len = U8(); if (len == 0) return null;
				var d = Bytes(len);
				switch (t)
				{
					case 0x26: return len == 1 ? d[0] : len == 2 ? BitConverter.ToInt16(d) : len == 4 ? BitConverter.ToInt32(d) : (object)BitConverter.ToInt64(d);
					case 0x68: return d[0] != 0;
					case 0x6D: return len == 4 ? BitConverter.ToSingle(d) : BitConverter.ToDouble(d);
					case 0x6F: return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, 4) * 10 / 3.0));
					default: return new Guid(d);
				}
			}
			case 0x6A: case 0x6C:
			{
				U8(); U8(); byte scale = U8(); int len = U8(); if (len == 0) return null;
				bool pos = U8() == 1;
				var v = (decimal)new BigInteger(Bytes(len - 1), isUnsigned: true) / (decimal)BigInteger.Pow(10, scale);
				return pos ? v : -v;
			}
			case 0x28: { int len = U8(); return len == 0 ? null : (object)DateTime.MinValue.AddDays(Int24()); }
			case 0x2A:
			{
				byte scale = U8(); int len = U8(); if (len == 0) return null;
				var tb = new byte[8]; Array.Copy(Bytes(len - 3), tb, len - 3);
				var time = TimeSpan.FromTicks((long)(BitConverter.ToUInt64(tb) * Math.Pow(10, 7 - scale)));
				return DateTime.MinValue.AddDays(Int24()) + time;
			}
			case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
			{
				int max = U16(); byte[] coll = t == 0xA5 || t == 0xAD ? null : Bytes(5);
				byte[] d;
				if (max == 0xFFFF) d = Plp();
				else { int len = U16(); d = len == 0xFFFF ? null : Bytes(len); }
				if (d == null || coll == null) return d;
				if (t == 0xE7 || t == 0xEF) return Encoding.Unicode.GetString(d);
				int lcid = coll[0] | coll[1] << 8 | (coll[2] & 0x0F) << 16;
				// Non-Unicode text is decoded with code page 1250 only for LCID 0x040E and with
				// 1252 for every other LCID, whereas SQL Server uses the code page of each
				// collation.
				return Encoding.GetEncoding(lcid == 0x040E ? 1250 : 1252).GetString(d);
			}
			// Parameter types outside the cases above, such as time, datetimeoffset, money or
			// table-valued ones, fail here, although SQL Server accepts them.
			default: throw new SqlError(8016, "The stand-in does not take parameters of TDS type 0x" + t.ToString("X2") + ".");
		}
	}

	int Int24() { int v = b[P] | b[P + 1] << 8 | b[P + 2] << 16; P += 3; return v; }

	byte[] Plp()
	{
		ulong total = U64(); if (total == ulong.MaxValue) return null;
		var ms = new MemoryStream();
		for (uint n; (n = U32()) != 0;) ms.Write(Bytes((int)n));
		return ms.ToArray();
	}
}

/// <summary>Builds the server's token stream and sends it in packets.</summary>
sealed class TdsWriter
{
	readonly Stream net; readonly MemoryStream o = new MemoryStream();
	public byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	public TdsWriter(Stream net) { this.net = net; }

	public void U8(int v) => o.WriteByte((byte)v);
	public void U16(int v) { U8(v); U8(v >> 8); }
	public void I32(int v) => o.Write(BitConverter.GetBytes(v));
	public void I64(long v) => o.Write(BitConverter.GetBytes(v));
	public void Raw(byte[] b) => o.Write(b);
	public void BStr(string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
	public void UsStr(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

	/// <summary>Sends what was written as one message of packets no larger than size.</summary>
	public void Flush(int size)
	{
		var data = o.ToArray(); o.SetLength(0);
		int off = 0, id = 1;
		do
		{
			int n = Math.Min(size - 8, data.Length - off);
			bool last = off + n >= data.Length;
			// The SPID bytes of the header are always 0, whereas SQL Server puts the session's id
			// in the packet headers it sends.
			var h = new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 };
			net.Write(h); net.Write(data, off, n); off += n;
		} while (off < data.Length);
		net.Flush();
	}

	/// <summary>Writes a token whose body is preceded by its 2-byte length.</summary>
	void Sized(int token, Action body)
	{
		U8(token); long at = o.Position; U16(0); body();
		long end = o.Position; o.Position = at; U16((int)(end - at - 2)); o.Position = end;
	}

	public void Done(int status, long rows, int token = 0xFD, int cmd = 0xC1) { U8(token); U16(status); U16(cmd); I64(rows); }
	public void ReturnStatus(int v) { U8(0x79); I32(v); }

	/// <summary>ERROR (0xAA) or, for info, INFO (0xAB).</summary>
	public void Message(int number, string msg, byte cls = 16, bool info = false)
		=> Sized(info ? 0xAB : 0xAA, () => { I32(number); U8(1); U8(cls); UsStr(msg); BStr(Environment.MachineName); BStr(""); I32(1); });

	public void EnvChange(int type, string nv, string ov) => Sized(0xE3, () => { U8(type); BStr(nv); BStr(ov); });
	public void EnvCollation() => Sized(0xE3, () => { U8(7); U8(5); Raw(Collation); U8(0); });

	public void LoginAck(uint tds, int[] ver)
		=> Sized(0xAD, () => { U8(1); U8((int)(tds >> 24)); U8((int)(tds >> 16)); U8((int)(tds >> 8)); U8((int)tds);
			BStr("Microsoft SQL Server"); U8(ver[0]); U8(ver[1]); U8(ver[2] >> 8); U8(ver[2]); });

	/// <summary>COLMETADATA and one ROW per row.</summary>
	public void Rows(Result r)
	{
		long at = o.Position;
		try { Rows1(r); } catch { o.SetLength(at); throw; } // an error sends no half-written rows
	}

	void Rows1(Result r)
	{
		U8(0x81); U16(r.Cols.Count);
		foreach (var c in r.Cols)
		{
			// Every column is sent with user type 0 and flags 1, meaning nullable and never
			// identity or updatable, whereas SQL Server reports each column's own flags.
			I32(0); U16(1);
			switch (c.Kind)
			{
				case 'i': U8(0x26); U8(c.Size); break;
				case 'b': U8(0x68); U8(1); break;
				case 'f': U8(0x6D); U8(c.Size); break;
				case 'd': U8(0x6A); U8(DecLen(c.Prec)); U8(c.Prec); U8(c.Scale); break;
				case 't': U8(0x6F); U8(8); break;
				case 'D': U8(0x28); break;
				case 'g': U8(0x24); U8(16); break;
				case 'x': U8(0xA5); U16(0xFFFF); break;
				default: U8(0xE7); U16(c.Size < 0 ? 0xFFFF : c.Size * 2); Raw(Collation); break;
			}
			BStr(c.Name);
		}
		foreach (var row in r.Rows)
		{
			U8(0xD1);
			for (int i = 0; i < r.Cols.Count; i++) Value(r.Cols[i], row[i]);
		}
	}

	static int DecLen(int p) => p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17;

	void Value(Col c, object v)
	{
		if (v is DateOnly dd) v = dd.ToDateTime(TimeOnly.MinValue);
		if (v == null || v is DBNull)
		{
			if (c.Kind == 's' && c.Size >= 0) U16(0xFFFF);
			else if (c.Kind == 's' || c.Kind == 'x') I64(-1);
			else U8(0);
			return;
		}
		switch (c.Kind)
		{
			case 'i':
				long l = Convert.ToInt64(v, CultureInfo.InvariantCulture); U8(c.Size);
				for (int k = 0; k < c.Size; k++) U8((int)(l >> (8 * k)));
				break;
			case 'b': U8(1); U8(Convert.ToBoolean(v) ? 1 : 0); break;
			case 'f':
				U8(c.Size);
				if (c.Size == 4) Raw(BitConverter.GetBytes(Convert.ToSingle(v))); else Raw(BitConverter.GetBytes(Convert.ToDouble(v)));
				break;
			case 'd':
			{
				decimal d = Convert.ToDecimal(v, CultureInfo.InvariantCulture);
				var big = BigInteger.Parse(Math.Abs(d).ToString("F" + c.Scale, CultureInfo.InvariantCulture).Replace(".", ""));
				int len = DecLen(c.Prec); U8(len); U8(d < 0 ? 0 : 1);
				var mag = new byte[len - 1]; var bb = big.ToByteArray(isUnsigned: true);
				Array.Copy(bb, mag, Math.Min(bb.Length, mag.Length)); Raw(mag);
				break;
			}
			case 't':
			{
				var dt = (DateTime)v; var day = new DateTime(1900, 1, 1);
				int days = (dt.Date - day).Days; long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
				if (ticks >= 25920000) { days++; ticks = 0; }
				U8(8); I32(days); I32((int)ticks);
				break;
			}
			case 'D': { int days = (((DateTime)v).Date - DateTime.MinValue).Days; U8(3); U8(days); U8(days >> 8); U8(days >> 16); break; }
			case 'g': U8(16); Raw(((Guid)v).ToByteArray()); break;
			case 'x': Plp((byte[])v); break;
			default:
			{
				var bytes = Encoding.Unicode.GetBytes(v is bool bo ? (bo ? "1" : "0") : Convert.ToString(v, CultureInfo.InvariantCulture));
				if (c.Size >= 0) { U16(bytes.Length); Raw(bytes); } else Plp(bytes);
				break;
			}
		}
	}

	void Plp(byte[] b)
	{
		I64(b.Length);
		if (b.Length > 0) { I32(b.Length); Raw(b); }
		I32(0);
	}

	/// <summary>PRELOGIN answer: version, encryption not supported, no instance, no MARS.</summary>
	public void PreLogin(int[] ver)
	{
		var data = new byte[] { (byte)ver[0], (byte)ver[1], (byte)(ver[2] >> 8), (byte)ver[2], 0, 0, 2, 0, 0 };
		// options VERSION(6 bytes), ENCRYPTION(1), INSTOPT(1), MARS(1); their data follows the option list
		int[] lens = { 6, 1, 1, 1 }; byte[] ids = { 0, 1, 2, 4 }; int off = 4 * 5 + 1;
		for (int k = 0; k < 4; k++) { U8(ids[k]); U8(off >> 8); U8(off); U8(0); U8(lens[k]); off += lens[k]; }
		U8(0xFF); Raw(data);
	}
}
