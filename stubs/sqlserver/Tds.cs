// A stand-in for SQL Server for this project's tests and runs: the TDS 7.4 wire protocol (packets, requests, reply tokens)
// as System.Data.SqlClient (Mono's, the corefx client) uses it. No TLS: PRELOGIN answers "encryption not supported".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlStandIn
{
	// One typed value: a parameter, a variable or a column.
	public class Val
	{
		public string Type; // int bigint float numeric bool timestamp uuid str (text)
		public object V;
		public Val(string t, object v) { Type = t; V = v; }
	}

	public class TdsConn
	{
		Stream s;
		public int PacketSize = 4096;
		byte outId = 1;
		public TdsConn(Stream st) { s = st; }

		void ReadFull(byte[] b, int n)
		{
			int o = 0;
			while (o < n) { int r = s.Read(b, o, n - o); if (r <= 0) throw new EndOfStreamException(); o += r; }
		}

		// Reads one message: returns its packet type, the status of its first packet and the payload.
		public byte[] Read(out int type, out int status)
		{
			var ms = new MemoryStream();
			var h = new byte[8];
			type = -1; status = 0;
			while (true)
			{
				ReadFull(h, 8);
				if (type < 0) { type = h[0]; status = h[1]; }
				int len = (h[2] << 8) | h[3];
				var b = new byte[len - 8];
				ReadFull(b, len - 8);
				ms.Write(b, 0, b.Length);
				if ((h[1] & 1) != 0) break;
			}
			return ms.ToArray();
		}

		public void Send(int type, byte[] data)
		{
			int max = PacketSize - 8, o = 0;
			do
			{
				int n = Math.Min(max, data.Length - o);
				var p = new byte[n + 8];
				p[0] = (byte)type; p[1] = (byte)(o + n >= data.Length ? 1 : 0);
				// Bytes 4 and 5 of the header stay zero, where SQL Server puts the session's SPID.
				p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = outId++;
				Array.Copy(data, o, p, 8, n);
				s.Write(p, 0, p.Length);
				o += n;
			} while (o < data.Length);
			s.Flush();
		}
	}

	// Builds a reply (tabular result) message.
	public class TdsOut
	{
		public MemoryStream M = new MemoryStream();
		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
		public void B(int v) { M.WriteByte((byte)v); }
		public void U16(int v) { B(v); B(v >> 8); }
		public void I32(int v) { U16(v); U16(v >> 16); }
		public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
		public void Bytes(byte[] b) { M.Write(b, 0, b.Length); }
		public void BVar(string t) { t = t ?? ""; B(t.Length); Bytes(Encoding.Unicode.GetBytes(t)); }
		public void USVar(string t) { t = t ?? ""; U16(t.Length); Bytes(Encoding.Unicode.GetBytes(t)); }

		// A token with a 2-byte length before its body.
		public void Token(int tok, Action<TdsOut> body)
		{
			var t = new TdsOut(); body(t);
			B(tok); U16((int)t.M.Length); Bytes(t.M.ToArray());
		}

		public void EnvChange(int type, string nv, string ov)
		{
			Token(0xE3, t => { t.B(type); t.BVar(nv); t.BVar(ov); });
		}

		public void EnvChangeBytes(int type, byte[] nv, byte[] ov)
		{
			Token(0xE3, t => { t.B(type); t.B(nv.Length); t.Bytes(nv); t.B(ov.Length); t.Bytes(ov); });
		}

		public void Done(int tok, int status, long count, int cmd = 0xC1)
		{
			B(tok); U16(status); U16(cmd); I64(count);
		}

		public void Error(int number, string msg, int cls = 16)
		{
			// The state and line number are always 1 and the server name is fixed, whereas SQL
			// Server reports the line of the failing statement.
			Token(0xAA, t => { t.I32(number); t.B(1); t.B(cls); t.USVar(msg); t.BVar("sqlserver"); t.BVar(""); t.I32(1); });
		}

		public void ReturnStatus(int v) { B(0x79); I32(v); }

		// Column types of result sets.
		public void ColMeta(IList<Col> cols)
		{
			B(0x81); U16(cols.Count);
			foreach (var c in cols)
			{
				I32(0); U16(0x0009); // nullable, updateable unknown
				B(c.Tds);
				switch (c.Tds)
				{
					case 0xE7: U16(0xFFFF); Bytes(Collation); break;
					case 0x6A: B(17); B(c.Prec); B(c.Scale); break;
					case 0x24: B(16); break;
					default: B(c.Len); break;
				}
				BVar(c.Name);
			}
		}

		static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

		public void Value(Col c, object v)
		{
			if (v == null || v is DBNull)
			{
				if (c.Tds == 0xE7) I64(-1); else B(0);
				return;
			}
			switch (c.Tds)
			{
				case 0x26:
					B(c.Len);
					long l = Convert.ToInt64(v);
					if (c.Len == 1) B((int)l); else if (c.Len == 2) U16((int)l); else if (c.Len == 4) I32((int)l); else I64(l);
					break;
				case 0x68: B(1); B(Convert.ToBoolean(v) ? 1 : 0); break;
				case 0x6D:
					if (c.Len == 4) { B(4); Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); }
					else { B(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); }
					break;
				case 0x6A:
					{
						decimal d = Math.Round(Convert.ToDecimal(v), c.Scale);
						B(17); B(d < 0 ? 0 : 1);
						var bi = (System.Numerics.BigInteger)(Math.Abs(d) * Pow10(c.Scale));
						var mag = bi.ToByteArray();
						var buf = new byte[16];
						Array.Copy(mag, buf, Math.Min(16, mag.Length));
						Bytes(buf);
						break;
					}
				case 0x6F:
					{
						DateTime dt = (DateTime)v;
						// Earlier dates are sent as the first day of 1900, while SQL Server's
						// datetime also encodes dates back to the year 1753 as negative day
						// counts.
						if (dt < Base1900) dt = Base1900;
						int days = (int)(dt.Date - Base1900).TotalDays;
						long ticks = (long)Math.Round((dt - dt.Date).Ticks * 300.0 / TimeSpan.TicksPerSecond);
						if (ticks >= 300L * 86400) { days++; ticks = 0; }
						B(8); I32(days); I32((int)ticks);
						break;
					}
				case 0x24: B(16); Bytes(((Guid)v).ToByteArray()); break;
				default:
					{
						var b = Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
						I64(b.Length);
						if (b.Length > 0) { I32(b.Length); Bytes(b); }
						I32(0);
						break;
					}
			}
		}

		static decimal Pow10(int n) { decimal r = 1; while (n-- > 0) r *= 10; return r; }
	}

	public class Col
	{
		public string Name; public int Tds; public int Len; public int Prec; public int Scale;
	}

	// Reads requests (LOGIN7, batches, RPC parameters).
	public class TdsIn
	{
		public byte[] D; public int P;
		public TdsIn(byte[] d) { D = d; }
		public int B() { return D[P++]; }
		public int U16() { int v = D[P] | (D[P + 1] << 8); P += 2; return v; }
		public int I32() { int v = BitConverter.ToInt32(D, P); P += 4; return v; }
		public long I64() { long v = BitConverter.ToInt64(D, P); P += 8; return v; }
		public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(D, P, b, 0, n); P += n; return b; }
		public string Uni(int chars) { var t = Encoding.Unicode.GetString(D, P, chars * 2); P += chars * 2; return t; }
		public void SkipAllHeaders()
		{
			if (D.Length - P >= 4) { int tot = BitConverter.ToInt32(D, P); if (tot >= 4 && tot <= D.Length - P) P += tot; }
		}

		static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

		// A parameter's TYPE_INFO and value: returns the typed value.
		public Val TypedValue()
		{
			int t = B();
			int len = 0, scale = 0;
			bool plp = false, isText = false;
			string kind;
			switch (t)
			{
				case 0x1F: return new Val("str", null);
				case 0x30: len = 1; kind = "int"; goto fixd;
				case 0x32: len = 1; kind = "bool"; goto fixd;
				case 0x34: len = 2; kind = "int"; goto fixd;
				case 0x38: len = 4; kind = "int"; goto fixd;
				case 0x7F: len = 8; kind = "bigint"; goto fixd;
				case 0x3B: len = 4; kind = "float"; goto fixd;
				case 0x3E: len = 8; kind = "float"; goto fixd;
				case 0x3D: len = 8; kind = "timestamp"; goto fixd;
				case 0x3A: len = 4; kind = "timestamp"; goto fixd;
				case 0x3C: len = 8; kind = "numeric"; goto fixd;
				case 0x7A: len = 4; kind = "numeric"; goto fixd;
				fixd:
					return new Val(kind, Fixed(t, len));
				case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
					{
						B();
						int n = B();
						kind = t == 0x26 ? (n == 8 ? "bigint" : "int") : t == 0x68 ? "bool" : t == 0x6D ? "float" : t == 0x6F ? "timestamp" : t == 0x6E ? "numeric" : "uuid";
						if (n == 0) return new Val(kind, null);
						int ft = t == 0x26 ? (n == 1 ? 0x30 : n == 2 ? 0x34 : n == 4 ? 0x38 : 0x7F) : t == 0x68 ? 0x32 : t == 0x6D ? (n == 4 ? 0x3B : 0x3E) : t == 0x6F ? (n == 4 ? 0x3A : 0x3D) : t == 0x6E ? (n == 4 ? 0x7A : 0x3C) : 0x24;
						return new Val(kind, Fixed(ft, n));
					}
				case 0x6A: case 0x6C:
					{
						B(); B(); scale = B();
						int n = B();
						if (n == 0) return new Val("numeric", null);
						int sign = B();
						var mag = Bytes(n - 1);
						var ext = new byte[mag.Length + 1]; Array.Copy(mag, ext, mag.Length);
						var bi = new System.Numerics.BigInteger(ext);
						decimal d = (decimal)bi;
						for (int i = 0; i < scale; i++) d /= 10;
						return new Val("numeric", sign == 0 ? -d : d);
					}
				case 0x28:
					{
						int n = B(); if (n == 0) return new Val("timestamp", null);
						int days = D[P] | (D[P + 1] << 8) | (D[P + 2] << 16); P += 3;
						return new Val("timestamp", new DateTime(1, 1, 1).AddDays(days));
					}
				case 0x2A: case 0x2B: case 0x29:
					{
						scale = B();
						int n = B(); if (n == 0) return new Val("timestamp", null);
						int tl = t == 0x29 ? n : n - 3 - (t == 0x2B ? 2 : 0);
						long tv = 0; for (int i = 0; i < tl; i++) tv |= (long)D[P + i] << (8 * i);
						P += tl;
						for (int i = scale; i < 7; i++) tv *= 10;
						if (t == 0x29) return new Val("timestamp", new DateTime(1900, 1, 1).AddTicks(tv));
						int days = D[P] | (D[P + 1] << 8) | (D[P + 2] << 16); P += 3;
						// The datetimeoffset's offset minutes are skipped, so the value keeps the
						// UTC date and time it was sent as.
						if (t == 0x2B) P += 2;
						return new Val("timestamp", new DateTime(1, 1, 1).AddDays(days).AddTicks(tv));
					}
				case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
					{
						int max = U16();
						if (t != 0xA5 && t != 0xAD) P += 5;
						plp = max == 0xFFFF;
						break;
					}
				case 0x23: case 0x63: case 0x22:
					I32(); if (t != 0x22) P += 5; isText = true; break;
				case 0xF1: B(); plp = true; break;
				default: throw new Exception("unsupported parameter type 0x" + t.ToString("X2"));
			}
			byte[] data;
			if (plp)
			{
				long total = I64();
				if (total == -1) return new Val("str", null);
				var ms = new MemoryStream();
				while (true) { int n = I32(); if (n == 0) break; ms.Write(D, P, n); P += n; }
				data = ms.ToArray();
			}
			else if (isText)
			{
				int n = I32();
				if (n == -1) return new Val("str", null);
				data = Bytes(n);
			}
			else
			{
				int n = U16();
				if (n == 0xFFFF) return new Val("str", null);
				data = Bytes(n);
			}
			if (t == 0xA5 || t == 0xAD || t == 0x22) return new Val("binary", data);
			bool uni = t == 0xE7 || t == 0xEF || t == 0x63 || t == 0xF1;
			// Collation bytes were skipped above, so varchar and text values are always decoded as
			// Latin-1, whereas SQL Server uses the code page of the value's collation.
			return new Val("str", uni ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data));
		}

		object Fixed(int t, int n)
		{
			switch (t)
			{
				case 0x30: return B();
				case 0x32: return B() != 0;
				case 0x34: return (int)(short)U16();
				case 0x38: return I32();
				case 0x7F: return I64();
				case 0x3B: { var f = BitConverter.ToSingle(D, P); P += 4; return (double)f; }
				case 0x3E: { var f = BitConverter.ToDouble(D, P); P += 8; return f; }
				case 0x3D: { int days = I32(); uint ticks = (uint)I32(); return Base1900.AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0))); }
				case 0x3A: { int days = U16(); int mins = U16(); return Base1900.AddDays(days).AddMinutes(mins); }
				case 0x3C: { long hi = I32(); long lo = (uint)I32(); return (decimal)((hi << 32) | lo) / 10000m; }
				case 0x7A: return (decimal)I32() / 10000m;
				case 0x24: return new Guid(Bytes(16));
			}
			throw new Exception("bad type");
		}
	}
}
