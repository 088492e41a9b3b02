/*
 * Seeds vendors, production orders, materials and receipt documents directly with Sql, then checks
 * the shop-floor dashboard, store readiness, the requisition draft and the shortage dashboard
 * through their pages and component calls. Each test passes its own key prefix (S9A-, S9B-, ...)
 * to Orders so that seeded rows do not collide, and it saves its own refno configuration before
 * reading any report. A report call with analysistype=0 builds the page rows into
 * apdscenevendInfoi. Later calls with a style, or with analysistype=1, read those rows until they
 * are older than the configuration's times minutes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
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
	/// Shop-floor vendor progress (VAimsceneInfo), store readiness (VAimrepstoreinfo), the material requisition draft
	/// (FlowPage) and the material shortage (VAimlackstuff), from production orders entered by the tests (keys S9...).
	/// </summary>
	public class SceneTests
	{

		static XmlDocument Doc(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		/// <summary>
		/// Joins one attribute of every row, in row order, with commas. A row without the attribute
		/// still adds an empty position, so positions stay aligned.
		/// </summary>
		static string Column(string xml, string name)
		{
			return string.Join(",", Rows(xml).Select(r => r.GetAttribute(name)));
		}

		/// <summary>
		/// Wraps the attributes in the one-row recordset that the save pages read, always with
		/// supervisor as creator and last editor.
		/// </summary>
		static string Save(HttpClient client, string page, string attrs)
		{
			return Host.PostXml(client, "alroto/IM/" + page, "<xml " + Ns + "><rs:data><z:row createby=\"supervisor\" lasteditby=\"supervisor\" " + attrs + "/></rs:data></xml>");
		}

		/// <summary>
		/// Returns the line's seqno as braced text; that form is then used as the key in pdseqno
		/// and oseqno below.
		/// </summary>
		static string Seqno(string pdno, string partno)
		{
			return (string)Sql("select '{'+convert(varchar(38),seqno)+'}' from apdprodi where pdno=@p0 and partno=@p1", pdno, partno);
		}

		// Vendor k+V1 has the approved order k+D1: line P1 (batch B1, due tomorrow, a '$' step shipped to k+V2, material M1
		// 5 required / 2 received), line P2 (B2, sent 6 + 3 received + 1 inspected - 2 back, M2 received in full), line P3
		// (B0, no material plan); k+V2 has the order k+D2 with line P4 of batch B1; k+D3 of k+V1 is not approved.
		static void Orders(string k)
		{
			// V2 gets an empty vendname; the requisition draft later shows V1's full name "Shop
			// one Ltd" rather than its shortname.
			Sql("insert into aacvend(vendno,shortname,vendname) values(@p0,'Shop one','Shop one Ltd'),(@p1,'Shop two','')", k + "V1", k + "V2");
			Sql("insert into abaproddocu(partno,partdesc,sizes,pdfilename,pdpicname) values(@p0,'Frame','L','',''),(@p1,'Steel','2mm','',''),(@p2,'Arm','S','f.pdf','')", k + "PP", k + "M1", k + "P2");
			Sql("insert into apdprodh(pdno,vendno,dodt,duedt,dook) values(@p0,@p2,getdate(),getdate(),1),(@p1,@p3,getdate(),getdate(),1),(@p4,@p2,getdate(),getdate(),0)", k + "D1", k + "D2", k + "V1", k + "V2", k + "D3");
			// Each array holds the order suffix, part suffix, batch suffix, days until due,
			// routetype and ship-to suffix. An empty ship-to stays empty instead of taking the
			// prefix.
			string[][] lines = { new[] { "D1", "P1", "B1", "1", "$", "V2" }, new[] { "D1", "P2", "B2", "2", "", "" }, new[] { "D1", "P3", "B0", "3", "", "" }, new[] { "D2", "P4", "B1", "4", "", "" }, new[] { "D3", "P5", "B1", "1", "", "" } };
			foreach (string[] l in lines)
				Sql("insert into apdprodi(pdno,sortno,partno,partdesc,ppartno,pdqty,batno,duedt,routetype,shiptono,orefno,finished,statemode) values(@p0,1,@p1,'part',@p2,10,@p3,dateadd(day,@p4,getdate()),@p5,@p6,'O1',0,0)",
					k + l[0], k + l[1], k + "PP", k + l[2], int.Parse(l[3]), l[4], l[5] == "" ? "" : k + l[5]);
			// The line keys exist only after the insert, so they are read back before the material
			// and document rows that point to them are written.
			string p1 = Seqno(k + "D1", k + "P1"), p2 = Seqno(k + "D1", k + "P2");
			Sql("insert into apdprodmat(pdseqno,partno,reqqty,recqty) values(@p0,@p2,5,2),(@p1,@p3,4,4)", p1, p2, k + "M1", k + "M2");
			// The P2 figures are spread over separate tables: sent 6 (apiprodi), received 3
			// (apigeti), inspected 1 (apichki) and returned 2 (apibacki). The header rows carry
			// empty target numbers.
			Sql("insert into apiprodi(oseqno,sendqty) values(@p0,6)", p2);
			Sql("insert into apigeth(pigetno,tpichkno,tpdno) values(@p0,'',''); insert into apigeti(pigetno,oseqno,sendqty) values(@p0,@p1,3)", k + "G", p2);
			Sql("insert into apichkh(pichkno,tpdno) values(@p0,''); insert into apichki(pichkno,oseqno,sendqty) values(@p0,@p1,1)", k + "C", p2);
			Sql("insert into apibacki(oseqno,sendqty) values(@p0,2)", p2);
		}

		/// <summary>
		/// Fixes pagesize 2 and the supervisor user, so a vendor with three lines spreads them over
		/// pages 0 and 1.
		/// </summary>
		static string Rpt(HttpClient client, string refno, string query)
		{
			return Host.Get(client, "alroto/IM/aimscenevendRptItem.aspx?refno=" + refno + "&isoutdata=False&userno=supervisor&pagesize=2&" + query);
		}

		[Fact]
		public void ShopFloorConfigurationIsAddedChangedAndDeletedThroughItsSavePage()
		{
			var client = Host.Client();
			// Every configuration field is sent on both insert and change. The change differs only
			// in tdatedays, so the edit page can be checked for 9.
			string head = "refno=\"S9R1\" fvendno=\"A\" tvendno=\"Z\" times=\"30\" pagetime=\"10\" fdatedays=\"1\" tdatedays=\"7\" sortby=\"1\" isbom=\"1\" isord=\"0\" cwidth=\"80\" pagesize=\"5\" picno=\"2\" planmater=\"0\" isgetmat=\"0\" isoutdata=\"0\" iscomple=\"0\" isrehost=\"0\"";
			Assert.Equal("ok:S9R1", Save(client, "aimscenevendinfosave.aspx", "editmode=\"1\" " + head));
			Assert.Equal("ok:S9R1", Save(client, "aimscenevendinfosave.aspx", "editmode=\"2\" " + head.Replace("tdatedays=\"7\"", "tdatedays=\"9\"")));
			// The edit page embeds the row with escaped quotes, hence the backslashes in the
			// expected text.
			Assert.Contains("tdatedays=\\\"9\\\"", Host.Get(client, "alroto/IM/aimscenevendinfoedit.aspx?refno=S9R1"));
			Assert.Equal("ok:S9R1", Save(client, "aimscenevendinfosave.aspx", "editmode=\"3\" refno=\"S9R1\""));
			Assert.Empty(Rows(VAimsceneInfo.Getitem("S9R1", Host.DBStr)));
		}

		[Fact]
		public void ShopFloorDashboardPagesTheVendorsOrderLinesWithQuantitiesAndMaterialFlags()
		{
			const string k = "S9A-";
			Orders(k);
			var client = Host.Client();
			// The vendor range V1 to V1 keeps V2's line P4 out, and D3 is not approved. That
			// leaves three lines, P1, P2 and P3.
			Assert.Equal("ok:S9R2", Save(client, "aimscenevendinfosave.aspx", "editmode=\"1\" refno=\"S9R2\" fvendno=\"" + k + "V1\" tvendno=\"" + k + "V1\" times=\"30\" pagesize=\"2\" sortby=\"1\" isoutdata=\"0\""));
			Assert.Contains("aimscenevendRptItem.aspx", Host.Get(client, "alroto/IM/aimscenevendInfoRpt.aspx?refno=S9R2"));
			// opened without a session by a dashboard user who is not in asyuser
			string session = "&compid1=01&userno1=" + k + "U1&curfunc2=&fonttype1=&dbstr1=" + Uri.EscapeDataString(VAimsceneInfo.DesEncrypt(Host.DBStr).Replace("+", "'"));
			Assert.Contains("aimscenevendRptItem.aspx", Host.Get(Host.Client(null), "alroto/IM/aimscenevendInfoRpt.aspx?refno=S9R2" + session));
			// analysistype=0 builds the page rows. With pagesize 2, page 0 holds P1 and P2 under
			// sortby 1, while recordcount still reports all 3 lines.
			string xml = Rpt(client, "S9R2", "analysistype=0&pageno=0&sortby=1");
			Assert.Equal(k + "P1," + k + "P2", Column(xml, "partno"));
			Assert.Equal("3", Doc(xml).SelectSingleNode("//pageinfo/@recordcount").Value);
			XmlElement[] rows = Rows(xml);
			Assert.Equal("Shop one|Frame|L", rows[0].GetAttribute("vendname") + "|" + rows[0].GetAttribute("ppartdesc") + "|" + rows[0].GetAttribute("psizes"));
			// P1 needs 5 of M1 and has received 2, so only isnogetmat is true for it.
			Assert.Equal("false,true,false,false", string.Join(",", new[] { "isgetmat", "isnogetmat", "isnomat", "isbeyondmat" }.Select(f => rows[0].GetAttribute(f))));
			// For P2, sendqty 10 is the 6 sent plus 3 received plus 1 inspected, and backqty is
			// the 2 returned. Its M2 is received in full (4 of 4), so isgetmat is true; its part
			// also carries the pdf name f.pdf.
			Assert.Equal("10|2|2|true|f.pdf", rows[1].GetAttribute("sendqty") + "|" + rows[1].GetAttribute("backqty") + "|" + rows[1].GetAttribute("nosendqty") + "|" + rows[1].GetAttribute("isgetmat") + "|" + rows[1].GetAttribute("pdfilename"));
			Assert.Equal("9", rows[0].GetAttribute("statemode"));
			// analysistype=1 reads the stored rows, and page 1 holds the third line, P3.
			Assert.Equal(k + "P3", Column(Rpt(client, "S9R2", "analysistype=1&pageno=1&sortby=1"), "partno"));
			// Even pageno 5, beyond the two pages of three lines, yields a row, and that row's
			// isnomat is true.
			Assert.Equal("true", Rows(Rpt(client, "S9R2", "analysistype=1&pageno=5&sortby=1"))[0].GetAttribute("isnomat"));

			// a page older than `times` minutes is analysed again: a new receipt shows
			Sql("insert into apibacki(oseqno,sendqty) values(@p0,1)", Seqno(k + "D1", k + "P2"));
			// Within times minutes the stored row keeps the old backqty 2, despite the new return
			// of 1.
			Assert.Equal("2", Rows(Rpt(client, "S9R2", "analysistype=1&pageno=0&sortby=1"))[1].GetAttribute("backqty"));
			// Moving createdt back 31 minutes, past times=30, makes the next call rebuild the
			// rows, now with backqty 2 + 1 = 3.
			Sql("update apdscenevendInfoi set createdt=dateadd(minute,-31,getdate()) where refno='S9R2'");
			Assert.Equal("3", Rows(Rpt(client, "S9R2", "analysistype=1&pageno=0&sortby=1"))[1].GetAttribute("backqty"));
		}

		[Fact]
		public void ShopFloorDashboardIsResortedAndSearchedWithoutRegenerating()
		{
			const string k = "S9B-";
			Orders(k);
			var client = Host.Client();
			Save(client, "aimscenevendinfosave.aspx", "editmode=\"1\" refno=\"S9R3\" fvendno=\"" + k + "V1\" tvendno=\"" + k + "V1\" times=\"30\" pagesize=\"2\" sortby=\"1\" isoutdata=\"0\"");
			Rpt(client, "S9R3", "analysistype=0&pageno=0&sortby=1");
			// style=2 re-sorts the rows already built, without analysing again. Under sortby 4 the
			// order is P3, P1, P2, split 2 + 1 over the two pages.
			Assert.Equal(k + "P3," + k + "P1", Column(Rpt(client, "S9R3", "style=2&pageno=0&sortby=4"), "partno"));
			Assert.Equal(k + "P2", Column(Rpt(client, "S9R3", "style=2&pageno=1&sortby=4"), "partno"));

			// style=3 searches the stored rows. The batch range B1 to B2 keeps P1 and P2 and drops
			// P3's B0, so recordcount is 2.
			string xml = Rpt(client, "S9R3", "style=3&pageno=0&sortby=1&fbatno=" + k + "B1&tbatno=" + k + "B2");
			Assert.Equal(k + "B1," + k + "B2", Column(xml, "batno"));
			Assert.Equal("2", Doc(xml).SelectSingleNode("//pageinfo/@recordcount").Value);
			// The filter "PP" finds the stored parent S9B-PP, so it matches a fragment of the key.
			// tduedt set to tomorrow then keeps only P1, which is due tomorrow.
			Assert.Equal(k + "B1", Column(Rpt(client, "S9R3", "style=3&pageno=0&sortby=1&ppartno=PP&tduedt=" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")), "batno"));
		}

		[Fact]
		public void LineStateTogglesBetween1And9AndMarksTheNextStepOfARouteLine()
		{
			const string k = "S9C-";
			Orders(k);
			var client = Host.Client();
			Save(client, "aimscenevendinfosave.aspx", "editmode=\"1\" refno=\"S9R4\" fvendno=\"" + k + "V1\" tvendno=\"" + k + "V1\" times=\"30\" pagesize=\"2\" sortby=\"1\" isoutdata=\"0\"");
			string p1 = Rows(Rpt(client, "S9R4", "analysistype=0&pageno=0&sortby=1"))[0].GetAttribute("pdseqno");
			// Reads three states joined by "|": the page row of P1, P1 in apdprodi, and the D2
			// line P4 that P1 ships to through V2 on the same batch B1.
			Func<string> states = () => Sql("select statemode from apdscenevendInfoi where refno='S9R4' and pdseqno=@p0", p1) + "|" + Sql("select statemode from apdprodi where pdno=@p0 and partno=@p1", k + "D1", k + "P1") + "|" + Sql("select statemode from apdprodi where pdno=@p0", k + "D2");
			// style=4 takes the current state and answers the new one. Sent 9, the page row
			// becomes 1, P1 becomes 1 and the next step's line becomes 2.
			Assert.Equal("1", Host.Get(client, "alroto/IM/aimscenevendRptItem.aspx?style=4&refno=S9R4&statemode=9&pdseqno=" + Uri.EscapeDataString(p1)));
			Assert.Equal("1|1|2", states());
			// Sent 1, the page row goes back to 9 and both order lines return to 0.
			Assert.Equal("9", Host.Get(client, "alroto/IM/aimscenevendRptItem.aspx?style=4&refno=S9R4&statemode=1&pdseqno=" + Uri.EscapeDataString(p1)));
			Assert.Equal("9|0|0", states());
		}

		[Fact]
		public void PartPicturesOfTheShownPageComeFromTheTpsService()
		{
			const string k = "S9D-";
			// The pictures directory under the run directory must exist. The parent part's picture
			// is written there under the test's key so that the service can serve it.
			string pics = Path.Combine(Host.Root, Host.Setting("RunDir"), "pics");
			Assert.True(Directory.Exists(pics), "the TPS replacement is not started (no " + pics + ")");
			File.WriteAllBytes(Path.Combine(pics, k + "PP.png"), new byte[] { 137, 80, 78, 71 });
			Orders(k);
			var client = Host.Client();
			Save(client, "aimscenevendinfosave.aspx", "editmode=\"1\" refno=\"S9R5\" fvendno=\"" + k + "V1\" tvendno=\"" + k + "V1\" times=\"30\" pagesize=\"2\" sortby=\"1\" isoutdata=\"0\"");
			Rpt(client, "S9R5", "analysistype=0&pageno=0&sortby=1");
			// style=1 returns picture rows for the shown page. Page 0 has the single parent part
			// PP, so one row comes back, with a url ending in that file name.
			XmlElement row = Assert.Single(Rows(Rpt(client, "S9R5", "style=1&pageno=0")));
			Assert.EndsWith("/pics/" + k + "PP.png", row.GetAttribute("url"));
		}

		[Fact]
		public void RequisitionDraftLoadsTheApprovedOrderLinesWithInTransitAndShortage()
		{
			const string k = "S9E-";
			Orders(k);
			var client = Host.Client();
			// For order D1 with batch B2, the draft item page returns the single line P2.
			string xml = Host.Get(client, "alroto/IM/aimrepgtgetmatedititem.aspx?pdno=" + k + "D1&batno=" + k + "B2");
			XmlElement row = Assert.Single(Rows(xml));
			// waitqty 8 is P2's 6 sent + 3 received + 1 inspected - 2 returned, and vendname is
			// the vendor's full name, not its shortname.
			Assert.Equal("8|0|Shop one Ltd", row.GetAttribute("waitqty") + "|" + row.GetAttribute("ngqty") + "|" + row.GetAttribute("vendname"));
			Assert.Equal("1", Rows(Host.Get(client, "alroto/IM/aimrepgtgetmatedititem.aspx?pdno=" + k + "D1&batno=" + k + "B1"))[0].GetAttribute("ngqty"));
			// D3 is not approved (dook 0), so the page answers the code 10 instead of rows.
			Assert.Equal("10", Host.Get(client, "alroto/IM/aimrepgtgetmatedititem.aspx?pdno=" + k + "D3&batno=" + k + "B1"));
			// The component call for the line's seqno yields exactly the same row XML as the page.
			Assert.Equal(row.OuterXml, Rows(VAimsceneInfo.GetItemByPdno(k + "D1", row.GetAttribute("seqno"), Host.DBStr))[0].OuterXml);

			// Inserts company parameters and an approved requisition S9G1; the edit page writes
			// both into script variables.
			Sql("insert into asycomppara2(gthavepd,getqtyoversto,bavendsel,ifsizerun) values(1,0,1,1); insert into agtgetmath(getmatno,dook) values('S9G1',1)");
			string page = Host.Get(client, "alroto/IM/aimrepgtgetmatedit.aspx?editmode=2&getmatno=S9G1&pdno=" + k + "D1&batno=" + k + "B2");
			Assert.Contains("gthavepd = \"True\", getqtyoversto = \"False\", bavendsel = \"True\", ifsizerun = \"1\", leditmode = \"0\"", page);
			// S9G2 does not exist, and for it leditmode is 1 instead of 0.
			Assert.Contains("leditmode = \"1\"", Host.Get(client, "alroto/IM/aimrepgtgetmatedit.aspx?editmode=2&getmatno=S9G2"));
		}

		[Fact]
		public void StoreReadinessPublicCallsWork()
		{
			const string k = "S9F-";
			Orders(k);
			string cs = Host.DBStr;
			// SaveItem takes the loaded XmlDocument and the connection string directly, and
			// answers "ok:refno" just as the pages do.
			Assert.Equal("ok:S9R6", VAimrepstoreinfo.SaveItem(Doc("<xml " + Ns + "><rs:data><z:row editmode=\"1\" refno=\"S9R6\" fvendno=\"" + k + "V1\" tvendno=\"" + k + "V1\" times=\"30\" sortby=\"1\" isoutdata=\"0\" planmater=\"1\"/></rs:data></xml>"), cs));
			Assert.Equal(k + "V1", Rows(VAimrepstoreinfo.Getitem("S9R6", cs))[0].GetAttribute("fvendno"));
			// Page 0 with size 10 has room for all three of V1's approved lines, yet only P1 and
			// P2 come back.
			string xml = VAimrepstoreinfo.GetRpt("S9R6", "", "", "1", "False", 0, 10, "0", cs);
			Assert.Equal(k + "P1," + k + "P2", Column(xml, "partno"));
			// ispremat is false for P1, which is short of M1, and true for P2, whose M2 is fully
			// received.
			Assert.Equal("false,true", Column(xml, "ispremat").Split(',')[0] + "," + Column(xml, "ispremat").Split(',')[1]);
			XmlElement mat = Assert.Single(Rows(VAimrepstoreinfo.GetMatList("S9R6", Rows(xml)[0].GetAttribute("seqno"), cs)));
			// lackqty 3 is M1's 5 required minus 2 received.
			Assert.Equal(k + "M1|Steel|3", mat.GetAttribute("partno") + "|" + mat.GetAttribute("partdesc") + "|" + mat.GetAttribute("lackqty"));
			// With B2 as the first filter value, the search returns only the B2 line.
			Assert.Equal(k + "B2", Column(VAimrepstoreinfo.GetSearch("S9R6", "1", "False", 0, 10, k + "B2", "", "", "", "", "", "", cs), "batno"));

			// One tmpid line adds S9U1 as a shown viewer under the head refno. The same document
			// is then saved through both components.
			string users = "<xml " + Ns + "><rs:data><z:row refno=\"S9R6\" editmode=\"2\"><z:row tmpid=\"1\" userno=\"S9U1\" display=\"1\" lasteditby=\"supervisor\"/></z:row></rs:data></xml>";
			Assert.Equal("ok:S9R6", VAimrepstoreinfo.SaveUser(Doc(users), cs));
			Assert.Equal("ok:S9R6", VAimsceneInfo.SaveUser(Doc(users), cs));
			Assert.Equal("S9U1", Column(VAimrepstoreinfo.GetUser("S9R6", cs), "userno").Split(',').Last());
			// CheckUser answers "one" for supervisor and for a saved viewer, and "none" for anyone
			// else.
			Assert.Equal("one|one|none", VAimrepstoreinfo.CheckUser("S9R6", "supervisor", cs) + "|" + VAimrepstoreinfo.CheckUser("S9R6", "S9U1", cs) + "|" + VAimrepstoreinfo.CheckUser("S9R6", "S9U2", cs));
			Assert.Equal("one|one|none", VAimsceneInfo.CheckUser("S9R6", "supervisor", cs) + "|" + VAimsceneInfo.CheckUser("S9R6", "S9U1", cs) + "|" + VAimsceneInfo.CheckUser("S9R6", "S9U2", cs));
			// DesEncrypt followed by DesDecrypt gives the connection string back unchanged.
			Assert.Equal(cs, VAimrepstoreinfo.DesDecrypt(VAimrepstoreinfo.DesEncrypt(cs)));
		}

		[Fact]
		public void ShortageDashboardListsTheMaterialsStillToReceive()
		{
			const string k = "S9G-";
			Orders(k);
			var client = Host.Client();
			// The material range M0 to M9 covers both M1 and M2; days is later changed from 3 to
			// 0.
			string head = "refno=\"S9R7\" fromdate=\"\" todate=\"\" frompartno=\"" + k + "M0\" topartno=\"" + k + "M9\" times=\"30\" pagetime=\"10\" days=\"3\" sortby=\"1\" isoutdata=\"0\"";
			Assert.Equal("ok:S9R7", Save(client, "aimpdlackstuffsave.aspx", "editmode=\"1\" " + head));
			Assert.Contains("topartno=\\\"" + k + "M9\\\"", Host.Get(client, "alroto/IM/aimpdlackstuffedit.aspx?refno=S9R7"));
			// With empty fromdate and todate, the report page carries 1900-01-01.
			Assert.Contains("1900-01-01", Host.Get(client, "alroto/IM/aimlackstuffRpt.aspx?refno=S9R7"));
			string rpt = "alroto/IM/aimlackstuffRptItem.aspx?refno=S9R7&fromdate=&todate=&frompartno=" + k + "M0&topartno=" + k + "M9&sortby=1";
			// Only M1 is short (5 required, 2 received, lackqty 3); M2 is complete, so exactly one
			// row comes back.
			XmlElement row = Assert.Single(Rows(Host.Get(client, rpt)));
			Assert.Equal(k + "D1|" + k + "M1|Steel|3|4|Shop one", row.GetAttribute("pdno") + "|" + row.GetAttribute("partno") + "|" + row.GetAttribute("partdesc") + "|" + row.GetAttribute("lackqty") + "|" + row.GetAttribute("style") + "|" + row.GetAttribute("vendname"));

			// Saving days 0 instead of 3 changes the row's style from 4 to 3.
			Assert.Equal("ok:S9R7", Save(client, "aimpdlackstuffsave.aspx", "editmode=\"2\" " + head.Replace("days=\"3\"", "days=\"0\"")));
			Assert.Equal("3", Rows(Host.Get(client, rpt))[0].GetAttribute("style"));
			Assert.Equal("ok:S9R7", Save(client, "aimpdlackstuffsave.aspx", "editmode=\"3\" refno=\"S9R7\""));
			// After the delete, the component finds no row for the refno.
			Assert.Empty(Rows(VAimlackstuff.Getitem("S9R7", Host.DBStr)));
		}
	}
}
