/*
 * Tests two order boards through their pages and components. One is on-time delivery
 * (VAimorderotinfo), which colours order lines by whether and when they shipped. The other is the
 * order-status board (VAimmessage), which pages order lines with per-stage statuses and detail
 * tables. Order and Note seed customer orders and shipping notes, and Doc wraps configuration
 * attributes in the XML envelope that both the save pages and SaveItem accept. Some tests seed ERP
 * rows first, save a configuration, and only then request the report pages, so that the reports
 * are built from those rows. One test also reads its orders and stage details from a workbook in a
 * shared directory.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using renrato.Components.IM;
using Xunit;
using static IM.Tests.Host;

namespace IM.Tests
{
	/// <summary>
	/// Order on-time delivery (VAimorderotinfo) and the instant order-status board (VAimmessage), from ERP customer
	/// orders, shipping notes, production orders and stock (keys P9-...) through their pages and components.
	/// </summary>
	public class OrderTests
	{
		static readonly DateTime Today = DateTime.Today;

		/// <summary>
		/// Every header gets createby and lasteditby as supervisor. lines become nested child rows,
		/// as the viewer saves need.
		/// </summary>
		static XmlDocument Doc(string attrs, string lines = "")
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<xml " + Ns + "><rs:data><z:row createby=\"supervisor\" lasteditby=\"supervisor\" " + attrs + ">" + lines + "</z:row></rs:data></xml>");
			return doc;
		}

		static string Column(string xml, string name)
		{
			// The named attribute of each row, comma-joined. A missing attribute contributes an
			// empty string.
			return string.Join(",", Rows(xml).Select(r => r.GetAttribute(name)));
		}

		// an order line (odno, custno, partno, batno, qty 10, due in `due` days) and, where `sent` is given, its shipping note `sent` days from today
		static void Order(string odno, string custno, string partno, string batno, int due, int? sent = null)
		{
			// The header is inserted only when no order with that number exists yet, so several
			// calls can add lines to one order.
			if (Sql("select odno from asaordh where odno=@p0", odno) == null)
				Sql("insert into asaordh(odno,custno,oddate) values(@p0,@p1,@p2)", odno, custno, Today.AddDays(-10));
			Sql("insert into asaordi(odno,partno,batno,qty,duedt) values(@p0,@p1,@p2,10,@p3)", odno, partno, batno, Today.AddDays(due));
			// The shipping note is numbered odno+partno, which keeps it unique per line.
			if (sent != null)
				Note(odno + partno, custno, odno, partno, batno, sent.Value);
		}

		static void Note(string otnoteno, string custno, string odno, string partno, string batno, int sent)
		{
			Sql("insert into asaotnoteh(otnoteno,custno,senddate) values(@p0,@p1,@p2)", otnoteno, custno, Today.AddDays(sent));
			Sql("insert into asaotnotei(otnoteno,odno,batno,partno,qty) values(@p0,@p1,@p2,@p3,10)", otnoteno, odno, batno, partno);
		}

		/// <summary>
		/// The customer range P9-C1 to P9-C2 picks up only the on-time test's orders. The part and
		/// batch ranges are empty.
		/// </summary>
		const string OnTime = "fcustno=\"P9-C1\" tcustno=\"P9-C2\" fpartno=\"\" tpartno=\"\" fbatno=\"\" tbatno=\"\" times=\"60\" pagetime=\"30\" histday=\"0\" days=\"0\" isgreen=\"1\" isblue=\"1\" isyellow=\"1\" isred=\"1\"";

		[Fact]
		public void OnTimeConfigurationIsDefinedChangedAndDeletedThroughItsSavePage()
		{
			var client = Host.Client();
			Func<string, string> save = a => Host.PostXml(client, "alroto/IM/aimorderotinfosave.aspx", Doc(a + " " + OnTime).OuterXml);
			// fduedt carries a time part while tduedt does not; the edit page is expected to show
			// the plain date either way.
			Assert.Equal("ok:P9-E1", save("editmode=\"1\" refno=\"P9-E1\" remark=\"first\" fduedt=\"2024-05-01T00:00:00\" tduedt=\"2024-05-03\" sortby=\"0\""));
			string edit = Host.Get(client, "alroto/IM/aimorderotinfoedit.aspx?refno=P9-E1");
			Assert.Contains("first", edit);
			Assert.Contains("2024-05-01", edit);
			// A generated line is planted so that the change below can be checked against its
			// createdt.
			Sql("insert into aimorderotinfoi(refno,custno,partno,duedate,qty,createdt) values('P9-E1','c','p','2024-05-01',1,getdate())");
			Assert.Equal("ok:P9-E1", save("editmode=\"2\" refno=\"P9-E1\" remark=\"second\" fduedt=\"2024-05-01\" tduedt=\"2024-05-03\" sortby=\"2\""));
			Assert.Equal("second", Sql("select remark from aimorderotinfoh where refno='P9-E1'"));
			// After a change, the existing line's createdt holds a date in 1900.
			Assert.Equal(1900, ((DateTime)Sql("select createdt from aimorderotinfoi where refno='P9-E1'")).Year);
			Assert.Equal("ok:P9-E1", save("editmode=\"3\" refno=\"P9-E1\""));
			// Deleting with editmode 3 removes both the header and its lines.
			Assert.Null(Sql("select refno from aimorderotinfoh where refno='P9-E1'"));
			Assert.Null(Sql("select refno from aimorderotinfoi where refno='P9-E1'"));
		}

		[Fact]
		public void OnTimeDashboardColoursTheFourStylesOverThreeDaysSortsAndRegeneratesAfterTimes()
		{
			Sql("insert into aaccust(custno,shortname) values('P9-C1','Cust one'),('P9-C2','Cust two')");
			Sql("insert into abaproddocu(partno,partdesc,sizes) values('P9-PA','Part A','S'),('P9-PB','Part B','M')");
			// The four lines cover each style. P9-PA shipped two days ago and was due yesterday
			// (1). P9-PB was due yesterday and shipped today (2). P9-PC is open and due tomorrow
			// (3). P9-PD is open and due yesterday (4).
			Order("P9-O1", "P9-C2", "P9-PA", "P9-L1", -1, -2);  // shipped before the due date: 1
			Order("P9-O2", "P9-C1", "P9-PB", "P9-L1", -1, 0);   // shipped after it: 2
			Order("P9-O2", "P9-C1", "P9-PC", "P9-L1", 1);       // open, due tomorrow: 3
			Order("P9-O1", "P9-C2", "P9-PD", "P9-L1", -1);      // open, due yesterday: 4
			var client = Host.Client();
			Assert.Equal("ok:P9-R1", Host.PostXml(client, "alroto/IM/aimorderotinfosave.aspx", Doc("editmode=\"1\" refno=\"P9-R1\" fduedt=\"2024-01-01\" tduedt=\"2024-01-02\" sortby=\"0\" " + OnTime).OuterXml));

			// the edit page's dashboard link opens the dashboard without a session
			string link = Regex.Match(Host.Get(client, "alroto/IM/aimorderotinfoedit.aspx"), "aimorderotinfoRpt\\.aspx\\?refno=P9-R1[^\"]*").Value.Replace("&amp;", "&");
			// Client(null) gives a client that carries no session, so this exercises the link
			// opening the dashboard without one.
			var visitor = Host.Client(null);
			Assert.Contains("value=\"2024-01-01\"", Host.Get(visitor, "alroto/IM/" + link));
			string from = Today.AddDays(-1).ToString("yyyy-MM-dd");
			// The requested due range, yesterday to tomorrow, replaces the saved 2024 dates and
			// gives the three day columns _0, _1 and _2.
			Func<string, string> rpt = s => Host.Get(visitor, "alroto/IM/aimorderotinfoRptitem.aspx?refno=P9-R1&fduedt=" + from + "&tduedt=" + Today.AddDays(1).ToString("yyyy-MM-dd") + "&sortby=" + s);

			string xml = rpt("0");
			// sortby 0 puts the P9-C1 lines (PB, PC) before the P9-C2 lines (PA, PD).
			Assert.Equal("P9-PB,P9-PC,P9-PA,P9-PD", Column(xml, "partno"));
			Assert.Equal("Cust one", Rows(xml)[0].GetAttribute("custname"));
			Assert.Equal(from, Rows(xml)[0].GetAttribute("duedate_0"));
			// Each group is style_0,style_1,style_2. A line is coloured only in the column of its
			// due date, so PC, due tomorrow, has 3 in the third column.
			Assert.Equal("2,0,0|0,0,3|1,0,0|4,0,0", string.Join("|", Rows(xml).Select(r => r.GetAttribute("style_0") + "," + r.GetAttribute("style_1") + "," + r.GetAttribute("style_2"))));
			// The open, overdue line shows its full 10 as not sent.
			Assert.Equal("10/10", Rows(xml)[3].GetAttribute("qty_0") + "/" + Rows(xml)[3].GetAttribute("nosendqty_0"));
			// sortby 2 orders the lines by part number.
			Assert.Equal("P9-PA,P9-PB,P9-PC,P9-PD", Column(rpt("2"), "partno"));

			// a shipment counts once the data are older than times (60) minutes
			Note("P9-N9", "P9-C2", "P9-O1", "P9-PD", "P9-L1", 0);
			// The shipment is not yet counted, because the stored lines are younger than times
			// (60) minutes.
			Assert.Equal("4", Rows(rpt("3"))[3].GetAttribute("style_0"));
			// createdt is backdated by 61 minutes, one more than times, so the next request builds
			// the lines anew and sees the note.
			Sql("update aimorderotinfoi set createdt=dateadd(minute,-61,getdate()) where refno='P9-R1'");
			// The line shipped today after being due yesterday, so its style becomes 2.
			Assert.Equal("2", Rows(rpt("3"))[3].GetAttribute("style_0"));
		}

		[Fact]
		public void OnTimeViewersAndKeysWorkByComponent()
		{
			Assert.Equal("ok:P9-R2", VAimorderotinfo.SaveUser(Doc("refno=\"P9-R2\" editmode=\"2\"",
				"<z:row tmpid=\"1\" userno=\"P9-U1\" display=\"1\" lasteditby=\"supervisor\"/><z:row tmpid=\"2\" userno=\"P9-U2\" display=\"0\" lasteditby=\"supervisor\"/>"), Host.DBStr));
			// The userno values are sorted for comparison. The leading empty entry comes from a
			// row with no userno attribute.
			Assert.Equal(",P9-U1,P9-U2", string.Join(",", Column(VAimorderotinfo.GetUser("P9-R2", Host.DBStr), "userno").Split(',').OrderBy(u => u)));
			// supervisor and the viewer with display 1 get "one"; display 0 and a user never saved
			// get "none".
			Assert.Equal("one,one,none,none", string.Join(",", new[] { "supervisor", "P9-U1", "P9-U2", "P9-U3" }.Select(u => VAimorderotinfo.CheckUser("P9-R2", u, Host.DBStr))));
			Assert.Equal(Host.DBStr, VAimorderotinfo.DesDecrypt(VAimorderotinfo.DesEncrypt(Host.DBStr)));
		}

		/// <summary>
		/// This board covers customers P9-C3 to P9-C4 only; isordoutqty is 1 and no shared
		/// directory is used.
		/// </summary>
		const string Board = "refno=\"P9-W1\" fromcustno=\"P9-C3\" tocustno=\"P9-C4\" frompartno=\"\" topartno=\"\" frombatno=\"\" tobatno=\"\" fromdate=\"\" todate=\"\" fromduedt=\"\" toduedt=\"\" remark=\"board\" times=\"60\" pagetime=\"30\" days=\"0\" histday=\"0\" isgreen=\"1\" isblue=\"1\" isyellow=\"1\" isred=\"1\" isoutdata=\"0\" hostno=\"\" docno=\"\" isordoutqty=\"1\"";

		[Fact]
		public void BoardIsDefinedByComponentPagedInEachSortOrderWithStageStatusesAndDetails()
		{
			// The due dates are +1, +2 and +3 days for PE, PG and PF, and the expected sort orders
			// below follow from them.
			Order("P9-O5", "P9-C4", "P9-PE", "P9-L5", 1);
			Order("P9-O6", "P9-C3", "P9-PG", "P9-L6", 2);
			Order("P9-O4", "P9-C3", "P9-PF", "P9-L4", 3);
			Sql("insert into aststock(storetpno,partno,qty) values('S','P9-PE',10)");
			Sql("insert into apdprodh(pdno,vendno,dodt) values('P9-D5','',getdate())");
			Sql("insert into apdprodi(pdno,partno,batno,pdqty,finqty) values('P9-D5','P9-PE','P9-L5',10,4)");
			// The material line is keyed by the production line's seqno, written in braces, as the
			// board joins it.
			Sql("insert into apdprodmat(pdseqno,partno,reqqty,recqty) select '{'+convert(varchar(36),seqno)+'}','P9-M',20,0 from apdprodi where pdno='P9-D5'");
			// a purchase of 8 for the batch, 5 received; 100 to gather for the order line, 40 gathered
			Sql("insert into apuordh(puno,vendno,dodt) values('P9-U5','P9-V1',@p0)", Today.AddDays(-5));
			Sql("insert into apuordi(puno,partno,batno,qty,duedt) values('P9-U5','P9-PB','P9-L5',8,@p0)", Today);
			Sql("insert into apigeth(pigetno,dodt) values('P9-G5',@p0)", Today.AddDays(-1));
			// The receipt of 5 is tied to the purchase line of 8, so 3 remain unsent.
			Sql("insert into apigeti(pigetno,oseqno,sendqty) select 'P9-G5','{'+convert(varchar(36),seqno)+'}',5 from apuordi where puno='P9-U5'");
			Sql("insert into aacgatheri(odno,partno,requm,finum,recdate,gatherdate) values('P9-O5','P9-PE',100,40,@p0,@p1)", Today.AddDays(5), Today.AddDays(-1));
			Assert.Equal("ok:P9-W1", VAimmessage.SaveItem(Doc("editmode=\"1\" lsortby=\"0\" " + Board), Host.DBStr));
			Assert.Equal("board", Rows(VAimmessage.Getitem("P9-W1", Host.DBStr))[0].GetAttribute("remark"));
			// isordoutqty="1" is stored and returned as "true".
			Assert.Equal("true", Rows(VAimmessage.Getitem("P9-W1", Host.DBStr))[0].GetAttribute("isordoutqty"));

			var client = Host.Client();
			// With pagesize 2 the three lines fill page 0 with two rows and page 1 with one.
			Func<int, string, string> rpt = (page, type) => Host.Get(client, "alroto/IM/aimforthwithmessageRptItem.aspx?refno=P9-W1&fromdate=&todate=&fromduedt=&toduedt=&pagesize=2&pageno=" + page + "&analysistype=" + type);
			string xml = rpt(0, "0");
			Assert.Equal("P9-PE,P9-PG", Column(xml, "partno"));
			XmlElement e = Rows(xml)[0];
			// Besides planno and planqty, each stage has a numeric status, from stock (sttype) to
			// gptype. The first row is P9-PE, the line with stock, a production order and a
			// purchase.
			Assert.Equal("P9-D5 10 1 1 2 2 3 3 3 3 3 2", string.Join(" ", new[] { "planno", "planqty", "sttype", "battype", "pdtype", "putype", "iqctype", "gttype", "pqctype", "oqctype", "ottype", "gptype" }.Select(a => e.GetAttribute(a))));
			string oseqno = "{" + e.GetAttribute("seqno") + "}";
			// The purchase detail table holds the received 5, the vendor, the batch, the unsent 3,
			// and yesterday's receipt date.
			Assert.Equal("P9-PB 5 P9-V1 P9-L5 3 " + Today.AddDays(-1).ToString("yyyy-MM-dd"), Sql("select partno+' '+convert(varchar(10),qty)+' '+vendno+' '+batno+' '+convert(varchar(10),nosendqty)+' '+convert(varchar(10),indate,121) from apdforthwithmesssagei3 where refno='P9-W1' and upper(oseqno)=upper(@p0)", oseqno));
			// The gather detail table copies the required 100 and the gathered 40 for the order
			// line.
			Assert.Equal("P9-O5 P9-PE 100 40", Sql("select odno+' '+partno+' '+convert(varchar(10),requm)+' '+convert(varchar(10),finum) from apdforthwithmesssagei9 where refno='P9-W1' and upper(oseqno)=upper(@p0)", oseqno));
			Assert.Contains("recordcount=\"3\"", xml);
			Assert.Equal("P9-PF", Column(rpt(1, "1"), "partno"));
			// A page number past the end comes back as pageno 1, the last page.
			Assert.Contains("pageno=\"1\"", rpt(5, "1"));
			string detail = Host.Get(client, "alroto/IM/aimforthwithmessageRpt.aspx?refno=P9-W1&oseqno=" + Uri.EscapeDataString("{" + e.GetAttribute("seqno") + "}"));
			Assert.Contains("P9-M", detail);

			// orders[s] is the expected order for lsortby s, made up of page 0 followed by page 1.
			// Index 0 lists the order already seen after the first save.
			string[] orders = { "P9-PE,P9-PG,P9-PF", "P9-PG,P9-PF,P9-PE", "P9-PE,P9-PF,P9-PG", "P9-PF,P9-PE,P9-PG" };
			for (int s = 1; s < 4; s++)
			{
				Assert.Equal("ok:P9-W1", VAimmessage.SaveItem(Doc("editmode=\"2\" lsortby=\"" + s + "\" " + Board), Host.DBStr));
				Assert.Equal(orders[s], Column(rpt(0, "0"), "partno") + "," + Column(rpt(1, "1"), "partno"));
			}
			Assert.Equal("ok:P9-W1", VAimmessage.SaveItem(Doc("editmode=\"3\" " + Board), Host.DBStr));
			Assert.Empty(Rows(VAimmessage.Getitem("P9-W1", Host.DBStr)));
			// Deleting the board also clears its generated lines.
			Assert.Null(Sql("select refno from apdforthwithmesssagei where refno='P9-W1'"));
		}

		[Fact]
		public void BoardImportsItsOrdersAndStageDetailsFromAWorkbookInASharedDirectory()
		{
			// A random folder name keeps concurrent or repeated runs apart, and the finally block
			// removes the folder.
			string folder = "p9xl" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory("/tmp/" + folder);
			try
			{
				// names with an apostrophe and an ampersand, an empty stage (gptype)
				IWorkbook wb = new XSSFWorkbook();
				// The customer name contains an apostrophe and an ampersand, so it has to survive
				// the import intact. gptype is left empty.
				QualityTests.Sheet(wb, "orders", "seqno,custno,custname,odno,planno,batno,partno,partdesc,ordqty,planqty,duedt,sttype,battype,pdtype,putype,iqctype,gttype,pqctype,oqctype,ottype,gptype",
					"k1", "P9-C7", "O'Brien & Co", "P9-O7", "P9-D7", "P9-L7", "P9-PH", "Part H", 10.0, 8.0, "2030-01-02", 1.0, 1.0, 2.0, 2.0, 3.0, 3.0, 3.0, 4.0, 1.0, "");
				QualityTests.Sheet(wb, "purchases", "oseqno,batno,vendno,vendname,partno,partdesc,ppartno,ppartdesc,qty,pidate,oddate,nosendqty",
					"k1", "P9-L7", "P9-V7", "Vendor's", "P9-M7", "Material", "P9-PH", "Part H", 5.0, "2030-01-01", "2029-12-20", 2.0);
				// a receivable not yet gathered: no gather date
				QualityTests.Sheet(wb, "payments", "oseqno,odno,partno,requm,finum,recdate,gatherdate", "k1", "P9-O7", "P9-PH", 100.0, 0.0, "2030-01-05", "");
				using (FileStream file = File.Create("/tmp/" + folder + "/board.xlsx"))
					wb.Write(file);
				// The directory entry stores the folder name as its description, under host name
				// tmp, and the workbook is written into /tmp plus that folder.
				Sql("insert into aimdirsharedh(directoryno,hostname,directorydesc) values('P9-DIR',N'tmp',@p0)", folder);
				Sql("insert into aimdatadocseth(docno,docname) values('P9-DOC','board')");
				// Each sheet becomes one entry of the document set: orders with style 0, purchases
				// with 2, payments with 10.
				Sql("insert into aimdatadocseti(docno,sortno,style,filename,workbook) values('P9-DOC',1,0,'board.xlsx','orders'),('P9-DOC',2,2,'board.xlsx','purchases'),('P9-DOC',3,10,'board.xlsx','payments')");
				// a configuration that leaves isordoutqty empty
				string board = Board.Replace("P9-W1", "P9-W3").Replace("isoutdata=\"0\" hostno=\"\" docno=\"\" isordoutqty=\"1\"", "isoutdata=\"1\" hostno=\"P9-DIR\" docno=\"P9-DOC\" isordoutqty=\"\"");
				// The board is first added with lsortby 1 and then changed to lsortby 0 with the
				// same attributes. The empty isordoutqty is then expected to read back as "false".
				Assert.Equal("ok:P9-W3", VAimmessage.SaveItem(Doc("editmode=\"1\" lsortby=\"1\" " + board), Host.DBStr));
				Assert.Equal("ok:P9-W3", VAimmessage.SaveItem(Doc("editmode=\"2\" lsortby=\"0\" " + board), Host.DBStr));
				Assert.Equal("false", Rows(VAimmessage.Getitem("P9-W3", Host.DBStr))[0].GetAttribute("isordoutqty"));

				XmlElement e = Rows(Host.Get(Host.Client(), "alroto/IM/aimforthwithmessageRptItem.aspx?refno=P9-W3&fromdate=&todate=&fromduedt=&toduedt=&pagesize=2&pageno=0&analysistype=0"))[0];
				// The row carries the workbook's values. The empty gptype cell comes back as 0.
				Assert.Equal("O'Brien & Co|P9-PH|8|3|4|1|0", string.Join("|", new[] { "custname", "partno", "planqty", "pqctype", "oqctype", "ottype", "gptype" }.Select(a => e.GetAttribute(a))));
				Assert.Equal("Vendor's 5", Sql("select vendname+' '+convert(varchar(10),qty) from apdforthwithmesssagei1 where refno='P9-W3'"));
				Assert.Equal("P9-O7 100", Sql("select odno+' '+convert(varchar(10),requm) from apdforthwithmesssagei9 where refno='P9-W3' and gatherdate is null"));
			}
			finally
			{
				// The folder is removed recursively with the workbook in it, even when an
				// assertion fails.
				Directory.Delete("/tmp/" + folder, true);
			}
		}

		[Fact]
		public void BoardViewersAndKeyWorkByComponent()
		{
			Assert.Equal("ok:P9-W2", VAimmessage.SaveUser(Doc("refno=\"P9-W2\" editmode=\"2\"",
				"<z:row sortno=\"1\" userno=\"P9-U1\" display=\"1\" lasteditby=\"supervisor\"/><z:row sortno=\"2\" userno=\"P9-U2\" display=\"0\" lasteditby=\"supervisor\"/><z:row sortno=\"3\" userno=\"P9-U3\" display=\"\" lasteditby=\"supervisor\"/>"), Host.DBStr));
			// The leading empty entry in the sorted list comes from a GetUser row that has no
			// userno.
			Assert.Equal(",P9-U1,P9-U2,P9-U3", string.Join(",", Column(VAimmessage.GetUser("P9-W2", Host.DBStr), "userno").Split(',').OrderBy(u => u)));
			Assert.Equal("one,one,none,none", string.Join(",", new[] { "supervisor", "P9-U1", "P9-U2", "P9-U3" }.Select(u => VAimmessage.CheckUser("P9-W2", u, Host.DBStr))));
			Assert.Equal(Host.DBStr, VAimmessage.DesDecrypt(VAimmessage.DesEncrypt(Host.DBStr)));
		}
	}
}
