/*
 * Tests storage positions through their web pages: a two-by-three layout grid and a position's
 * stacking lines. Both are posted as the nested XML rows that the save pages take. Each edit page
 * embeds its data as an escaped string in an imXml("...") call; Embedded extracts and parses that
 * string, and Rows selects rows whatever their namespace prefix. Each test adds, changes and
 * deletes under one run-specific Key, and finally checks that a save without a number is refused.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;
using static IM.Tests.Host;

namespace IM.Tests
{
	/// <summary>Storage positions through their pages: layouts (aimposlayoutlist/save), stacking lines (aimposstackedit/save, aimposqtyperedit).</summary>
	public class PositionTests
	{
		/// <summary>
		/// Ticks modulo 100000000 gives up to eight digits, so each run works on a different layout
		/// and position.
		/// </summary>
		static readonly string Key = "P6-" + DateTime.Now.Ticks % 100000000;

		/// <summary>The Getitem XML a view embeds (imXml("...")), or null when it embeds none.</summary>
		internal static XmlDocument Embedded(string html)
		{
			// The capture takes the quoted argument of imXml, allowing backslash escapes, so an
			// escaped quote inside the XML does not end the match.
			Match m = Regex.Match(html, "imXml\\(\"((?:[^\"\\\\]|\\\\.)*)\"\\)");
			if (!m.Success)
				return null;
			XmlDocument doc = new XmlDocument();
			// Regex.Unescape turns the backslash escapes back into the characters of the XML
			// before it is parsed.
			doc.LoadXml(Regex.Unescape(m.Groups[1].Value));
			return doc;
		}

		internal static XmlNodeList Rows(XmlDocument doc, string path)
		{
			// Every "row" in the path becomes a local-name test, so "//row/row" matches z:row
			// elements without a namespace manager. Any other step containing "row" would be
			// rewritten too.
			return doc.SelectNodes(path.Replace("row", "*[local-name()='row']"));
		}

		static string Layout(string editmode, string cell12)
		{
			string xml = "<xml " + Ns + "><rs:data><z:row editmode=\"" + editmode + "\" layoutno=\"" + Key + "\" layoutdesc=\"hall\" cellrow=\"2\" cellcolumn=\"3\" remark=\"\" createby=\"supervisor\" lasteditby=\"supervisor\">";
			for (int i = 1; i <= 2; i++)
			{
				xml += "<z:row sortno=\"" + i + "\" createby=\"supervisor\" lasteditby=\"supervisor\"";
				for (int j = 0; j < 3; j++)
					xml += " fposid_" + j + "=\"A" + j + i + "\" tposid_" + j + "=\"B" + j + i + "\" posdesc_" + j + "=\"" + (j == 1 && i == 2 ? cell12 : "d" + j + i) + "\" posindex_" + j + "=\"" + j + "," + i + "\"";
				xml += "/>";
			}
			return xml + "</z:row></rs:data></xml>";
		}

		[Fact]
		public void ALayoutOfTwoRowsAndThreeColumnsIsSavedReloadedAndOneCellChanged()
		{
			var client = Host.Client();
			string url = "alroto/IM/aimposlayoutlist.aspx?layoutno=" + Key;
			Assert.Equal("ok:" + Key, Host.PostXml(client, "alroto/IM/aimposlayoutsave.aspx", Layout("1", "first")));
			XmlDocument doc = Embedded(Host.Get(client, url));
			XmlNodeList grid = Rows(doc, "//row/row");
			Assert.Equal(2, grid.Count);
			// A21 is column 2 of the first grid row, as Layout builds it.
			Assert.Equal("A21", ((XmlElement)grid[0]).GetAttribute("fposid_2"));
			Assert.Equal("first", ((XmlElement)grid[1]).GetAttribute("posdesc_1"));

			Assert.Equal("ok:" + Key, Host.PostXml(client, "alroto/IM/aimposlayoutsave.aspx", Layout("2", "changed")));
			grid = Rows(Embedded(Host.Get(client, url)), "//row/row");
			Assert.Equal("changed", ((XmlElement)grid[1]).GetAttribute("posdesc_1"));
			// Row 2's other cells keep their generated descriptions; only the cell given as cell12
			// changed.
			Assert.Equal("d22", ((XmlElement)grid[1]).GetAttribute("posdesc_2"));

			Assert.Equal("ok:" + Key, Host.PostXml(client, "alroto/IM/aimposlayoutsave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"3\" layoutno=\"" + Key + "\" cellrow=\"2\" cellcolumn=\"3\"/></rs:data></xml>"));
			// The check searches for the key as element text, so other occurrences in the list
			// page do not count.
			Assert.DoesNotContain(">" + Key + "<", Host.Get(client, "alroto/IM/aimposlayoutlist.aspx"));
		}

		[Fact]
		public void APositionGetsThreeStackLinesThenOneChangedAndOneDeleted()
		{
			var client = Host.Client();
			string line = "<z:row editmode=\"1\" sortno=\"{0}\" stackqty=\"{0}0\" poscolor=\"red\" remark=\"\" createby=\"supervisor\" lasteditby=\"supervisor\"/>";
			Assert.Equal("ok:" + Key, Host.PostXml(client, "alroto/IM/aimposstacksave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"1\" posid=\"" + Key + "\" posdesc=\"rack\" remark=\"\" createby=\"supervisor\" lasteditby=\"supervisor\">"
				+ string.Format(line, 1) + string.Format(line, 2) + string.Format(line, 3) + "</z:row></rs:data></xml>"));
			Assert.Contains(Key, Host.Get(client, "alroto/IM/aimposstacklist.aspx"));
			XmlNodeList lines = Rows(Embedded(Host.Get(client, "alroto/IM/aimposstackedit.aspx?posid=" + Key)), "//row/row");
			Assert.Equal(3, lines.Count);

			// The seqno values are assigned on save, so they are read back before the lines are
			// addressed in a change.
			string first = ((XmlElement)lines[0]).GetAttribute("seqno"), second = ((XmlElement)lines[1]).GetAttribute("seqno");
			Assert.Equal("ok:" + Key, Host.PostXml(client, "alroto/IM/aimposstacksave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"2\" posid=\"" + Key + "\" posdesc=\"rack\" remark=\"\" lasteditby=\"supervisor\">"
				+ "<z:row editmode=\"2\" seqno=\"" + first + "\" posid=\"" + Key + "\" sortno=\"1\" stackqty=\"15\" poscolor=\"blue\" remark=\"\" lasteditby=\"supervisor\"/>"
				+ "<z:row editmode=\"3\" seqno=\"" + second + "\"/></z:row></rs:data></xml>"));
			// the quantity parameters of a position are the same lines
			lines = Rows(Embedded(Host.Get(client, "alroto/IM/aimposqtyperedit.aspx?posid=" + Key)), "//row/row");
			Assert.Equal(2, lines.Count);
			Assert.Equal("15", ((XmlElement)lines[0]).GetAttribute("stackqty"));
			Assert.Equal("blue", ((XmlElement)lines[0]).GetAttribute("poscolor"));
			Assert.Equal("30", ((XmlElement)lines[1]).GetAttribute("stackqty"));

			// Deleting the position header with editmode 3 takes it off the quantity list page.
			Assert.Equal("ok:" + Key, Host.PostXml(client, "alroto/IM/aimposstacksave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"3\" posid=\"" + Key + "\"/></rs:data></xml>"));
			Assert.DoesNotContain(Key, Host.Get(client, "alroto/IM/aimposqtyperlist.aspx"));
		}

		[Fact]
		public void ALayoutOrPositionWithoutNumberIsRefusedWith20()
		{
			var client = Host.Client();
			// Both save pages answer 20, not "ok:", when the layout number or position id is
			// empty.
			Assert.Equal("20", Host.PostXml(client, "alroto/IM/aimposlayoutsave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"1\" layoutno=\"\" cellrow=\"1\" cellcolumn=\"1\"/></rs:data></xml>"));
			Assert.Equal("20", Host.PostXml(client, "alroto/IM/aimposstacksave.aspx", "<xml " + Ns + "><rs:data><z:row editmode=\"1\" posid=\"\"/></rs:data></xml>"));
		}
	}
}
