// A stand-in for SQL Server for this project's tests and runs: one client connection (login, requests, transactions),
// running its T-SQL on a PostgreSQL connection of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlStandIn
{
	public class SqlError : Exception
	{
		public int Number;
		public SqlError(string m, int n = 50000) : base(m) { Number = n; }
	}

	public partial class Session
	{
		TdsConn c;
		public NpgsqlConnection Pg;
		public string Db;
		public bool InTx;
		long txId;
		TdsOut o;
		static long txSeq;

		public Session(Stream s) { c = new TdsConn(s); }

		// Opens the session on a database (also used by --load, without a client).
		public void Open(string db)
		{
			Db = db.ToLowerInvariant();
			var b = new NpgsqlConnectionStringBuilder(Program.PgConn) { Database = Db == "master" || Db == "tempdb" ? "postgres" : Db, Options = "-c enable_hashagg=off" };
			Pg = new NpgsqlConnection(b.ConnectionString);
			Pg.Open();
			o = new TdsOut();
		}

		public void Run()
		{
			try
			{
				while (true)
				{
					int type, status;
					byte[] msg = c.Read(out type, out status);
					o = new TdsOut();
					// A reset-connection status only rolls back an open transaction here, and
					// NoCount is left as it was; SQL Server also resets session state such as SET
					// options and temporary tables.
					if ((status & 0x18) != 0 && Pg != null) Reset();
					switch (type)
					{
						case 18: PreLogin(msg); continue;
						case 16: if (!Login(msg)) return; break;
						case 1: Request(() => Batch(msg)); break;
						case 3: Request(() => Rpc(msg)); break;
						case 14: Tm(msg); break;
						case 6: o.Done(0xFD, 0x20, 0); break;
						default: o.Error(4002, "unsupported request " + type, 20); o.Done(0xFD, 2, 0); break;
					}
					c.Send(4, o.M.ToArray());
				}
			}
			catch (EndOfStreamException) { }
			catch (IOException) { }
			catch (SocketException) { }
			finally
			{
				try { if (InTx) Pg.Execute("ROLLBACK"); } catch { }
				try { Pg?.Dispose(); } catch { }
			}
		}

		void Reset()
		{
			if (InTx) { Pg.Execute("ROLLBACK"); InTx = false; }
		}

		void PreLogin(byte[] m)
		{
			var r = new TdsOut();
			byte[][] vals = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
			int off = vals.Length * 5 + 1;
			for (int i = 0; i < vals.Length; i++)
			{
				r.B(i); r.B(off >> 8); r.B(off); r.B(0); r.B(vals[i].Length);
				off += vals[i].Length;
			}
			r.B(0xFF);
			foreach (var v in vals) r.Bytes(v);
			c.Send(4, r.M.ToArray());
		}

		bool Login(byte[] m)
		{
			var r = new TdsIn(m);
			// Only the packet size and database are read from the login record; the user name and
			// password are never checked, whereas SQL Server rejects a login it cannot
			// authenticate.
			int packet = BitConverter.ToInt32(m, 8);
			int dbOff = BitConverter.ToUInt16(m, 68), dbLen = BitConverter.ToUInt16(m, 70);
			string db = Encoding.Unicode.GetString(m, dbOff, dbLen * 2);
			if (db == "") db = "master";
			try { Open(db); }
			catch (Exception e)
			{
				o.Error(4060, "Cannot open database \"" + db + "\" requested by the login. " + e.Message, 14);
				o.Done(0xFD, 2, 0);
				c.Send(4, o.M.ToArray());
				return false;
			}
			if (packet >= 512 && packet <= 32767) c.PacketSize = packet;
			o.EnvChange(1, db, "master");
			o.Token(0xE3, t => { t.B(7); t.B(5); t.Bytes(TdsOut.Collation); t.B(0); });
			o.EnvChange(2, "us_english", "");
			o.Token(0xAD, t => { t.B(1); t.Bytes(new byte[] { 0x74, 0, 0, 4 }); t.BVar("Microsoft SQL Server"); t.Bytes(new byte[] { 15, 0, 7, 0xD0 }); });
			o.EnvChange(4, c.PacketSize.ToString(), "4096");
			o.Done(0xFD, 0, 0);
			return true;
		}

		byte[] TxBytes() { return BitConverter.GetBytes(txId); }

		void Tm(byte[] m)
		{
			var r = new TdsIn(m);
			r.SkipAllHeaders();
			int req = r.U16();
			try
			{
				switch (req)
				{
					case 5:
						if (InTx) throw new SqlError("transaction already active");
						// The isolation level and name carried in a begin request are ignored, so
						// the PostgreSQL transaction runs at the connection's default level.
						Pg.Execute("BEGIN");
						InTx = true; txId = System.Threading.Interlocked.Increment(ref txSeq);
						o.EnvChangeBytes(8, TxBytes(), new byte[0]);
						break;
					case 7: case 8:
						if (InTx) Pg.Execute(req == 7 ? "COMMIT" : "ROLLBACK");
						InTx = false;
						o.EnvChangeBytes(req == 7 ? 9 : 10, new byte[0], TxBytes());
						break;
					// A save-transaction request is acknowledged without creating any savepoint,
					// unlike SQL Server, which records one that a later rollback can return to.
					case 9: break;
					default: throw new SqlError("unsupported transaction request " + req);
				}
				o.Done(0xFD, 0, 0);
			}
			catch (Exception e)
			{
				o.Error(3902, e.Message);
				o.Done(0xFD, 2, 0);
			}
		}

		// Runs one client request; an error ends it with an ERROR token and undoes its work inside a transaction.
		void Request(Action a)
		{
			bool sp = InTx;
			try
			{
				if (sp) Pg.Execute("SAVEPOINT req");
				a();
				if (sp) Pg.Execute("RELEASE SAVEPOINT req");
				o.Done(DoneTok, 0, 0);
			}
			catch (Exception e)
			{
				if (sp) { try { Pg.Execute("ROLLBACK TO SAVEPOINT req"); Pg.Execute("RELEASE SAVEPOINT req"); } catch { } }
				else if (Pg.FullState == System.Data.ConnectionState.Open && !InTx)
				{
					try { Pg.Execute("ROLLBACK"); } catch { }
				}
				// Only the PostgreSQL states listed below get SQL Server error numbers; any other
				// failure reports 50000, where SQL Server would give its own number and message.
				int num = e is SqlError se ? se.Number : 50000;
				string msg = e.Message;
				if (e is PostgresException pe)
				{
					msg = pe.MessageText;
					switch (pe.SqlState)
					{
						// Every unique violation is worded as a PRIMARY KEY violation in schema
						// dbo, whereas SQL Server names UNIQUE KEY constraints as such and uses
						// 2601 for unique indexes.
						case "23505": num = 2627; msg = "Violation of PRIMARY KEY constraint '" + pe.ConstraintName + "'. Cannot insert duplicate key in object 'dbo." + pe.TableName + "'."; break;
						case "23502": num = 515; msg = "Cannot insert the value NULL into column '" + pe.ColumnName + "', table '" + pe.TableName + "'; column does not allow nulls."; break;
						case "42P01": num = 208; break;
						case "42703": num = 207; break;
						case "22P02": case "22007": case "22008": num = 245; msg = "Conversion failed: " + msg; break;
						case "22012": num = 8134; msg = "Divide by zero error encountered."; break;
					}
				}
				if (Program.Trace) Console.Error.WriteLine("  error: " + msg);
				if (!(e is SqlError || e is PostgresException)) Console.Error.WriteLine(e);
				o.Error(num, msg);
				o.Done(DoneTok, 2, 0);
			}
		}

		int DoneTok = 0xFD;

		void Batch(byte[] m)
		{
			var r = new TdsIn(m);
			r.SkipAllHeaders();
			string sql = Encoding.Unicode.GetString(m, r.P, m.Length - r.P);
			DoneTok = 0xFD;
			if (Program.Trace) Console.Error.WriteLine("batch: " + sql);
			RunText(sql, new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase));
		}

		void Rpc(byte[] m)
		{
			var r = new TdsIn(m);
			r.SkipAllHeaders();
			int nl = r.U16();
			string name;
			if (nl == 0xFFFF) { int id = r.U16(); name = id == 10 ? "sp_executesql" : "#" + id; }
			else name = r.Uni(nl);
			r.U16();
			var ps = new List<KeyValuePair<string, Val>>();
			while (r.P < r.D.Length)
			{
				int b = r.D[r.P];
				if (b == 0x80 || b == 0xFF) throw new SqlError("batched RPC not supported");
				int n = r.B();
				string pn = r.Uni(n);
				r.B();
				ps.Add(new KeyValuePair<string, Val>(pn, r.TypedValue()));
			}
			if (Program.Trace) Console.Error.WriteLine("rpc: " + name + " " + string.Join(", ", ps.ConvertAll(p => p.Key + "=" + p.Value.V)));
			string bare = name.ToLowerInvariant();
			int dot = bare.LastIndexOf('.'); if (dot >= 0) bare = bare.Substring(dot + 1);
			bare = bare.Trim('[', ']');
			if (bare == "sp_executesql")
			{
				DoneTok = 0xFE;
				var vars = new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase);
				for (int i = 2; i < ps.Count; i++) vars[ps[i].Key.TrimStart('@')] = ps[i].Value;
				RunText((string)ps[0].Value.V, vars);
				o.ReturnStatus(0);
				return;
			}
			DoneTok = 0xFE;
			var named = new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase);
			var pos = new List<Val>();
			foreach (var p in ps)
				if (p.Key == "") pos.Add(p.Value); else named[p.Key.TrimStart('@')] = p.Value;
			int ret = CallProc(bare, pos, named, 0);
			o.ReturnStatus(ret);
		}

		// Sends a result set or a row count for one statement.
		public void Results(NpgsqlDataReader rd, bool send, Action<NpgsqlDataReader> consume = null)
		{
			int tok = DoneTok == 0xFE ? 0xFF : 0xFD;
			int fc = rd.FieldCount;
			if (fc == 0 || !send)
			{
				long n = 0;
				if (consume != null) while (rd.Read()) { consume(rd); n++; }
				else while (rd.Read()) n++;
				rd.Close();
				long ra = rd.RecordsAffected;
				LastCount = fc > 0 && consume != null ? n : Math.Max(ra, 0);
				if (!NoCount) o.Done(tok, 0x11, LastCount, fc > 0 ? 0xC1 : 0xC3);
				return;
			}
			var cols = new List<Col>();
			for (int i = 0; i < rd.FieldCount; i++)
			{
				string dt = rd.GetDataTypeName(i);
				string nm = rd.GetName(i);
				var col = new Col { Name = nm == "?column?" ? "" : nm, Tds = 0xE7 };
				switch (dt)
				{
					case "integer": col.Tds = 0x26; col.Len = 4; break;
					case "bigint": col.Tds = 0x26; col.Len = 8; break;
					case "smallint": col.Tds = 0x26; col.Len = 2; break;
					case "double precision": col.Tds = 0x6D; col.Len = 8; break;
					case "real": col.Tds = 0x6D; col.Len = 4; break;
					case "boolean": col.Tds = 0x68; col.Len = 1; break;
					case "uuid": col.Tds = 0x24; col.Len = 16; break;
					default:
						if (dt.StartsWith("timestamp") || dt == "date") { col.Tds = 0x6F; col.Len = 8; }
						else if (dt.StartsWith("numeric"))
						{
							int s1 = dt.IndexOf('('), cm = dt.IndexOf(',');
							if (s1 > 0 && cm > 0) { col.Tds = 0x6A; col.Prec = int.Parse(dt.Substring(s1 + 1, cm - s1 - 1)); col.Scale = int.Parse(dt.Substring(cm + 1, dt.Length - cm - 2)); }
							else if (dt == "numeric") { col.Tds = 0x6D; col.Len = 8; }
						}
						break;
				}
				cols.Add(col);
			}
			o.ColMeta(cols);
			long rows = 0;
			var vals = new object[cols.Count];
			while (rd.Read())
			{
				o.B(0xD1);
				for (int i = 0; i < cols.Count; i++)
				{
					object v;
					if (rd.IsDBNull(i)) v = null;
					else if (cols[i].Tds == 0xE7) v = rd.GetFieldType(i) == typeof(string) ? rd.GetString(i) : Convert.ToString(rd.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
					else if (cols[i].Tds == 0x6D && rd.GetDataTypeName(i) == "numeric") v = (double)rd.GetDecimal(i);
					else v = rd.GetValue(i);
					o.Value(cols[i], v);
				}
				rows++;
			}
			rd.Close();
			LastCount = rows;
			o.Done(tok, 0x11, rows);
		}

		public long LastCount;
		public bool NoCount;
	}

	public static class PgExt
	{
		public static int Execute(this NpgsqlConnection c, string sql)
		{
			using (var cmd = new NpgsqlCommand(sql, c)) return cmd.ExecuteNonQuery();
		}
		public static object Scalar(this NpgsqlConnection c, string sql)
		{
			using (var cmd = new NpgsqlCommand(sql, c)) return cmd.ExecuteScalar();
		}
	}
}
