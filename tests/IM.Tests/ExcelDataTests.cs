/*
 * Drives the Excel-backed parts of the IM module end to end against the configured database. Field
 * sets are saved and reread through their web pages; data documents and the external data report
 * go through their component methods. Each record is inserted (editmode 1), read back, edited
 * (editmode 2, with one line changed and another removed by a line of editmode 3), then deleted
 * whole (editmode 3), and the rows are checked after every step. The report test writes a real
 * workbook with NPOI into a per-test folder, registers that folder as a shared directory, and
 * links the document, field set and report through the same Key.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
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
	/// Data from Excel: field sets through aimsetfieldedit/aimsetfieldsave; data documents (VAimdatadoc) and the external data
	/// report (VAimexdatainfo), which no page calls, through their components, on a workbook of the shared directory \\tmp\folder.
	/// The report's re-save path (isxlechange) names files with '\': it needs MONO_IOMAP=all, which scripts/test sets.
	/// </summary>
	public class ExcelDataTests : IDisposable
	{
		/// <summary>
		/// Static, so every test in one run shares it. The tick remainder, at most 8 digits, keeps
		/// successive runs apart in the database; tests add a suffix (F, D) or use Key alone.
		/// </summary>
		static readonly string Key = "X7-" + DateTime.Now.Ticks % 100000000;
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own folder. The
		/// constructor creates it and Dispose removes it with its contents.
		/// </summary>
		readonly string folder = "imx7" + Guid.NewGuid().ToString("N");

		public ExcelDataTests()
		{
			Directory.CreateDirectory("/tmp/" + folder);
		}

		public void Dispose()
		{
			Directory.Delete("/tmp/" + folder, true);
		}

		/// <summary>
		/// Wraps z:row markup in the xml/rs:data envelope with the rowset namespaces, the form the
		/// components' SaveItem methods are given.
		/// </summary>
		static XmlDocument Doc(string rows)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<xml " + Ns + "><rs:data>" + rows + "</rs:data></xml>");
			return doc;
		}

		static XmlDocument Load(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		static string A(XmlNode row, string name)
		{
			return ((XmlElement)row).GetAttribute(name);
		}

		/// <summary>
		/// The field set header, with its field lines nested inside the header row.
		/// </summary>
		static string FieldSet(string refno, string editmode, string lines)
		{
			return "<xml " + Ns + "><rs:data><z:row editmode=\"" + editmode + "\" refno=\"" + refno + "\" refdesc=\"orders\" remark=\"\" createby=\"supervisor\" lasteditby=\"supervisor\">" + lines + "</z:row></rs:data></xml>";
		}

		/// <summary>
		/// The remark attribute carries the field's script, which the report later exposes as
		/// name_js.
		/// </summary>
		static string Field(int sortno, string fieldno, string caption, string script)
		{
			return "<z:row editmode=\"1\" sortno=\"" + sortno + "\" fieldno=\"" + fieldno + "\" fielddesc=\"" + caption + "\" fieldlen=\"80\" remark=\"" + script + "\" createby=\"supervisor\" lasteditby=\"supervisor\"/>";
		}

		[Fact]
		public void AFieldSetIsSavedAndReloadedThroughItsEditPage()
		{
			var client = Host.Client();
			string refno = Key + "F", url = "alroto/IM/aimsetfieldedit.aspx?refno=" + refno;
			Assert.Equal("ok:" + refno, Host.PostXml(client, "alroto/IM/aimsetfieldsave.aspx", FieldSet(refno, "1", Field(1, "partno", "Part", "") + Field(2, "qty", "Quantity", "qty * 2"))));
			// The edit page embeds the saved set in its HTML. The lines are the rows one level
			// below the header row.
			XmlNodeList lines = PositionTests.Rows(PositionTests.Embedded(Host.Get(client, url)), "//row/row");
			Assert.Equal(2, lines.Count);
			Assert.Equal("qty * 2", A(lines[1], "remark"));
			Assert.Equal("80", A(lines[1], "fieldlen"));

			// Lines are identified by the seqno values read back: in this one save, the second
			// line is changed and the first is removed.
			Assert.Equal("ok:" + refno, Host.PostXml(client, "alroto/IM/aimsetfieldsave.aspx", FieldSet(refno, "2", "<z:row editmode=\"2\" seqno=\"" + A(lines[1], "seqno")
				+ "\" sortno=\"2\" fieldno=\"qty\" fielddesc=\"Qty\" fieldlen=\"40\" remark=\"\" lasteditby=\"supervisor\"/><z:row editmode=\"3\" seqno=\"" + A(lines[0], "seqno") + "\"/>")));
			lines = PositionTests.Rows(PositionTests.Embedded(Host.Get(client, url)), "//row/row");
			Assert.Single(lines);
			Assert.Equal("Qty", A(lines[0], "fielddesc"));
			Assert.Equal("40", A(lines[0], "fieldlen"));

			Assert.Equal("ok:" + refno, Host.PostXml(client, "alroto/IM/aimsetfieldsave.aspx", FieldSet(refno, "3", "")));
			// After the whole set is deleted, not even the header row remains.
			Assert.Empty(PositionTests.Rows(PositionTests.Embedded(Host.Get(client, url)), "//row"));
		}

		static string DataDoc(string docno, string editmode, string lines)
		{
			return "<z:row editmode=\"" + editmode + "\" docno=\"" + docno + "\" docname=\"book\" remark=\"\" createby=\"supervisor\" lasteditby=\"supervisor\">" + lines + "</z:row>";
		}

		static string Sheet(int style, string filename, string workbook)
		{
			// sortno is style + 1, so a sheet's place among the lines follows its style.
			return "<z:row editmode=\"1\" sortno=\"" + (style + 1) + "\" funcno=\"IM_MANAGE_EXDATAINFO\" funcdesc=\"\" style=\"" + style + "\" styledesc=\"\" filename=\"" + filename
				+ "\" workbook=\"" + workbook + "\" createby=\"supervisor\" lasteditby=\"supervisor\"/>";
		}

		[Fact]
		public void ADataDocumentIsSavedAndReloaded()
		{
			string docno = Key + "D";
			Assert.Equal("ok:" + docno, VAimdatadoc.SaveItem(Doc(DataDoc(docno, "1", Sheet(0, "a.xls", "orders") + Sheet(1, "a.xls", "parts"))), Host.DBStr));
			XmlNodeList lines = PositionTests.Rows(Load(VAimdatadoc.Getitem(docno, Host.DBStr)), "//row/row");
			Assert.Equal(2, lines.Count);
			Assert.Equal("parts", A(lines[1], "workbook"));

			Assert.Equal("ok:" + docno, VAimdatadoc.SaveItem(Doc(DataDoc(docno, "2", "<z:row editmode=\"2\" seqno=\"" + A(lines[1], "seqno")
				+ "\" funcno=\"\" funcdesc=\"\" style=\"1\" styledesc=\"\" filename=\"b.xlsx\" workbook=\"items\" lasteditby=\"supervisor\"/><z:row editmode=\"3\" seqno=\"" + A(lines[0], "seqno") + "\"/>")), Host.DBStr));
			lines = PositionTests.Rows(Load(VAimdatadoc.Getitem(docno, Host.DBStr)), "//row/row");
			Assert.Single(lines);
			Assert.Equal("b.xlsx", A(lines[0], "filename"));
			Assert.Equal("items", A(lines[0], "workbook"));

			Assert.Equal("ok:" + docno, VAimdatadoc.SaveItem(Doc(DataDoc(docno, "3", "")), Host.DBStr));
			Assert.Empty(PositionTests.Rows(Load(VAimdatadoc.Getitem(docno, Host.DBStr)), "//row"));
			// A document without a docno is not saved; SaveItem answers with a code instead of
			// ok:docno.
			Assert.Equal("20", VAimdatadoc.SaveItem(Doc(DataDoc("", "1", "")), Host.DBStr));
		}

		/// <summary>
		/// hostno, docno and styleno point the report at the shared directory, the document's
		/// sheets and the field set's captions. The test registers each of these under Key.
		/// </summary>
		static string Report(string editmode, string hostno, string isxlechange)
		{
			return "<z:row editmode=\"" + editmode + "\" refno=\"" + Key + "\" refdesc=\"book\" remark=\"\" createby=\"supervisor\" lasteditby=\"supervisor\" times=\"5\" pagetime=\"30\" hostno=\""
				+ hostno + "\" docno=\"" + Key + "\" styleno=\"" + Key + "\" isxlechange=\"" + isxlechange + "\"/>";
		}

		/// <summary>GetRpt's rows: every row of both sheets, with the captions, widths and scripts of the field set on rs:data.</summary>
		static void AssertReport(string xml)
		{
			// orders has two data rows and parts has one. Getting three rows means the rows of
			// both sheets are appended, not matched on partno.
			XmlDocument doc = Load(xml);
			XmlNodeList rows = PositionTests.Rows(doc, "//row");
			Assert.Equal(3, rows.Count);
			Assert.Equal("P1", A(rows[0], "partno"));
			Assert.Equal("5", A(rows[0], "qty"));
			Assert.Equal("7", A(rows[1], "qty"));
			Assert.Equal("bolt", A(rows[2], "partdesc"));
			// Captions sit as attributes on rs:data: the field name maps to its caption, name_len
			// to fieldlen and name_js to the script. The keys are lower case even though the field
			// was saved as QTY.
			XmlNode data = doc.SelectSingleNode("//*[local-name()='data']");
			Assert.Equal("Part", A(data, "partno"));
			Assert.Equal("80", A(data, "qty_len"));
			Assert.Equal("qty * 2", A(data, "qty_js"));
		}

		static void Row(ISheet sheet, params object[] cells)
		{
			// PhysicalNumberOfRows counts the rows created so far, so each call appends the next
			// row below the last.
			IRow row = sheet.CreateRow(sheet.PhysicalNumberOfRows);
			// Doubles become numeric cells; anything else must be a string, or the cast throws.
			for (int c = 0; c < cells.Length; c++)
				if (cells[c] is double)
					row.CreateCell(c).SetCellValue((double)cells[c]);
				else
					row.CreateCell(c).SetCellValue((string)cells[c]);
		}

		[Fact]
		public void TheExternalDataReportReadsBothSheetsOfAWorkbookWithCaptionsFromAFieldSet()
		{
			IWorkbook book = new XSSFWorkbook();
			ISheet orders = book.CreateSheet("orders"), parts = book.CreateSheet("parts");
			Row(orders, "partno", "qty");
			Row(orders, "P1", 5.0);
			Row(orders, "P2", 7.0);
			Row(parts, "partno", "partdesc");
			Row(parts, "P1", "bolt");
			using (FileStream file = File.Create("/tmp/" + folder + "/book.xlsx"))
				book.Write(file);
			// Registers the per-test folder as a shared directory on host "tmp", under which the
			// components reach book.xlsx.
			SqlHelper.ExecuteScalar(Host.DBStr, CommandType.Text, "insert aimdirsharedh(directoryno,hostname,directorydesc) values(@directoryno,'tmp',@directorydesc)",
				new SqlParameter("@directoryno", Key), new SqlParameter("@directorydesc", folder));
			Assert.Equal("ok:" + Key, VAimdatadoc.SaveItem(Doc(DataDoc(Key, "1", Sheet(0, "book.xlsx", "orders") + Sheet(1, "book.xlsx", "parts"))), Host.DBStr));
			Assert.Equal("ok:" + Key, VAimsetfields.SaveItem(Load(FieldSet(Key, "1", Field(1, "partno", "Part", "") + Field(2, "QTY", "Quantity", "qty * 2"))), Host.DBStr));

			// With isxlechange 0, the workbook is read as it is.
			Assert.Equal("ok:" + Key, VAimexdatainfo.SaveItem(Doc(Report("1", Key, "0")), Host.DBStr));
			Assert.Equal(Key, A(PositionTests.Rows(Load(VAimexdatainfo.Getitem(Key, Host.DBStr)), "//row")[0], "styleno"));
			AssertReport(VAimexdatainfo.GetRpt(Key, Host.DBStr));

			// re-saved through the Excel stand-in first: the same rows, and the re-saved copies are deleted
			Assert.Equal("ok:" + Key, VAimexdatainfo.SaveItem(Doc(Report("2", Key, "1")), Host.DBStr));
			AssertReport(VAimexdatainfo.GetRpt(Key, Host.DBStr));
			Assert.Single(Directory.GetFiles("/tmp/" + folder));

			// Clearing hostno leaves the report without a shared directory, so GetRpt answers with
			// an error text instead of rows.
			Assert.Equal("ok:" + Key, VAimexdatainfo.SaveItem(Doc(Report("2", "", "0")), Host.DBStr));
			Assert.Equal("error:請先選擇共享目錄!", VAimexdatainfo.GetRpt(Key, Host.DBStr));

			// viewers
			Assert.Equal("ok:" + Key, VAimexdatainfo.SaveUser(Doc("<z:row refno=\"" + Key + "\" editmode=\"2\"><z:row tmpid=\"1\" userno=\"X7U\" display=\"1\" lasteditby=\"supervisor\"/></z:row>"), Host.DBStr));
			// SaveUser takes the viewer lines nested under the report row.
			Assert.Equal("X7U", A(PositionTests.Rows(Load(VAimexdatainfo.GetUser(Key, Host.DBStr)), "//row/row")[0], "userno"));
			// The creator and a listed viewer both get "one"; a user who is neither gets "none".
			Assert.Equal("one", VAimexdatainfo.CheckUser(Key, "supervisor", Host.DBStr));
			Assert.Equal("one", VAimexdatainfo.CheckUser(Key, "X7U", Host.DBStr));
			Assert.Equal("none", VAimexdatainfo.CheckUser(Key, "X7V", Host.DBStr));
			// The encrypt and decrypt round trip must preserve non-ASCII text.
			Assert.Equal("secret é", VAimexdatainfo.DesDecrypt(VAimexdatainfo.DesEncrypt("secret é")));

			// After the report is deleted, no row can be read back.
			Assert.Equal("ok:" + Key, VAimexdatainfo.SaveItem(Doc(Report("3", "", "0")), Host.DBStr));
			Assert.Empty(PositionTests.Rows(Load(VAimexdatainfo.Getitem(Key, Host.DBStr)), "//row"));
		}
	}
}
