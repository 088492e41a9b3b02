// A stand-in for SQL Server for this project's tests and runs: translates T-SQL statements (ScriptDom syntax trees)
// into PostgreSQL, with enough type knowledge (the tables' columns, literals, variables) to reproduce SQL Server's
// implicit conversions, string '+', bit/integer mixing and case-insensitive text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlStandIn
{
	// A translated expression: its PostgreSQL text, its type (int bigint float numeric bool ts uuid text str null any),
	// and the constant value when it is a literal or a variable.
	public class E
	{
		public string S, T, Name; public bool Const; public object V; public bool Ci;
		public E(string s, string t) { S = s; T = t; }
	}

	public class ColInfo { public string Name, Declared, T; public bool Ci, Ident; }

	public class Scope
	{
		public Scope Up;
		public List<(string alias, string table, List<ColInfo> cols)> T = new List<(string, string, List<ColInfo>)>();
		public Scope(Scope up) { Up = up; }
	}

	public partial class Tr
	{
		Session S;
		Dictionary<string, Val> Vars;
		public Tr(Session s, Dictionary<string, Val> vars) { S = s; Vars = vars; }

		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		public static string Id(string n) { return "\"" + n.ToLowerInvariant().Replace("\"", "\"\"") + "\""; }
		/// <summary>
		/// NUL characters are dropped from the quoted literal here, whereas SQL Server keeps them
		/// inside a string.
		/// </summary>
		public static string Q(string s) { return "'" + s.Replace("'", "''").Replace("\0", "") + "'"; }
		static bool Num(string t) { return t == "int" || t == "bigint" || t == "float" || t == "numeric"; }
		static bool Str(string t) { return t == "text" || t == "str"; }
		static string Tbl(SchemaObjectName n) { return n.BaseIdentifier.Value; }

		// ---------- values ----------

		public static E Lit(Val v)
		{
			object x = v.V;
			if (x == null) return new E("NULL", v.Type == "str" ? "null" : Pt(v.Type)) { Const = true };
			E e;
			switch (x)
			{
				case string s: e = new E(Q(s), "str"); break;
				case bool b: e = new E(b ? "true" : "false", "bool"); break;
				case int i: e = new E(i < 0 ? "(" + i + ")" : i.ToString(), "int"); break;
				case long l: e = new E(l < 0 ? "(" + l + ")" : l.ToString(), "bigint"); break;
				case double d: e = new E("(" + d.ToString("R", Inv) + "::float8)", "float"); break;
				case decimal m: e = new E("(" + m.ToString(Inv) + ")", "numeric"); break;
				case DateTime t: e = new E("'" + t.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv) + "'::timestamp", "ts"); break;
				case Guid g: e = new E("'" + g + "'::uuid", "uuid"); break;
				case byte[] b: e = new E("'\\x" + Convert.ToHexString(b) + "'::bytea", "any"); break;
				default: e = new E(Q(Convert.ToString(x, Inv)), "str"); break;
			}
			e.Const = true; e.V = x;
			return e;
		}

		// Our value type name to the expression type name.
		static string Pt(string t) { return t == "timestamp" ? "ts" : t == "str" ? "text" : t; }

		public static string TypeOf(DataTypeReference d)
		{
			string n = (d is SqlDataTypeReference sd ? sd.SqlDataTypeOption.ToString() : d.Name.BaseIdentifier.Value).ToLowerInvariant();
			switch (n)
			{
				case "int": case "smallint": case "tinyint": case "integer": return "int";
				case "bigint": return "bigint";
				case "float": case "real": return "float";
				case "decimal": case "numeric": case "money": case "smallmoney": return "numeric";
				case "bit": return "bool";
				case "datetime": case "smalldatetime": case "datetime2": case "date": case "datetimeoffset": return "timestamp";
				case "uniqueidentifier": return "uuid";
				default: return "str";
			}
		}

		public static string PgType(DataTypeReference d)
		{
			var sd = d as SqlDataTypeReference;
			string n = (sd != null ? sd.SqlDataTypeOption.ToString() : d.Name.BaseIdentifier.Value).ToLowerInvariant();
			switch (n)
			{
				case "int": case "integer": return "integer";
				case "smallint": case "tinyint": return "smallint";
				case "bigint": return "bigint";
				case "float": return "double precision";
				case "real": return "real";
				case "money": return "numeric(19,4)";
				case "smallmoney": return "numeric(10,4)";
				case "decimal": case "numeric":
					{
						var ps = sd.Parameters;
						string p = ps.Count > 0 ? ps[0].Value : "18", s = ps.Count > 1 ? ps[1].Value : "0";
						return "numeric(" + p + "," + s + ")";
					}
				case "bit": return "boolean";
				// datetime becomes timestamp(2), so values keep hundredths of a second; SQL
				// Server's datetime rounds to increments of .000, .003 or .007 seconds instead.
				case "datetime": case "smalldatetime": return "timestamp(2)";
				// datetimeoffset maps to a plain timestamp, so the time zone offset that SQL
				// Server stores with the value is lost.
				case "datetime2": case "datetimeoffset": return "timestamp";
				case "date": return "date";
				case "time": return "time";
				case "uniqueidentifier": return "uuid";
				case "varbinary": case "binary": case "image": case "timestamp": case "rowversion": return "bytea";
				default: return "citext";
			}
		}

		// Converts a translated expression to a type as SQL Server's implicit conversion would.
		public E Co(E e, string t)
		{
			if (t == null || t == "any" || t == "null" || e.T == t || e.T == "null" || e.T == "any" || (Str(t) && Str(e.T))) return e;
			if (e.Const && e.V is string s)
			{
				string v = s.Trim();
				switch (t)
				{
					case "int": case "bigint": case "float": case "numeric":
						// An empty or blank string gives 0 for every numeric target here. SQL
						// Server also gives 0 for int and float, but it raises a conversion error
						// for decimal and numeric.
						if (v == "") return K("0", t, 0);
						decimal dv;
						if (decimal.TryParse(v, NumberStyles.Float, Inv, out dv))
						{
							if (t == "int" || t == "bigint")
							{
								// Any whole number in decimal or exponent form passes, so '1.0' or
								// '1e3' becomes an int here, while SQL Server rejects both when
								// converting varchar to int.
								if (dv != Math.Truncate(dv)) throw new SqlError("Conversion failed when converting the varchar value '" + s + "' to data type int.", 245);
								return K(dv < 0 ? "(" + dv.ToString(Inv) + ")" : dv.ToString(Inv), t, dv);
							}
							return K("(" + v + ")" + (t == "float" ? "::float8" : "::numeric"), t, dv);
						}
						throw new SqlError("Conversion failed when converting the varchar value '" + s + "' to data type " + t + ".", 245);
					case "bool":
						string l = v.ToLowerInvariant();
						if (l == "true" || l == "1") return K("true", t, true);
						if (l == "false" || l == "0" || l == "") return K("false", t, false);
						if (decimal.TryParse(v, NumberStyles.Float, Inv, out dv)) return K(dv != 0 ? "true" : "false", t, dv != 0);
						throw new SqlError("Conversion failed when converting the varchar value '" + s + "' to data type bit.", 245);
					case "ts":
						if (v == "") return K("'1900-01-01'::timestamp", t, new DateTime(1900, 1, 1));
						return K(Q(v) + "::timestamp", t, null);
					case "uuid":
						return K(Q(v.Trim('{', '}')) + "::uuid", t, null);
				}
				return e;
			}
			if (e.Const && e.T != "str" && e.V != null && Num(e.T) && t == "bool") { bool b = Convert.ToDecimal(e.V) != 0; return K(b ? "true" : "false", t, b); }
			string x = e.S;
			switch (t)
			{
				case "bool":
					if (Num(e.T)) return new E("((" + x + ")<>0)", t);
					if (Str(e.T)) return new E("ms_bool(" + x + ")", t);
					break;
				case "int": case "bigint":
					if (Str(e.T)) return new E("ms_int(" + x + ")" + (t == "bigint" ? "::bigint" : ""), t);
					if (e.T == "bool") return new E("(" + x + ")::int", t);
					if (e.T == "float" || e.T == "numeric") return new E("trunc(" + x + ")::" + (t == "int" ? "int" : "bigint"), t);
					if (e.T == "int" || e.T == "bigint") return new E(x, e.T);
					break;
				case "float":
					if (Str(e.T)) return new E("ms_float(" + x + ")", t);
					if (e.T == "bool") return new E("(" + x + ")::int::float8", t);
					return new E("(" + x + ")::float8", t);
				case "numeric":
					if (Str(e.T)) return new E("ms_float(" + x + ")::numeric", t);
					if (e.T == "bool") return new E("(" + x + ")::int::numeric", t);
					return new E("(" + x + ")::numeric", t);
				case "ts":
					if (Str(e.T)) return new E("ms_ts(" + x + ")", t);
					if (Num(e.T)) return new E("('1900-01-01'::timestamp + (" + x + ") * interval '1 day')", t);
					break;
				case "uuid":
					if (Str(e.T)) return new E("ms_uuid(" + x + ")", t);
					break;
				case "text": case "str":
					return new E(ToText(e), "text");
			}
			return e;
		}

		static E K(string s, string t, object v) { return new E(s, t) { Const = true, V = v }; }

		static string ToText(E e)
		{
			switch (e.T)
			{
				case "uuid": return "upper((" + e.S + ")::text)";
				case "bool": return "(case when " + e.S + " then '1' when not " + e.S + " then '0' end)";
				case "ts": return "to_char(" + e.S + ", 'YYYY-MM-DD HH24:MI:SS.MS')";
				case "text": case "str": return e.S;
				default: return "(" + e.S + ")::text";
			}
		}

		// Brings two operands to one type for a comparison or arithmetic.
		void Unify(ref E a, ref E b)
		{
			if (a.T == b.T || a.T == "any" || b.T == "any" || a.T == "null" || b.T == "null") return;
			if (a.T == "bool" && Num(b.T)) { if (b.Const) b = Co(b, "bool"); else a = Co(a, "int"); return; }
			if (b.T == "bool" && Num(a.T)) { if (a.Const) a = Co(a, "bool"); else b = Co(b, "int"); return; }
			if (Str(a.T) && Str(b.T)) return;
			if (Str(a.T)) { a = Co(a, b.T); return; }
			if (Str(b.T)) { b = Co(b, a.T); return; }
			if (a.T == "ts" && Num(b.T)) { b = Co(b, "ts"); return; }
			if (b.T == "ts" && Num(a.T)) { a = Co(a, "ts"); return; }
		}

		// ---------- scopes and names ----------

		(string alias, string table, List<ColInfo> cols)? FindTable(Scope sc, string q)
		{
			for (var s = sc; s != null; s = s.Up)
				foreach (var t in s.T)
					if (string.Equals(t.alias, q, StringComparison.OrdinalIgnoreCase)) return t;
			for (var s = sc; s != null; s = s.Up)
				foreach (var t in s.T)
					if (t.alias == null && string.Equals(t.table, q, StringComparison.OrdinalIgnoreCase)) return t;
			return null;
		}

		E Column(ColumnReferenceExpression c, Scope sc)
		{
			var ids = c.MultiPartIdentifier.Identifiers;
			string col = ids[ids.Count - 1].Value;
			string lc = col.ToLowerInvariant();
			if (ids.Count >= 2)
			{
				string q = ids[ids.Count - 2].Value;
				var t = FindTable(sc, q);
				var ci = t?.cols?.FirstOrDefault(x => x.Name == lc);
				string qn = t != null ? Id(t.Value.alias ?? t.Value.table) : Id(q);
				return new E(qn + "." + Id(col), ci?.T ?? "any") { Ci = ci?.Ci ?? false };
			}
			for (var s = sc; s != null; s = s.Up)
				foreach (var t in s.T)
				{
					var ci = t.cols?.FirstOrDefault(x => x.Name == lc);
					if (ci != null)
					{
						bool ambiguous = s.T.Count(o => o.cols?.Any(x => x.Name == lc) == true) > 1;
						string qn = ambiguous ? "" : Id(t.alias ?? t.table) + ".";
						return new E(qn + Id(col), ci.T) { Ci = ci.Ci };
					}
				}
			return new E(Id(col), "any");
		}

		// ---------- expressions ----------

		public E X(ScalarExpression x, Scope sc)
		{
			switch (x)
			{
				case null: return new E("NULL", "null");
				case ColumnReferenceExpression c:
					if (c.ColumnType == ColumnType.Wildcard) return new E("*", "any");
					return Column(c, sc);
				case IntegerLiteral i:
					{
						long l = long.Parse(i.Value, Inv);
						return K(i.Value, l > int.MaxValue ? "bigint" : "int", l);
					}
				case NumericLiteral n: return K(n.Value, "numeric", decimal.Parse(n.Value, NumberStyles.Float, Inv));
				case RealLiteral r: return K("(" + r.Value + ")::float8", "float", double.Parse(r.Value, Inv));
				case MoneyLiteral m: return K(m.Value.TrimStart('$'), "numeric", null);
				case StringLiteral s: return K(Q(s.Value), "str", s.Value);
				case NullLiteral _: return new E("NULL", "null") { Const = true };
				case DefaultLiteral _: return new E("DEFAULT", "any");
				case VariableReference v:
					{
						Val val;
						if (!Vars.TryGetValue(v.Name.TrimStart('@'), out val)) throw new SqlError("Must declare the scalar variable \"" + v.Name + "\".", 137);
						return Lit(val);
					}
				case GlobalVariableExpression g:
					switch (g.Name.ToLowerInvariant())
					{
						case "@@rowcount": return Lit(new Val("int", (int)S.LastCount));
						// @@error is always 0 in this stub; SQL Server returns the error number of
						// the previous statement.
						case "@@error": return Lit(new Val("int", 0));
						case "@@fetch_status": return Lit(new Val("int", S.FetchStatus));
						// lastval() gives the last value taken from any sequence in the session,
						// typed int here, while SQL Server's @@IDENTITY returns numeric.
						case "@@identity": return new E("lastval()::int", "int");
						// Only 0 or 1 is reported; SQL Server counts each nested BEGIN
						// TRANSACTION, so two open levels give 2 there.
						case "@@trancount": return Lit(new Val("int", S.InTx ? 1 : 0));
						// Fixed at 7; in SQL Server, SET DATEFIRST and the session language change
						// this value, but they have no effect here.
						case "@@datefirst": return Lit(new Val("int", 7));
						default: throw new SqlError("unsupported " + g.Name);
					}
				case ParenthesisExpression p: { var e = X(p.Expression, sc); return new E("(" + e.S + ")", e.T) { Const = e.Const, V = e.V, Ci = e.Ci }; }
				case UnaryExpression u:
					{
						var e = X(u.Expression, sc);
						if (u.UnaryExpressionType == UnaryExpressionType.Negative)
						{
							if (e.Const && e.V != null && Num(e.T)) return K("(-" + e.S + ")", e.T, e.V is long l ? -l : e.V is decimal d ? -d : e.V is double db ? -db : e.V is int i ? -i : (object)null);
							return new E("(-" + Co(e, Num(e.T) ? e.T : "float").S + ")", Num(e.T) ? e.T : "float");
						}
						if (u.UnaryExpressionType == UnaryExpressionType.BitwiseNot) return new E("(~" + e.S + ")", e.T);
						return e;
					}
				case BinaryExpression b: return Binary(b, sc);
				case FunctionCall f: return Func(f, sc);
				case LeftFunctionCall lf: return new E("left(" + Co(X(lf.Parameters[0], sc), "text").S + "::text, " + Co(X(lf.Parameters[1], sc), "int").S + ")", "text");
				case RightFunctionCall rf: return new E("right(" + Co(X(rf.Parameters[0], sc), "text").S + "::text, " + Co(X(rf.Parameters[1], sc), "int").S + ")", "text");
				case ConvertCall cc: return Conv(cc.DataType, X(cc.Parameter, sc), cc.Style == null ? -1 : (int)System.Convert.ToInt64(X(cc.Style, sc).V));
				case CastCall ca: return Conv(ca.DataType, X(ca.Parameter, sc), -1);
				case TryConvertCall tc: return Conv(tc.DataType, X(tc.Parameter, sc), -1);
				case TryCastCall tca: return Conv(tca.DataType, X(tca.Parameter, sc), -1);
				case CoalesceExpression co: return Coalesce(co.Expressions.Select(a => X(a, sc)).ToList());
				case NullIfExpression ni:
					{
						E a = X(ni.FirstExpression, sc), b = X(ni.SecondExpression, sc);
						Unify(ref a, ref b);
						return new E("nullif(" + a.S + ", " + b.S + ")", a.T);
					}
				case IIfCall ii:
					return CaseOf(new List<(string, E)> { (P(ii.Predicate, sc), X(ii.ThenExpression, sc)) }, X(ii.ElseExpression, sc));
				case SearchedCaseExpression sce:
					return CaseOf(sce.WhenClauses.Select(w => (P(w.WhenExpression, sc), X(w.ThenExpression, sc))).ToList(), sce.ElseExpression == null ? null : X(sce.ElseExpression, sc));
				case SimpleCaseExpression sie:
					{
						var input = X(sie.InputExpression, sc);
						var ws = new List<(string, E)>();
						foreach (var w in sie.WhenClauses)
						{
							E a = input, b = X(w.WhenExpression, sc);
							Unify(ref a, ref b);
							ws.Add((Cmp(a, "=", b), X(w.ThenExpression, sc)));
						}
						return CaseOf(ws, sie.ElseExpression == null ? null : X(sie.ElseExpression, sc));
					}
				case ScalarSubquery sq:
					{
						List<E> cols;
						string q = Query(sq.QueryExpression, sc, out cols, null, false);
						return new E("(" + q + ")", cols.Count > 0 ? cols[0].T : "any") { Ci = cols.Count > 0 && cols[0].Ci };
					}
			}
			throw new SqlError("unsupported expression: " + x.GetType().Name);
		}

		E Coalesce(List<E> a)
		{
			string t = a.Select(e => e.T).FirstOrDefault(y => y != "null" && y != "any" && y != "str") ?? (a.Any(e => e.T == "str") ? "text" : "any");
			var parts = a.Select(e => Co(e, t).S);
			return new E("coalesce(" + string.Join(", ", parts) + ")", t) { Ci = a[0].Ci };
		}

		E CaseOf(List<(string cond, E then)> ws, E els)
		{
			var all = ws.Select(w => w.then).ToList();
			if (els != null) all.Add(els);
			string t = Pick(all);
			var sb = new StringBuilder("(case");
			foreach (var w in ws) sb.Append(" when ").Append(w.cond).Append(" then ").Append(Co(w.then, t).S);
			if (els != null) sb.Append(" else ").Append(Co(els, t).S);
			sb.Append(" end)");
			return new E(sb.ToString(), t);
		}

		// The result type of several branches (SQL Server's type precedence).
		static string Pick(List<E> es)
		{
			string[] prec = { "ts", "float", "numeric", "bigint", "int", "bool", "uuid", "text", "str" };
			foreach (var p in prec) if (es.Any(e => e.T == p && !(e.Const && p == "str" && es.Any(o => !o.Const && o.T != "null")))) return p == "str" ? "text" : p;
			foreach (var p in prec) if (es.Any(e => e.T == p)) return p == "str" ? "text" : p;
			return "any";
		}

		E Binary(BinaryExpression b, Scope sc)
		{
			E l = X(b.FirstExpression, sc), r = X(b.SecondExpression, sc);
			string op;
			switch (b.BinaryExpressionType)
			{
				case BinaryExpressionType.Add:
					bool ls = Str(l.T), rs = Str(r.T);
					if ((ls || rs) && (ls || l.T == "any" || l.T == "null") && (rs || r.T == "any" || r.T == "null"))
						return new E("(" + TextOf(l) + " || " + TextOf(r) + ")", "text");
					if (l.T == "ts" && !Str(r.T) && r.T != "ts") return new E("(" + l.S + " + (" + r.S + ") * interval '1 day')", "ts");
					if (r.T == "ts" && !Str(l.T) && l.T != "ts") return new E("(" + r.S + " + (" + l.S + ") * interval '1 day')", "ts");
					op = "+"; break;
				case BinaryExpressionType.Subtract:
					if (l.T == "ts" && Num(r.T)) return new E("(" + l.S + " - (" + r.S + ") * interval '1 day')", "ts");
					op = "-"; break;
				case BinaryExpressionType.Multiply: op = "*"; break;
				case BinaryExpressionType.Divide: op = "/"; break;
				case BinaryExpressionType.Modulo: op = "%"; break;
				case BinaryExpressionType.BitwiseAnd: op = "&"; break;
				case BinaryExpressionType.BitwiseOr: op = "|"; break;
				default: op = "#"; break;
			}
			if (Str(l.T) && !Num(r.T)) l = Co(l, "float");
			if (Str(r.T) && !Num(l.T)) r = Co(r, "float");
			Unify(ref l, ref r);
			if (l.T == "bool") l = Co(l, "int");
			if (r.T == "bool") r = Co(r, "int");
			string t = Pick(new List<E> { l, r });
			if (t == "any" || t == "null") t = l.T != "null" ? l.T : r.T;
			// A float operand is accepted by taking the remainder in numeric; SQL Server refuses %
			// on float operands with an error.
			if (op == "%" && (l.T == "float" || r.T == "float")) return new E("mod((" + l.S + ")::numeric, (" + r.S + ")::numeric)::float8", "float");
			return new E("(" + l.S + " " + op + " " + r.S + ")", t);
		}

		static string TextOf(E e)
		{
			if (e.T == "str" || e.T == "null") return e.S;
			if (e.T == "any") return "(" + e.S + ")::text";
			return ToText(e);
		}

		static readonly Dictionary<string, string> Parts = new Dictionary<string, string>
		{
			{"year","year"},{"yy","year"},{"yyyy","year"},{"quarter","quarter"},{"qq","quarter"},{"q","quarter"},
			{"month","month"},{"mm","month"},{"m","month"},{"dayofyear","doy"},{"dy","doy"},{"y","doy"},
			{"day","day"},{"dd","day"},{"d","day"},{"week","week"},{"wk","week"},{"ww","week"},
			{"weekday","dw"},{"dw","dw"},{"w","dw"},{"hour","hour"},{"hh","hour"},{"minute","minute"},{"mi","minute"},{"n","minute"},
			{"second","second"},{"ss","second"},{"s","second"},{"millisecond","millisecond"},{"ms","millisecond"}
		};

		static string Part(ScalarExpression x)
		{
			string n = x is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers.Last().Value : x is Literal s ? s.Value : x.ToString();
			string p;
			if (!Parts.TryGetValue(n.ToLowerInvariant(), out p)) throw new SqlError("invalid date part " + n);
			return p;
		}

		static string Extract(string p, string x)
		{
			if (p == "dw") return "(extract(dow from " + x + ")::int + 1)";
			if (p == "millisecond") return "(extract(milliseconds from " + x + ")::int % 1000)";
			return "extract(" + p + " from " + x + ")::int";
		}

		E Func(FunctionCall f, Scope sc)
		{
			string n = f.FunctionName.Value.ToLowerInvariant();
			var ps = f.Parameters;
			Func<int, E> A = i => X(ps[i], sc);
			if (f.OverClause != null)
			{
				var oc = f.OverClause;
				string inner = n == "row_number" || n == "rank" || n == "dense_rank" ? n + "()" : n == "ntile" ? "ntile(" + A(0).S + ")" : null;
				E agg = inner != null ? new E(inner, "bigint") : Func(Strip(f), sc);
				var w = new List<string>();
				if (oc.Partitions.Count > 0) w.Add("PARTITION BY " + string.Join(", ", oc.Partitions.Select(p => X(p, sc).S)));
				if (oc.OrderByClause != null) w.Add("ORDER BY " + string.Join(", ", oc.OrderByClause.OrderByElements.Select(o => X(o.Expression, sc).S + (o.SortOrder == SortOrder.Descending ? " DESC NULLS LAST" : " NULLS FIRST"))));
				string body = agg.S;
				string cast = "";
				int k = body.LastIndexOf(")::");
				if (inner == null && k > 0 && body.IndexOf('(') < k) { cast = body.Substring(k + 1); body = body.Substring(0, k + 1); }
				// An integer AVG with OVER is rejected here, recognised by the trunc( that Func
				// puts around integer averages, though SQL Server supports it.
				if (body.StartsWith("trunc(")) throw new SqlError("avg() OVER is not supported");
				return new E("(" + body + " OVER (" + string.Join(" ", w) + "))" + cast, agg.T);
			}
			switch (n)
			{
				// SYSDATETIME gets the same two-digit fraction as GETDATE here, while SQL Server
				// returns it as datetime2 with seven digits.
				case "getdate": case "sysdatetime": case "current_timestamp": return new E("statement_timestamp()::timestamp(2)", "ts");
				case "getutcdate": case "sysutcdatetime": return new E("(statement_timestamp() at time zone 'UTC')::timestamp(2)", "ts");
				case "newid": return new E("gen_random_uuid()", "uuid");
				case "isnull":
					{
						E a = A(0), b = A(1);
						string t = a.T == "str" || a.T == "null" || a.T == "any" ? (a.T == "str" ? "text" : b.T == "str" ? "text" : b.T) : a.T;
						return new E("coalesce(" + Co(a, t).S + ", " + Co(b, t).S + ")", t) { Ci = a.Ci };
					}
				case "len": return new E("length(rtrim((" + TextOf(A(0)) + ")::text))", "int");
				// DATALENGTH measures the value's text form, so DATALENGTH(1) is 1 here. SQL
				// Server gives the storage size instead: 4 for an int and two bytes per character
				// for nvarchar.
				case "datalength": return new E("octet_length((" + TextOf(A(0)) + ")::text)", "int");
				case "ltrim": case "rtrim": case "upper": case "lower": case "reverse":
					return new E(n + "((" + TextOf(A(0)) + ")::text)", "text");
				case "trim": return new E("btrim((" + TextOf(A(0)) + ")::text)", "text");
				case "substring": return new E("substr((" + TextOf(A(0)) + ")::text, " + Co(A(1), "int").S + ", " + Co(A(2), "int").S + ")", "text");
				case "replace": return new E("replace((" + TextOf(A(0)) + ")::text, (" + TextOf(A(1)) + ")::text, (" + TextOf(A(2)) + ")::text)", "text");
				case "charindex":
					// A third argument (the start position) is ignored, and the search always
					// folds case. In SQL Server, both the start position and the collation apply.
					return new E("strpos(lower((" + TextOf(A(1)) + ")::text), lower((" + TextOf(A(0)) + ")::text))", "int");
				case "space": return new E("repeat(' ', " + A(0).S + ")", "text");
				case "replicate": return new E("repeat((" + TextOf(A(0)) + ")::text, " + A(1).S + ")", "text");
				// lpad cuts a number that is longer than the length, whereas SQL Server's STR
				// returns asterisks in that case; the defaults of 10 and 0 match SQL Server.
				case "str": return new E("lpad(round((" + A(0).S + ")::numeric, " + (ps.Count > 2 ? A(2).S : "0") + ")::text, " + (ps.Count > 1 ? A(1).S : "10") + ")", "text");
				case "abs": case "floor": case "ceiling": case "sign":
					{ var a = A(0); if (Str(a.T)) a = Co(a, "float"); return new E((n == "ceiling" ? "ceil" : n) + "(" + a.S + ")", a.T); }
				// PostgreSQL's one-argument log is base 10, so LOG(x) here equals LOG10(x), unlike
				// SQL Server's natural logarithm; a second base argument is ignored.
				case "sqrt": case "exp": case "log": case "log10": return new E(n + "((" + A(0).S + ")::float8)", "float");
				case "power": { var a = A(0); return new E("power((" + a.S + ")::float8, " + A(1).S + ")" + (a.T == "int" ? "::int" : ""), a.T == "int" ? "int" : "float"); }
				case "round":
					{
						var a = A(0); if (Str(a.T)) a = Co(a, "float");
						string r = "round((" + a.S + ")::numeric, " + Co(A(1), "int").S + ")";
						if (a.T == "float") return new E(r + "::float8", "float");
						if (a.T == "int" || a.T == "bigint") return new E(r + "::" + (a.T == "int" ? "int" : "bigint"), a.T);
						return new E(r, "numeric");
					}
				case "year": case "month": case "day": return new E(Extract(n, Co(A(0), "ts").S), "int");
				case "datepart": return new E(Extract(Part(ps[0]), Co(A(1), "ts").S), "int");
				case "datename":
					{
						string p = Part(ps[0]); string x = Co(A(1), "ts").S;
						if (p == "month") return new E("trim(to_char(" + x + ", 'Month'))", "text");
						if (p == "dw") return new E("trim(to_char(" + x + ", 'Day'))", "text");
						return new E(Extract(p, x) + "::text", "text");
					}
				case "dateadd":
					{
						string p = Part(ps[0]); var k = Co(A(1), "int"); string x = Co(A(2), "ts").S;
						string unit = p == "quarter" ? "3 months" : p == "doy" || p == "dw" ? "1 day" : p == "millisecond" ? "1 millisecond" : "1 " + p;
						return new E("((" + x + ")::timestamp + (" + k.S + ") * interval '" + unit + "')", "ts");
					}
				case "datediff":
					{
						string p = Part(ps[0]); string a = Co(A(1), "ts").S, b = Co(A(2), "ts").S;
						switch (p)
						{
							case "day": case "doy": case "dw": return new E("((" + b + ")::date - (" + a + ")::date)", "int");
							case "year": return new E("(extract(year from " + b + ") - extract(year from " + a + "))::int", "int");
							case "quarter": return new E("((extract(year from " + b + ") - extract(year from " + a + "))*4 + extract(quarter from " + b + ") - extract(quarter from " + a + "))::int", "int");
							case "month": return new E("((extract(year from " + b + ") - extract(year from " + a + "))*12 + extract(month from " + b + ") - extract(month from " + a + "))::int", "int");
							case "week": return new E("((((" + b + ")::date - extract(dow from " + b + ")::int) - ((" + a + ")::date - extract(dow from " + a + ")::int)) / 7)", "int");
							default:
								int div = p == "hour" ? 3600 : p == "minute" ? 60 : 1;
								string tr = p == "millisecond" ? "milliseconds" : p;
								return new E("floor(extract(epoch from (date_trunc('" + tr + "', " + b + ") - date_trunc('" + tr + "', " + a + "))) " + (p == "millisecond" ? "* 1000" : "/ " + div) + ")::int", "int");
						}
					}
				case "count": case "count_big":
					{
						string inner = ps.Count == 0 || (ps[0] is ColumnReferenceExpression c && c.ColumnType == ColumnType.Wildcard) ? "*" : A(0).S;
						return new E("count(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "distinct " : "") + inner + ")" + (n == "count" ? "::int" : ""), n == "count" ? "int" : "bigint");
					}
				case "sum": case "avg": case "max": case "min":
					{
						var a = A(0); if (Str(a.T) && n != "max" && n != "min") a = Co(a, "float");
						if (a.T == "bool") a = Co(a, "int");
						string d = f.UniqueRowFilter == UniqueRowFilter.Distinct ? "distinct " : "";
						string r = n + "(" + d + a.S + ")";
						if ((n == "sum" || n == "avg") && a.T == "int") r = (n == "avg" ? "trunc(" + r + ")" : r) + "::int";
						if (n == "sum" && a.T == "bigint") r += "::bigint";
						if (n == "avg" && a.T == "bigint") r = "trunc(" + r + ")::bigint";
						return new E(r, a.T == "str" ? "text" : a.T) { Ci = a.Ci };
					}
				// IDENT_CURRENT's table name argument is never read; SQL Server returns the last
				// identity of that table from any session, not the session's last sequence value.
				case "scope_identity": case "ident_current": return new E("lastval()::numeric", "numeric");
				case "object_id": return new E("ms_object_id(" + TextOf(A(0)) + ")", "int");
				case "isnumeric": return new E("ms_isnumeric((" + TextOf(A(0)) + ")::text)", "int");
				case "isdate": return new E("ms_isdate((" + TextOf(A(0)) + ")::text)", "int");
				case "db_name": return K(Q(S.Db), "str", S.Db);
				case "eomonth": return new E("(date_trunc('month', " + Co(A(0), "ts").S + ") + interval '1 month - 1 day')", "ts");
				case "concat": return new E("concat(" + string.Join(", ", ps.Select(p => TextOf(X(p, sc)))) + ")", "text");
			}
			throw new SqlError("'" + f.FunctionName.Value + "' is not a recognized built-in function name.", 195);
		}

		static FunctionCall Strip(FunctionCall f)
		{
			var g = new FunctionCall { FunctionName = f.FunctionName, UniqueRowFilter = f.UniqueRowFilter };
			foreach (var p in f.Parameters) g.Parameters.Add(p);
			return g;
		}

		E Conv(DataTypeReference dt, E e, int style)
		{
			string t = TypeOf(dt);
			string n = (dt is SqlDataTypeReference sd ? sd.SqlDataTypeOption.ToString() : dt.Name.BaseIdentifier.Value).ToLowerInvariant();
			if (t == "str")
			{
				int len = -1;
				if (dt is SqlDataTypeReference s2 && s2.Parameters.Count > 0 && s2.Parameters[0] is IntegerLiteral il) len = int.Parse(il.Value);
				string r;
				if (e.T == "ts")
				{
					string fmt;
					switch (style)
					{
						case 23: fmt = "YYYY-MM-DD"; break;
						case 120: case 20: fmt = "YYYY-MM-DD HH24:MI:SS"; break;
						case 121: case 21: case 126: case 127: fmt = style >= 126 ? "YYYY-MM-DD\"T\"HH24:MI:SS.MS" : "YYYY-MM-DD HH24:MI:SS.MS"; break;
						case 112: fmt = "YYYYMMDD"; break;
						case 111: fmt = "YYYY/MM/DD"; break;
						case 102: fmt = "YYYY.MM.DD"; break;
						case 101: fmt = "MM/DD/YYYY"; break;
						case 103: fmt = "DD/MM/YYYY"; break;
						case 108: case 8: case 24: fmt = "HH24:MI:SS"; break;
						// Styles not listed, such as 104 (dd.mm.yyyy), fall back to this default
						// format instead of the format SQL Server gives for them.
						default: fmt = "Mon DD YYYY HH12:MIAM"; break;
					}
					r = "to_char(" + e.S + ", '" + fmt + "')";
				}
				else if (e.T == "float" && style < 0) r = "ms_floatstr(" + e.S + ")";
				else r = TextOf(e);
				if (e.T != "str" && e.T != "text" && e.T != "null") r = "(" + r + ")::text";
				if (len > 0) r = "left((" + r + ")::text, " + len + ")";
				if (e.Const && e.T == "str" && len < 0) return e;
				return new E(r, "text");
			}
			string pt = Pt(t == "timestamp" ? "ts" : t);
			var c = Co(e, pt);
			if (n == "date" && pt == "ts") return new E("(" + c.S + ")::date::timestamp", "ts");
			if (n == "decimal" || n == "numeric" || n == "money") return new E("(" + c.S + ")::" + PgType(dt), "numeric");
			if (n == "real") return new E("(" + c.S + ")::real", "float");
			if (pt == "int" && c.T == "int") return c;
			return c.T == pt ? c : new E("(" + c.S + ")::" + PgType(dt), pt);
		}

		// ---------- predicates ----------

		string Cmp(E a, string op, E b)
		{
			if (Str(a.T) && Str(b.T))
			{
				bool both = a.Const && b.Const;
				string l = a.Ci || (a.Const && !both) ? a.S : "(" + a.S + ")::citext", r = b.Ci || (b.Const && !both) ? b.S : "(" + b.S + ")::citext";
				return l + " " + op + " " + r;
			}
			if ((Str(a.T) && b.T == "any") || (Str(b.T) && a.T == "any"))
				return "(" + a.S + ")::citext " + op + " (" + b.S + ")::citext";
			return a.S + " " + op + " " + b.S;
		}

		public string P(BooleanExpression b, Scope sc)
		{
			switch (b)
			{
				case BooleanComparisonExpression c:
					{
						E l = X(c.FirstExpression, sc), r = X(c.SecondExpression, sc);
						Unify(ref l, ref r);
						string op;
						switch (c.ComparisonType)
						{
							case BooleanComparisonType.Equals: op = "="; break;
							case BooleanComparisonType.GreaterThan: op = ">"; break;
							case BooleanComparisonType.LessThan: op = "<"; break;
							case BooleanComparisonType.GreaterThanOrEqualTo: case BooleanComparisonType.NotLessThan: op = ">="; break;
							case BooleanComparisonType.LessThanOrEqualTo: case BooleanComparisonType.NotGreaterThan: op = "<="; break;
							default: op = "<>"; break;
						}
						return Cmp(l, op, r);
					}
				case BooleanBinaryExpression bb:
					return "(" + P(bb.FirstExpression, sc) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + P(bb.SecondExpression, sc) + ")";
				case BooleanNotExpression n: return "(NOT " + P(n.Expression, sc) + ")";
				case BooleanParenthesisExpression p: return "(" + P(p.Expression, sc) + ")";
				case BooleanIsNullExpression i: return "(" + X(i.Expression, sc).S + (i.IsNot ? " IS NOT NULL)" : " IS NULL)");
				case LikePredicate lk:
					{
						// ILIKE treats [ and ] as ordinary characters, so a SQL Server pattern
						// such as '[a-c]%' does not match by character range here.
						string r = "((" + TextOf(X(lk.FirstExpression, sc)) + ")::text " + (lk.NotDefined ? "NOT " : "") + "ILIKE (" + TextOf(X(lk.SecondExpression, sc)) + ")::text";
						if (lk.EscapeExpression != null) r += " ESCAPE " + X(lk.EscapeExpression, sc).S;
						return r + ")";
					}
				case InPredicate ip:
					{
						var e = X(ip.Expression, sc);
						if (ip.Subquery != null)
						{
							List<E> cols;
							string q = Query(ip.Subquery.QueryExpression, sc, out cols, null, false);
							E l = e;
							if (cols.Count > 0 && Str(e.T) && Str(cols[0].T)) l = new E("(" + e.S + ")::citext", e.T);
							return "(" + l.S + (ip.NotDefined ? " NOT IN (" : " IN (") + q + "))";
						}
						var vs = ip.Values.Select(v => X(v, sc)).ToList();
						string t = e.T;
						var parts = vs.Select(v => { var a = e; var bb2 = v; Unify(ref a, ref bb2); return bb2.S; });
						string left = Str(e.T) && !e.Ci ? "(" + e.S + ")::citext" : e.S;
						if (vs.Any(v => !Str(v.T)) && Str(e.T)) { left = Co(e, vs.First(v => !Str(v.T)).T).S; parts = vs.Select(v => v.S); }
						return "(" + left + (ip.NotDefined ? " NOT IN (" : " IN (") + string.Join(", ", parts) + "))";
					}
				case ExistsPredicate ex:
					{
						List<E> cols;
						return "EXISTS (" + Query(ex.Subquery.QueryExpression, sc, out cols, null, false) + ")";
					}
				case BooleanTernaryExpression t:
					{
						E a = X(t.FirstExpression, sc), l = X(t.SecondExpression, sc), h = X(t.ThirdExpression, sc);
						E a2 = a; Unify(ref a, ref l); Unify(ref a2, ref h);
						return (t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? "(NOT " : "(") + "(" + Cmp(a, ">=", l) + " AND " + Cmp(a2, "<=", h) + "))";
					}
			}
			throw new SqlError("unsupported condition: " + b.GetType().Name);
		}
	}
}
