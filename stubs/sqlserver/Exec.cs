// A stand-in for SQL Server for this project's tests and runs: runs T-SQL batches and stored procedures statement by
// statement (variables, IF/WHILE, EXEC, cursors, temp tables), each DML/query statement translated to PostgreSQL.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlStandIn
{
	public class Ctx
	{
		public Dictionary<string, Val> V;
		public Dictionary<string, Cursor> Cur = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
		public List<string> Temps = new List<string>();
		public int Ret, Depth;
	}

	public class Cursor { public string Sql; public List<object[]> Rows; public int Pos; }

	enum Flow { Next, Break, Continue, Return }

	public partial class Session
	{
		public int FetchStatus = -1;
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		// ---------- catalog ----------

		static ConcurrentDictionary<string, Dictionary<string, List<ColInfo>>> catalog = new ConcurrentDictionary<string, Dictionary<string, List<ColInfo>>>();
		Dictionary<string, List<ColInfo>> temps = new Dictionary<string, List<ColInfo>>();

		Dictionary<string, List<ColInfo>> LoadCols(string where)
		{
			var d = new Dictionary<string, List<ColInfo>>();
			string sql = "select c.relname, a.attname, coalesce(col_description(c.oid, a.attnum), a.attname), t.typname, a.attidentity from pg_class c " +
				"join pg_namespace n on n.oid = c.relnamespace join pg_attribute a on a.attrelid = c.oid join pg_type t on t.oid = a.atttypid " +
				"where c.relkind in ('r','v','p') and a.attnum > 0 and not a.attisdropped and " + where + " order by c.relname, a.attnum";
			using (var cmd = new NpgsqlCommand(sql, Pg))
			using (var r = cmd.ExecuteReader())
				while (r.Read())
				{
					string tn = r.GetString(0);
					List<ColInfo> l;
					if (!d.TryGetValue(tn, out l)) d[tn] = l = new List<ColInfo>();
					string ty = r.GetString(3);
					string t = ty == "int4" || ty == "int2" ? "int" : ty == "int8" ? "bigint" : ty == "float8" || ty == "float4" ? "float" : ty == "numeric" ? "numeric"
						: ty == "bool" ? "bool" : ty.StartsWith("timestamp") || ty == "date" ? "ts" : ty == "uuid" ? "uuid"
						: ty == "citext" || ty == "text" || ty == "varchar" || ty == "bpchar" || ty == "name" ? "text" : "any";
					l.Add(new ColInfo { Name = r.GetString(1), Declared = r.GetString(2), T = t, Ci = ty == "citext", Ident = r.GetChar(4) != '\0' && r.GetChar(4) != ' ' });
				}
			return d;
		}

		public List<ColInfo> Cols(string table)
		{
			string t = table.ToLowerInvariant();
			List<ColInfo> l;
			if (t.StartsWith("#") || t.StartsWith("@"))
			{
				if (!temps.TryGetValue(t, out l)) { var d = LoadCols("n.oid = pg_my_temp_schema() and c.relname = " + Tr.Q(t)); d.TryGetValue(t, out l); if (l != null) temps[t] = l; }
				return l;
			}
			var cat = catalog.GetOrAdd(Db, k => LoadCols("n.nspname = 'public'"));
			cat.TryGetValue(t, out l);
			return l;
		}

		void Ddl(string table)
		{
			if (table.StartsWith("#") || table.StartsWith("@")) temps.Remove(table.ToLowerInvariant());
			else catalog.TryRemove(Db, out _);
		}

		// ---------- procedures ----------

		static ConcurrentDictionary<string, ProcedureStatementBody> procs = new ConcurrentDictionary<string, ProcedureStatementBody>();

		ProcedureStatementBody GetProc(string name)
		{
			string key = Db + "." + name.ToLowerInvariant();
			ProcedureStatementBody p;
			if (procs.TryGetValue(key, out p)) return p;
			object src;
			using (var cmd = new NpgsqlCommand("select src from _procs where name = @n", Pg))
			{
				cmd.Parameters.AddWithValue("n", name.ToLowerInvariant());
				src = cmd.ExecuteScalar();
			}
			if (src == null) return null;
			var script = Parse((string)src);
			p = script.Batches[0].Statements[0] as ProcedureStatementBody;
			procs[key] = p;
			return p;
		}

		void SaveProc(ProcedureStatementBody p, bool create, bool replace)
		{
			string name = p.ProcedureReference.Name.BaseIdentifier.Value.ToLowerInvariant();
			bool exists = GetProc(name) != null;
			if (create && exists && !replace) throw new SqlError("There is already an object named '" + name + "' in the database.", 2714);
			if (!create && !exists) throw new SqlError("Cannot find the object '" + name + "'.", 208);
			string src = string.Join("", Enumerable.Range(p.FirstTokenIndex, p.LastTokenIndex - p.FirstTokenIndex + 1).Select(i => p.ScriptTokenStream[i].Text));
			using (var cmd = new NpgsqlCommand("insert into _procs(name, src) values (@n, @s) on conflict (name) do update set src = excluded.src", Pg))
			{
				cmd.Parameters.AddWithValue("n", name);
				cmd.Parameters.AddWithValue("s", src);
				cmd.ExecuteNonQuery();
			}
			procs[Db + "." + name] = p;
		}

		public int CallProc(string name, List<Val> pos, Dictionary<string, Val> named, int depth, Dictionary<string, Val> outs = null)
		{
			if (depth > 32) throw new SqlError("Maximum stored procedure nesting level exceeded (limit 32).", 217);
			var p = GetProc(name) ?? throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
			var x = new Ctx { V = new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase), Depth = depth + 1 };
			for (int i = 0; i < p.Parameters.Count; i++)
			{
				var par = p.Parameters[i];
				string pn = par.VariableName.Value.TrimStart('@');
				string t = Tr.TypeOf(par.DataType);
				Val v;
				if (!named.TryGetValue(pn, out v)) v = i < pos.Count ? pos[i] : null;
				if (v == null || (v.Type == "default"))
				{
					if (par.Value == null) throw new SqlError("Procedure or function '" + name + "' expects parameter '@" + pn + "', which was not supplied.", 201);
					v = Eval(par.Value, x);
				}
				x.V[pn] = new Val(t, Conv(v.V, t));
			}
			bool nc = NoCount;
			try
			{
				foreach (var st in p.StatementList.Statements)
					if (Exec(st, x) == Flow.Return) break;
			}
			finally
			{
				NoCount = nc;
				foreach (var tt in x.Temps) { try { if (!Pg.FullState.HasFlag(System.Data.ConnectionState.Broken)) Pg.Execute("DROP TABLE IF EXISTS " + Tr.Id(tt)); } catch { } temps.Remove(tt.ToLowerInvariant()); }
			}
			if (outs != null) for (int i = 0; i < p.Parameters.Count; i++) outs["#" + i] = outs[p.Parameters[i].VariableName.Value.TrimStart('@')] = x.V[p.Parameters[i].VariableName.Value.TrimStart('@')];
			return x.Ret;
		}

		// ---------- values ----------

		public static object Conv(object v, string t)
		{
			if (v == null || v is DBNull) return null;
			try
			{
				switch (t)
				{
					case "int": case "bigint":
						{
							long l;
							if (v is string s) { s = s.Trim(); if (s == "") l = 0; else if (!long.TryParse(s, NumberStyles.Integer, Inv, out l)) throw new SqlError("Conversion failed when converting the varchar value '" + s + "' to data type int.", 245); }
							else if (v is bool b) l = b ? 1 : 0;
							else if (v is double || v is float || v is decimal) l = (long)Math.Truncate(Convert.ToDecimal(v));
							else l = Convert.ToInt64(v);
							return t == "int" ? (object)(int)l : l;
						}
					case "float":
						if (v is string fs) return fs.Trim() == "" ? 0.0 : double.Parse(fs.Trim(), Inv);
						if (v is bool fb) return fb ? 1.0 : 0.0;
						return Convert.ToDouble(v);
					case "numeric":
						// An empty or blank string becomes 0 here, whereas SQL Server fails to
						// convert an empty string to decimal or numeric.
						if (v is string ns) return ns.Trim() == "" ? 0m : decimal.Parse(ns.Trim(), NumberStyles.Float, Inv);
						if (v is bool nb) return nb ? 1m : 0m;
						return Convert.ToDecimal(v);
					case "bool":
						if (v is string bs) { bs = bs.Trim().ToLowerInvariant(); if (bs == "true" || bs == "1") return true; if (bs == "false" || bs == "0" || bs == "") return false; throw new SqlError("Conversion failed when converting the varchar value '" + bs + "' to data type bit.", 245); }
						if (v is bool) return v;
						return Convert.ToDecimal(v) != 0;
					case "timestamp":
						if (v is string ds) return ds.Trim() == "" ? new DateTime(1900, 1, 1) : DateTime.Parse(ds.Trim(), Inv);
						if (v is DateTime) return v;
						if (v is DateTimeOffset dto) return dto.DateTime;
						return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v));
					case "uuid":
						if (v is Guid) return v;
						return Guid.Parse(Convert.ToString(v).Trim());
					case "str":
						if (v is string) return v;
						if (v is Guid g) return g.ToString().ToUpperInvariant();
						if (v is bool bb) return bb ? "1" : "0";
						// A DateTime becomes ISO-like text with milliseconds here; SQL Server's
						// default conversion of a datetime value to varchar gives the mon dd yyyy
						// hh:miAM style instead.
						if (v is DateTime dt) return dt.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
						// A double keeps all of its round-trip digits here, whereas SQL Server's
						// default float-to-varchar conversion keeps at most six significant
						// digits.
						if (v is double dd) return dd.ToString("R", Inv);
						return Convert.ToString(v, Inv);
				}
			}
			catch (FormatException) { throw new SqlError("Conversion failed when converting the value '" + v + "' to data type " + t + ".", 245); }
			return v;
		}

		static string ValType(E e)
		{
			switch (e.T) { case "ts": return "timestamp"; case "text": case "str": case "null": case "any": return "str"; default: return e.T; }
		}

		static object Norm(object o)
		{
			if (o is DBNull) return null;
			if (o is short s) return (int)s;
			if (o is float f) return (double)f;
			if (o is DateTimeOffset d) return d.DateTime;
			return o;
		}

		Val Eval(ScalarExpression e, Ctx x)
		{
			var t = new Tr(this, x.V);
			var r = t.X(e, new Scope(null));
			if (r.Const && (r.V != null || r.S == "NULL")) return new Val(ValType(r), r.V);
			object o = Pg.Scalar("SELECT " + r.S);
			return new Val(ValType(r), Norm(o));
		}

		bool Cond(BooleanExpression b, Ctx x)
		{
			var t = new Tr(this, x.V);
			string c = t.P(b, new Scope(null));
			return Convert.ToInt32(Pg.Scalar("SELECT CASE WHEN " + c + " THEN 1 ELSE 0 END")) == 1;
		}

		void Assign(Ctx x, string name, object v, AssignmentKind k = AssignmentKind.Equals)
		{
			Val cur;
			if (!x.V.TryGetValue(name, out cur)) throw new SqlError("Must declare the scalar variable \"@" + name + "\".", 137);
			v = Norm(v);
			if (k != AssignmentKind.Equals && cur.V != null && v != null)
			{
				if (cur.Type == "str") v = (string)cur.V + Conv(v, "str");
				else
				{
					decimal a = Convert.ToDecimal(cur.V), b = Convert.ToDecimal(Conv(v, "numeric"));
					v = k == AssignmentKind.AddEquals ? a + b : k == AssignmentKind.SubtractEquals ? a - b : k == AssignmentKind.MultiplyEquals ? a * b : a / b;
				}
			}
			else if (k != AssignmentKind.Equals) v = null;
			x.V[name] = new Val(cur.Type, Conv(v, cur.Type));
		}

		// ---------- running ----------

		public static TSqlScript Parse(string sql)
		{
			var p = new TSql160Parser(false);
			IList<ParseError> errs;
			var f = p.Parse(new StringReader(sql), out errs);
			if (errs.Count > 0) throw new SqlError(errs[0].Message + " (line " + errs[0].Line + ")", 102);
			return (TSqlScript)f;
		}

		public void RunText(string sql, Dictionary<string, Val> vars)
		{
			var script = Parse(sql);
			var x = new Ctx { V = vars };
			foreach (var b in script.Batches)
				foreach (var st in b.Statements)
					if (Exec(st, x) == Flow.Return) return;
		}

		void Run(string pg, bool send, Action<NpgsqlDataReader> consume = null)
		{
			if (Program.Trace) Console.Error.WriteLine("  pg: " + pg);
			using (var cmd = new NpgsqlCommand(pg, Pg))
			using (var rd = cmd.ExecuteReader())
				Results(rd, send, consume);
		}

		Flow Block(IEnumerable<TSqlStatement> sts, Ctx x)
		{
			foreach (var s in sts) { var f = Exec(s, x); if (f != Flow.Next) return f; }
			return Flow.Next;
		}

		Flow Exec(TSqlStatement st, Ctx x)
		{
			var tr = new Tr(this, x.V);
			switch (st)
			{
				case SelectStatement s:
					{
						if (s.Into != null)
						{
							string tn = s.Into.BaseIdentifier.Value;
							List<E> cols;
							string q = tr.Query(s.QueryExpression, null, out cols, null, true);
							bool temp = tn.StartsWith("#");
							Run("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Tr.Id(tn) + " AS " + q, false);
							if (temp && x.Depth > 0) x.Temps.Add(tn);
							Ddl(tn);
							LastCount = Convert.ToInt64(Pg.Scalar("SELECT count(*) FROM " + Tr.Id(tn)));
							return Flow.Next;
						}
						var vars = new List<(string, AssignmentKind)>();
						string sql = tr.With(s) + tr.Query(s.QueryExpression, null, out _, null, false, vars);
						if (vars.Count > 0)
							Run(sql, false, r => { for (int i = 0; i < vars.Count; i++) Assign(x, vars[i].Item1, r.GetValue(i), vars[i].Item2); });
						else Run(sql, true);
						return Flow.Next;
					}
				case InsertStatement i:
					// INSERT ... EXEC raises an error in this stub, though SQL Server accepts it.
					if (i.InsertSpecification.InsertSource is ExecuteInsertSource) throw new SqlError("INSERT ... EXEC is not supported");
					Run(tr.With(i) + tr.Insert(i, null), false); return Flow.Next;
				case UpdateStatement u:
					Run(tr.With(u) + tr.UpdDel(u.UpdateSpecification.Target, u.UpdateSpecification.FromClause, u.UpdateSpecification.WhereClause, u.UpdateSpecification.SetClauses, null), false);
					return Flow.Next;
				case DeleteStatement d:
					Run(tr.With(d) + tr.UpdDel(d.DeleteSpecification.Target, d.DeleteSpecification.FromClause, d.DeleteSpecification.WhereClause, null, null), false);
					return Flow.Next;
				case DeclareVariableStatement dv:
					foreach (var v in dv.Declarations)
					{
						string t = Tr.TypeOf(v.DataType);
						x.V[v.VariableName.Value.TrimStart('@')] = new Val(t, null);
						if (v.Value != null) Assign(x, v.VariableName.Value.TrimStart('@'), Eval(v.Value, x).V);
					}
					return Flow.Next;
				case DeclareTableVariableStatement dt:
					{
						string tn = dt.Body.VariableName.Value;
						Pg.Execute("DROP TABLE IF EXISTS " + Tr.Id(tn));
						foreach (var q in tr.CreateTable(tn, dt.Body.Definition)) Pg.Execute(q);
						x.Temps.Add(tn); Ddl(tn);
						return Flow.Next;
					}
				case SetVariableStatement sv:
					if (sv.Expression == null) throw new SqlError("unsupported SET");
					Assign(x, sv.Variable.Name.TrimStart('@'), Eval(sv.Expression, x).V, sv.AssignmentKind);
					return Flow.Next;
				case IfStatement ifs:
					if (Cond(ifs.Predicate, x)) return Exec(ifs.ThenStatement, x);
					return ifs.ElseStatement != null ? Exec(ifs.ElseStatement, x) : Flow.Next;
				case WhileStatement w:
					for (int n = 0; Cond(w.Predicate, x); n++)
					{
						var f = Exec(w.Statement, x);
						if (f == Flow.Break) break;
						if (f == Flow.Return) return f;
					}
					return Flow.Next;
				case BeginEndBlockStatement be: return Block(be.StatementList.Statements, x);
				case BreakStatement _: return Flow.Break;
				case ContinueStatement _: return Flow.Continue;
				case ReturnStatement r:
					if (r.Expression != null) x.Ret = Convert.ToInt32(Conv(Eval(r.Expression, x).V, "int") ?? 0);
					return Flow.Return;
				case TryCatchStatement tc:
					{
						if (InTx) Pg.Execute("SAVEPOINT trycatch");
						try { var f = Block(tc.TryStatements.Statements, x); if (InTx) Pg.Execute("RELEASE SAVEPOINT trycatch"); return f; }
						catch (Exception e) when (e is SqlError || e is PostgresException)
						{
							if (InTx) Pg.Execute("ROLLBACK TO SAVEPOINT trycatch");
							LastError = e is PostgresException pe ? pe.MessageText : e.Message;
							return Block(tc.CatchStatements.Statements, x);
						}
					}
				case RaiseErrorStatement re:
					{
						string m = Convert.ToString(Eval(re.FirstParameter, x).V, Inv);
						int sev = Convert.ToInt32(Conv(Eval(re.SecondParameter, x).V, "int"));
						foreach (var a in re.OptionalParameters)
						{
							int k = m.IndexOf('%');
							while (k >= 0 && k + 1 < m.Length && m[k + 1] == '%') k = m.IndexOf('%', k + 2);
							if (k < 0) break;
							int e = k + 1;
							while (e < m.Length && !char.IsLetter(m[e])) e++;
							m = m.Substring(0, k) + Convert.ToString(Eval(a, x).V, Inv) + m.Substring(Math.Min(e + 1, m.Length));
						}
						// A severity below 11 is dropped here, whereas SQL Server sends the text
						// to the client as an informational message.
						if (sev >= 11) throw new SqlError(m);
						return Flow.Next;
					}
				case ThrowStatement th:
					throw new SqlError(th.Message == null ? LastError : Convert.ToString(Eval(th.Message, x).V, Inv));
				// These statements do nothing here: no transaction is opened, so COMMIT and
				// ROLLBACK change nothing, PRINT sends no message, USE stays in the same database
				// and GOTO does not jump; SQL Server carries out each of them.
				case PrintStatement _: case SetTransactionIsolationLevelStatement _: case UseStatement _:
				case BeginTransactionStatement _: case CommitTransactionStatement _: case RollbackTransactionStatement _: case SaveTransactionStatement _:
				case GoToStatement _: case LabelStatement _:
					return Flow.Next;
				case PredicateSetStatement ps:
					if ((ps.Options & SetOptions.NoCount) != 0) NoCount = ps.IsOn;
					return Flow.Next;
				// SET ROWCOUNT is ignored, so no statement is limited to that many rows, and SET
				// IDENTITY_INSERT is ignored as well; SQL Server applies both.
				case SetCommandStatement _: case SetIdentityInsertStatement _: case SetRowCountStatement _: return Flow.Next;
				case ExecuteStatement ex: return ExecStmt(ex, x);
				case CreateTableStatement ct:
					{
						string tn = ct.SchemaObjectName.BaseIdentifier.Value;
						foreach (var q in tr.CreateTable(tn, ct.Definition)) { if (Program.Trace) Console.Error.WriteLine("  pg: " + q); Pg.Execute(q); }
						if (tn.StartsWith("#") && x.Depth > 0) x.Temps.Add(tn);
						Ddl(tn);
						return Flow.Next;
					}
				case DropTableStatement dt:
					foreach (var o in dt.Objects)
					{
						string tn = o.BaseIdentifier.Value;
						Pg.Execute("DROP TABLE " + (dt.IsIfExists ? "IF EXISTS " : "") + Tr.Id(tn));
						Ddl(tn);
					}
					return Flow.Next;
				case TruncateTableStatement tt:
					Pg.Execute("TRUNCATE TABLE " + Tr.Id(tt.TableName.BaseIdentifier.Value));
					return Flow.Next;
				case CreateIndexStatement ci:
					Pg.Execute("CREATE " + (ci.Unique ? "UNIQUE " : "") + "INDEX ON " + Tr.Id(ci.OnName.BaseIdentifier.Value) + " (" + string.Join(", ", ci.Columns.Select(c => Tr.Id(c.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
					return Flow.Next;
				case AlterTableAddTableElementStatement at:
					{
						string tn = at.SchemaObjectName.BaseIdentifier.Value;
						foreach (var c in at.Definition.ColumnDefinitions)
						{
							var def = new TableDefinition(); def.ColumnDefinitions.Add(c);
							string q = tr.CreateTable(tn, def)[0];
							int a = q.IndexOf('(');
							Pg.Execute("ALTER TABLE " + Tr.Id(tn) + " ADD COLUMN " + q.Substring(a + 1, q.Length - a - 2));
						}
						Ddl(tn);
						return Flow.Next;
					}
				case CreateOrAlterProcedureStatement cap: SaveProc(cap, true, true); return Flow.Next;
				case CreateProcedureStatement cp: SaveProc(cp, true, false); return Flow.Next;
				case AlterProcedureStatement ap: SaveProc(ap, false, true); return Flow.Next;
				case DropProcedureStatement dp:
					foreach (var o in dp.Objects)
					{
						string n = o.BaseIdentifier.Value.ToLowerInvariant();
						if (GetProc(n) == null) { if (dp.IsIfExists) continue; throw new SqlError("Cannot drop the procedure '" + n + "'.", 3701); }
						using (var cmd = new NpgsqlCommand("delete from _procs where name = @n", Pg)) { cmd.Parameters.AddWithValue("n", n); cmd.ExecuteNonQuery(); }
						procs.TryRemove(Db + "." + n, out _);
					}
					return Flow.Next;
				case DeclareCursorStatement dc:
					{
						var q = dc.CursorDefinition.Select;
						x.Cur[dc.Name.Value] = new Cursor { Sql = null, Rows = null };
						cursorDefs[dc.Name.Value.ToLowerInvariant()] = q;
						return Flow.Next;
					}
				case OpenCursorStatement oc:
					{
						var c = x.Cur[oc.Cursor.Name.Value];
						c.Rows = new List<object[]>(); c.Pos = 0;
						string sql = tr.Query(cursorDefs[oc.Cursor.Name.Value.ToLowerInvariant()].QueryExpression, null, out _, null, false);
						Run(sql, false, r => { var row = new object[r.FieldCount]; r.GetValues(row); c.Rows.Add(row); });
						return Flow.Next;
					}
				case FetchCursorStatement fc:
					{
						var c = x.Cur[fc.Cursor.Name.Value];
						if (c.Pos >= c.Rows.Count) { FetchStatus = -1; return Flow.Next; }
						var row = c.Rows[c.Pos++];
						for (int i = 0; i < fc.IntoVariables.Count; i++) Assign(x, fc.IntoVariables[i].Name.TrimStart('@'), row[i]);
						FetchStatus = 0;
						return Flow.Next;
					}
				// CLOSE and DEALLOCATE do nothing, so the cursor keeps its rows and FETCH still
				// reads them, whereas in SQL Server a FETCH after CLOSE fails.
				case CloseCursorStatement _: case DeallocateCursorStatement _: return Flow.Next;
			}
			throw new SqlError("unsupported statement: " + st.GetType().Name);
		}

		Dictionary<string, SelectStatement> cursorDefs = new Dictionary<string, SelectStatement>();
		public string LastError = "";

		Flow ExecStmt(ExecuteStatement ex, Ctx x)
		{
			var ent = ex.ExecuteSpecification.ExecutableEntity;
			if (ent is ExecutableStringList sl)
			{
				string sql = string.Concat(sl.Strings.Select(s => Convert.ToString(Eval(s, x).V, Inv)));
				RunText(sql, new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase));
				return Flow.Next;
			}
			var pr = (ExecutableProcedureReference)ent;
			string name;
			if (pr.ProcedureReference.ProcedureVariable != null) name = Convert.ToString(x.V[pr.ProcedureReference.ProcedureVariable.Name.TrimStart('@')].V);
			else name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
			var pos = new List<Val>();
			var named = new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase);
			var outs = new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase);
			var outMap = new Dictionary<string, string>();
			foreach (var p in pr.Parameters)
			{
				Val v = p.ParameterValue is DefaultLiteral ? new Val("default", null) : Eval(p.ParameterValue, x);
				string key = p.Variable != null ? p.Variable.Name.TrimStart('@') : "#" + pos.Count;
				if (p.Variable != null) named[key] = v; else pos.Add(v);
				if (p.IsOutput && p.ParameterValue is VariableReference vr) outMap[key] = vr.Name.TrimStart('@');
			}
			// sp_executesql runs its first argument with the named arguments as its variables;
			// unlike SQL Server, the parameter definition string is not read, values keep the
			// types they arrived with, and OUTPUT arguments are not copied back.
			if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
			{
				var vars = new Dictionary<string, Val>(named, StringComparer.OrdinalIgnoreCase);
				RunText(Convert.ToString(pos[0].V), vars);
				return Flow.Next;
			}
			int saved = DoneTok;
			DoneTok = 0xFE;
			int ret;
			try { ret = CallProc(name, pos, named, x.Depth, outs); }
			finally { DoneTok = saved; }
			foreach (var kv in outMap) if (outs.TryGetValue(kv.Key, out var ov) && ov != null) Assign(x, kv.Value, ov.V);
			if (ex.ExecuteSpecification.Variable != null) Assign(x, ex.ExecuteSpecification.Variable.Name.TrimStart('@'), ret);
			return Flow.Next;
		}

		// ---------- --init / --load ----------

		public const string Helpers = @"
create extension if not exists citext;
create table if not exists _procs (name text primary key, src text not null);
create or replace function ms_int(t text) returns int language sql immutable as $$ select case when btrim(t) = '' then 0 else btrim(t)::numeric::int end $$;
create or replace function ms_float(t text) returns float8 language sql immutable as $$ select case when btrim(t) = '' then 0 else btrim(t)::float8 end $$;
create or replace function ms_ts(t text) returns timestamp language sql immutable as $$ select case when btrim(t) = '' then '1900-01-01'::timestamp else btrim(t)::timestamp end $$;
create or replace function ms_bool(t text) returns boolean language sql immutable as $$ select case lower(btrim(t)) when 'true' then true when 'false' then false when '' then false else btrim(t)::numeric <> 0 end $$;
create or replace function ms_uuid(t text) returns uuid language sql immutable as $$ select btrim(t)::uuid $$;
create or replace function ms_floatstr(f float8) returns text language sql immutable as $$ select case when f = trunc(f) and abs(f) < 1e15 then trunc(f)::bigint::text else f::text end $$;
create or replace function ms_isnumeric(t text) returns int language sql immutable as $$ select case when btrim(t) ~ '^[+-]?([0-9]+[.]?[0-9]*|[.][0-9]+)([eE][+-]?[0-9]+)?$' then 1 else 0 end $$;
create or replace function ms_isdate(t text) returns int language plpgsql immutable as $$ begin perform t::timestamp; return 1; exception when others then return 0; end $$;
create or replace function ms_object_id(t text) returns int language sql stable as $$
	select coalesce((select c.oid::int from pg_class c where c.relname = lower(regexp_replace(t, '^.*[.]', '')) and (c.relnamespace = 'public'::regnamespace or c.relnamespace = pg_my_temp_schema()) limit 1),
		(select 1000000 + length(name) from _procs where name = lower(regexp_replace(t, '^.*[.]', ''))))
$$;
";

		public static void Init(string db, string load)
		{
			var b = new NpgsqlConnectionStringBuilder(Program.PgConn) { Database = "postgres", Pooling = false };
			using (var c = new NpgsqlConnection(b.ConnectionString))
			{
				c.Open();
				c.Execute("DROP DATABASE IF EXISTS " + Tr.Id(db) + " WITH (FORCE)");
				c.Execute("CREATE DATABASE " + Tr.Id(db) + " TEMPLATE template0 ENCODING 'UTF8'");
			}
			var s = new Session(Stream.Null);
			s.Open(db);
			s.Pg.Execute(Helpers);
			if (load == null) return;
			var files = Directory.GetFiles(load, "*.sql", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(load, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal);
			foreach (var f in files)
			{
				var lines = File.ReadAllLines(Path.Combine(load, f));
				var batch = new System.Text.StringBuilder();
				int start = 1;
				for (int i = 0; i <= lines.Length; i++)
				{
					if (i == lines.Length || lines[i].Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
					{
						string sql = batch.ToString();
						if (sql.Trim() != "")
						{
							try { s.RunText(sql, new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase)); }
							catch (Exception e)
							{
								string m = e is PostgresException pe ? pe.MessageText : e.Message;
								throw new SqlError(f + " (batch at line " + start + "): " + m);
							}
						}
						batch.Clear(); start = i + 2;
					}
					else batch.Append(lines[i]).Append('\n');
				}
			}
		}
	}
}
