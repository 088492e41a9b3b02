/*
 * Tests the instant materials board from the ERP tables through to its pages. Erp seeds one ERP
 * document of each kind under a key prefix. Create and Save post a configuration, built by Config,
 * to the save page, and Show regenerates the board and flattens it with Board into a string that
 * can be compared. Regeneration through aimInstantGetItem or SetItemRpt always comes before the
 * board's rows are read. Cushion documents and viewers go straight through the VAsgInstant
 * component against the same database. Each test uses its own I15 key so that rows do not collide.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.IM;
using Xunit;
using static IM.Tests.Host;

namespace IM.Tests
{
	/// <summary>
	/// The instant materials board (VAsgInstant, pages aimInstant*) and its cushion documents, from ERP production orders,
	/// purchase orders, receipts, inspections, returns, stock and sales orders (keys I15-...).
	/// </summary>
	public class InstantTests
	{
		/// <summary>
		/// Taken once, so every date the tests seed and expect refers to the same day, even if a
		/// run crosses midnight.
		/// </summary>
		static readonly DateTime Today = DateTime.Today;

		// the board's rows as "section:season part=quantity/style"
		static string Board(string xml)
		{
			// Each row reads as Instant:seapartno=weight3/style, and the rows are joined by commas
			// in the order returned. For example, section 3 holding 50 at style 1 gives
			// "3:I15-BS=50/1".
			return string.Join(",", Rows(xml).Select(r => r.GetAttribute("Instant") + ":" + r.GetAttribute("seapartno") + "=" + r.GetAttribute("weight3") + "/" + r.GetAttribute("style")));
		}

		// one of each ERP document for the season part p-S (material p-M, vendor p-V, batch p-B): required 200, purchased 150,
		// in stock 50 (store type p-T, yesterday), received 80 and inspected 75 today, returned 5, sold 300, to make 60
		static void Erp(string p)
		{
			// Each entry is "table:key column". Rows whose key starts with p are deleted first, so
			// a rerun does not add a second set to the sums the tests expect.
			foreach (string t in new[] { "apdprodh:pdno", "apdprodi:pdno", "apuordh:puno", "apuordi:puno", "aststock:partno", "apigeth:pigetno", "apichkh:pichkno", "asaordh:odno", "asaordi:odno" })
				Sql("delete " + t.Split(':')[0] + " where " + t.Split(':')[1] + " like @p0", p + "%");
			// pd keys the material requirement, and pu becomes the oseqno that the receipt,
			// inspection and return lines point back to.
			Guid pd = Guid.NewGuid(), pu = Guid.NewGuid();
			// The purchase line's Guid is written upper case in braces, which is the form oseqno
			// takes in the receipt, inspection and return inserts below.
			string po = "{" + pu.ToString().ToUpper() + "}";
			Sql("insert into apdprodh(pdno,vendno,dodt) values(@p0,@p1,@p2); insert into apdprodi(seqno,pdno,partno,batno,pdqty,finqty) values(@p3,@p0,@p4,@p5,100,40)",
				p + "PD", p + "V", Today.AddDays(-1), pd, p + "S", p + "B");
			Sql("insert into apdprodmat(pdseqno,partno,reqqty) values(@p0,@p1,200)", "{" + pd.ToString().ToUpper() + "}", p + "M");
			Sql("insert into apuordh(puno,vendno,dodt) values(@p0,@p1,@p2); insert into apuordi(seqno,puno,partno,batno,qty) values(@p3,@p0,@p4,@p5,150)",
				p + "PU", p + "V", Today.AddDays(-1), pu, p + "M", p + "B");
			// The second stock row is under store type X, outside the configured storetype p-T, so
			// section 3 is expected to show 50 and not 57.
			Sql("insert into aststock(storetpno,storeno,partno,ppartno,vendno,qty,indate) values(@p0,@p1,@p2,@p3,@p4,50,@p5); insert into aststock(storetpno,storeno,partno,ppartno,qty) values('X',@p1,@p2,@p3,7)",
				p + "T", p + "ST", p + "M", p + "S", p + "V", Today.AddDays(-1));
			Sql("insert into apigeth(pigetno,dodt) values(@p0,@p1); insert into apigeti(pigetno,oseqno,sendqty) values(@p0,@p2,80)", p + "G", Today, po);
			// Inspected 80 with 5 bad; the board's section 5 is expected to show 75, that is 80 -
			// 5.
			Sql("insert into apichkh(pichkno,dodt) values(@p0,@p1); insert into apichki(pichkno,oseqno,sendqty,badqty) values(@p0,@p2,80,5)", p + "C", Today, po);
			Sql("insert into apibacki(oseqno,sendqty,dodt) values(@p0,5,@p1)", po, Today);
			Sql("insert into asaordh(odno,custno,oddate) values(@p0,'C',@p1); insert into asaordi(odno,partno,qty) values(@p0,@p2,300)", p + "OD", Today.AddDays(-2), p + "S");
		}

		// a configuration of all eight sections over the keys p..., from 30 days back; attrs set or override attributes
		static string Config(string refno, string editmode, string p, string attrs)
		{
			// Every default must be a single key=value without spaces or a second '=', because the
			// string is split on ' ' and then on '='.
			string a = " " + attrs, defaults = "editmode=" + editmode + " refno=" + refno + " createby=supervisor lasteditby=supervisor times=60 pagetime=30 iflock=0 iftranvend=1 isoutdata=0"
				+ " isgreen=1 isblue=1 isyellow=1 isred=1 storetype=" + p + "T fctno7=" + p + "OD tctno7=" + p + "OD";
			for (int n = 1; n <= 8; n++)
				defaults += " fpartno" + n + "=" + p + " tpartno" + n + "=" + p + "Z fseapartno" + n + "=" + p + " tseapartno" + n + "=" + p + "Z fdate" + n + "=" + Day(-30);
			// A default is added only when attrs does not already contain ` key="`. For example,
			// attrs `times="0"` suppresses the default times=60.
			foreach (string kv in defaults.Split(' '))
				if (!a.Contains(" " + kv.Split('=')[0] + "=\""))
					a += " " + kv.Split('=')[0] + "=\"" + kv.Split('=')[1] + "\"";
			return "<xml " + Ns + "><rs:data><z:row" + a + "/></rs:data></xml>";
		}

		static string Save(System.Net.Http.HttpClient client, string refno, string editmode, string p, string attrs = "")
		{
			// editmode 1 adds, 2 changes and 3 deletes the configuration, and on success the page
			// answers "ok:" plus the refno.
			return Host.PostXml(client, "alroto/IM/aimInstantsave.aspx", Config(refno, editmode, p, attrs));
		}

		// a new configuration (the rows of an earlier one of the refno go too: deleting the header leaves them)
		static string Create(System.Net.Http.HttpClient client, string refno, string p, string attrs = "")
		{
			// The configuration is deleted first so that the add that follows cannot clash with a
			// record left by an earlier run.
			Save(client, refno, "3", p);
			Sql("delete asgInstantmaini where refno=@p0", refno);
			return Save(client, refno, "1", p, attrs);
		}

		// the board as the dashboard shows it: regenerated through aimInstantGetItem, then read from aimInstantRptItem
		static string Show(System.Net.Http.HttpClient client, string refno)
		{
			Host.Get(client, "alroto/IM/aimInstantGetItem.aspx?refno=" + refno);
			return Board(Host.Get(client, "alroto/IM/aimInstantRptItem.aspx?refno=" + refno));
		}

		[Fact]
		public void AConfigurationIsAddedChangedAndDeletedThroughTheEditPage()
		{
			var client = Host.Client();
			Sql("delete aststoretype where storetpno='I15-ET'; insert into aststoretype(storetpno,storetpdesc) values('I15-ET','edit store type')");
			Save(client, "I15E", "3", "I15-E");
			// lockdate3 is sent with a time and a +08:00 offset, and it is read back below as its
			// first ten characters, the date.
			Assert.Equal("ok:I15E", Save(client, "I15E", "1", "I15-E", "remark=\"first\" lockdate3=\"" + Day(-2) + "T00:00:00+08:00\""));
			string edit = Host.Get(client, "alroto/IM/aimInstantEdit.aspx?refno=I15E");
			Assert.Contains("edit store type", edit);
			Assert.Contains("first", edit);
			// Getitem returns the stored header row, so the saved lock date can be checked without
			// going through the page.
			Assert.Equal(Day(-2), Rows(VAsgInstant.Getitem("I15E", Host.DBStr))[0].GetAttribute("lockdate3").Substring(0, 10));
			Assert.Equal("ok:I15E", Save(client, "I15E", "2", "I15-E", "remark=\"changed\""));
			Assert.Equal("changed", Rows(VAsgInstant.Getitem("I15E", Host.DBStr))[0].GetAttribute("remark"));
			Assert.Equal("ok:I15E", Save(client, "I15E", "3", "I15-E"));
			// After the delete, Getitem returns no rows at all.
			Assert.Empty(Rows(VAsgInstant.Getitem("I15E", Host.DBStr)));
		}

		[Fact]
		public void TheBoardShowsTheEightSectionsOfTheErpData()
		{
			var client = Host.Client();
			Erp("I15-B");
			Assert.Equal("ok:I15B", Create(client, "I15B", "I15-B"));
			// All eight sections show the part I15-BS with the quantities Erp seeded. Section 1 is
			// style 4 and the other sections are style 1.
			Assert.Equal("1:I15-BS=200/4,2:I15-BS=150/1,3:I15-BS=50/1,4:I15-BS=80/1,5:I15-BS=75/1,6:I15-BS=5/1,7:I15-BS=300/1,8:I15-BS=60/1", Show(client, "I15B"));
			// The report and its wrapper page are only checked for mentioning the refno and the
			// item page; their content is not asserted.
			Assert.Contains("I15B", Host.Get(client, "alroto/IM/aimInstantRpt.aspx?refno=I15B&timess=60&pagetime=30"));
			Assert.Contains("aimInstantRptItem", Host.Get(client, "alroto/IM/aimInstantGetRpt.aspx?refno=I15B&timess=60"));
		}

		[Fact]
		public void ALockDateKeepsItsSectionAtThatDate()
		{
			var client = Host.Client();
			Erp("I15-L");
			// purchased yesterday: still in section 2, held at yesterday (blue); received today: not in section 4
			Create(client, "I15L", "I15-L", "lockdate2=\"" + Day(-1) + "\" lockdate4=\"" + Day(-1) + "\"");
			// The purchase stays in section 2 at style 3 because of its lock date. Section 4
			// disappears because the receipt is dated today, after the lock date.
			Assert.Equal("1:I15-LS=200/4,2:I15-LS=150/3,3:I15-LS=50/1,5:I15-LS=75/1,6:I15-LS=5/1,7:I15-LS=300/1,8:I15-LS=60/1", Show(client, "I15L"));
		}

		[Fact]
		public void TheBoardIsRegeneratedOnlyAfterTimesMinutes()
		{
			var client = Host.Client();
			Erp("I15-T");
			// vendno3 narrows section 3 to the one vendor's stock row.
			Create(client, "I15T", "I15-T", "vendno3=\"I15-TV\"");
			Assert.Contains("3:I15-TS=50/1", Show(client, "I15T"));
			// The stock changes underneath, but with times=60 the second Show is expected to
			// return the first result unchanged.
			Sql("update aststock set qty=70 where partno='I15-TM' and vendno='I15-TV'");
			Assert.Contains("3:I15-TS=50/1", Show(client, "I15T"));
			// Saving with times=0 lets the next Show regenerate, and the new quantity 70 appears.
			Assert.Equal("ok:I15T", Save(client, "I15T", "2", "I15-T", "vendno3=\"I15-TV\" times=\"0\""));
			Assert.Contains("3:I15-TS=70/1", Show(client, "I15T"));
		}

		[Fact]
		public void ACushionDocumentIsNumberedRoutedOrApprovedAndAppliedToTheBoard()
		{
			Erp("I15-C");
			Create(Host.Client(), "I15C", "I15-C", "times=\"0\"");
			// The board is generated for today directly through the component, since the
			// candidates below come from its rows.
			VAsgInstant.SetItemRpt("I15C", Day(0), Host.DBStr);
			XmlElement[] candidates = Rows(VAsgInstant.GetitemXML("", " and a.refno='I15C'", Host.DBStr));
			// Of the eight sections, seven candidate rows come back for this configuration.
			Assert.Equal(7, candidates.Length);
			XmlElement stock = candidates.Single(r => r.GetAttribute("Instant") == "3");
			// The cushion line copies the identifying attributes of the stock row and sets the
			// quantity 999. sortno="1" is a placeholder that the save lambda replaces.
			string line = "<z:row editmode=\"1\" sortno=\"1\" weight3=\"999\" iflock=\"true\" createby=\"supervisor\" lasteditby=\"supervisor\""
				+ string.Concat(new[] { "seapartno", "seapartdesc", "orefno", "seqno", "dodt", "vendno", "vendname", "unitdesc", "Instant" }.Select(a => " " + a + "=\"" + stock.GetAttribute(a) + "\"")) + "/>";
			// The header has an empty cushno, so the save assigns a new number. The argument
			// replaces the line's sort number, and an empty string sends the line without one.
			Func<string, string> save = sortno => VAsgInstant.SaveItemXML(Rows("<xml " + Ns + "><rs:data><z:row editmode=\"1\" cushno=\"\" dodt=\"" + Day(0) + "\" doby=\"supervisor\" remark=\"c\" createby=\"supervisor\" lasteditby=\"supervisor\">" + line.Replace("sortno=\"1\"", "sortno=\"" + sortno + "\"") + "</z:row></rs:data></xml>")[0].OwnerDocument, Host.DBStr);

			// no approval flow for the function: approved at once
			string first = save("1");
			// The number is CUSHION, then today as yyMMdd, then four digits.
			Assert.Matches("^ok:CUSHION" + Today.ToString("yyMMdd") + "\\d{4}$", first);
			string cushno = first.Substring(3);
			Assert.Equal(true, Sql("select dook from asgInstantCushh where cushno=@p0", cushno));
			XmlElement[] doc = Rows(VAsgInstant.GetitemXML(cushno, "", Host.DBStr));
			Assert.Equal("supervisor", doc[0].GetAttribute("lname"));
			// doc[0] is the header and doc[1] the single line, which carries the saved quantity
			// and sort number.
			Assert.Equal("999/1", doc[1].GetAttribute("weight3") + "/" + doc[1].GetAttribute("sortno"));

			// with a flow: the next number, routed to the flow's first step
			Sql("delete asyflow where funcno='IM_MANAGE_INSTANT'; insert into asyflow(funcno,sortno,dotype) values('IM_MANAGE_INSTANT',2,'I15-LAST'); insert into asyflow(funcno,sortno,dotype) values('IM_MANAGE_INSTANT',1,'I15-FIRST')");
			string second = "";
			try
			{
				second = save("");  // a line without a sort number
				// cushno has lost the "ok:" prefix and second has not, so Substring(7) and
				// Substring(10) both skip to the date and serial. For example, 2405170001 + 1 =
				// 2405170002, the next number.
				Assert.Equal(long.Parse(cushno.Substring(7)) + 1, long.Parse(second.Substring(10)));
				Assert.NotEqual(true, Sql("select dook from asgInstantCushh where cushno=@p0", second.Substring(3)));
				Assert.Equal("I15-FIRST", Sql("select dotype from asyalert where funcno='IM_MANAGE_INSTANT' and refno=@p0", second.Substring(3)));
			}
			finally
			{
				// The flow is removed even if an assertion fails, so that later cushion saves are
				// approved at once again.
				Sql("delete asyflow where funcno='IM_MANAGE_INSTANT'");
			}

			// applied: the row holds the document's quantity, also when the board is regenerated
			Assert.Equal("ok", VAsgInstant.Setcushno(cushno, "supervisor", Host.DBStr));
			VAsgInstant.SetItemRpt("I15C", Day(0), Host.DBStr);
			XmlElement held = Rows(VAsgInstant.GetRpt("I15C", Host.DBStr)).Single(r => r.GetAttribute("Instant") == "3");
			// After regeneration the row keeps 999, moves to style 2, and names the document in
			// its remark.
			Assert.Equal("999/2/" + cushno, held.GetAttribute("weight3") + "/" + held.GetAttribute("style") + "/" + held.GetAttribute("remark"));

			// deleted: the documents and their lines
			foreach (string no in new[] { cushno, second.Substring(3) })
				Assert.Equal("ok:" + no, VAsgInstant.SaveItemXML(Rows("<xml " + Ns + "><rs:data><z:row editmode=\"3\" cushno=\"" + no + "\"/></rs:data></xml>")[0].OwnerDocument, Host.DBStr));
			// Deleting a document with editmode 3 also removes its lines.
			Assert.Equal(0, Sql("select count(*) from asgInstantCushi where cushno in (@p0,@p1)", cushno, second.Substring(3)));
		}

		[Fact]
		public void ViewersAreSavedAndCheckedForSupervisorAnAuthorisedUserAndAnyoneElse()
		{
			// Three viewers are saved with display 1, 0 and empty.
			Assert.Equal("ok:I15U", VAsgInstant.SaveUser(Rows("<xml " + Ns + "><rs:data><z:row refno=\"I15U\" editmode=\"2\"><z:row sortno=\"1\" userno=\"I15-U1\" display=\"1\" lasteditby=\"supervisor\"/><z:row sortno=\"2\" userno=\"I15-U2\" display=\"0\" lasteditby=\"supervisor\"/><z:row sortno=\"3\" userno=\"I15-U3\" display=\"\" lasteditby=\"supervisor\"/></z:row></rs:data></xml>")[0].OwnerDocument, Host.DBStr));
			// GetUser returns four rows for the three saved viewers.
			Assert.Equal(4, Rows(VAsgInstant.GetUser("I15U", Host.DBStr)).Length);
			// supervisor and the viewer with display 1 get "one". The viewers with display 0 or
			// empty get "none".
			Assert.Equal("one/one/none/none", string.Join("/", new[] { "supervisor", "I15-U1", "I15-U2", "I15-U3" }.Select(u => VAsgInstant.CheckUser("I15U", u, Host.DBStr))));
			// Encrypting and then decrypting returns the connection string unchanged.
			Assert.Equal(Host.DBStr, VAsgInstant.DesDecrypt(VAsgInstant.DesEncrypt(Host.DBStr)));
		}
	}
}
