/*
 * Tests for the CPK, process-ability, project-flow and due-date-schedule dashboards and their
 * viewer rights. They call the component classes directly (SaveItem, Getitem, SaveUser, CheckUser)
 * and also the pages over HTTP. Bills, Orders and ProductionOrders seed ERP rows and return early
 * when their marker row exists, so the data is inserted once per database and shared by every test
 * that needs it. Head, Flow and Sche build header attributes, where editmode 1 creates, 2 changes
 * and 3 deletes a configuration. Doc wraps rows in the rs:data envelope the save methods read, and
 * Xml, Rows and Column parse the answers.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.IM;
using Xunit;
using static IM.Tests.Host;

namespace IM.Tests
{
	/// <summary>
	/// CPK (VAimCPKinfo), process ability (VAimpdabilityinfo), project flow (VAimprojectflowinfo), due-date schedule
	/// (VAimprojectscheinfo) and their viewer rights (VAimViewUser), from ERP rows keyed M11-...
	/// </summary>
	public class ProjectTests
	{

		static XmlDocument Doc(string row)
		{
			XmlDocument doc = new XmlDocument();
			// Row text is spliced in raw, so it must already be well-formed XML using the z
			// prefix.
			doc.LoadXml("<xml " + Ns + "><rs:data>" + row + "</rs:data></xml>");
			return doc;
		}

		static string Save(HttpClient client, string page, string attrs)
		{
			// createby and lasteditby are always supervisor; an attrs that repeats either of them
			// would produce a duplicate attribute and make the XML fail to load.
			return Host.PostXml(client, "alroto/IM/" + page, Doc("<z:row createby=\"supervisor\" lasteditby=\"supervisor\" " + attrs + "/>").OuterXml);
		}

		/// <summary>
		/// The default path takes rows directly under data; nested viewer rows need the other path
		/// passed in.
		/// </summary>
		static XmlElement[] Rows(XmlNode node, string path = "//*[local-name()='data']/*[local-name()='row']")
		{
			return node.SelectNodes(path).Cast<XmlElement>().ToArray();
		}

		static XmlDocument Xml(string text)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text);
			return doc;
		}

		static string Column(XmlNode node, string name)
		{
			return string.Join(",", Rows(node).Select(r => r.GetAttribute(name)));
		}

		// An inspection bill of vendor M11-V1 (part M11-P1 going into M11-P9) with the measured values of its check items.
		static void Bill(string billno, string type, int day, string batno, string lastedit, params string[] items)
		{
			// Each bill has one line, part M11-P1 of parent M11-P9 with quantity 3, checked on the
			// date Day(day).
			Sql("insert into aqcchkh(billno,billnotype,vendno,batno,dook,chkdate) values(@p0,@p1,'M11-V1',@p2,1,@p3)", billno, type, batno, Day(day));
			Sql("insert into aqcchki(billno,sortno,partno,ppartno,qty) values(@p0,1,'M11-P1','M11-P9',3)", billno);
			foreach (string item in items)
			{
				// An item reads "name lower upper values...": "Diameter 9.9 10.1 10 10.05 9.95"
				// stores dvalue 9.9 and uvalue 10.1, then three values with chksortno 1, 2 and 3.
				// Names cannot contain spaces.
				string[] v = item.Split(' ');
				for (int i = 3; i < v.Length; i++)
					Sql("insert into aqcchkvalue(billno,sortno,chkdesc,dvalue,uvalue,chksortno,chkvalue,lasteditdt) values(@p0,1,@p1,@p2,@p3,@p4,@p5,@p6)",
						billno, v[0], double.Parse(v[1]), double.Parse(v[2]), i - 2, double.Parse(v[i]), lastedit);
			}
		}

		static void Bills()
		{
			// One marker row decides whether the whole set exists, so a partly seeded database is
			// not repaired.
			if (SqlHelper.ExecuteScalar(Host.DBStr, CommandType.Text, "select billno from aqcchkh where billno='M11-B1'") != null)
				return;
			Sql("insert into abaproddocu(partno,partdesc,sizes) values('M11-P1','Shaft','10mm'),('M11-P9','Motor','')");
			// B1 and B2 fall two days back, B3 one day back, and B4 one day back but of type OQC.
			// lastedit rises from B1 to B4, and the Gap name carries XML-special characters that
			// the graph caption must survive.
			Bill("M11-B1", "IQC", -2, "L1", "2024-01-01 10:00", "Diameter 9.9 10.1 10 10.05 9.95", "Length 49 51 50 50.5", "Gap<1&\"A\" 0 1 0.5");
			Bill("M11-B2", "IQC", -2, "L2", "2024-01-02 10:00", "Diameter 9.9 10.1 10.02 10.3");
			Bill("M11-B3", "IQC", -1, "L3", "2024-01-03 10:00", "Diameter 9.9 10.1 10");
			Bill("M11-B4", "OQC", -1, "L4", "2024-01-04 10:00", "Diameter 9.9 10.1 11");
		}

		static string Head(string refno, string mode, int selectmode, int numsheets, int isremovelusl)
		{
			// Vendor and part ranges are fixed to M11-V1 and M11-P1, check dates run from Day(-2)
			// to Day(0), and chkmode is 1; the remark is "r" plus the mode so each save can be
			// told apart.
			return "<z:row editmode=\"" + mode + "\" refno=\"" + refno + "\" fvendno=\"M11-V1\" tvendno=\"M11-V1\" fpartno=\"M11-P1\" tpartno=\"M11-P1\" remark=\"r" + mode
				+ "\" times=\"30\" pagetime=\"10\" pagesize=\"2\" ranks=\"3\" fchkdate=\"" + Day(-2) + "\" tchkdate=\"" + Day(0) + "\" selectmode=\"" + selectmode
				+ "\" chkmode=\"1\" analysistype=\"0\" numsheets=\"" + numsheets + "\" showdays=\"7\" isremovelusl=\"" + isremovelusl + "\" createby=\"supervisor\" lasteditby=\"supervisor\"/>";
		}

		[Fact]
		public void CpkChartsGiveOneSeriesPerBillInDateModeAndTheLatestBillsInCountMode()
		{
			Bills();
			Assert.Equal("ok:M11K1", VAimCPKinfo.SaveItem(Doc(Head("M11K1", "1", 0, 0, 0)), Host.DBStr));
			Assert.Equal("r1", Rows(Xml(VAimCPKinfo.Getitem("M11K1", Host.DBStr)))[0].GetAttribute("remark"));
			var client = Host.Client(null);
			// The user-less client passes company, user and encrypted connection string in the
			// query instead of a session; the connection string gets the same '+'-to-apostrophe
			// swap before escaping.
			string session = "&compid1=01&userno1=supervisor&curfunc2=&fonttype1=&dbstr1=" + Uri.EscapeDataString(VAimViewUser.DesEncrypt(Host.DBStr).Replace("+", "'"));
			Assert.Contains("M11K1", Host.Get(client, "alroto/IM/aimcpkinfoRpt.aspx?refno=M11K1" + session));

			// date mode: the dashboard's range; one column per date and part, one series per bill, the latest edited green
			XmlDocument doc = Xml(Host.Get(client, "alroto/IM/aimcpkinfoRptItem.aspx?refno=M11K1&fchkdate=" + Day(-2) + "&tchkdate=" + Day(-2)));
			Assert.Equal(Day(-2), Column(doc, "chkdate"));
			Assert.Equal("Shaft/Motor", Rows(doc)[0].GetAttribute("partdesc") + "/" + Rows(doc)[0].GetAttribute("ppartdesc"));
			XmlElement diameter = (XmlElement)doc.SelectSingleNode("//graph[@caption='Diameter']");
			// B1 has three diameter values and B2 two, and the graph has three categories.
			Assert.Equal(3, diameter.SelectNodes("categories/category").Count);
			// Sorted because the dataset order is not what is checked here; the two limit series
			// come beside one series per batch.
			Assert.Equal("L1,L2,上限值,下限值", string.Join(",", diameter.SelectNodes("dataset/@seriesName").Cast<XmlNode>().Select(a => a.Value).OrderBy(n => n)));
			Assert.Equal("10,10.05,9.95", string.Join(",", diameter.SelectNodes("dataset[@seriesName='L1']/set/@value").Cast<XmlNode>().Select(a => a.Value)));
			// L2's bill has the later lastedit, and its series is 008000.
			Assert.Equal("008000", ((XmlElement)diameter.SelectSingleNode("dataset[@seriesName='L2']")).GetAttribute("color"));
			Assert.NotNull(doc.SelectSingleNode("//graph[@caption='Length']"));
			Assert.NotNull(doc.SelectSingleNode("//graph[@caption='Gap<1&\"A\"']"));
			// the columns come in date order, as the pages show them
			doc = Xml(Host.Get(client, "alroto/IM/aimcpkinfoRptItem.aspx?refno=M11K1&fchkdate=" + Day(-2) + "&tchkdate=" + Day(0)));
			Assert.Equal(Day(-2) + "," + Day(-1), Column(doc, "chkdate"));
			Assert.Equal("1,2", Column(doc, "sortno"));
			// Getitem returns the stored fchkdate as a datetime string, midnight of Day(-2).
			Assert.Equal(Day(-2) + "T00:00:00", Rows(Xml(VAimCPKinfo.Getitem("M11K1", Host.DBStr)))[0].GetAttribute("fchkdate").Substring(0, 19));

			// count mode: the numsheets latest bills of the part, whatever their dates (the OQC bill is not of chkmode 1)
			Assert.Equal("ok:M11K1", VAimCPKinfo.SaveItem(Doc(Head("M11K1", "2", 1, 1, 0)), Host.DBStr));
			doc = Xml(Host.Get(client, "alroto/IM/aimcpkinfoRptItem.aspx?refno=M11K1"));
			Assert.Equal(Day(-1), Column(doc, "chkdate"));
			Assert.Equal("L3", string.Join(",", doc.SelectNodes("//dataset[3]/@seriesName").Cast<XmlNode>().Select(a => a.Value)));

			Assert.Equal("ok:M11K1", VAimCPKinfo.SaveItem(Doc(Head("M11K1", "3", 1, 1, 0)), Host.DBStr));
			// After editmode 3 Getitem returns no rows.
			Assert.Empty(Rows(Xml(VAimCPKinfo.Getitem("M11K1", Host.DBStr))));
		}

		[Fact]
		public void ProcessAbilityDrawsTheDailyMeanAndCanLeaveValuesOutsideTheLimitsOut()
		{
			Bills();
			Assert.Equal("ok:M11A1", VAimpdabilityinfo.SaveItem(Doc(Head("M11A1", "1", 0, 0, 0)), Host.DBStr));
			var client = Host.Client();
			Assert.Contains("aimpdabilityinfoRptItem.aspx", Host.Get(client, "alroto/IM/aimpdabilityinfoRpt.aspx?refno=M11A1"));
			Func<string> mean = () => string.Join(",", Xml(Host.Get(client, "alroto/IM/aimpdabilityinfoRptItem.aspx?refno=M11A1&fchkdate=" + Day(-2) + "&tchkdate=" + Day(0)))
				.SelectNodes("//graph[@caption='Diameter']/dataset[3]/set/@value").Cast<XmlNode>().Select(a => Math.Round(double.Parse(a.Value), 3)));
			// Day -2: (10 + 10.05 + 9.95 + 10.02 + 10.3) / 5 = 10.064. Day -1: only B3's 10, since
			// OQC bill B4 with 11 is left out.
			Assert.Equal("10.064,10", mean());
			XmlDocument doc = Xml(Host.Get(client, "alroto/IM/aimpdabilityinfoRptItem.aspx?refno=M11A1&fchkdate=" + Day(-2) + "&tchkdate=" + Day(0)));
			// Category names are month/day without zero padding.
			Assert.Equal(string.Join(",", new[] { -2, -1 }.Select(n => DateTime.Today.AddDays(n)).Select(d => d.Month + "/" + d.Day)),
				string.Join(",", doc.SelectNodes("//graph[@caption='Diameter']/categories/category/@name").Cast<XmlNode>().Select(a => a.Value)));
			Assert.Equal("M11-P1", Column(doc, "partno"));
			Assert.NotNull(doc.SelectSingleNode("//graph[@caption='Gap<1&\"A\"']"));

			Assert.Equal("ok:M11A1", VAimpdabilityinfo.SaveItem(Doc(Head("M11A1", "2", 0, 0, 1)), Host.DBStr));
			// isremovelusl comes back as a boolean, compared without regard to case.
			Assert.Equal("True", Rows(Xml(VAimpdabilityinfo.Getitem("M11A1", Host.DBStr)))[0].GetAttribute("isremovelusl"), true);
			// With isremovelusl on, 10.3 lies outside 9.9..10.1 and is dropped: (10 + 10.05 + 9.95
			// + 10.02) / 4 = 10.005.
			Assert.Equal("10.005,10", mean());
			Assert.Equal("ok:M11A1", VAimpdabilityinfo.SaveItem(Doc(Head("M11A1", "3", 0, 0, 1)), Host.DBStr));
			Assert.Empty(Rows(Xml(VAimpdabilityinfo.Getitem("M11A1", Host.DBStr))));
		}

		// Customer order M11-O1: line A1 bought, made, inspected and partly shipped; A2 overdue with nothing done; A0 not started.
		static void Orders()
		{
			if (SqlHelper.ExecuteScalar(Host.DBStr, CommandType.Text, "select odno from asaordh where odno='M11-O1'") != null)
				return;
			// a1 is the A1 order line; pu is the purchase line whose receipt (apigeti) and
			// production line refer to their seqno in braced upper-case form.
			Guid a1 = Guid.NewGuid(), pu = Guid.NewGuid();
			Sql("insert into asaordh(odno,custno,oddate) values('M11-O1','M11-C1',@p0)", Day(-20));
			Sql("insert into asaordi(seqno,odno,sortno,partno,batno,qty,duedt) values(@p0,'M11-O1',1,'M11-A1','M11-L1',10,@p1),(newid(),'M11-O1',2,'M11-A2','M11-L2',5,@p2),(newid(),'M11-O1',3,'M11-A0','M11-L3',1,@p3)",
				a1, Day(5), Day(-1), Day(10));
			Sql("insert into apuordi(seqno,puno,partno,batno,qty,duedt) values(@p0,'M11-U1','M11-M1','M11-L1',20,@p1)", pu, Day(-5));
			Sql("insert into apigeti(pigetno,oseqno,sendqty) values('M11-G1',@p0,20)", "{" + pu.ToString().ToUpper() + "}");
			Sql("insert into apdprodh(pdno,dook) values('M11-D0',1)");
			Sql("insert into apdprodi(pdno,sortno,partno,batno,pdqty,finqty,oseqno,duedt) values('M11-D0',1,'M11-A1','M11-L1',10,10,@p0,@p1)", "{" + a1.ToString().ToUpper() + "}", Day(3));
			Sql("insert into aqcchkh(billno,billnotype,batno,dook) values('M11-Q1','OQC','M11-L1',1)");
			Sql("insert into aqcchki(billno,sortno,partno,qty) values('M11-Q1',1,'M11-A1',10)");
			Sql("insert into asaotnotei(otnoteno,sortno,odno,batno,partno,qty) values('M11-N1',1,'M11-O1','M11-L1','M11-A1',4)");
		}

		static string Flow(string mode, int sortby, int isred)
		{
			// The part range M11-A0..M11-A9 covers the three lines of M11-O1, and the due and
			// batch ranges are empty.
			return "editmode=\"" + mode + "\" refno=\"M11F1\" fduedt=\"\" tduedt=\"\" fpartno=\"M11-A0\" tpartno=\"M11-A9\" fbatno=\"\" tbatno=\"\" remark=\"flow" + mode
				+ "\" times=\"30\" pagetime=\"10\" histday=\"30\" days=\"30\" sortby=\"" + sortby + "\" isgreen=\"1\" isblue=\"1\" isyellow=\"1\" isred=\"" + isred + "\"";
		}

		[Fact]
		public void ProjectFlowIsDefinedChangedAndDeletedThroughItsPages()
		{
			var client = Host.Client();
			// M11F0 keeps this test's configuration apart from the dashboard test's M11F1.
			Assert.Equal("ok:M11F0", Save(client, "aimprojectflowinfosave.aspx", Flow("1", 0, 1).Replace("M11F1", "M11F0")));
			Assert.Contains("M11F0", Host.Get(client, "alroto/IM/aimprojectflowinfolist.aspx"));
			Assert.Equal("ok:M11F0", Save(client, "aimprojectflowinfosave.aspx", Flow("2", 2, 0).Replace("M11F1", "M11F0")));
			string edit = Host.Get(client, "alroto/IM/aimprojectflowinfoedit.aspx?refno=M11F0");
			Assert.Contains("remark=\\\"flow2\\\"", edit);
			Assert.Contains("isred=\\\"false\\\"", edit);
			Assert.Equal("ok:M11F0", Save(client, "aimprojectflowinfosave.aspx", "editmode=\"3\" refno=\"M11F0\""));
			Assert.DoesNotContain("M11F0", Host.Get(client, "alroto/IM/aimprojectflowinfolist.aspx"));
		}

		[Fact]
		public void ProjectFlowDashboardColoursEachStepPagesSortsAndRegeneratesAfterTimes()
		{
			Orders();
			var client = Host.Client();
			Assert.Equal("ok:M11F1", Save(client, "aimprojectflowinfosave.aspx", Flow("1", 0, 1)));
			Assert.Contains("aimprojectflowinfoRptItem.aspx", Host.Get(client, "alroto/IM/aimprojectflowinfoRpt.aspx?refno=M11F1"));
			Func<int, int, string, XmlDocument> rpt = (pageno, pagesize, a) => Xml(Host.Get(client,
				"alroto/IM/aimprojectflowinfoRptItem.aspx?refno=M11F1&fduedt=&tduedt=&pageno=" + pageno + "&pagesize=" + pagesize + "&analysistype=" + a));
			XmlDocument doc = rpt(0, 10, "0");
			// Sort 0 lists by due date: A2 one day back, A1 in 5 days, A0 in 10.
			Assert.Equal("M11-A2,M11-A1,M11-A0", Column(doc, "partno"));
			// For each row the styles of purchase, production, check and shipping: A2 is 0,0,4,4,
			// A1 1,1,1,3 with 4 of 10 shipped, and A0 0,0,2,2.
			Assert.Equal("0,0,4,4|1,1,1,3|0,0,2,2", string.Join("|", Rows(doc).Select(r => r.GetAttribute("pustyle") + "," + r.GetAttribute("pdstyle") + "," + r.GetAttribute("chkstyle") + "," + r.GetAttribute("otstyle"))));
			// For A1: 20 received of 20 bought, 10 made of 10 ordered, 10 checked by Q1, and 4
			// shipped by N1.
			Assert.Equal("20,20,10,10,10,4", string.Join(",", new[] { "purecqty", "puqty", "finqty", "pdqty", "chkqty", "otqty" }.Select(Rows(doc)[1].GetAttribute)));

			// paging: a page past the end is the last page
			doc = rpt(5, 2, "1");
			// Three records at size 2 make pages 0 and 1, so page 5 is expected to answer page 1.
			Assert.Equal("1/3", ((XmlElement)doc.SelectSingleNode("//pageinfo")).GetAttribute("pageno") + "/" + ((XmlElement)doc.SelectSingleNode("//pageinfo")).GetAttribute("recordcount"));
			Assert.Equal("M11-A0", Column(doc, "partno"));

			// sort orders: 1 part, 2 batch; the red switch off leaves red steps uncoloured
			Assert.Equal("ok:M11F1", Save(client, "aimprojectflowinfosave.aspx", Flow("2", 1, 0)));
			doc = rpt(0, 10, "0");
			Assert.Equal("M11-A0,M11-A1,M11-A2", Column(doc, "partno"));
			// In part order A2 is last; with isred 0 its check and shipping styles, 4 before,
			// become 0.
			Assert.Equal("0,0", Rows(doc)[2].GetAttribute("chkstyle") + "," + Rows(doc)[2].GetAttribute("otstyle"));
			Assert.Equal("ok:M11F1", Save(client, "aimprojectflowinfosave.aspx", Flow("2", 2, 1)));
			Assert.Equal("M11-L1,M11-L2,M11-L3", Column(rpt(0, 10, "0"), "batno"));

			// the rest shipped: seen once the page is older than times minutes
			Sql("insert into asaotnotei(otnoteno,sortno,odno,batno,partno,qty) values('M11-N2',1,'M11-O1','M11-L1','M11-A1',6)");
			// analysistype 1 within the 30 minutes of times still shows the stored style 3.
			Assert.Equal("3", Rows(rpt(0, 10, "1"))[0].GetAttribute("otstyle"));
			// Moving createdt back 31 minutes, past times, lets the same request rebuild; A1
			// (first by batch) then shows 1.
			Sql("update aimprojectflowinfoi set createdt=dateadd(minute,-31,createdt) where refno='M11F1'");
			Assert.Equal("1", Rows(rpt(0, 10, "1"))[0].GetAttribute("otstyle"));
		}

		// Confirmed production orders of batch M11-K1: S1 (due in 3 days, 4 of 10 made) made of S2 (done) made of S3 (overdue).
		static void ProductionOrders()
		{
			if (SqlHelper.ExecuteScalar(Host.DBStr, CommandType.Text, "select pdno from apdprodh where pdno='M11-D1'") != null)
				return;
			Sql("insert into aacvend(vendno,shortname) values('M11-V2','Shop two')");
			Sql("insert into apdprodh(pdno,vendno,dook) values('M11-D1','M11-V2',1),('M11-D2','M11-V2',1)");
			// S2 is the child of S1 and S3 the child of S2; S3 alone is on D2, with routetype '$'.
			Sql("insert into apdprodi(pdno,sortno,partno,partdesc,ppartno,batno,pdqty,finqty,duedt,routetype) values('M11-D1',1,'M11-S1','Pump','','M11-K1',10,4,@p0,'A'),"
				+ "('M11-D1',2,'M11-S2','Housing','M11-S1','M11-K1',10,10,@p1,'A'),('M11-D2',1,'M11-S3','Casting','M11-S2','M11-K1',5,0,@p2,'$')", Day(3), Day(-1), Day(-2));
		}

		static string Sche(string mode, int isred, int ranks)
		{
			// The due range Day(0)..Day(9) and part M11-S1 take in S1's line (due in 3 days).
			// ranks and isred vary per call, and levs 0 leaves the levels unrestricted.
			return "editmode=\"" + mode + "\" refno=\"M11S1\" fduedt=\"" + Day(0) + "\" tduedt=\"" + Day(9) + "\" fpartno=\"M11-S1\" tpartno=\"M11-S1\" fbatno=\"\" tbatno=\"\" fvendno=\"M11-V2\" tvendno=\"M11-V2\""
				+ " remark=\"sche" + mode + "\" times=\"30\" pagetime=\"10\" days=\"7\" histday=\"7\" sortby=\"0\" isgreen=\"1\" isblue=\"1\" isyellow=\"1\" isred=\"" + isred + "\" cwidth=\"100\" ranks=\"" + ranks
				+ "\" ifshowppartno=\"1\" levs=\"0\" routetype1=\"\" routetype2=\"\" pagesize=\"5\" ifshowpdqty=\"1\" ifshownoqty=\"1\" isdeptdesc=\"1\"";
		}

		[Fact]
		public void DueDateScheduleShowsTheStepsOfEachOrderAndScheduleAgainOnlyWhenAsked()
		{
			ProductionOrders();
			var client = Host.Client();
			Assert.Equal("ok:M11S1", Save(client, "aimprojectscheinfosave.aspx", Sche("1", 1, 5)));
			Assert.Contains("aimprojectscheinfoRptitem.aspx", Host.Get(client, "alroto/IM/aimprojectscheinfoRpt.aspx?refno=M11S1"));
			Assert.Contains("M11S1", Host.Get(client, "alroto/IM/aimprojectscheinfolist.aspx"));
			Assert.Contains("remark=\\\"sche1\\\"", Host.Get(client, "alroto/IM/aimprojectscheinfoedit.aspx?refno=M11S1"));
			Func<string, XmlDocument> rpt = a => Xml(Host.Get(client, "alroto/IM/aimprojectscheinfoRptitem.aspx?refno=M11S1&fduedt=" + Day(0) + "&tduedt=" + Day(9) + "&sortby=0&pageno=0&pagesize=5&analysistype=" + a));
			XmlElement line = Rows(rpt("0"))[0];
			// deptdesc is the vendor's shortname, and noqty is 10 - 4 = 6 still to make.
			Assert.Equal("M11-D1,Shop two,10,6", line.GetAttribute("pdno") + "," + line.GetAttribute("deptdesc") + "," + line.GetAttribute("pdqty") + "," + line.GetAttribute("noqty"));
			// Steps run from the deepest level up: S3 style 4, S2 style 1, S1 style 2.
			Assert.Equal("M11-S3/4,M11-S2/1,M11-S1/2", string.Join(",", Enumerable.Range(1, 3).Select(n => line.GetAttribute("cpartno_" + n) + "/" + line.GetAttribute("style_" + n))));
			// nosendqty_1 is S3's full 5, with nothing made.
			Assert.Equal("Casting[1/3],5", line.GetAttribute("cpartdesc_1") + "," + line.GetAttribute("nosendqty_1"));

			// a click on the line: all its steps
			XmlDocument sub = Xml(Host.Get(client, "alroto/IM/aimprojectscheinfoRptitem.aspx?sub=1&refno=M11S1&seqno=" + line.GetAttribute("seqno")));
			Assert.Equal("3", ((XmlElement)sub.SelectSingleNode("//*[local-name()='data']")).GetAttribute("maxcols"));
			Assert.Equal("3", Rows(sub)[0].GetAttribute("numorder"));

			// a new order is listed when scheduling again (0), not in the current schedule (1); red switched off, one rank
			Sql("insert into apdprodi(pdno,sortno,partno,ppartno,batno,pdqty,finqty,duedt) values('M11-D2',2,'M11-S1','','M11-K2',3,0,@p0)", Day(4));
			Assert.Equal("ok:M11S1", Save(client, "aimprojectscheinfosave.aspx", Sche("2", 0, 1)));
			// analysistype 1 keeps the existing schedule with its one line; analysistype 0
			// schedules again and adds batch M11-K2.
			Assert.Single(Rows(rpt("1")));
			XmlElement[] lines = Rows(rpt("0"));
			Assert.Equal("M11-K1,M11-K2", string.Join(",", lines.Select(r => r.GetAttribute("batno"))));
			// With red switched off S3 drops out, so the third step is empty; TrimEnd strips the
			// lone slash it leaves.
			Assert.Equal("M11-S2/1,M11-S1/2,", string.Join(",", Enumerable.Range(1, 3).Select(n => lines[0].GetAttribute("cpartno_" + n) + "/" + lines[0].GetAttribute("style_" + n))).TrimEnd('/'));
			Assert.Equal("M11-S1/3", lines[1].GetAttribute("cpartno_1") + "/" + lines[1].GetAttribute("style_1"));
		}

		[Fact]
		public void ViewersAreSavedByFunctionAndCheckedAndADeletedConfigurationTakesThemAlong()
		{
			Sql("insert into asyuser(userno,lname) values('M11-U1','Ann'),('M11-U2','Bob')");
			var client = Host.Client();
			Assert.Equal("ok:M11S9", Save(client, "aimprojectscheinfosave.aspx", Sche("1", 1, 5).Replace("M11S1", "M11S9")));
			const string f = "IM_MANAGE_PROJECTSCHEINFO";
			// Viewer rows are keyed by function number as well as refno; display 0 saves the user
			// but without the right to view.
			Assert.Equal("ok:M11S9", VAimViewUser.SaveUser(Doc("<z:row funcno=\"" + f + "\" refno=\"M11S9\" editmode=\"1\"><z:row sortno=\"1\" userno=\"M11-U1\" display=\"1\" lasteditby=\"supervisor\"/>"
				+ "<z:row sortno=\"2\" userno=\"M11-U2\" display=\"0\" lasteditby=\"supervisor\"/></z:row>"), Host.DBStr));
			Assert.Equal("Ann,Bob", string.Join(",", Rows(Xml(VAimViewUser.GetUser(f, "M11S9", Host.DBStr)), "//*[local-name()='row']/*[local-name()='row']").Select(r => r.GetAttribute("username"))));
			// In order: the supervisor passes unlisted; M11-U1 passes; M11-U2 (display 0) and the
			// unknown M11-U3 fail; and M11-U1 fails under another function number for the same
			// refno.
			Assert.Equal("one,one,none,none,none", string.Join(",", VAimViewUser.CheckUser(f, "M11S9", "supervisor", Host.DBStr), VAimViewUser.CheckUser(f, "M11S9", "M11-U1", Host.DBStr),
				VAimViewUser.CheckUser(f, "M11S9", "M11-U2", Host.DBStr), VAimViewUser.CheckUser(f, "M11S9", "M11-U3", Host.DBStr), VAimViewUser.CheckUser("IM_MANAGE_PROJECTFLOWINFO", "M11S9", "M11-U1", Host.DBStr)));
			Assert.Equal("ok:M11S9", Save(client, "aimprojectscheinfosave.aspx", "editmode=\"3\" refno=\"M11S9\""));
			// Deleting the configuration through its save page also removes its viewer rows, so
			// M11-U1 loses access.
			Assert.Equal("none", VAimViewUser.CheckUser(f, "M11S9", "M11-U1", Host.DBStr));
		}
	}
}
