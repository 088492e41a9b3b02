// A stand-in for SQL Server for this project's tests and runs: translation of queries, INSERT/UPDATE/DELETE and
// CREATE TABLE from T-SQL to PostgreSQL (see Tr.cs for expressions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlStandIn
{
	public partial class Tr
	{
		Dictionary<TSqlFragment, string> derived = new Dictionary<TSqlFragment, string>();
		static string QN(string n) { return "\"" + n.Replace("\"", "\"\"") + "\""; }

		Dictionary<string, List<ColInfo>> ctes = new Dictionary<string, List<ColInfo>>(StringComparer.OrdinalIgnoreCase);
		List<ColInfo> Cols(string table) { List<ColInfo> c; return ctes.TryGetValue(table, out c) ? c : S.Cols(table); }

		// WITH ... for a statement that has common table expressions.
		public string With(TSqlStatement st)
		{
			var w = (st as StatementWithCtesAndXmlNamespaces)?.WithCtesAndXmlNamespaces;
			if (w == null || w.CommonTableExpressions.Count == 0) return "";
			var parts = new List<string>();
			foreach (var c in w.CommonTableExpressions)
			{
				List<E> cols;
				string q = Query(c.QueryExpression, null, out cols, null, false);
				var names = c.Columns.Count > 0 ? c.Columns.Select(i => i.Value).ToList() : cols.Select(e => e.Name ?? "").ToList();
				ctes[c.ExpressionName.Value] = names.Select((nm, i) => new ColInfo { Name = nm.ToLowerInvariant(), Declared = nm, T = i < cols.Count ? cols[i].T : "any", Ci = i < cols.Count && cols[i].Ci }).ToList();
				parts.Add(Id(c.ExpressionName.Value) + " (" + string.Join(", ", names.Select(Id)) + ") AS (" + q + ")");
			}
			return "WITH RECURSIVE " + string.Join(", ", parts) + " ";
		}

		void Collect(TableReference t, Scope sc)
		{
			switch (t)
			{
				case NamedTableReference n when IsSysDb(n):
					sc.T.Add((n.Alias?.Value, "databases", new List<ColInfo> { new ColInfo { Name = "name", Declared = "name", T = "text" } }));
					break;
				case NamedTableReference n:
					sc.T.Add((n.Alias?.Value, Tbl(n.SchemaObject), Cols(Tbl(n.SchemaObject))));
					break;
				case VariableTableReference v:
					sc.T.Add((v.Alias?.Value, v.Variable.Name, Cols(v.Variable.Name)));
					break;
				case QualifiedJoin j: Collect(j.FirstTableReference, sc); Collect(j.SecondTableReference, sc); break;
				case UnqualifiedJoin u: Collect(u.FirstTableReference, sc); Collect(u.SecondTableReference, sc); break;
				case JoinParenthesisTableReference p: Collect(p.Join, sc); break;
				case QueryDerivedTable d:
					{
						List<E> cols;
						string q = Query(d.QueryExpression, sc, out cols, null, false);
						derived[d] = q;
						var ci = cols.Select(c => new ColInfo { Name = (c.Name ?? "").ToLowerInvariant(), Declared = c.Name, T = c.T, Ci = c.Ci }).ToList();
						sc.T.Add((d.Alias.Value, d.Alias.Value, ci));
						break;
					}
				// Other table sources, such as table-valued functions, PIVOT or OPENJSON, raise
				// SqlError here, whereas SQL Server accepts them.
				default: throw new SqlError("unsupported table reference: " + t.GetType().Name);
			}
		}

		static bool IsSysDb(NamedTableReference n)
		{
			return string.Equals(n.SchemaObject.SchemaIdentifier?.Value, "sys", StringComparison.OrdinalIgnoreCase) && string.Equals(n.SchemaObject.BaseIdentifier.Value, "databases", StringComparison.OrdinalIgnoreCase);
		}

		string From(TableReference t, Scope sc)
		{
			switch (t)
			{
				case NamedTableReference n when IsSysDb(n):
					// Unlike SQL Server's sys.databases, which has many columns and also lists
					// master, tempdb, model and msdb, this one has only a name column and leaves
					// out template databases and the one named postgres.
					return "(select datname::text as name from pg_database where not datistemplate and datname <> 'postgres') " + Id(n.Alias?.Value ?? "databases");
				case NamedTableReference n: return Id(Tbl(n.SchemaObject)) + (n.Alias != null ? " " + Id(n.Alias.Value) : "");
				case VariableTableReference v: return Id(v.Variable.Name) + (v.Alias != null ? " " + Id(v.Alias.Value) : "");
				case JoinParenthesisTableReference p: return "(" + From(p.Join, sc) + ")";
				case QueryDerivedTable d: return "(" + derived[d] + ") " + Id(d.Alias.Value);
				case QualifiedJoin j:
					{
						string k = j.QualifiedJoinType == QualifiedJoinType.Inner ? " INNER JOIN " : j.QualifiedJoinType == QualifiedJoinType.LeftOuter ? " LEFT JOIN " : j.QualifiedJoinType == QualifiedJoinType.RightOuter ? " RIGHT JOIN " : " FULL JOIN ";
						return From(j.FirstTableReference, sc) + k + From(j.SecondTableReference, sc) + " ON " + P(j.SearchCondition, sc);
					}
				case UnqualifiedJoin u:
					{
						string a = From(u.FirstTableReference, sc), b = From(u.SecondTableReference, sc);
						switch (u.UnqualifiedJoinType)
						{
							case UnqualifiedJoinType.CrossJoin: return a + " CROSS JOIN " + b;
							case UnqualifiedJoinType.CrossApply: return a + " CROSS JOIN LATERAL " + b;
							default: return a + " LEFT JOIN LATERAL " + b + " ON true";
						}
					}
			}
			throw new SqlError("unsupported table reference");
		}

		string FromClause(FromClause f, Scope sc)
		{
			foreach (var t in f.TableReferences) Collect(t, sc);
			return string.Join(", ", f.TableReferences.Select(t => From(t, sc)));
		}

		// Translates a query; cols receives the output columns (name, type); want gives target types (INSERT ... SELECT);
		// vars receives the variables of SELECT @v = ... items.
		public string Query(QueryExpression q, Scope up, out List<E> cols, List<string> want, bool lowerNames, List<(string, AssignmentKind)> vars = null)
		{
			string r;
			switch (q)
			{
				case QuerySpecification qs: r = Spec(qs, up, out cols, want, lowerNames, vars); break;
				case QueryParenthesisExpression p: r = "(" + Query(p.QueryExpression, up, out cols, want, lowerNames, vars) + ")"; break;
				case BinaryQueryExpression b:
					{
						List<E> c2;
						string a = Query(b.FirstQueryExpression, up, out cols, want, lowerNames);
						if (want == null)
						{
							// numbers take the type of higher precedence of both branches, as SQL Server's UNION does
							Query(b.SecondQueryExpression, up, out c2, null, lowerNames);
							var rank = new List<string> { "int", "bigint", "numeric", "float" };
							var wide = cols.Select((x, i) => i < c2.Count && rank.IndexOf(c2[i].T) > rank.IndexOf(x.T) && rank.IndexOf(x.T) >= 0 ? c2[i].T : null).ToList();
							if (wide.Any(t => t != null))
								a = Query(b.FirstQueryExpression, up, out cols, cols.Select((x, i) => wide[i] ?? (x.T == "str" ? "text" : x.T)).ToList(), lowerNames);
						}
						string c = Query(b.SecondQueryExpression, up, out c2, cols.Select(x => x.T == "str" ? "text" : x.T).ToList(), lowerNames);
						string op = b.BinaryQueryExpressionType == BinaryQueryExpressionType.Union ? " UNION " : b.BinaryQueryExpressionType == BinaryQueryExpressionType.Except ? " EXCEPT " : " INTERSECT ";
						r = "(" + a + ")" + op + (b.All ? "ALL " : "") + "(" + c + ")";
						break;
					}
				default: throw new SqlError("unsupported query");
			}
			return r;
		}

		string Spec(QuerySpecification qs, Scope up, out List<E> cols, List<string> want, bool lowerNames, List<(string, AssignmentKind)> vars)
		{
			var sc = new Scope(up);
			string from = qs.FromClause != null ? FromClause(qs.FromClause, sc) : null;
			cols = new List<E>();
			var items = new List<string>();
			foreach (var el in qs.SelectElements)
			{
				switch (el)
				{
					case SelectStarExpression st:
						{
							var ts = st.Qualifier == null ? sc.T : sc.T.Where(t => string.Equals(t.alias ?? t.table, st.Qualifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase)).ToList();
							if (st.Qualifier != null && ts.Count == 0) ts = sc.T.Where(t => string.Equals(t.table, st.Qualifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase)).ToList();
							foreach (var t in ts)
							{
								string qn = Id(t.alias ?? t.table);
								if (t.cols == null) { items.Add(qn + ".*"); continue; }
								foreach (var c in t.cols)
								{
									var e = new E(qn + "." + Id(c.Name), c.T) { Name = c.Declared, Ci = c.Ci };
									if (want != null && cols.Count < want.Count) e = Named(Co(e, want[cols.Count]), c.Declared);
									items.Add(e.S + " AS " + QN(lowerNames ? c.Name : c.Declared));
									cols.Add(e);
								}
							}
							break;
						}
					case SelectScalarExpression ss:
						{
							var e = X(ss.Expression, sc);
							string name = ss.ColumnName?.Value ?? (ss.Expression is ColumnReferenceExpression cr && cr.ColumnType != ColumnType.Wildcard ? cr.MultiPartIdentifier.Identifiers.Last().Value : null);
							if (want != null && cols.Count < want.Count) e = Co(e, want[cols.Count]);
							else if (e.T == "str") e = new E("(" + e.S + ")::text", "text") { Const = e.Const, V = e.V };
							else if (e.T == "null" && want == null) e = new E("NULL::text", "text");
							e.Name = name;
							items.Add(e.S + " AS " + (name == null ? "\"?column?\"" : QN(lowerNames ? name.ToLowerInvariant() : name)));
							cols.Add(e);
							break;
						}
					case SelectSetVariable sv:
						{
							if (vars == null) throw new SqlError("variable assignment is not allowed here");
							var e = X(sv.Expression, sc);
							vars.Add((sv.Variable.Name.TrimStart('@'), sv.AssignmentKind));
							items.Add(e.S + " AS " + QN("v" + items.Count));
							cols.Add(e);
							break;
						}
				}
			}
			var sb = new StringBuilder("SELECT ");
			if (qs.UniqueRowFilter == UniqueRowFilter.Distinct) sb.Append("DISTINCT ");
			sb.Append(string.Join(", ", items));
			if (from != null) sb.Append(" FROM ").Append(from);
			if (qs.WhereClause != null) sb.Append(" WHERE ").Append(P(qs.WhereClause.SearchCondition, sc));
			if (qs.GroupByClause != null)
				sb.Append(" GROUP BY ").Append(string.Join(", ", qs.GroupByClause.GroupingSpecifications.Select(g => g is ExpressionGroupingSpecification eg ? X(eg.Expression, sc).S : throw new SqlError("unsupported GROUP BY"))));
			if (qs.HavingClause != null) sb.Append(" HAVING ").Append(P(qs.HavingClause.SearchCondition, sc));
			if (qs.OrderByClause != null)
			{
				var outs = cols;
				sb.Append(" ORDER BY ").Append(string.Join(", ", qs.OrderByClause.OrderByElements.Select(o =>
				{
					string x;
					if (o.Expression is ColumnReferenceExpression c && c.MultiPartIdentifier.Count == 1 && outs.Count(k => string.Equals(k.Name, c.MultiPartIdentifier[0].Value, StringComparison.OrdinalIgnoreCase)) == 1
						&& !(outs.First(k => string.Equals(k.Name, c.MultiPartIdentifier[0].Value, StringComparison.OrdinalIgnoreCase)).S.EndsWith("." + Id(c.MultiPartIdentifier[0].Value))))
						x = QN(outs.First(k => string.Equals(k.Name, c.MultiPartIdentifier[0].Value, StringComparison.OrdinalIgnoreCase)).Name);
					else if (o.Expression is IntegerLiteral il) x = il.Value;
					else x = X(o.Expression, sc).S;
					return x + (o.SortOrder == SortOrder.Descending ? " DESC NULLS LAST" : " NULLS FIRST");
				})));
			}
			// PERCENT and WITH TIES of TOP are ignored, so TOP 10 PERCENT gives ten rows, while
			// SQL Server returns a tenth of the rows, or adds the rows tied with the last one.
			if (qs.TopRowFilter != null) sb.Append(" LIMIT ").Append(Co(X(qs.TopRowFilter.Expression, sc), "bigint").S);
			// No ORDER BY is required here, unlike SQL Server, which rejects OFFSET without ORDER
			// BY.
			if (qs.OffsetClause != null)
				sb.Append(" OFFSET ").Append(X(qs.OffsetClause.OffsetExpression, sc).S).Append(" LIMIT ").Append(X(qs.OffsetClause.FetchExpression, sc).S);
			return sb.ToString();
		}

		static E Named(E e, string n) { e.Name = n; return e; }

		// ---------- INSERT / UPDATE / DELETE ----------

		string TargetName(TableReference t)
		{
			if (t is NamedTableReference n) return Tbl(n.SchemaObject);
			if (t is VariableTableReference v) return v.Variable.Name;
			throw new SqlError("unsupported target");
		}

		List<ColInfo> MustCols(string t)
		{
			var c = Cols(t);
			if (c == null) throw new SqlError("Invalid object name '" + t + "'.", 208);
			return c;
		}

		public string Insert(InsertStatement ins, Scope up)
		{
			var sp = ins.InsertSpecification;
			string tn = TargetName(sp.Target);
			var cols = MustCols(tn);
			List<ColInfo> target;
			if (sp.Columns.Count > 0)
				target = sp.Columns.Select(c =>
				{
					string n = c.MultiPartIdentifier.Identifiers.Last().Value.ToLowerInvariant();
					return cols.FirstOrDefault(x => x.Name == n) ?? throw new SqlError("Invalid column name '" + n + "'.", 207);
				}).ToList();
			else target = cols.Where(c => !c.Ident).ToList();
			var types = target.Select(c => c.T).ToList();
			var sb = new StringBuilder("INSERT INTO " + Id(tn) + " (" + string.Join(", ", target.Select(c => Id(c.Name))) + ") ");
			switch (sp.InsertSource)
			{
				case ValuesInsertSource v:
					if (v.IsDefaultValues) return "INSERT INTO " + Id(tn) + " DEFAULT VALUES";
					sb.Append("VALUES ");
					sb.Append(string.Join(", ", v.RowValues.Select(rv =>
					{
						// The same error, number 109 with this text, is raised whether a row has
						// more or fewer values than target columns, while SQL Server reports the
						// two cases with different messages.
						if (rv.ColumnValues.Count != types.Count) throw new SqlError("There are fewer columns in the INSERT statement than values specified in the VALUES clause.", 109);
						var sc = new Scope(up);
						return "(" + string.Join(", ", rv.ColumnValues.Select((x, i) => Co(X(x, sc), types[i]).S)) + ")";
					})));
					return sb.ToString();
				case SelectInsertSource s:
					{
						List<E> oc;
						sb.Append(Query(s.Select, up, out oc, types, false));
						return sb.ToString();
					}
			}
			throw new SqlError("unsupported INSERT source");
		}

		// UPDATE and DELETE with or without a FROM clause.
		public string UpdDel(TableReference target, FromClause from, WhereClause where, IList<SetClause> sets, Scope up)
		{
			string tn = TargetName(target);
			var sc = new Scope(up);
			string fromSql = null, join = null, realTable = tn, alias = null;
			if (from != null)
			{
				fromSql = FromClause(from, sc);
				var m = sc.T.FirstOrDefault(t => string.Equals(t.alias, tn, StringComparison.OrdinalIgnoreCase));
				if (m.table == null) m = sc.T.FirstOrDefault(t => t.alias == null && string.Equals(t.table, tn, StringComparison.OrdinalIgnoreCase));
				// a table named once in FROM under an alias is the target itself, as SQL Server takes it
				if (m.table == null && sc.T.Count(t => string.Equals(t.table, tn, StringComparison.OrdinalIgnoreCase)) == 1) m = sc.T.First(t => string.Equals(t.table, tn, StringComparison.OrdinalIgnoreCase));
				if (m.table != null)
				{
					realTable = m.table; alias = "_u";
					join = "\"_u\".ctid = " + Id(m.alias ?? m.table) + ".ctid";
				}
				else sc.T.Insert(0, (null, tn, MustCols(tn)));
			}
			else sc.T.Add((null, tn, MustCols(tn)));
			var cols = MustCols(realTable);
			var sb = new StringBuilder();
			if (sets != null)
			{
				sb.Append("UPDATE " + Id(realTable) + (alias != null ? " AS \"_u\"" : "") + " SET ");
				sb.Append(string.Join(", ", sets.Select(s =>
				{
					var a = s as AssignmentSetClause ?? throw new SqlError("unsupported SET");
					// SQL Server allows SET @v = column = value in UPDATE; this stub raises
					// SqlError for it.
					if (a.Variable != null) throw new SqlError("SET @variable in UPDATE is not supported");
					string cn = a.Column.MultiPartIdentifier.Identifiers.Last().Value.ToLowerInvariant();
					var ci = cols.FirstOrDefault(c => c.Name == cn) ?? throw new SqlError("Invalid column name '" + cn + "'.", 207);
					E v = X(a.NewValue, sc);
					if (a.AssignmentKind != AssignmentKind.Equals)
					{
						// Only +=, -= and *= keep their meaning, and %=, &=, |= and ^= all become
						// division here, unlike SQL Server, which applies modulo or the bitwise
						// operator.
						string op = a.AssignmentKind == AssignmentKind.AddEquals ? "+" : a.AssignmentKind == AssignmentKind.SubtractEquals ? "-" : a.AssignmentKind == AssignmentKind.MultiplyEquals ? "*" : "/";
						var cur = Column(a.Column, sc);
						v = op == "+" && Str(ci.T) ? new E("(" + cur.S + " || " + TextOf(v) + ")", "text") : new E("(" + cur.S + " " + op + " " + Co(v, ci.T).S + ")", ci.T);
					}
					return Id(cn) + " = " + Co(v, ci.T).S;
				})));
				if (fromSql != null) sb.Append(" FROM " + fromSql);
			}
			else
			{
				sb.Append("DELETE FROM " + Id(realTable) + (alias != null ? " AS \"_u\"" : ""));
				if (fromSql != null) sb.Append(" USING " + fromSql);
			}
			var conds = new List<string>();
			if (join != null) conds.Add(join);
			if (where != null)
			{
				if (where.Cursor != null) throw new SqlError("WHERE CURRENT OF is not supported");
				conds.Add(P(where.SearchCondition, sc));
			}
			if (conds.Count > 0) sb.Append(" WHERE " + string.Join(" AND ", conds));
			return sb.ToString();
		}

		// ---------- CREATE TABLE ----------

		public List<string> CreateTable(string name, TableDefinition def)
		{
			bool temp = name.StartsWith("#") || name.StartsWith("@");
			var outs = new List<string>();
			var parts = new List<string>();
			var comments = new List<string>();
			foreach (var c in def.ColumnDefinitions)
			{
				string cn = c.ColumnIdentifier.Value;
				if (c.ComputedColumnExpression != null) throw new SqlError("computed columns are not supported");
				string pt = PgType(c.DataType);
				var sb = new StringBuilder(Id(cn) + " " + pt);
				if (c.IdentityOptions != null)
				{
					string seed = c.IdentityOptions.IdentitySeed != null ? X(c.IdentityOptions.IdentitySeed, null).S : "1";
					string inc = c.IdentityOptions.IdentityIncrement != null ? X(c.IdentityOptions.IdentityIncrement, null).S : "1";
					// BY DEFAULT lets an INSERT give an identity column an explicit value without
					// SET IDENTITY_INSERT ON, which SQL Server refuses.
					sb.Append(" GENERATED BY DEFAULT AS IDENTITY (START WITH " + seed + " INCREMENT BY " + inc + ")");
				}
				if (c.DefaultConstraint != null)
					sb.Append(" DEFAULT " + Co(X(c.DefaultConstraint.Expression, new Scope(null)), Pt(TypeOf(c.DataType))).S);
				// Column CHECK and FOREIGN KEY constraints are dropped without error, so they are
				// not enforced as they would be in SQL Server.
				foreach (var k in c.Constraints)
				{
					if (k is NullableConstraintDefinition nc) sb.Append(nc.Nullable ? " NULL" : " NOT NULL");
					else if (k is UniqueConstraintDefinition u) sb.Append(u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE");
					else if (k is DefaultConstraintDefinition d) sb.Append(" DEFAULT " + Co(X(d.Expression, new Scope(null)), Pt(TypeOf(c.DataType))).S);
				}
				parts.Add(sb.ToString());
				if (cn != cn.ToLowerInvariant()) comments.Add("COMMENT ON COLUMN " + Id(name) + "." + Id(cn) + " IS " + Q(cn));
			}
			// Table-level CHECK and FOREIGN KEY constraints are likewise dropped, and only PRIMARY
			// KEY and UNIQUE are kept.
			foreach (var k in def.TableConstraints)
				if (k is UniqueConstraintDefinition u)
					parts.Add((u.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", u.Columns.Select(x => Id(x.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
			outs.Add("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Id(name) + " (" + string.Join(", ", parts) + ")");
			outs.AddRange(comments);
			return outs;
		}
	}
}
