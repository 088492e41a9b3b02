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
	/// The quality boards: inspection bills by vendor (VAimqualityinfo), shipment quality by customer (VAimotqualityinfo)
	/// and shipping notes by part (VAimotpartinfo), from ERP rows (keys Q5-...) through their pages and components.
	/// </summary>
	public class QualityTests
	{

		/// <summary>
		/// Wraps the given attributes in one z:row under rs:data, stamped as created and edited by
		/// supervisor. A successful save answers "ok:" plus the refno.
		/// </summary>
		static string Save(HttpClient client, string page, string attrs)
		{
			return Host.PostXml(client, "alroto/IM/" + page, "<xml " + Ns + "><rs:data><z:row createby=\"supervisor\" lasteditby=\"supervisor\" " + attrs + "/></rs:data></xml>");
		}

		static string Column(string xml, string name)
		{
			// GetAttribute gives "" for a missing attribute, so every row keeps its slot in the
			// comma list.
			return string.Join(",", Rows(xml).Select(r => r.GetAttribute(name)));
		}

		// ERP rows: vendors, a customer, parts, a unit, and inspection bills (billno, type, vendno, custno, batno, dook, lines partno/ppartno)
		static void Bill(string billno, string type, string vendno, string custno, string batno, int dook, params string[] parts)
		{
			// Every bill gets odno Q5-O1 and bafilename ba.pdf, which the board asserts later read
			// back.
			Sql("insert into aqcchkh(billno,billnotype,vendno,custno,batno,odno,dook,comment,bafilename) values(@p0,@p1,@p2,@p3,@p4,'Q5-O1',@p5,'c','ba.pdf')", billno, type, vendno, custno, batno, dook);
			// Each part is "partno" or "partno/ppartno"; without a slash ppartno is "". Lines are
			// numbered from 1 in the order given.
			for (int i = 0; i < parts.Length; i++)
				Sql("insert into aqcchki(billno,sortno,partno,ppartno,qty) values(@p0,@p1,@p2,@p3,5)", billno, i + 1, parts[i].Split('/')[0], parts[i].Split('/').Length > 1 ? parts[i].Split('/')[1] : "");
		}

		/// <summary>
		/// Each test passes its own prefix, so rows of other tests fall outside its ranges. Only P1
		/// has a picture and only P2 has a drawing file (d.pdf).
		/// </summary>
		static void Masters(string k)
		{
			Sql("insert into aacvend(vendno,shortname) values(@p0,'Vend one'),(@p1,'Vend two')", k + "V1", k + "V2");
			Sql("insert into aaccust(custno,shortname) values(@p0,'Cust one'),(@p1,'Cust two')", k + "C1", k + "C2");
			Sql("insert into abaunit(unitno,unitdesc) values(@p0,'pcs')", k + "U");
			Sql("insert into abaproddocu(partno,partdesc,sizes,unit,pdfilename,pdpicname) values(@p0,'Part zero','S',@p3,'',''),(@p1,'Part one','M',@p3,'',@p4),(@p2,'Finished','L',@p3,'d.pdf','')",
				k + "P0", k + "P1", k + "P2", k + "U", k + "P1.png");
		}

		[Fact]
		public void QualityBoardShowsOpenBillsOfTheVendorRangeInEachSortOrderAndRegenerates()
		{
			const string k = "Q5A-";
			Masters(k);
			Bill(k + "B1", "IQC", k + "V2", "", k + "L1", 0, k + "P1");
			// The outgoing bill has no vendor; the board reports its customer in vendno and
			// vendname, and "Q5A-C1" lies inside the range A..V9.
			Bill(k + "B2", "OQC", "", k + "C1", k + "L3", 0, k + "P1");
			// Two lines make this bill appear twice, and both lines have the finished part P2 as
			// parent.
			Bill(k + "B3", "INPQC", k + "V1", "", k + "L2", 0, k + "P1/" + k + "P2", k + "P0/" + k + "P2");
			// Closed bills (dook 1) never show.
			Bill(k + "B4", "IQC", k + "V1", "", k + "L0", 1, k + "P1");
			// "Q5A-X9" sorts after "Q5A-V9", so this bill is outside the vendor range.
			Bill(k + "B5", "IQC", k + "X9", "", k + "L0", 0, k + "P1");
			var client = Host.Client();
			string head = "refno=\"Q5R1\" fvendno=\"" + k + "A\" tvendno=\"" + k + "V9\" times=\"60\" pagetime=\"5\" sortby=\"0\" isbom=\"1\" isord=\"0\" cwidth=\"80\" pagesize=\"10\" picno=\"1\" isoutdata=\"0\" isrehost=\"0\"";
			Assert.Equal("ok:Q5R1", Save(client, "aimqualityinfosave.aspx", "editmode=\"1\" " + head));
			Func<string, string> rpt = s => Host.Get(client, "alroto/IM/aimqualityRptItem.aspx?refno=Q5R1&isoutdata=False&sortby=" + s);

			// Order 0 follows the batch numbers: L1, L2, L2, L3.
			string xml = rpt("0");
			Assert.Equal(k + "B1," + k + "B3," + k + "B3," + k + "B2", Column(xml, "billno"));
			Assert.Equal("Vend two,Vend one,Vend one,Cust one", Column(xml, "vendname"));
			Assert.Equal("Finished", Rows(xml)[1].GetAttribute("ppartdesc"));
			Assert.Equal(k + "C1," + k + "V1," + k + "V1," + k + "V2", Column(rpt("1"), "vendno"));
			Assert.Equal(k + "P0," + k + "P1", string.Join(",", Rows(rpt("2")).Where(r => r.GetAttribute("billno") == k + "B3").Select(r => r.GetAttribute("partno"))));

			// within times minutes the cached rows stay; a change resets them; times 0 regenerates on every view
			Bill(k + "B6", "IQC", k + "V1", "", k + "L4", 0, k + "P1");
			Assert.DoesNotContain(k + "B6", rpt("0"));
			// Saving the same refno with times 0 resets the cached rows, so B6 now appears.
			Assert.Equal("ok:Q5R1", Save(client, "aimqualityinfosave.aspx", "editmode=\"2\" " + head.Replace("times=\"60\"", "times=\"0\"")));
			Assert.Contains(k + "B6", rpt("0"));
			// With times 0 a new bill shows on the next view without another save.
			Bill(k + "B7", "OUTPQC", k + "V1", "", k + "L5", 0, k + "P0/" + k + "P2");
			Assert.Contains(k + "B7", rpt("0"));

			// Deleting removes the cached board rows and the lines of aimqualityinfoi as well.
			Assert.Equal("ok:Q5R1", Save(client, "aimqualityinfosave.aspx", "editmode=\"3\" refno=\"Q5R1\""));
			Assert.Empty(Rows(VAimqualityinfo.Getitem("Q5R1", Host.DBStr)));
			Assert.Null(SqlHelper.ExecuteScalar(Host.DBStr, CommandType.Text, "select refno from aimqualityinfoi where refno='Q5R1'"));
		}

		[Fact]
		public void QualityPagesShowTheConfigurationAndTheDashboardOpensFromTheListWithoutSession()
		{
			var client = Host.Client();
			Assert.Equal("ok:Q5R2", Save(client, "aimqualityinfosave.aspx", "editmode=\"1\" refno=\"Q5R2\" fvendno=\"Q5B-F\" tvendno=\"Q5B-T\" times=\"5\" pagetime=\"7\" sortby=\"1\" isbom=\"0\" isord=\"1\" cwidth=\"90\" pagesize=\"3\" picno=\"0\" isoutdata=\"0\" isrehost=\"0\""));
			Assert.Contains("Q5B-F", Host.Get(client, "alroto/IM/aimqualityinfoedit.aspx?refno=Q5R2"));
			string list = Host.Get(client, "alroto/IM/aimqualityinfolist.aspx");
			// The href is HTML encoded, so &amp; is turned back into & before the link is
			// requested.
			string link = Regex.Match(list, "aimqualityinfoRpt\\.aspx\\?refno=Q5R2[^\"]*").Value.Replace("&amp;", "&");
			// The link carries the connection in dbstr1, which is what lets a client without a
			// session open it.
			Assert.Contains("dbstr1=", link);

			var visitor = Host.Client(null);
			string page = Host.Get(visitor, "alroto/IM/" + link);
			Assert.Contains("Q5B-F - Q5B-T", page);
			// cwidth 90 becomes the column minimum width of 90px.
			Assert.Contains("min-width: 90px", page);
			Assert.Contains("one", Host.Get(visitor, "alroto/IM/aimqualityCheckUse.aspx?refno=Q5R2&userno=supervisor"));
			Assert.Contains("rs:data", Host.Get(visitor, "alroto/IM/aimqualityRptItem.aspx?refno=Q5R2&isoutdata=False&sortby=1"));
		}

		[Fact]
		public void QualityViewersAreSavedAndCheckUserAnswersForSupervisorViewerAndOthers()
		{
			Sql("insert into asyuser(userno,lname,password) values('Q5U1','Viewer',''),('Q5U2','Hidden','')");
			var client = Host.Client();
			// editmode 2 on the head with numbered child rows writes the viewer list of Q5R3.
			Assert.Equal("ok:Q5R3", Host.PostXml(client, "alroto/IM/aimqualityinfoUseSave.aspx", "<xml " + Ns + "><rs:data><z:row refno=\"Q5R3\" editmode=\"2\">"
				+ "<z:row tmpid=\"1\" userno=\"Q5U1\" display=\"1\" lasteditby=\"supervisor\"/><z:row tmpid=\"2\" userno=\"Q5U2\" display=\"0\" lasteditby=\"supervisor\"/></z:row></rs:data></xml>"));
			// Leading empty names leave leading commas, which are trimmed away.
			Assert.Equal("Viewer,Hidden", Column(VAimqualityinfo.GetUser("Q5R3", Host.DBStr), "username").TrimStart(','));
			Assert.Contains("Q5U1", Host.Get(client, "alroto/IM/aimqualityinfoUse.aspx?refno=Q5R3"));
			Func<string, string> check = u => Host.Get(client, "alroto/IM/aimqualityCheckUse.aspx?refno=Q5R3&userno=" + u);
			// supervisor is answered "one" without being in the list.
			Assert.Equal("one", check("supervisor"));
			Assert.Equal("one", check("Q5U1"));
			// A listed user with display 0 is refused like an unlisted one.
			Assert.Equal("none", check("Q5U2"));
			Assert.Equal("none", check("Q5U3"));
		}

		[Fact]
		public void ShipmentQualityShowsOpenOutgoingBillsOfTheCustomerRangeInEachSortOrder()
		{
			const string k = "Q5C-";
			Masters(k);
			// Only open outgoing bills of customers C1..C2 show; the IQC bill and the closed one
			// do not.
			Bill(k + "B1", "OQC", "", k + "C2", k + "L1", 0, k + "P1");
			Bill(k + "B2", "OQC", "", k + "C1", k + "L2", 0, k + "P2", k + "P1");
			Bill(k + "B3", "IQC", k + "V1", "", k + "L0", 0, k + "P1");
			Bill(k + "B4", "OQC", "", k + "C1", k + "L0", 1, k + "P1");
			var client = Host.Client();
			string head = "refno=\"Q5R4\" fcustno=\"" + k + "C1\" tcustno=\"" + k + "C2\" times=\"60\" pagetime=\"5\" sortby=\"0\" isbom=\"0\" isord=\"1\" cwidth=\"80\" pagesize=\"10\" picno=\"1\" isoutdata=\"0\" isrehost=\"0\"";
			Assert.Equal("ok:Q5R4", Save(client, "aimotqualityinfosave.aspx", "editmode=\"1\" " + head));
			Assert.Contains(k + "C1", Host.Get(client, "alroto/IM/aimotqualityinfoedit.aspx?refno=Q5R4"));
			Func<string, string> rpt = s => Host.Get(client, "alroto/IM/aimotqualityRptItem.aspx?refno=Q5R4&sortby=" + s);

			string xml = rpt("0");
			Assert.Equal(k + "B1," + k + "B2," + k + "B2", Column(xml, "billno"));
			XmlElement row = Rows(xml)[0];
			// isbapic comes from ba.pdf on the bill, and ispdpic from P1.png on the part. P1 has
			// no drawing file and the bill no order file.
			Assert.Equal("Cust two|Part one|M|pcs|ba.pdf|" + k + "P1.png|true|false|false|true", string.Join("|", new[] { "custname", "partdesc", "sizes", "unitdesc", "bafilename", "pdpicname", "isbapic", "isodpic", "ispdfile", "ispdpic" }.Select(a => row.GetAttribute(a))));
			Assert.Equal(k + "C1," + k + "C1," + k + "C2", Column(rpt("1"), "custno"));
			Assert.Equal(k + "P1," + k + "P2," + k + "P1", Column(rpt("2"), "partno"));
			Assert.Contains(k + "C1 - " + k + "C2", Host.Get(client, "alroto/IM/aimotqualityinfoRpt.aspx?refno=Q5R4"));

			Bill(k + "B5", "OQC", "", k + "C1", k + "L5", 0, k + "P1");
			// An edit resets the cache even with times unchanged at 60, so B5 shows.
			Assert.Equal("ok:Q5R4", Save(client, "aimotqualityinfosave.aspx", "editmode=\"2\" " + head));
			Assert.Contains(k + "B5", rpt("0"));
			Assert.Equal("ok:Q5R4", Save(client, "aimotqualityinfosave.aspx", "editmode=\"3\" refno=\"Q5R4\""));
			Assert.Empty(Rows(VAimotqualityinfo.Getitem("Q5R4", Host.DBStr)));
		}

		[Fact]
		public void ShipmentsByPartShowTheNotesOfTheWindowInTheFourSortOrders()
		{
			const string k = "Q5D-";
			Masters(k);
			// Adds an approved note with one line of qty 10 and goodqty 9, sent day days from
			// today.
			Action<string, string, string, string, int> note = (no, cust, bat, part, day) =>
			{
				Sql("insert into asaotnoteh(otnoteno,custno,senddate,flowstate,odfilename) values(@p0,@p1,@p2,'approved','od.pdf')", no, cust, DateTime.Today.AddDays(day));
				Sql("insert into asaotnotei(otnoteno,sortno,odno,batno,partno,qty,goodqty) values(@p0,1,'Q5-O1',@p1,@p2,10,9)", no, bat, part);
			};
			note(k + "N1", k + "C1", k + "L2", k + "P2", -3);
			note(k + "N2", k + "C1", k + "L1", k + "P1", 2);
			note(k + "N3", k + "C2", k + "L1", k + "P2", -1);
			// The window is histday 10 back and days 5 ahead. So -20, +30 and customer "Q5D-Z"
			// (after "Q5D-C2") are all left out.
			note(k + "N4", k + "C1", k + "L1", k + "P1", -20);
			note(k + "N5", k + "C1", k + "L1", k + "P1", 30);
			note(k + "N6", k + "Z", k + "L1", k + "P1", 0);
			var client = Host.Client();
			string head = "refno=\"Q5R5\" fcustno=\"" + k + "C1\" tcustno=\"" + k + "C2\" fpartno=\"\" tpartno=\"\" fbatno=\"\" tbatno=\"\" fduedt=\"\" tduedt=\"\" histday=\"10\" days=\"5\" times=\"60\" pagetime=\"5\" sortby=\"0\" isoutdata=\"0\" isbom=\"0\" isord=\"0\" isgreen=\"0\" isblue=\"0\" isyellow=\"0\" isred=\"0\" picno=\"0\" cwidth=\"80\" pagesize=\"10\"";
			Assert.Equal("ok:Q5R5", Save(client, "aimotpartinfosave.aspx", "editmode=\"1\" " + head));
			Assert.Contains(k + "C2", Host.Get(client, "alroto/IM/aimotpartinfoedit.aspx?refno=Q5R5"));
			Func<string, string> rpt = s => Host.Get(client, "alroto/IM/aimotpartinfoRptitem.aspx?refno=Q5R5&sortby=" + s);

			string xml = rpt("0");
			Assert.Equal(k + "L1," + k + "L1," + k + "L2", Column(xml, "batno"));
			// N1 ships P2, so partdesc is Finished and ispdfile comes from d.pdf. isodpic comes
			// from od.pdf on the note.
			XmlElement row = Rows(xml).First(r => r.GetAttribute("otnoteno") == k + "N1");
			Assert.Equal("Cust one|Finished|pcs|approved|9|true|true", string.Join("|", new[] { "custname", "partdesc", "unitdesc", "flowstate", "goodqty", "isodpic", "ispdfile" }.Select(a => row.GetAttribute(a))));
			Assert.Equal(k + "N3," + k + "N2," + k + "N1", Column(rpt("1"), "otnoteno"));
			Assert.Equal(k + "N2," + k + "N1," + k + "N3", Column(rpt("2"), "otnoteno"));
			// Order 3 follows the send dates -3, -1 and +2 days.
			Assert.Equal(k + "N1," + k + "N3," + k + "N2", Column(rpt("3"), "otnoteno"));
			// The stored rows carry the window start, today minus histday 10.
			Assert.Contains(DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd"), VAimotpartinfo.Getitem("Q5R5", Host.DBStr));
			Assert.Contains("min-width: 80px", Host.Get(client, "alroto/IM/aimotpartinfoRpt.aspx?refno=Q5R5"));

			// days 40 widens the window ahead so the note at +30 comes in.
			Assert.Equal("ok:Q5R5", Save(client, "aimotpartinfosave.aspx", "editmode=\"2\" " + head.Replace("days=\"5\"", "days=\"40\"")));
			Assert.Contains(k + "N5", rpt("3"));
			Assert.Equal("ok:Q5R5", Save(client, "aimotpartinfosave.aspx", "editmode=\"3\" refno=\"Q5R5\""));
			Assert.Empty(Rows(VAimotpartinfo.Getitem("Q5R5", Host.DBStr)));
		}

		[Fact]
		public void PartPicturesOfBothQualityBoardsComeFromTheTpsService()
		{
			const string k = "Q5E-";
			string pics = Path.Combine(Host.Root, Host.Setting("RunDir"), "pics");
			// The pictures are served from this directory, so the test cannot run without it.
			Assert.True(Directory.Exists(pics), "the TPS replacement is not started (no " + pics + ")");
			File.WriteAllBytes(Path.Combine(pics, k + "P1.png"), new byte[] { 137, 80, 78, 71 });
			Masters(k);
			Bill(k + "B1", "OQC", "", k + "C1", k + "L1", 0, k + "P1");
			Bill(k + "B2", "INPQC", k + "V1", "", k + "L1", 0, k + "P0/" + k + "P1");
			var client = Host.Client();
			const string rest = " times=\"60\" pagetime=\"5\" sortby=\"0\" isbom=\"0\" isord=\"0\" cwidth=\"80\" pagesize=\"10\" picno=\"2\" isoutdata=\"0\" isrehost=\"0\"";
			Assert.Equal("ok:Q5R6", Save(client, "aimqualityinfosave.aspx", "editmode=\"1\" refno=\"Q5R6\" fvendno=\"" + k + "A\" tvendno=\"" + k + "Z\"" + rest));
			Assert.Equal("ok:Q5R6", Save(client, "aimotqualityinfosave.aspx", "editmode=\"1\" refno=\"Q5R6\" fcustno=\"" + k + "A\" tcustno=\"" + k + "Z\"" + rest));
			Host.Get(client, "alroto/IM/aimqualityRptItem.aspx?refno=Q5R6&isoutdata=False&sortby=0");
			Host.Get(client, "alroto/IM/aimotqualityRptItem.aspx?refno=Q5R6&sortby=0");

			foreach (string item in new[] { "aimqualityRptItem", "aimotqualityRptItem" })
			{
				XmlElement[] rows = Rows(Host.Get(client, "alroto/IM/" + item + ".aspx?style=1&refno=Q5R6&userno=supervisor"));
				// Both boards give exactly one picture row, for P1, the only part with a picture
				// name.
				Assert.Equal(k + "P1", Assert.Single(rows).GetAttribute("partno"));
				Assert.EndsWith("/pics/" + k + "P1.png", rows[0].GetAttribute("url"));
			}
		}

		/// <summary>
		/// Row 0 gets the captions and row 1 the values. values needs one entry per caption. A
		/// double makes a numeric cell, and any other value is cast to string.
		/// </summary>
		internal static void Sheet(IWorkbook wb, string name, string captions, params object[] values)
		{
			ISheet sheet = wb.CreateSheet(name);
			string[] c = captions.Split(',');
			for (int i = 0; i < c.Length; i++)
			{
				(sheet.GetRow(0) ?? sheet.CreateRow(0)).CreateCell(i).SetCellValue(c[i]);
				ICell cell = (sheet.GetRow(1) ?? sheet.CreateRow(1)).CreateCell(i);
				if (values[i] is double) cell.SetCellValue((double)values[i]); else cell.SetCellValue((string)values[i]);
			}
		}

		[Fact]
		public void BoardsFromAWorkbookOfASharedDirectoryShowTheImportedRows()
		{
			// A fresh folder name keeps runs apart; the shared directory row points at it by name
			// with host "tmp".
			string folder = "q5xl" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory("/tmp/" + folder);
			IWorkbook wb = new XSSFWorkbook();
			Sheet(wb, "bills", "vendno,billno,billnotype,batno,odno,partno,partdesc,ppartno,qty,comment,note,remark,ppartdesc,psizes,vendname",
				"q5x-v1", "Q5X-B1", "iqc", "Q5X-L1", "Q5X-O1", "Q5X-P1", "Part", "", 3.0, "c", "n", "r", "Finished", "XL", "Excel vendor");
			Sheet(wb, "notes", "custno,custname,partno,partdesc,sizes,otnoteno,senddate,odno,batno,qty,unitdesc,flowstate,flowdate,comment,note,remark,goodqty,bafilename,odfilename,pdfilename,pdpicname",
				"Q5X-C1", "Excel customer", "Q5X-P1", "Part", "M", "Q5X-N1", "2024-05-01", "Q5X-O1", "Q5X-L1", 4.0, "pcs", "", "", "", "", "", 4.0, "", "", "", "p.png");
			Sheet(wb, "oqc", "custno,custname,billno,billnotype,batno,odno,partno,partdesc,sizes,qty,unitdesc,comment,note,remark,bafilename,odfilename,pdfilename,pdpicname",
				"q5x-c1", "Excel customer", "Q5X-B2", "oqc", "Q5X-L1", "Q5X-O1", "Q5X-P1", "Part", "M", 2.0, "pcs", "", "", "", "ba.pdf", "", "", "");
			using (FileStream file = File.Create("/tmp/" + folder + "/q5.xlsx"))
				wb.Write(file);
			Sql("insert into aimdirsharedh(directoryno,hostname,directorydesc) values('Q5XD','tmp',@p0)", folder);
			Sql("insert into aimdatadocseth(docno,docname) values('Q5X1','bills'),('Q5X2','notes'),('Q5X3','oqc')");
			Sql("insert into aimdatadocseti(docno,sortno,style,filename,workbook) values('Q5X1',1,0,'q5.xlsx','bills'),('Q5X2',1,0,'q5.xlsx','notes'),('Q5X3',1,0,'q5.xlsx','oqc')");
			var client = Host.Client();
			Assert.Equal("ok:Q5R8", Save(client, "aimqualityinfosave.aspx", "editmode=\"1\" refno=\"Q5R8\" fvendno=\"\" tvendno=\"\" times=\"60\" pagetime=\"5\" sortby=\"0\" isbom=\"0\" isord=\"0\" cwidth=\"0\" pagesize=\"0\" picno=\"0\" isoutdata=\"1\" hostno=\"Q5XD\" docno=\"Q5X1\" isrehost=\"0\""));
			XmlElement row = Assert.Single(Rows(Host.Get(client, "alroto/IM/aimqualityRptItem.aspx?refno=Q5R8&isoutdata=True&sortby=0")));
			// The import upper-cases vendno and billnotype ("q5x-v1", "iqc"), and names come from
			// the sheet itself.
			Assert.Equal("Q5X-V1|IQC|Excel vendor|Finished|XL", string.Join("|", new[] { "vendno", "billnotype", "vendname", "ppartdesc", "psizes" }.Select(a => row.GetAttribute(a))));

			Assert.Equal("ok:Q5R8", Save(client, "aimotpartinfosave.aspx", "editmode=\"1\" refno=\"Q5R8\" histday=\"1\" days=\"1\" times=\"60\" pagetime=\"5\" sortby=\"0\" isoutdata=\"1\" hostno=\"Q5XD\" docno=\"Q5X2\" isbom=\"0\" isord=\"0\" isgreen=\"0\" isblue=\"0\" isyellow=\"0\" isred=\"0\" picno=\"0\" cwidth=\"0\" pagesize=\"0\""));
			row = Assert.Single(Rows(Host.Get(client, "alroto/IM/aimotpartinfoRptitem.aspx?refno=Q5R8&sortby=0")));
			// ispdpic comes from p.png; the note has no drawing file.
			Assert.Equal("Q5X-N1|Excel customer|true|false", string.Join("|", new[] { "otnoteno", "custname", "ispdpic", "ispdfile" }.Select(a => row.GetAttribute(a))));
			// a note not yet in its flow: no flow date
			Assert.Equal("2024-05-01|", row.GetAttribute("senddate").Substring(0, 10) + "|" + row.GetAttribute("flowdate"));

			Assert.Equal("ok:Q5R8", Save(client, "aimotqualityinfosave.aspx", "editmode=\"1\" refno=\"Q5R8\" fcustno=\"\" tcustno=\"\" times=\"60\" pagetime=\"5\" sortby=\"0\" isbom=\"0\" isord=\"0\" cwidth=\"0\" pagesize=\"0\" picno=\"0\" isoutdata=\"1\" hostno=\"Q5XD\" docno=\"Q5X3\" isrehost=\"0\""));
			row = Assert.Single(Rows(Host.Get(client, "alroto/IM/aimotqualityRptItem.aspx?refno=Q5R8&sortby=0")));
			// custno is upper-cased as well, and isbapic comes from ba.pdf in the sheet.
			Assert.Equal("Q5X-C1|OQC|true|false", string.Join("|", new[] { "custno", "billnotype", "isbapic", "ispdpic" }.Select(a => row.GetAttribute(a))));
			// Reached only when every assert passes.
			Directory.Delete("/tmp/" + folder, true);
		}

		[Fact]
		public void PublicCallsNoPageMakesWork()
		{
			Sql("insert into asyuser(userno,lname,password) values('Q5U4','Viewer','')");
			string users = "<xml " + Ns + "><rs:data><z:row refno=\"Q5R7\" editmode=\"2\"><z:row tmpid=\"1\" sortno=\"1\" userno=\"Q5U4\" display=\"1\" lasteditby=\"supervisor\"/></z:row></rs:data></xml>";
			Func<string, XmlDocument> doc = s => { XmlDocument d = new XmlDocument(); d.LoadXml(s); return d; };
			Assert.Equal("ok:Q5R7", VAimotqualityinfo.SaveUser(doc(users), Host.DBStr));
			Assert.Equal("ok:Q5R7", VAimotpartinfo.SaveUser(doc(users), Host.DBStr));
			Assert.Equal("Q5U4", Column(VAimotqualityinfo.GetUser("Q5R7", Host.DBStr), "userno").TrimStart(','));
			Assert.Equal("Viewer", Column(VAimotpartinfo.GetUser("Q5R7", Host.DBStr), "username").TrimStart(','));
			Assert.Equal("one|one|none", VAimotqualityinfo.CheckUser("Q5R7", "supervisor", Host.DBStr) + "|" + VAimotqualityinfo.CheckUser("Q5R7", "Q5U4", Host.DBStr) + "|" + VAimotqualityinfo.CheckUser("Q5R7", "Q5U5", Host.DBStr));
			Assert.Equal("one|one|none", VAimotpartinfo.CheckUser("Q5R7", "supervisor", Host.DBStr) + "|" + VAimotpartinfo.CheckUser("Q5R7", "Q5U4", Host.DBStr) + "|" + VAimotpartinfo.CheckUser("Q5R7", "Q5U5", Host.DBStr));
			// Encrypting and then decrypting gives back the same connection string.
			Assert.Equal(Host.DBStr, VAimotqualityinfo.DesDecrypt(VAimotqualityinfo.DesEncrypt(Host.DBStr)));
			Assert.Equal(Host.DBStr, VAimotpartinfo.DesDecrypt(VAimotpartinfo.DesEncrypt(Host.DBStr)));
			Assert.Equal(Host.DBStr, VAimqualityinfo.DesDecrypt(VAimqualityinfo.DesEncrypt(Host.DBStr)));
		}
	}
}
