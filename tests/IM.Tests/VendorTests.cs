/*
 * Seeds ERP purchase orders, supply plans, receipts, returns and inspections through Erp, which
 * runs only when P7-V1 is absent. It then drives the capacity, supplier arrival, arrival base,
 * delivery performance and vendor-versus-plan configurations through save, list, edit and report
 * pages or component calls. Configurations are added with editmode 1, changed with 2 and deleted
 * with 3. A change resets the stored dashboard rows' createdt to a 1900 date so that they are
 * rebuilt. Report pages are also opened by a client without a session, following the link the list
 * page renders.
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
	/// Capacity load (VAimcapacityinfo), supplier arrival details and base (VAimpsvendInfo, VAimpsvendBase), vendor delivery
	/// performance (VAimvendapsBase) and vendor versus supply plan (VAimvendapsInfo), from ERP APS plans, supply plans,
	/// purchase orders, receipts, returns and inspections (keys P7-...) through their pages and components.
	/// </summary>
	public class VendorTests
	{
		/// <summary>
		/// Fixed purchase order line keys, so that receipts, returns and inspections can point at
		/// them; apuordi takes them without the braces.
		/// </summary>
		const string G1 = "{7A000000-0000-0000-0000-000000000001}", G2 = "{7A000000-0000-0000-0000-000000000002}";

		/// <summary>
		/// The one-row recordset the save pages read, with optional nested line rows.
		/// </summary>
		static string Doc(string attrs, string lines = "")
		{
			return "<xml " + Ns + "><rs:data><z:row createby=\"supervisor\" lasteditby=\"supervisor\" " + attrs + ">" + lines + "</z:row></rs:data></xml>";
		}

		static XmlDocument Xml(string attrs, string lines = "")
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Doc(attrs, lines));
			return doc;
		}

		// the attributes of a row, "a=1 b=2"
		static string Values(XmlElement row, params string[] names)
		{
			return string.Join(" ", names.Select(n => n + "=" + row.GetAttribute(n)));
		}

		/// <summary>
		/// P7-U2 is saved with display 0, so CheckUse later answers "none" for it.
		/// </summary>
		const string Viewers = "<z:row tmpid=\"1\" userno=\"P7-U1\" display=\"1\" lasteditby=\"supervisor\"/><z:row tmpid=\"2\" userno=\"P7-U2\" display=\"0\" lasteditby=\"supervisor\"/>";

		// the viewers P7-U1 (shown) and P7-U2 (not shown) through a UseSave page, then CheckUse for supervisor, both and a stranger
		static string[] Authorise(HttpClient client, string page, string check, string refno)
		{
			// Viewers are saved as an editmode 2 head with line rows. The second array entry holds
			// the CheckUse answers for supervisor, U1, U2 and U3, in that order.
			Assert.Equal("ok:" + refno, Host.PostXml(client, "alroto/IM/" + page + "UseSave.aspx", Doc("refno=\"" + refno + "\" editmode=\"2\"", Viewers)));
			return new[] { Host.Get(client, "alroto/IM/" + page + "Use.aspx?refno=" + refno),
				string.Join(",", new[] { "supervisor", "P7-U1", "P7-U2", "P7-U3" }.Select(u => Host.Get(client, "alroto/IM/" + check + ".aspx?refno=" + refno + "&userno=" + u))) };
		}

		// vendors P7-V1 / P7-V2 with a purchase order each; in March 2020: supply plan lines, a receipt, a return, an inspection
		static void Erp()
		{
			// Later tests find P7-V1 and reuse the rows seeded by the first one.
			if (Sql("select vendno from aacvend where vendno='P7-V1'") != null)
				return;
			Sql("insert into aacvend(vendno,shortname,vendname) values('P7-V1','v1','Vendor one'),('P7-V2','v2','Vendor two')");
			Sql("insert into apuordh(puno,vendno,dodt) values('P7-PU1','P7-V1','2020-02-01'),('P7-PU2','P7-V2','2020-02-01')");
			Sql("insert into apuordi(seqno,puno,partno,qty,price) values(@p0,'P7-PU1','P7-A',100,2.5),(@p1,'P7-PU2','P7-B',100,1)", G1.Trim('{', '}'), G2.Trim('{', '}'));
			// S1 and S2 belong to V1 (orders of 2 and 3 March); S3 and S4 belong to V2, with S3
			// due on 9 March.
			Sql("insert into apsvendplan(planno,vendno,dodt,duedt,apsqty,allocationqty) values('P7-S1','P7-V1','2020-03-02','2020-03-05',40,50),"
				+ "('P7-S2','P7-V1','2020-03-03','2020-03-06',20,10),('P7-S3','P7-V2','2020-03-03','2020-03-09',100,0),('P7-S4','P7-V2','2020-03-04','2020-03-05',10,10)");
			Sql("insert into apigeth(pigetno,tpichkno,tpdno,dodt) values('P7-G1','','','2020-03-02')");
			// Against G1, V1's order line at price 2.5: 30 received on 2 March, 5 returned on the
			// 3rd and 30 inspected with 3 bad on the 2nd.
			Sql("insert into apigeti(pigetno,oseqno,sendqty) values('P7-G1',@p0,30)", G1);
			Sql("insert into apibacki(oseqno,sendqty,dodt) values(@p0,5,'2020-03-03')", G1);
			Sql("insert into apichkh(pichkno,tpdno,dodt) values('P7-K1','','2020-03-02')");
			Sql("insert into apichki(pichkno,oseqno,sendqty,badqty) values('P7-K1',@p0,30,3)", G1);
		}

		/// <summary>
		/// tdodt carries a time part, yet the edit page is checked for the plain date 2020-03-05.
		/// </summary>
		const string Arrival = "fromdate=\"2020-03-01\" todate=\"2020-03-31\" fduedt=\"2020-03-01\" tduedt=\"2020-03-08\" fdodt=\"2020-03-01\" tdodt=\"2020-03-05T00:00:00\" fvendno=\"P7-V1\" tvendno=\"P7-V2\" "
			+ "selectmode=\"1\" showdays=\"2\" isbadamount=\"1\" times=\"60\" pagetime=\"30\" cwidth=\"60\" pagesize=\"10\" isoutdata=\"0\" hostno=\"\" docno=\"\" remark=\"arrival\"";

		/// <summary>
		/// apstype P7-L1 matches the plan lines of the dashboard test. Standard APS is off, while
		/// scheduled and not-ranked APS are on.
		/// </summary>
		const string Capacity = "fmonth=\"1\" tmonth=\"1\" apstype=\"P7-L1\" isloadcapacity=\"1\" isloadorders=\"1\" isstandardaps=\"0\" isscheduledaps=\"1\" isnotrankedaps=\"1\" "
			+ "times=\"60\" pagetime=\"30\" cwidth=\"50\" pagesize=\"6\" isoutdata=\"0\" hostno=\"\" docno=\"\"";

		[Fact]
		public void CapacityConfigurationIsDefinedChangedAndDeletedThroughItsPages()
		{
			var client = Host.Client();
			Func<string, string> save = a => Host.PostXml(client, "alroto/IM/aimpscapacitysave.aspx", Doc(a + " " + Capacity));
			Assert.Equal("ok:P7-C1", save("editmode=\"1\" refno=\"P7-C1\" remark=\"first\""));
			Assert.Contains("P7-C1", Host.Get(client, "alroto/IM/aimpscapacitylist.aspx"));
			Assert.Contains("first", Host.Get(client, "alroto/IM/aimpscapacityedit.aspx?refno=P7-C1"));
			// A stored dashboard row is added so the change can be seen to reset its createdt.
			Sql("insert into aimpscapacityi(refno,apstype,duedt,createdt) values('P7-C1','P7-L1','2020-03-01',getdate())");
			Assert.Equal("ok:P7-C1", save("editmode=\"2\" refno=\"P7-C1\" remark=\"second\""));
			Assert.Equal("second", Sql("select remark from aimpscapacityh where refno='P7-C1'"));
			Assert.Equal(1900, ((DateTime)Sql("select createdt from aimpscapacityi where refno='P7-C1'")).Year);
			Assert.Equal("ok:P7-C1", save("editmode=\"3\" refno=\"P7-C1\""));
			// The union over head and rows returns null only when both are empty.
			Assert.Null(Sql("select refno from aimpscapacityh where refno='P7-C1' union all select refno from aimpscapacityi where refno='P7-C1'"));
		}

		[Fact]
		public void CapacityViewersAreSavedShownAndChecked()
		{
			string[] use = Authorise(Host.Client(), "aimpscapacity", "aimpscapacityCheckUse", "P7-C3");
			Assert.Contains("userno=\\\"P7-U2\\\"", use[0]);
			// supervisor and the shown viewer get "one"; the hidden P7-U2 and the unknown P7-U3
			// get "none".
			Assert.Equal("one,one,none,none", use[1]);
		}

		[Fact]
		public void CapacityDashboardShowsTheLoadPerTypeAndDayWithTheFlagAbove100AndRegeneratesAfterTimes()
		{
			// The 3rd of the current month; plans due that day fill the day-3 columns.
			DateTime day3 = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 3);
			Sql("insert into apsrestype(apstype,apsdesc,stdqty) values('P7-L1','Line one',100)");
			// P1 and P2 have a plandt and count as scheduled (60 + 70 = 130). P3 has none and
			// counts as not ranked (30).
			Sql("insert into apsplan(planno,apstype,planqty,plandt,duedt) values('P7-P1','P7-L1',60,@p0,@p0),('P7-P2','P7-L1',70,@p0,@p0),('P7-P3','P7-L1',30,null,@p0)", day3);
			var client = Host.Client();
			Assert.Equal("ok:P7-C2", Host.PostXml(client, "alroto/IM/aimpscapacitysave.aspx", Doc("editmode=\"1\" refno=\"P7-C2\" remark=\"\" " + Capacity)));

			// the list's dashboard link opens it without a session (dbstr1 decrypted with the list's own key)
			string link = Regex.Match(Host.Get(client, "alroto/IM/aimpscapacitylist.aspx"), "aimpscapacityInfoRpt\\.aspx\\?refno=P7-C2[^\"]*").Value.Replace("&amp;", "&");
			var visitor = Host.Client(null);
			Assert.Contains("aimpscapacityRptItem.aspx", Host.Get(visitor, "alroto/IM/" + link));
			Func<XmlElement[]> rpt = () => Rows(Host.Get(visitor, "alroto/IM/aimpscapacityRptItem.aspx?refno=P7-C2"));

			XmlElement[] rows = rpt();
			Assert.Equal(3, rows.Length);  // days 1-10, 11-20, 21 to the month's end
			// Against stdqty 100: loadcapacity 130 is the scheduled 130, and loadorders 160 adds
			// the not-ranked 30. Both exceed 100, so both flags are 1. Day 2 has no load, so
			// color1_2 is 0, and standardaps stays empty because standard APS is off.
			Assert.Equal("apstype=P7-L1 apsdesc=Line one duedt_3=" + day3.Month + "-3 loadcapacity_3=130 color1_3=1 loadorders_3=160 color2_3=1 scheduledaps_3=130 notrankedaps_3=30 standardaps_3= color1_2=0",
				Values(rows[0], "apstype", "apsdesc", "duedt_3", "loadcapacity_3", "color1_3", "loadorders_3", "color2_3", "scheduledaps_3", "notrankedaps_3", "standardaps_3", "color1_2"));

			// The new scheduled plan of 50 does not show while the rows are younger than times (60
			// minutes).
			Sql("insert into apsplan(planno,apstype,planqty,plandt,duedt) values('P7-P4','P7-L1',50,@p0,@p0)", day3);
			Assert.Equal("130", rpt()[0].GetAttribute("scheduledaps_3"));
			// After ageing the rows by 61 minutes, the rebuild gives 130 + 50 = 180.
			Sql("update aimpscapacityi set createdt=dateadd(minute,-61,getdate()) where refno='P7-C2'");
			Assert.Equal("180", rpt()[0].GetAttribute("scheduledaps_3"));
		}

		[Fact]
		public void SupplierArrivalConfigurationIsDefinedChangedAndDeletedAndItsViewersChecked()
		{
			var client = Host.Client();
			Func<string, string> save = a => Host.PostXml(client, "alroto/IM/aimpsvendInfosave.aspx", Doc(a + " " + Arrival));
			Assert.Equal("ok:P7-A1", save("editmode=\"1\" refno=\"P7-A1\""));
			Assert.Contains("P7-A1", Host.Get(client, "alroto/IM/aimpsvendInfolist.aspx"));
			Assert.Contains("2020-03-05", Host.Get(client, "alroto/IM/aimpsvendInfoedit.aspx?refno=P7-A1"));
			Sql("insert into apdApsvendInfoi(refno,vendno,dodt,createdt) values('P7-A1','P7-V1','2020-03-01',getdate())");
			Assert.Equal("ok:P7-A1", save("editmode=\"2\" refno=\"P7-A1\""));
			// The change reset the stored row's createdt to 1900.
			Assert.Equal(1900, ((DateTime)Sql("select createdt from apdApsvendInfoi where refno='P7-A1'")).Year);
			string[] use = Authorise(client, "aimpsvendInfo", "aimpsvendCheckUse", "P7-A1");
			Assert.Contains("userno=\\\"P7-U1\\\"", use[0]);
			Assert.Equal("one,one,none,none", use[1]);
			Assert.Equal("ok:P7-A1", save("editmode=\"3\" refno=\"P7-A1\""));
			Assert.Null(Sql("select refno from apdApsvendInfoh where refno='P7-A1' union all select refno from apdApsvendInfoi where refno='P7-A1'"));
		}

		[Fact]
		public void SupplierArrivalDashboardGivesEachVendorsDaysFlagsOverAllocationAndShowsTheLastDaysWhenDaily()
		{
			Erp();
			var client = Host.Client();
			Assert.Equal("ok:P7-A2", Host.PostXml(client, "alroto/IM/aimpsvendInfosave.aspx", Doc("editmode=\"1\" refno=\"P7-A2\" " + Arrival)));
			string link = Regex.Match(Host.Get(client, "alroto/IM/aimpsvendInfolist.aspx"), "aimpsvendInfoRpt\\.aspx\\?refno=P7-A2[^\"]*").Value.Replace("&amp;", "&");
			var visitor = Host.Client(null);
			Assert.Contains("aimpsvendRptItem.aspx", Host.Get(visitor, "alroto/IM/" + link));
			// Builds the report URL with the given selectmode and tdodt for the client without a
			// session.
			Func<string, string, XmlElement[]> rpt = (mode, tdodt) => Rows(Host.Get(visitor, "alroto/IM/aimpsvendRptItem.aspx?refno=P7-A2&fromdate=2020-03-01&todate=2020-03-31"
				+ "&fduedt=2020-03-01&tduedt=2020-03-08&fdodt=2020-03-01&tdodt=" + tdodt + "&selectmode=" + mode + "&isoutdata=False"));

			XmlElement[] rows = rpt("1", "2020-03-05");
			Assert.Equal("P7-V1,P7-V2", string.Join(",", rows.Select(r => r.GetAttribute("vendno"))));
			// V1 on 2 March: S1 plans 40 and allocates 50, so style_2 is 1. 30 were received, so
			// sendrate 75 is 30 of 40, and badamount 7.5 is 3 bad × 2.5 price. On the 3rd, S2
			// allocates 10 below its plan of 20 (style 0), and 5 came back. Column 6 lies past
			// tdodt, the 5th, so it is empty.
			Assert.Equal("vendname=Vendor one dodt_2=2020-03-02 apsqty_2=40 allocationqty_2=50 sendqty_2=30 sendrate_2=75 badamount_2=7.5 style_2=1 backqty_3=5 style_3=0 isshow_1=1 dodt_6=",
				Values(rows[0], "vendname", "dodt_2", "apsqty_2", "allocationqty_2", "sendqty_2", "sendrate_2", "badamount_2", "style_2", "backqty_3", "style_3", "isshow_1", "dodt_6"));
			// Totals: apsqty 40 + 20 = 60, allocation 50 + 10 = 60, and sumsendrate 50 is 30 of
			// 60. Averages over the two plan days: aveapsqty 30, and avesendrate (75 + 0) / 2 =
			// 37.5.
			Assert.Equal("sumapsqty=60 sumallocationqty=60 sumsendqty=30 sumbackqty=5 sumsendrate=50 sumbadamount=7.5 aveapsqty=30 avesendrate=37.5",
				Values(rows[0], "sumapsqty", "sumallocationqty", "sumsendqty", "sumbackqty", "sumsendrate", "sumbadamount", "aveapsqty", "avesendrate"));
			Assert.Equal("apsqty_3=0 apsqty_4=10 sumapsqty=10", Values(rows[1], "apsqty_3", "apsqty_4", "sumapsqty"));  // the line due after tduedt is left out

			// daily: the month of tdodt up to it, the days before the last showdays (2) hidden
			rows = rpt("0", "2020-03-05");
			// In daily mode columns are days of the month, so with showdays 2 up to the 5th, only
			// the 4th and 5th are shown.
			Assert.Equal("isshow_1=0 isshow_3=0 isshow_4=1 isshow_5=1 dodt_6=", Values(rows[0], "isshow_1", "isshow_3", "isshow_4", "isshow_5", "dodt_6"));
		}

		[Fact]
		public void SupplierArrivalBaseRunsItsPagesOnItsOwnTables()
		{
			Erp();
			var client = Host.Client();
			Func<string, string> save = a => Host.PostXml(client, "alroto/IM/aimpsvendBasesave.aspx", Doc(a + " " + Arrival));
			Assert.Equal("ok:P7-B1", save("editmode=\"1\" refno=\"P7-B1\""));
			Assert.Contains("arrival", Host.Get(client, "alroto/IM/aimpsvendBaseedit.aspx?refno=P7-B1"));
			string link = Regex.Match(Host.Get(client, "alroto/IM/aimpsvendBaselist.aspx"), "aimpsvendBaseRpt\\.aspx\\?refno=P7-B1[^\"]*").Value.Replace("&amp;", "&");
			var visitor = Host.Client(null);
			Assert.Contains("aimpsvendBaseRptItem.aspx", Host.Get(visitor, "alroto/IM/" + link));
			string[] use = Authorise(client, "aimpsvendBase", "aimpsvendBaseCheckUse", "P7-B1");
			Assert.Contains("userno=\\\"P7-U1\\\"", use[0]);
			Assert.Equal("one,one,none,none", use[1]);

			Func<string, XmlElement[]> rpt = mode => Rows(Host.Get(visitor, "alroto/IM/aimpsvendBaseRptItem.aspx?refno=P7-B1&fromdate=2020-03-01&todate=2020-03-31"
				+ "&fduedt=2020-03-01&tduedt=2020-03-08&fdodt=2020-03-02&tdodt=2020-03-05&selectmode=" + mode + "&isoutdata=False"));
			// With fdodt 2 March, column 1 is the 2nd here; avebadamount 3.75 is the 7.5 spread
			// over two days.
			XmlElement v1 = rpt("1")[0];
			Assert.Equal("dodt_1=2020-03-02 allocationqty_1=50 style_1=1 sumsendrate=50 avebadamount=3.75", Values(v1, "dodt_1", "allocationqty_1", "style_1", "sumsendrate", "avebadamount"));
			// In daily mode the columns are days of the month, so the 4th is shown and the 3rd is
			// hidden.
			Assert.Equal("isshow_3=0 isshow_4=1", Values(rpt("0")[0], "isshow_3", "isshow_4"));

			// a change expires the rows and daily mode then writes the dashboard's dates into the configuration
			Assert.Equal("ok:P7-B1", save("editmode=\"2\" refno=\"P7-B1\""));
			rpt("0");
			Assert.Equal(new DateTime(2020, 3, 2), Sql("select fdodt from apdApsvendBaseh where refno='P7-B1'"));
			Assert.Equal("ok:P7-B1", save("editmode=\"3\" refno=\"P7-B1\""));
			// The delete clears the head, the rows and the viewers of the base tables.
			Assert.Null(Sql("select refno from apdApsvendBaseh where refno='P7-B1' union all select refno from apdApsvendBasei where refno='P7-B1' union all select refno from apdApsvendBaseuser where refno='P7-B1'"));
		}

		[Fact]
		public void SupplierArrivalBaseTakesItsRowsFromAWorkbookOfTheSharedDirectory()
		{
			// A unique folder under /tmp serves as the shared directory; it is registered below
			// with host name tmp.
			string folder = "im7" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory("/tmp/" + folder);
			IWorkbook book = new XSSFWorkbook();
			ISheet sheet = book.CreateSheet("arrival");
			// a row of the vendor and day: its values, then its totals and averages (here the same values)
			string[] values = { "apsqty", "allocationqty", "sendqty", "backqty", "sendrate", "badamount" }, names = { "vendno", "dodt", "vendname" };
			// Cells for vendno, dodt and vendname, then the six values, which repeat in the sum
			// and ave columns.
			object[] cells = { "p7-x1", "2020-04-02", "From Excel", 10.0, 12.0, 8.0, 1.0, 80.0, 2.5 };
			IRow head = sheet.CreateRow(0), row = sheet.CreateRow(1);
			// Header: the 3 names, the 6 values, then their sum and ave forms, 21 columns in all.
			string[] cols = names.Concat(values).Concat(values.Select(n => "sum" + n)).Concat(values.Select(n => "ave" + n)).ToArray();
			for (int c = 0; c < cols.Length; c++)
			{
				head.CreateCell(c).SetCellValue(cols[c]);
				// Columns 0 to 2 take strings. A later column c takes value (c - 3) mod 6, so
				// column 9 (sumapsqty) repeats column 3's 10.
				if (c < 3) row.CreateCell(c).SetCellValue((string)cells[c]);
				else row.CreateCell(c).SetCellValue((double)cells[3 + (c - 3) % 6]);
			}
			using (FileStream file = File.Create("/tmp/" + folder + "/arrival.xlsx"))
				book.Write(file);
			// Registers the folder as shared directory P7-DIR on host tmp, and the workbook file
			// as document P7-DOC with sheet arrival.
			Sql("insert into aimdirsharedh(directoryno,hostname,directorydesc) values('P7-DIR','tmp',@p0)", folder);
			Sql("insert into aimdatadocseth(docno,docname) values('P7-DOC','arrival')");
			Sql("insert into aimdatadocseti(docno,sortno,style,filename,workbook) values('P7-DOC',1,0,'arrival.xlsx','arrival')");
			// isoutdata 1 together with a hostno and a docno makes this configuration read its
			// rows from the workbook.
			Assert.Equal("ok:P7-B2", VAimpsvendBase.SaveItem(Xml("editmode=\"1\" refno=\"P7-B2\" " + Arrival.Replace("isoutdata=\"0\" hostno=\"\" docno=\"\"", "isoutdata=\"1\" hostno=\"P7-DIR\" docno=\"P7-DOC\"")), Host.DBStr));
			// The directory is deleted only after GetRpt has returned, so the row is already read.
			XmlElement v = Rows(VAimpsvendBase.GetRpt("P7-B2", "2020-04-01", "2020-04-30", "2020-04-01", "2020-04-30", "2020-04-01", "2020-04-03", "1", "True", Host.DBStr))[0];
			Directory.Delete("/tmp/" + folder, true);
			// The lower-case p7-x1 comes back upper-cased. 2 April is column 2, where allocation
			// 12 above plan 10 gives style 1; column 3 has no row and shows 0.
			Assert.Equal("vendno=P7-X1 vendname=From Excel apsqty_2=10 allocationqty_2=12 style_2=1 badamount_2=2.5 sumsendrate=80 apsqty_3=0",
				Values(v, "vendno", "vendname", "apsqty_2", "allocationqty_2", "style_2", "badamount_2", "sumsendrate", "apsqty_3"));
		}

		/// <summary>
		/// Spans 1 to 5 March for both vendors, with three days shown in daily mode.
		/// </summary>
		const string Delivery = "fromdate=\"2020-03-01\" todate=\"2020-03-05\" fvendno=\"P7-V1\" tvendno=\"P7-V2\" selectmode=\"1\" showdays=\"3\" isbadamount=\"1\" times=\"60\" pagetime=\"30\" cwidth=\"60\" pagesize=\"10\" isoutdata=\"0\" hostno=\"\" docno=\"\" remark=\"delivery\"";

		[Fact]
		public void DeliveryPerformanceIsSavedThroughItsNewSavePageAndShowsRatesPerVendorAndDay()
		{
			Erp();
			var client = Host.Client();
			Func<string, string> save = a => Host.PostXml(client, "alroto/IM/aimvendApsBasesave.aspx", Doc(a + " " + Delivery));
			Assert.Equal("ok:P7-D1", save("editmode=\"1\" refno=\"P7-D1\""));
			Assert.Contains("delivery", Host.Get(client, "alroto/IM/aimvendApsBaseedit.aspx?refno=P7-D1"));
			Assert.Contains("aimvendApsBaseRptItem.aspx", Host.Get(client, "alroto/IM/aimvendApsBaseRpt.aspx?refno=P7-D1"));
			XmlElement[] rows = Rows(Host.Get(client, "alroto/IM/aimvendApsBaseRptItem.aspx?refno=P7-D1&fromdate=2020-03-01&todate=2020-03-05&selectmode=1&isoutdata=False"));
			// badrate 10 is 3 bad of 30 inspected. sumbadrate is the same 3 of 30, and avebadrate
			// is (10 + 0) / 2 = 5.
			Assert.Equal("sendrate_2=75 badrate_2=10 badamount_2=7.5 backqty_3=5 sumsendrate=50 sumbadrate=10 avebadrate=5", Values(rows[0], "sendrate_2", "badrate_2", "badamount_2", "backqty_3", "sumsendrate", "sumbadrate", "avebadrate"));
			// There is no due date range here, so V2's S3, due 9 March, shows 100 on the 3rd.
			Assert.Equal("apsqty_3=100 apsqty_4=10", Values(rows[1], "apsqty_3", "apsqty_4"));
			Assert.Equal("ok:P7-D1", save("editmode=\"2\" refno=\"P7-D1\""));
			// max(createdt) being in 1900 shows that every stored row was reset.
			Assert.Equal(1900, ((DateTime)Sql("select max(createdt) from apdvendApsBasei where refno='P7-D1'")).Year);
			Assert.Equal("ok:P7-D1", save("editmode=\"3\" refno=\"P7-D1\""));
			Assert.Null(Sql("select refno from apdvendApsBaseh where refno='P7-D1' union all select refno from apdvendApsBasei where refno='P7-D1'"));
		}

		[Fact]
		public void VendorVersusSupplyPlanWorksByComponentInBothModes()
		{
			Erp();
			// SaveItem and GetRpt take the document and connection string directly, without pages.
			Assert.Equal("ok:P7-I1", VAimvendapsInfo.SaveItem(Xml("editmode=\"1\" refno=\"P7-I1\" " + Delivery), Host.DBStr));
			Assert.Equal("delivery", Rows(VAimvendapsInfo.Getitem("P7-I1", Host.DBStr))[0].GetAttribute("remark"));
			Assert.Equal("sendrate_2=75 badrate_2=10 isshow_1=1", Values(Rows(VAimvendapsInfo.GetRpt("P7-I1", "2020-03-01", "2020-03-05", "1", "False", Host.DBStr))[0], "sendrate_2", "badrate_2", "isshow_1"));
			// daily: the procedure takes the dashboard's dates, the last showdays (3) of the month up to todate are shown
			Sql("update apdvendApsInfoi set createdt='1900-01-01' where refno='P7-I1'");
			// todate is 2 March, so days 1 and 2 fall within showdays 3 and are shown, while
			// column 3 stays empty.
			XmlElement v1 = Rows(VAimvendapsInfo.GetRpt("P7-I1", "2020-03-02", "2020-03-02", "0", "False", Host.DBStr))[0];
			Assert.Equal("apsqty_2=40 sendqty_2=30 isshow_1=1 dodt_3=", Values(v1, "apsqty_2", "sendqty_2", "isshow_1", "dodt_3"));
			// The rebuild wrote the dashboard's todate into the head row.
			Assert.Equal(new DateTime(2020, 3, 2), Sql("select todate from apdvendApsInfoh where refno='P7-I1'"));

			// Saves the same viewers document the pages use; CheckUser then gives one, one, none,
			// none.
			Assert.Equal("ok:P7-I1", VAimvendapsInfo.SaveUser(Xml("refno=\"P7-I1\" editmode=\"2\"", Viewers), Host.DBStr));
			Assert.Contains("P7-U2", VAimvendapsInfo.GetUser("P7-I1", Host.DBStr));
			Assert.Equal("one,one,none,none", string.Join(",", new[] { "supervisor", "P7-U1", "P7-U2", "P7-U3" }.Select(u => VAimvendapsInfo.CheckUser("P7-I1", u, Host.DBStr))));
			Assert.Equal("ok:P7-I1", VAimvendapsInfo.SaveItem(Xml("editmode=\"3\" refno=\"P7-I1\""), Host.DBStr));
			Assert.Empty(Rows(VAimvendapsInfo.Getitem("P7-I1", Host.DBStr)));
		}
	}
}
