/*
 * Tests that drive the production-progress pages over HTTP against a database seeded with plain
 * SQL inserts, then read the XML they return. Rows and Column pull row elements and one attribute
 * out of a response. Rpt fetches a dashboard page, and Save posts a configuration header with
 * defaults filled in. Order and Step insert order lines and production lines and return seqno as a
 * braced upper-case GUID, which later production lines take as their oseqno. The static
 * constructor seeds the shared P8-PD header that every Step row belongs to. The workbook test
 * writes an .xlsx under /tmp and points a shared directory and a document set at it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;
using static IM.Tests.Host;

namespace IM.Tests
{
	/// <summary>
	/// Production progress (VAimProcessInfo) through its pages: configurations, viewers, the dashboard of customer-order
	/// lines with their production steps (ERP rows keyed P8-..., configurations P8R..), and the same from a workbook.
	/// </summary>
	public class ProcessInfoTests
	{

		/// <summary>Posts a header row to the save page: the attributes given, and for the others the values of a new view.</summary>
		static string Save(HttpClient client, string attrs)
		{
			// Each default name=value pair is appended only when attrs lacks that attribute.
			// Checking for " name=" against a copy of attrs with a leading space matches whole
			// names only, so one name ending another never counts as present. Splitting on spaces
			// works only because no default value contains a space.
			foreach (string d in "createby=\"supervisor\" lasteditby=\"supervisor\" times=\"30\" pagetime=\"10\" pagesize=\"2\" ranks=\"5\" cwidth=\"100\" isgreen=\"1\" isyellow=\"1\" isblue=\"1\" isred=\"1\" isoutdata=\"0\"".Split(' '))
				if (!(" " + attrs).Contains(" " + d.Split('=')[0] + "="))
					attrs += " " + d;
			// The four date range attributes are always sent empty, so saved configurations have
			// no date limits.
			return Host.PostXml(client, "alroto/IM/aimProcessInfosave.aspx", "<xml " + Ns + "><rs:data><z:row fromdate=\"\" todate=\"\" fromduedt=\"\" toduedt=\"\" " + attrs + "/></rs:data></xml>");
		}

		static XmlElement[] Rows(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			// local-name() matches rows whatever prefixes the response uses, but only row elements
			// directly under a data element.
			return doc.SelectNodes("//*[local-name()='data']/*[local-name()='row']").Cast<XmlElement>().ToArray();
		}

		static string Column(XmlElement[] rows, string name)
		{
			// Gives one comma-joined string in row order; a missing attribute adds an empty entry,
			// so two rows with odno P8-O3 and P8-O1 give "P8-O3,P8-O1".
			return string.Join(",", rows.Select(r => r.GetAttribute(name)));
		}

		static string Rpt(HttpClient client, string refno, int pageno, int pagesize, int analysistype)
		{
			// Only the page, page size and analysistype vary; sort order and dates come from the
			// saved configuration or are empty.
			return Host.Get(client, "alroto/IM/aimProcessRptItem.aspx?refno=" + refno + "&fromdate=&todate=&fromduedt=&toduedt=&sortby=0&isoutdata=False&pageno=" + pageno
				+ "&pagesize=" + pagesize + "&analysistype=" + analysistype);
		}

		/// <summary>A customer-order line due in some days; gives its seqno as production lines name it.</summary>
		static string Order(string odno, string custno, string partno, int due)
		{
			Guid seqno = Guid.NewGuid();
			// The header gets reference REF and today's date; the line is sortno 1, batch B1,
			// quantity 10, due `due` days from now.
			Sql("insert into asaordh(odno,custno,oddate,odref) values(@p0,@p1,getdate(),'REF')", odno, custno);
			Sql("insert into asaordi(seqno,odno,sortno,partno,batno,qty,duedt) values(@p0,@p1,1,@p2,'B1',10,dateadd(day,@p3,getdate()))", seqno, odno, partno, due);
			// This braced upper-case form is what production rows store in oseqno and what the
			// update in the regeneration test compares against.
			return "{" + seqno.ToString().ToUpper() + "}";
		}

		/// <summary>A production line of an order (production order P8-PD): part, parent part, quantity, stocked quantity, due in days.</summary>
		static string Step(string oseqno, string partno, string ppartno, double pdqty, double finqty, int due)
		{
			Guid seqno = Guid.NewGuid();
			// Every step shares production order P8-PD with sortno 1, partdesc equal to partno and
			// routetype A. ppartno links a step to its parent step, so a set of calls builds a
			// part tree.
			Sql("insert into apdprodi(seqno,pdno,sortno,partno,partdesc,ppartno,pdqty,finqty,routetype,duedt,oseqno) values(@p0,'P8-PD',1,@p1,@p1,@p2,@p3,@p4,'A',dateadd(day,@p5,getdate()),@p6)",
				seqno, partno, ppartno, pdqty, finqty, due, oseqno);
			return "{" + seqno.ToString().ToUpper() + "}";
		}

		static ProcessInfoTests()
		{
			// Runs once before the class's first test; the existence check lets reruns against the
			// same database skip the duplicate header.
			Sql("if not exists(select pdno from apdprodh where pdno='P8-PD') insert into apdprodh(pdno,vendno,dook) values('P8-PD','P8-V1',1)");
		}

		[Fact]
		public void AConfigurationIsDefinedChangedAndDeletedThroughThePages()
		{
			var client = Host.Client();
			// editmode 1 creates the configuration, and success answers "ok:" followed by the
			// refno. The posted lsortby shows up as sortby on the edit page, which embeds the row
			// with backslash-escaped quotes.
			Assert.Equal("ok:P8R1", Save(client, "editmode=\"1\" refno=\"P8R1\" fromcustno=\"P8-C1\" tocustno=\"P8-C9\" lsortby=\"2\" remark=\"first\""));
			Assert.Contains("P8R1", Host.Get(client, "alroto/IM/aimProcessInfolist.aspx"));
			Assert.Contains("sortby=\\\"2\\\"", Host.Get(client, "alroto/IM/aimProcessInfoedit.aspx?refno=P8R1"));
			// An item row with a current createdt, so the change save below has a stamp to reset.
			Sql("insert into apdProcessInfoi(refno,sortno,createdt) values('P8R1',1,getdate())");

			Assert.Equal("ok:P8R1", Save(client, "editmode=\"2\" refno=\"P8R1\" fromcustno=\"P8-C1\" tocustno=\"P8-C9\" lsortby=\"3\" remark=\"changed\""));
			string edit = Host.Get(client, "alroto/IM/aimProcessInfoedit.aspx?refno=P8R1");
			Assert.Contains("sortby=\\\"3\\\"", edit);
			Assert.Contains("remark=\\\"changed\\\"", edit);
			// After an editmode 2 save the existing item row's createdt is expected to hold a
			// year-1900 date, not the time it was inserted.
			Assert.Equal(1900, ((DateTime)Sql("select createdt from apdProcessInfoi where refno='P8R1'")).Year);

			// a session that a dashboard link without a user opened has the connection but no user: the save page saves nothing
			var visitor = Host.Client(null);
			// A client without a user opens the dashboard with the connection string passed in the
			// query: encrypted, with '+' swapped for apostrophes, then URL-escaped.
			Host.Get(visitor, "alroto/IM/aimProcessInfoRpt.aspx?refno=P8R1&dbstr1=" + Uri.EscapeDataString(renrato.Components.IM.VAimProcessInfo.DesEncrypt(Host.DBStr).Replace("+", "'")));
			// The delete from that user-less session must not answer ok, and the list below still
			// shows P8R1.
			Assert.NotEqual("ok:P8R1", Save(visitor, "editmode=\"3\" refno=\"P8R1\""));
			Assert.Contains("P8R1", Host.Get(client, "alroto/IM/aimProcessInfolist.aspx"));

			Assert.Equal("ok:P8R1", Save(client, "editmode=\"3\" refno=\"P8R1\""));
			Assert.DoesNotContain("P8R1", Host.Get(client, "alroto/IM/aimProcessInfolist.aspx"));
			// Deleting with editmode 3 removes the item rows as well as the header.
			Assert.Null(Sql("select refno from apdProcessInfoi where refno='P8R1'"));
		}

		[Fact]
		public void TwoAuthorisedUsersAreListedAndOnlyTheyAndTheSupervisorMayView()
		{
			Sql("insert into asyuser(userno,lname) values('P8U1','One'),('P8U2','Two'),('P8U3','Three')");
			var client = Host.Client();
			// Nested rows carry the viewers; display 1 or 0 becomes true or false on the Use page.
			Assert.Equal("ok:P8R2", Host.PostXml(client, "alroto/IM/aimProcessInfoUseSave.aspx", "<xml " + Ns + "><rs:data><z:row refno=\"P8R2\" editmode=\"2\">"
				+ "<z:row tmpid=\"1\" userno=\"P8U1\" display=\"1\" lasteditby=\"supervisor\"/><z:row tmpid=\"2\" userno=\"P8U2\" display=\"1\" lasteditby=\"supervisor\"/>"
				+ "<z:row tmpid=\"3\" userno=\"P8U3\" display=\"0\" lasteditby=\"supervisor\"/></z:row></rs:data></xml>"));
			string use = Host.Get(client, "alroto/IM/aimProcessInfoUse.aspx?refno=P8R2");
			Assert.Contains("userno=\\\"P8U1\\\" display=\\\"true\\\"", use);
			Assert.Contains("userno=\\\"P8U2\\\" display=\\\"true\\\"", use);
			Assert.Contains("userno=\\\"P8U3\\\" display=\\\"false\\\"", use);

			// Trimmed because only the word is compared. The supervisor passes without being
			// listed, a listed user with display 0 gets "none", and so does an unknown user.
			Func<string, string> check = u => Host.Get(client, "alroto/IM/aimProcessCheckUse.aspx?refno=P8R2&userno=" + u).Trim();
			Assert.Equal("one", check("supervisor"));
			Assert.Equal("one", check("P8U2"));
			Assert.Equal("none", check("P8U3"));
			Assert.Equal("none", check("P8U9"));
		}

		[Fact]
		public void TheDashboardPagesTheOrderLinesOfTheRangeInEachSortOrder()
		{
			// Only P8-C1 and P8-C2 are in the range, so P8-O5 (customer P8-X1) is out. P8-O4 is
			// shipped in full (note quantity 10 equals line quantity 10) and is expected to be
			// missing too, leaving three records.
			Sql("insert into aaccust(custno,shortname) values('P8-C1','Cust one'),('P8-C2','Cust two')");
			Order("P8-O1", "P8-C2", "P8-A", 2);
			Order("P8-O2", "P8-C1", "P8-B", 3);
			Order("P8-O3", "P8-C2", "P8-B", 1);
			Order("P8-O4", "P8-C1", "P8-A", 1);
			Sql("insert into asaotnotei(otnoteno,odno,batno,partno,qty) values('P8-N1','P8-O4','B1','P8-A',10)");
			Order("P8-O5", "P8-X1", "P8-A", 1);
			var client = Host.Client();
			Assert.Equal("ok:P8R3", Save(client, "editmode=\"1\" refno=\"P8R3\" fromcustno=\"P8-C1\" tocustno=\"P8-C2\" lsortby=\"0\""));

			// the dashboard opened from the list's link without a session
			string list = Host.Get(client, "alroto/IM/aimProcessInfolist.aspx");
			int at = list.IndexOf("aimProcessInfoRpt.aspx?refno=P8R3");
			// The link is cut out of the list HTML up to its closing quote and HTML-decoded before
			// a session-less client follows it; its pagesize is the default 2.
			string page = Host.Get(Host.Client(null), "alroto/IM/" + System.Net.WebUtility.HtmlDecode(list.Substring(at, list.IndexOf('"', at) - at)));
			Assert.Contains("pagesize = Number(\"2\")", page);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Rpt(client, "P8R3", 0, 2, 0));
			// Sort 0 with page size 2: P8-O3 (due in 1 day) and P8-O1 (2 days) come first, and
			// P8-O2 (3 days) falls to the next page.
			Assert.Equal("P8-O3,P8-O1", Column(Rows(doc.OuterXml), "odno"));
			Assert.Equal("Cust two", Rows(doc.OuterXml)[0].GetAttribute("custname"));
			Assert.Equal("3", ((XmlElement)doc.SelectSingleNode("//pageinfo")).GetAttribute("recordcount"));
			// Three records at size 2 make pages 0 and 1, so asking for page 5 is expected to
			// answer page 1 with P8-O2 alone.
			string last = Rpt(client, "P8R3", 5, 2, 1);
			Assert.Equal("P8-O2", Column(Rows(last), "odno"));
			Assert.Contains("pageno=\"1\"", last);

			// The expected orders fit the data this way: 0 by due date; 1 by customer then due
			// date (C1's O2, then C2's O3 due in 1 day, then O1); 2 by order number; 3 by part
			// then due date (A's O1, then B's O3 before O2).
			string[] orders = { "P8-O3,P8-O1,P8-O2", "P8-O2,P8-O3,P8-O1", "P8-O1,P8-O2,P8-O3", "P8-O1,P8-O3,P8-O2" };
			for (int sortby = 0; sortby < 4; sortby++)
			{
				// The sort order is changed straight in the header table, and analysistype 0 is
				// asked for so each page reflects it.
				Sql("update apdProcessInfoh set sortby=@p0 where refno='P8R3'", sortby);
				Assert.Equal(orders[sortby], Column(Rows(Rpt(client, "P8R3", 0, 10, 0)), "odno"));
			}
		}

		[Fact]
		public void AnOrderShowsItsStepsLevelByLevelWithTheirStyles()
		{
			string o = Order("P8-O6", "P8-C6", "P8-A6", 9);
			// Tree under A6: B6 and E6 below it, C6 and D6 below B6. C6 is fully stocked and
			// overdue, B6 is overdue with nothing made, and the others are due ahead.
			Step(o, "P8-C6", "P8-B6", 20, 20, -5);
			string d = Step(o, "P8-D6", "P8-B6", 20, 0, 5);
			Step(o, "P8-B6", "P8-A6", 10, 0, -1);
			Step(o, "P8-E6", "P8-A6", 10, 0, 3);
			string a = Step(o, "P8-A6", "", 10, 0, 8);
			// D6 gets 5 sent through apiprodi and 3 through apigeti, which is why its pdqty below
			// is 8.
			Sql("insert into apiprodi(oseqno,sendqty) values(@p0,5)", d);
			Sql("insert into apigeth(pigetno,tpichkno,tpdno) values('P8-G6','','')");
			Sql("insert into apigeti(pigetno,oseqno,sendqty) values('P8-G6',@p0,3)", d);
			// A material receipt against A6, the only thing recorded for it; A6 still shows style
			// 2 below.
			Sql("insert into apdprodmat(pdseqno,partno,reqqty,recqty) values(@p0,'P8-B6',10,2)", a);
			var client = Host.Client();
			Assert.Equal("ok:P8R4", Save(client, "editmode=\"1\" refno=\"P8R4\" fromcustno=\"P8-C6\" tocustno=\"P8-C6\" ranks=\"3\""));

			// done 1, started 2, not started 3, overdue 4; the leading done step gives way where more than `ranks` remain
			XmlElement row = Rows(Rpt(client, "P8R4", 0, 2, 0))[0];
			Assert.Equal("P8-D6,2,8", row.GetAttribute("cpartno_1") + "," + row.GetAttribute("style_1") + "," + row.GetAttribute("pdqty_1"));
			Assert.Equal("4,3,2", row.GetAttribute("style_2") + "," + row.GetAttribute("style_3") + "," + row.GetAttribute("style_4"));

			Func<string> sub = () => Host.Get(client, "alroto/IM/aimProcessRptItem.aspx?sub=1&refno=P8R4&seqno=" + row.GetAttribute("seqno"));
			XmlElement all = Rows(sub())[0];
			Assert.Equal("5", all.GetAttribute("numorder"));
			// C6 and D6 sit at level 3, B6 and E6 at level 2, and A6 at level 1.
			Assert.Equal("3,3,2,2,1", string.Join(",", Enumerable.Range(1, 5).Select(n => all.GetAttribute("curlevel_" + n))));
			Assert.Equal("1,2,4,3,2", string.Join(",", Enumerable.Range(1, 5).Select(n => all.GetAttribute("style_" + n))));
			Sql("update apdProcessInfoh set isyellow=0 where refno='P8R4'");
			// Hiding yellow drops the two style-2 steps (D6 and A6), so the count falls from 5 to
			// 3.
			Assert.Equal("3", Rows(sub())[0].GetAttribute("numorder"));

			// levs: only the first levels' steps are shown
			Sql("update apdProcessInfoh set isyellow=1, levs=2 where refno='P8R4'");
			// Regenerates with analysistype 0 so the sub page, read next, reflects levs=2 and
			// keeps only B6, E6 and A6.
			Rpt(client, "P8R4", 0, 2, 0);
			Assert.Equal("P8-B6,P8-E6,P8-A6", string.Join(",", Enumerable.Range(1, 3).Select(n => Rows(sub())[0].GetAttribute("cpartno_" + n))));
		}

		[Fact]
		public void TheStepsAreMadeAgainAfterTimesMinutes()
		{
			string o = Order("P8-O7", "P8-C7", "P8-A7", 5);
			string a = Step(o, "P8-A7", "", 10, 0, 5);
			var client = Host.Client();
			Assert.Equal("ok:P8R5", Save(client, "editmode=\"1\" refno=\"P8R5\" fromcustno=\"P8-C7\" tocustno=\"P8-C7\" times=\"10\""));
			// With finqty 0 the step's pdqty is 0.
			Assert.Equal("0", Rows(Rpt(client, "P8R5", 0, 2, 0))[0].GetAttribute("pdqty_1"));

			Sql("update apdprodi set finqty=4 where '{'+convert(varchar(38),seqno)+'}'=@p0", a);
			// analysistype 1 within the 10 minutes of times keeps the stored rows, so the new
			// finqty 4 is not seen yet.
			Assert.Equal("0", Rows(Rpt(client, "P8R5", 0, 2, 1))[0].GetAttribute("pdqty_1"));
			Sql("update apdProcessInfoi set createdt=dateadd(minute,-11,getdate()) where refno='P8R5'");
			// Moving createdt back 11 minutes, past times, makes the same request rebuild and show
			// 4.
			Assert.Equal("4", Rows(Rpt(client, "P8R5", 0, 2, 1))[0].GetAttribute("pdqty_1"));
		}

		[Fact]
		public void AWorkbookInASharedDirectoryGivesTheDashboard()
		{
			// A unique folder name keeps parallel or repeated runs apart, and the finally block
			// removes the folder.
			string folder = "p8xl" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory("/tmp/" + folder);
			try
			{
				IWorkbook wb = new XSSFWorkbook();
				// Orders sheet: k1 is order X2 and k2 is order X1; step rows join to them through
				// oseqno.
				Sheet(wb, "orders", new[] { "seqno", "custno", "custname", "odno", "odref", "batno", "partno", "partdesc", "sizes", "ordqty", "duedt" },
					new object[] { "k1", "C1", "Cust one", "X2", "R", "B", "PA", "Part A", "S", 10, "2030-01-02" },
					new object[] { "k2", "C1", "Cust one", "X1", "R", "B", "PB", "Part B", "S", 5, "2030-01-03" });
				Sheet(wb, "steps", new[] { "oseqno", "sortno", "curlevel", "ppartno", "cpartno", "cpartdesc", "routetype", "duedt", "qty", "pdqty", "style", "dook" },
					new object[] { "k1", 1, 2, "PA", "PC", "Part C", "A", "2030-01-01", 10, 10, 1, true },
					new object[] { "k1", 2, 1, "", "PA", "Part A", "A", "2030-01-02", 10, 0, 4, true },
					new object[] { "k2", 1, 1, "", "PB", "Part B", "A", "2030-01-03", 5, 0, 3, false });
				using (FileStream file = File.Create("/tmp/" + folder + "/progress.xlsx"))
					wb.Write(file);
				// The shared directory has host tmp and the folder as its description; the
				// document set maps style 0 to the orders sheet and style 1 to the steps sheet of
				// the same file.
				Sql("insert into aimdirsharedh(directoryno,hostname,directorydesc) values('P8D',N'tmp',@p0)", folder);
				Sql("insert into aimdatadocseth(docno,docname) values('P8DOC','progress')");
				Sql("insert into aimdatadocseti(docno,sortno,style,filename,workbook) values('P8DOC',1,0,'progress.xlsx','orders'),('P8DOC',2,1,'progress.xlsx','steps')");
				var client = Host.Client();
				Assert.Equal("ok:P8R6", Save(client, "editmode=\"1\" refno=\"P8R6\" lsortby=\"2\" isoutdata=\"1\" hostseqno=\"P8D\" docno=\"P8DOC\""));

				XmlElement[] rows = Rows(Rpt(client, "P8R6", 0, 2, 0));
				// lsortby 2 puts order X1 before X2. X1's only step has dook false and is expected
				// to give no step columns, while X2 shows PC style 1 then PA style 4.
				Assert.Equal("X1,X2", Column(rows, "odno"));
				Assert.Equal("", rows[0].GetAttribute("cpartno_1"));
				Assert.Equal("PC,1,PA,4", rows[1].GetAttribute("cpartno_1") + "," + rows[1].GetAttribute("style_1") + "," + rows[1].GetAttribute("cpartno_2") + "," + rows[1].GetAttribute("style_2"));
				// a page past the end keeps the workbook's steps
				Assert.Equal("PC", Rows(Rpt(client, "P8R6", 3, 2, 1))[1].GetAttribute("cpartno_1"));
			}
			finally
			{
				Directory.Delete("/tmp/" + folder, true);
			}
		}

		/// <summary>
		/// The header goes in row 0 and the data in the rows after it. Cell values must be int,
		/// bool or string, since anything else hits the string cast and throws.
		/// </summary>
		static void Sheet(IWorkbook wb, string name, string[] captions, params object[][] rows)
		{
			ISheet sheet = wb.CreateSheet(name);
			IRow head = sheet.CreateRow(0);
			for (int c = 0; c < captions.Length; c++)
				head.CreateCell(c).SetCellValue(captions[c]);
			for (int r = 0; r < rows.Length; r++)
			{
				IRow row = sheet.CreateRow(r + 1);
				for (int c = 0; c < rows[r].Length; c++)
				{
					object v = rows[r][c];
					if (v is int)
						row.CreateCell(c).SetCellValue((int)v);
					else if (v is bool)
						row.CreateCell(c).SetCellValue((bool)v);
					else
						row.CreateCell(c).SetCellValue((string)v);
				}
			}
		}
	}
}
