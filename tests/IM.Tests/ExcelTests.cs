using System;
using System.Data;
using System.IO;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using renrato.Components.IM;
using Xunit;

namespace IM.Tests
{
	/// <summary>
	/// Workbooks of a shared directory: ExcelHelper.Query on .xls and .xlsx files written here (through NPOI),
	/// and the Excel automation stand-in re-saving a workbook as VAimexdatainfo does.
	/// The files are reached as the components name them: \\host/directory\file, host "tmp" being the local /tmp.
	/// </summary>
	public class ExcelTests : IDisposable
	{
		readonly string folder = "imxl" + Guid.NewGuid().ToString("N");

		string Local
		{
			get { return "/tmp/" + folder; }
		}

		/// <summary>The share path of a file as the components build it: "\\" + host + "/" + directory, then Path.Combine.</summary>
		string Share(string file)
		{
			return Path.Combine(@"\\" + "tmp" + "/" + folder, file);
		}

		public ExcelTests()
		{
			Directory.CreateDirectory(Local);
		}

		public void Dispose()
		{
			Directory.Delete(Local, true);
		}

		/// <summary>A workbook with a first sheet "Sheet1" and a sheet "orders": a header (one caption repeated, one empty), two rows with an empty row between.</summary>
		static void WriteOrders(IWorkbook wb, string path)
		{
			wb.CreateSheet("Sheet1").CreateRow(0).CreateCell(0).SetCellValue("other");
			ISheet sheet = wb.CreateSheet("orders");
			IRow head = sheet.CreateRow(0);
			string[] captions = { "partno", "qty", "duedt", "isok", "vendname", "", "qty" };
			for (int c = 0; c < captions.Length; c++)
				if (captions[c] != "")
					head.CreateCell(c).SetCellValue(captions[c]);
			ICellStyle date = wb.CreateCellStyle();
			date.DataFormat = wb.CreateDataFormat().GetFormat("yyyy-mm-dd");

			IRow row = sheet.CreateRow(1);
			row.CreateCell(0).SetCellValue("P-1 é");
			row.CreateCell(1).SetCellValue(12.5);
			row.CreateCell(2).SetCellValue(new DateTime(2024, 3, 5));
			row.GetCell(2).CellStyle = date;
			row.CreateCell(3).SetCellValue(true);
			row.CreateCell(4).SetCellValue("甲供應商 €");
			row.CreateCell(5).SetCellValue("x");
			row.CreateCell(6).SetCellValue(7);

			row = sheet.CreateRow(3);
			row.CreateCell(0).SetCellValue("P-2");
			row.CreateCell(4).SetCellValue("");
			using (FileStream file = File.Create(path))
				wb.Write(file);
		}

		[Theory]
		[InlineData("orders.xls")]
		[InlineData("orders.xlsx")]
		public void QueryGivesTheSheetWithTheFirstRowAsColumnNames(string file)
		{
			WriteOrders(file.EndsWith(".xls") ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook(), Path.Combine(Local, file));
			DataTable dt = ExcelHelper.Query(Share(file), "orders");

			Assert.Equal("orders", dt.TableName);
			Assert.Equal(new[] { "partno", "qty", "duedt", "isok", "vendname", "F6", "qty1" }, Columns(dt));
			Assert.Equal(2, dt.Rows.Count);
			Assert.Equal("P-1 é", dt.Rows[0]["partno"]);
			Assert.Equal(12.5, dt.Rows[0]["qty"]);
			Assert.Equal(new DateTime(2024, 3, 5), dt.Rows[0]["duedt"]);
			Assert.Equal(true, dt.Rows[0]["isok"]);
			Assert.Equal("甲供應商 €", dt.Rows[0]["vendname"]);
			Assert.Equal("x", dt.Rows[0]["F6"]);
			Assert.Equal(7.0, dt.Rows[0]["qty1"]);
			Assert.Equal("P-2", dt.Rows[1]["partno"]);
			foreach (string empty in new[] { "qty", "duedt", "isok", "vendname", "F6", "qty1" })
				Assert.Equal(DBNull.Value, dt.Rows[1][empty]);
		}

		[Fact]
		public void QueryFindsTheSheetWhateverItsCaseAndRefusesAMissingOne()
		{
			WriteOrders(new XSSFWorkbook(), Path.Combine(Local, "orders.xlsx"));
			Assert.Equal(2, ExcelHelper.Query(Share("orders.xlsx"), "ORDERS").Rows.Count);
			Assert.Equal(2, ExcelHelper.Query(Share("orders.xlsx"), "orders$").Rows.Count);
			Assert.Single(ExcelHelper.Query(Share("orders.xlsx"), "Sheet1").Columns);
			Assert.ThrowsAny<Exception>(() => ExcelHelper.Query(Share("orders.xlsx"), "nosheet"));
			Assert.ThrowsAny<Exception>(() => ExcelHelper.Query(Share("none.xlsx"), "orders"));
		}

		[Fact]
		public void TheTablesOfTwoWorkbooksMerge()
		{
			WriteOrders(new HSSFWorkbook(), Path.Combine(Local, "a.xls"));
			WriteOrders(new XSSFWorkbook(), Path.Combine(Local, "b.xlsx"));
			DataSet ds = new DataSet();
			ds.Merge(ExcelHelper.Query(Share("a.xls"), "orders"));
			ds.Merge(ExcelHelper.Query(Share("b.xlsx"), "orders"));
			Assert.Equal(4, ds.Tables["orders"].Rows.Count);
		}

		static string[] Columns(DataTable dt)
		{
			string[] names = new string[dt.Columns.Count];
			for (int c = 0; c < names.Length; c++)
				names[c] = dt.Columns[c].ColumnName;
			return names;
		}
	}
}
