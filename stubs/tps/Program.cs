// A stand-in for the remote TPS web service (http://<host>/services/TPSService) for this project's runs and tests.
// It answers the three SOAP 1.1 calls of the client proxy src/Components/IM/GetoutdataXml.cs (document/literal,
// wrapped, namespace urn:TPSService) with real work on this machine's data:
//   queryDBList                                   the databases of the SQL Server replacement (stubs/sqlserver) as rowset XML
//                                                 rows compno, compdesc, hostid, dbno, dbdesc (as aimremotehosti stores them);
//   queryDataFromSP(hostdb, hostid, spName, sql)  "exec spName @sql" on database hostdb; every result set as rowset XML;
//   queryPartsPic(dbName, userno, password, partsXml)  after checking the user against asyuser of database dbName, the
//                                                 picture files of each partno of the posted rows, found in the --pics folder
//                                                 as <partno>.<ext>, <partno>_<anything>.<ext> or <partno>/<any>.<ext>;
//                                                 rows partno, filename, url (the url is served by GET /pics/<filename>).
// Errors are SOAP faults (HTTP 500), which the proxy raises as SoapException.
// Run: dotnet stubs/tps/bin/tps.dll --port 8091 --sql "Data Source=127.0.0.1,1433;User ID=sa;Password=sa" --pics <dir>
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace TpsStandIn
{
	static class Program
	{
		// must match GetoutdataXml.ServiceNamespace
		const string ServiceNs = "urn:TPSService";
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string RowsetUri = "urn:schemas-microsoft-com:rowset";
		const string RowUri = "#RowsetSchema";
		// the root of a rowset document, as renrato.Components.common.ConvertXml.initData
		const string InitData = "<xml xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00C04FC2D29E\" xmlns:rs=\"" + RowsetUri + "\" xmlns:z=\"" + RowUri + "\"></xml>";
		static readonly string[] PictureTypes = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
		static readonly string[] SystemDatabases = { "master", "tempdb", "model", "msdb", "postgres", "template0", "template1" };

		static string sqlConnection = "Data Source=127.0.0.1,1433;User ID=sa;Password=sa";
		static string picsDir = "pics";

		static int Main(string[] args)
		{
			int port = 8091;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--sql": sqlConnection = args[i + 1]; break;
					case "--pics": picsDir = args[i + 1]; break;
					default: Console.Error.WriteLine("usage: tps [--port N] [--sql connection-string] [--pics dir]"); return 2;
				}
			}
			picsDir = Path.GetFullPath(picsDir);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			Console.WriteLine("tps: listening on http://127.0.0.1:" + port + "/services/TPSService, pictures from " + picsDir);
			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
			}
		}

		static void Handle(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath;
			try
			{
				if (ctx.Request.HttpMethod == "POST" && path.TrimEnd('/').Equals("/services/TPSService", StringComparison.OrdinalIgnoreCase))
					Soap(ctx);
				else if (ctx.Request.HttpMethod == "GET" && path.StartsWith("/pics/"))
					Picture(ctx, Uri.UnescapeDataString(path.Substring(6)));
				else
					Send(ctx, 404, "text/plain", "not found");
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("tps: " + path + ": " + e.Message);
			}
			finally
			{
				ctx.Response.Close();
			}
		}

		static void Soap(HttpListenerContext ctx)
		{
			string op = "?";
			try
			{
				XmlDocument request = new XmlDocument();
				request.XmlResolver = null;
				request.Load(ctx.Request.InputStream);
				XmlElement body = Children(request.DocumentElement).FirstOrDefault(e => e.LocalName == "Body");
				XmlElement call = body == null ? null : Children(body).FirstOrDefault();
				if (call == null)
					throw new ArgumentException("no SOAP body");
				op = call.LocalName;
				Func<string, string> arg = name => Children(call).FirstOrDefault(e => e.LocalName == name)?.InnerText ?? "";
				string result;
				switch (op)
				{
					case "queryDBList": result = QueryDBList(); break;
					case "queryDataFromSP": result = QueryDataFromSP(arg("hostdb"), arg("hostid"), arg("spName"), arg("sql")); break;
					case "queryPartsPic": result = QueryPartsPic(arg("dbName"), arg("userno"), arg("password"), arg("partsXml"), ctx.Request.Url.Authority); break;
					default: throw new ArgumentException("unknown operation " + op);
				}
				Console.WriteLine("tps: " + op + " ok");
				Send(ctx, 200, "text/xml; charset=utf-8", Envelope(w =>
				{
					w.WriteStartElement(op + "Response", ServiceNs);
					w.WriteElementString(op + "Return", ServiceNs, result);
					w.WriteEndElement();
				}));
			}
			catch (Exception e)
			{
				Console.WriteLine("tps: " + op + " failed: " + e.Message);
				Send(ctx, 500, "text/xml; charset=utf-8", Envelope(w =>
				{
					w.WriteStartElement("soap", "Fault", SoapNs);
					w.WriteElementString("faultcode", (e is ArgumentException ? "soap:Client" : "soap:Server"));
					w.WriteElementString("faultstring", e.Message);
					w.WriteElementString("detail", "");
					w.WriteEndElement();
				}));
			}
		}

		// The databases of the SQL Server replacement, each with the company its asycompany holds.
		static string QueryDBList()
		{
			string login = new SqlConnectionStringBuilder(sqlConnection).UserID;
			List<string> names = new List<string>();
			using (SqlConnection cn = Open(null))
			{
				DataTable dbs;
				try
				{
					dbs = Query(cn, "select name from sys.databases order by name").Tables[0];
				}
				catch (SqlException)
				{
					// a server without the catalog view: the database of the connection string
					dbs = Query(cn, "select db_name() as name").Tables[0];
				}
				foreach (DataRow r in dbs.Rows)
				{
					string name = Convert.ToString(r[0]);
					if (!SystemDatabases.Contains(name, StringComparer.OrdinalIgnoreCase))
						names.Add(name);
				}
			}
			DataTable list = new DataTable("Table");
			foreach (string c in new[] { "compno", "compdesc", "hostid", "dbno", "dbdesc" })
				list.Columns.Add(c);
			foreach (string db in names)
			{
				string compno = db, compdesc = db;
				try
				{
					using (SqlConnection cn = Open(db))
					{
						DataTable comp = Query(cn, "select * from asycompany").Tables[0];
						if (comp.Rows.Count > 0)
						{
							compno = Field(comp.Rows[0], "compno", "compid", "compcode") ?? db;
							compdesc = Field(comp.Rows[0], "compdesc", "compname", "fullname", "shortname") ?? db;
						}
					}
				}
				catch (SqlException)
				{
					// a database without asycompany is listed under its own name
				}
				list.Rows.Add(compno, compdesc, login, db, db);
			}
			DataSet ds = new DataSet();
			ds.Tables.Add(list);
			return Rowset(ds);
		}

		// "exec spName @sql" on database hostdb as the login hostid; all result sets as one rowset.
		static string QueryDataFromSP(string hostdb, string hostid, string spName, string sql)
		{
			string login = new SqlConnectionStringBuilder(sqlConnection).UserID;
			if (hostdb.Trim() == "")
				throw new ArgumentException("hostdb is empty");
			if (hostid.Trim() != "" && !hostid.Trim().Equals(login, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("hostid " + hostid + " is not a login of this host");
			if (!Regex.IsMatch(spName, @"^[A-Za-z_#][\w#$@]*(\.[A-Za-z_#][\w#$@]*){0,2}$"))
				throw new ArgumentException("not a procedure name: " + spName);
			string quoted = string.Join(".", spName.Split('.').Select(p => "[" + p + "]"));
			using (SqlConnection cn = Open(hostdb.Trim()))
				return Rowset(Query(cn, "exec " + quoted + " @sql", new SqlParameter("@sql", SqlDbType.NVarChar, -1) { Value = sql ?? "" }));
		}

		// The pictures of the posted part numbers, after checking userno/password against asyuser of database dbName.
		static string QueryPartsPic(string dbName, string userno, string password, string partsXml, string authority)
		{
			if (dbName.Trim() == "")
				throw new ArgumentException("dbName is empty");
			using (SqlConnection cn = Open(dbName.Trim()))
			{
				DataTable user = Query(cn, "select password from asyuser where userno=@userno", new SqlParameter("@userno", userno ?? "")).Tables[0];
				if (user.Rows.Count == 0 || DeCode(Convert.ToString(user.Rows[0][0])) != (password ?? ""))
					throw new ArgumentException("login failed for user " + userno);
			}
			XmlDocument parts = new XmlDocument();
			parts.XmlResolver = null;
			parts.LoadXml(partsXml);
			List<string> partnos = new List<string>();
			foreach (XmlElement e in parts.SelectNodes("//*[@partno]"))
			{
				string p = e.GetAttribute("partno").Trim();
				if (p != "" && !partnos.Contains(p))
					partnos.Add(p);
			}
			DataTable list = new DataTable("Table");
			foreach (string c in new[] { "partno", "filename", "url" })
				list.Columns.Add(c);
			List<string> files = Directory.Exists(picsDir)
				? Directory.GetFiles(picsDir, "*", SearchOption.AllDirectories)
					.Where(f => PictureTypes.Contains(Path.GetExtension(f).ToLowerInvariant()))
					.Select(f => Path.GetRelativePath(picsDir, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal).ToList()
				: new List<string>();
			foreach (string p in partnos)
			{
				foreach (string f in files)
				{
					string dir = Path.GetDirectoryName(f), name = Path.GetFileNameWithoutExtension(f);
					bool match = dir == ""
						? name.Equals(p, StringComparison.OrdinalIgnoreCase) || name.StartsWith(p + "_", StringComparison.OrdinalIgnoreCase)
						: dir.Equals(p, StringComparison.OrdinalIgnoreCase);
					if (match)
						list.Rows.Add(p, f, "http://" + authority + "/pics/" + string.Join("/", f.Split('/').Select(Uri.EscapeDataString)));
				}
			}
			DataSet ds = new DataSet();
			ds.Tables.Add(list);
			return Rowset(ds);
		}

		static void Picture(HttpListenerContext ctx, string relative)
		{
			string full = Path.GetFullPath(Path.Combine(picsDir, relative));
			if (!full.StartsWith(picsDir + Path.DirectorySeparatorChar) || !File.Exists(full))
			{
				Send(ctx, 404, "text/plain", "not found");
				return;
			}
			string ext = Path.GetExtension(full).ToLowerInvariant().TrimStart('.');
			ctx.Response.ContentType = ext == "jpg" ? "image/jpeg" : "image/" + ext;
			byte[] bytes = File.ReadAllBytes(full);
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static SqlConnection Open(string database)
		{
			SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(sqlConnection);
			if (database != null)
				b.InitialCatalog = database;
			b.Pooling = false;
			if (sqlConnection.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) < 0)
				b.ConnectTimeout = 5; // under the proxy's 10 s, so that a missing server comes back as a fault
			SqlConnection cn = new SqlConnection(b.ConnectionString);
			cn.Open();
			return cn;
		}

		static DataSet Query(SqlConnection cn, string sql, params SqlParameter[] parameters)
		{
			using (SqlCommand cmd = new SqlCommand(sql, cn))
			{
				cmd.Parameters.AddRange(parameters);
				DataSet ds = new DataSet();
				new SqlDataAdapter(cmd).Fill(ds);
				if (ds.Tables.Count == 0)
					ds.Tables.Add(new DataTable("Table"));
				return ds;
			}
		}

		static string Field(DataRow row, params string[] names)
		{
			foreach (string n in names)
			{
				if (row.Table.Columns.Contains(n) && !(row[n] is DBNull) && Convert.ToString(row[n]).Trim() != "")
					return Convert.ToString(row[n]).Trim();
			}
			return null;
		}

		// as renrato.Components.common.ConvertXml.DeCode: Base64 of UTF-8, else the text itself
		static string DeCode(string code)
		{
			try { return Encoding.UTF8.GetString(Convert.FromBase64String(code)); }
			catch (FormatException) { return code; }
		}

		// Every row of every table as a z:row under one rs:data, values as DataSet XML writes them, NULLs left out
		// (as renrato.Components.common.ConvertXml.NodesToAttributes).
		static string Rowset(DataSet ds)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(InitData);
			XmlElement data = doc.CreateElement("rs", "data", RowsetUri);
			XmlDocument source = new XmlDocument();
			source.LoadXml(ds.GetXml());
			foreach (XmlElement r in Children(source.DocumentElement))
			{
				XmlElement row = doc.CreateElement("z", "row", RowUri);
				foreach (XmlElement field in Children(r))
					row.SetAttribute(field.Name, field.InnerText);
				data.AppendChild(row);
			}
			doc.DocumentElement.AppendChild(data);
			return doc.DocumentElement.OuterXml;
		}

		static IEnumerable<XmlElement> Children(XmlNode node)
		{
			return node.ChildNodes.OfType<XmlElement>();
		}

		static string Envelope(Action<XmlWriter> content)
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("soap", "Envelope", SoapNs);
				w.WriteStartElement("soap", "Body", SoapNs);
				content(w);
				w.WriteEndElement();
				w.WriteEndElement();
			}
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + sb;
		}

		static void Send(HttpListenerContext ctx, int status, string type, string text)
		{
			byte[] bytes = new UTF8Encoding(false).GetBytes(text);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = type;
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}
	}
}
