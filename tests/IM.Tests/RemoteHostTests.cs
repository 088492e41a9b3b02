/*
 * Drives the remote-host pages over HTTP: a save page that reads an XML recordset of one host row
 * with nested line rows, the host list, and the per-host item XML. Each test posts to
 * aimremotehostsave.aspx and reads the result back through the list and item pages. The add,
 * change and delete steps of the first test share the key RH1, so they must run in this order.
 */
using System.Xml;
using Xunit;
using static IM.Tests.Host;

namespace IM.Tests
{
	/// <summary>Remote hosts through their pages: the list, the item XML and the save page.</summary>
	public class RemoteHostTests
	{

		/// <summary>
		/// Loads the item page for one host number into a DOM; callers query it with local-name()
		/// XPath so the z: prefix of the rows does not matter.
		/// </summary>
		static XmlDocument Item(System.Net.Http.HttpClient client, string hostno)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Host.Get(client, "alroto/IM/aimremotehostitem.aspx?hostno=" + hostno));
			return doc;
		}

		[Fact]
		public void AHostWithTwoLinesIsAddedChangedAndDeleted()
		{
			var client = Host.Client();
			// editmode 1 inserts: the outer z:row is the host head and the two nested z:row
			// elements are its lines. The page answers "ok:" followed by the host number.
			Assert.Equal("ok:RH1", Host.PostXml(client, "alroto/IM/aimremotehostsave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"1\" hostno=\"RH1\" hostdesc=\"first\" hostip=\"127.0.0.1:1\" remark=\"\" createby=\"supervisor\" lasteditby=\"supervisor\" loginuserno=\"u\" loginpw=\"p\">"
				+ "<z:row editmode=\"1\" sortno=\"1\" compno=\"C1\" compdesc=\"one\" hostid=\"h\" dbno=\"D1\" dbdesc=\"db one\" createby=\"supervisor\" lasteditby=\"supervisor\"/>"
				+ "<z:row editmode=\"1\" sortno=\"2\" compno=\"C2\" compdesc=\"two\" hostid=\"h\" dbno=\"D2\" dbdesc=\"db two\" createby=\"supervisor\" lasteditby=\"supervisor\"/></z:row></rs:data></xml>"));
			Assert.Contains("RH1", Host.Get(client, "alroto/IM/aimremotehostlist.aspx"));
			XmlDocument doc = Item(client, "RH1");
			XmlNodeList lines = doc.SelectNodes("//*[local-name()='row']/*[local-name()='row']");
			Assert.Equal(2, lines.Count);

			// The line's seqno is read back from the item XML because the insert supplied none.
			// editmode 2 on the head with an editmode 3 child then changes the head and deletes
			// that one line, so 1 of the 2 lines remains.
			string seqno = ((XmlElement)lines[0]).GetAttribute("seqno");
			Assert.Equal("ok:RH1", Host.PostXml(client, "alroto/IM/aimremotehostsave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"2\" hostno=\"RH1\" hostdesc=\"changed\" hostip=\"127.0.0.1:2\" remark=\"r\" lasteditby=\"supervisor\" loginuserno=\"u\" loginpw=\"p\">"
				+ "<z:row editmode=\"3\" seqno=\"" + seqno + "\"/></z:row></rs:data></xml>"));
			doc = Item(client, "RH1");
			Assert.Equal("changed", ((XmlElement)doc.SelectSingleNode("//*[local-name()='row']")).GetAttribute("hostdesc"));
			Assert.Equal(1, doc.SelectNodes("//*[local-name()='row']/*[local-name()='row']").Count);

			// editmode 3 on the head alone removes the host: the item page then has no row, and
			// the list no longer names RH1.
			Assert.Equal("ok:RH1", Host.PostXml(client, "alroto/IM/aimremotehostsave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"3\" hostno=\"RH1\"/></rs:data></xml>"));
			Assert.Null(Item(client, "RH1").SelectSingleNode("//*[local-name()='row']"));
			Assert.DoesNotContain("RH1", Host.Get(client, "alroto/IM/aimremotehostlist.aspx"));
		}

		[Fact]
		public void AHostWithoutNumberIsRefusedWith20()
		{
			// An empty hostno is answered with the code 20 instead of "ok:".
			Assert.Equal("20", Host.PostXml(Host.Client(), "alroto/IM/aimremotehostsave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"1\" hostno=\"\"/></rs:data></xml>"));
		}
	}
}
