// A stand-in for the Excel automation (the COM interop namespace Excel) that VAimexdatainfo.GetRpt drives to re-save each
// workbook in the Excel 95 format before reading it. Only the members that code calls are here, and they work on the files
// through the NPOI package instead of a running Excel: Workbooks.Open loads a workbook (.xls or .xlsx), Sheets[n] is one of
// its sheets, Worksheet.SaveAs(file, XlFileFormat.xlExcel7, ...) writes the workbook as an .xls file (Excel 97-2003 BIFF8,
// which NPOI writes and every .xls reader takes, not the older BIFF5), Workbooks.Close forgets the open workbooks.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Excel
{
	/// <summary>The file formats SaveAs writes (the value is Excel's own).</summary>
	public enum XlFileFormat
	{
		xlExcel7 = 39
	}

	/// <summary>The application: its open workbooks, the sheets of the active one, whether it asks before overwriting.</summary>
	public interface _Application
	{
		Workbooks Workbooks { get; }
		Sheets Sheets { get; }
		bool DisplayAlerts { get; set; }
	}

	/// <summary>The sheet methods the code calls.</summary>
	public interface _Worksheet
	{
		void SaveAs(string Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
			object CreateBackup, object AddToMru, object TextCodepage, object TextVisualLayout, object Local);
	}

	/// <summary>The application object ("new Excel.ApplicationClass()"); it runs no process.</summary>
	public class ApplicationClass : _Application
	{
		private Workbooks workbooks;
		private bool displayAlerts = true;

		public ApplicationClass()
		{
			workbooks = new Workbooks(this);
		}

		public Workbooks Workbooks
		{
			get { return workbooks; }
		}

		/// <summary>The sheets of the active workbook (the one opened last).</summary>
		public Sheets Sheets
		{
			get
			{
				if (workbooks.Active == null)
					throw new InvalidOperationException("No workbook is open");
				return new Sheets(workbooks.Active);
			}
		}

		/// <summary>When true, SaveAs refuses to overwrite a file (Excel would ask, and nobody is there to answer).</summary>
		public bool DisplayAlerts
		{
			get { return displayAlerts; }
			set { displayAlerts = value; }
		}
	}

	/// <summary>The open workbooks of an application.</summary>
	public class Workbooks
	{
		private ApplicationClass application;
		private ArrayList open = new ArrayList();

		internal Workbooks(ApplicationClass application)
		{
			this.application = application;
		}

		internal Workbook Active
		{
			get { return open.Count == 0 ? null : (Workbook)open[open.Count - 1]; }
		}

		/// <summary>Loads the workbook (.xls or .xlsx) and makes it the active one; the other arguments are not used.</summary>
		public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
			object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
			object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
		{
			MemoryStream data = new MemoryStream();
			using (FileStream file = new FileStream(Workbook.LocalPath(Filename), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				file.CopyTo(data);
			data.Position = 0;
			Workbook book = new Workbook(application, WorkbookFactory.Create(data));
			open.Add(book);
			return book;
		}

		/// <summary>Closes every open workbook without saving it.</summary>
		public void Close()
		{
			open.Clear();
		}
	}

	/// <summary>An open workbook.</summary>
	public class Workbook
	{
		internal ApplicationClass Application;
		internal IWorkbook Book;

		internal Workbook(ApplicationClass application, IWorkbook book)
		{
			Application = application;
			Book = book;
		}

		/// <summary>
		/// The path as this host's file system takes it: where '/' is the separator, '\' becomes '/', so a share path
		/// \\host\directory\file reaches the local folder //host/directory/file.
		/// </summary>
		internal static string LocalPath(string path)
		{
			if (Path.DirectorySeparatorChar != '\\')
				return path.Replace('\\', '/');
			return path;
		}
	}

	/// <summary>The sheets of a workbook, by number from 1 or by name.</summary>
	public class Sheets
	{
		private Workbook workbook;

		internal Sheets(Workbook workbook)
		{
			this.workbook = workbook;
		}

		public object this[object Index]
		{
			get
			{
				ISheet sheet;
				if (Index is string)
					sheet = workbook.Book.GetSheet((string)Index);
				else
				{
					int n = Convert.ToInt32(Index);
					sheet = n >= 1 && n <= workbook.Book.NumberOfSheets ? workbook.Book.GetSheetAt(n - 1) : null;
				}
				if (sheet == null)
					throw new ArgumentException("The workbook has no sheet " + Index);
				return new Worksheet(workbook);
			}
		}
	}

	/// <summary>One sheet of an open workbook.</summary>
	public class Worksheet : _Worksheet
	{
		private Workbook workbook;

		internal Worksheet(Workbook workbook)
		{
			this.workbook = workbook;
		}

		/// <summary>
		/// Writes the workbook of this sheet, every sheet of it as Excel does for a format of several sheets, as an .xls file.
		/// Only xlExcel7 is written; the other arguments are not used.
		/// </summary>
		public void SaveAs(string Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
			object CreateBackup, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
		{
			if (!(FileFormat is Missing) && !(FileFormat is XlFileFormat && (XlFileFormat)FileFormat == XlFileFormat.xlExcel7))
				throw new NotSupportedException("SaveAs writes only XlFileFormat.xlExcel7");
			string path = Workbook.LocalPath(Filename);
			if (File.Exists(path) && workbook.Application.DisplayAlerts)
				throw new IOException("The file " + Filename + " exists (DisplayAlerts is on)");

			HSSFWorkbook xls = workbook.Book as HSSFWorkbook;
			if (xls == null)
				xls = ToXls(workbook.Book);
			using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
				xls.Write(file);
		}

		/// <summary>A copy of a workbook as an .xls workbook: the sheets with their cells' values (formulas by their last result) and number formats.</summary>
		private static HSSFWorkbook ToXls(IWorkbook book)
		{
			HSSFWorkbook xls = new HSSFWorkbook();
			Hashtable styles = new Hashtable();
			for (int s = 0; s < book.NumberOfSheets; s++)
			{
				ISheet from = book.GetSheetAt(s);
				ISheet to = xls.CreateSheet(from.SheetName);
				foreach (IRow row in from)
				{
					IRow torow = to.CreateRow(row.RowNum);
					foreach (ICell cell in row)
					{
						CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
						if (type == CellType.String && cell.StringCellValue != "")
							torow.CreateCell(cell.ColumnIndex).SetCellValue(cell.StringCellValue);
						else if (type == CellType.Boolean)
							torow.CreateCell(cell.ColumnIndex).SetCellValue(cell.BooleanCellValue);
						else if (type == CellType.Numeric)
						{
							ICell tocell = torow.CreateCell(cell.ColumnIndex);
							tocell.SetCellValue(cell.NumericCellValue);
							string format = cell.CellStyle.GetDataFormatString();
							if (format != null && format != "General")
							{
								ICellStyle style = (ICellStyle)styles[format];
								if (style == null)
								{
									style = xls.CreateCellStyle();
									style.DataFormat = xls.CreateDataFormat().GetFormat(format);
									styles[format] = style;
								}
								tocell.CellStyle = style;
							}
						}
					}
				}
			}
			return xls;
		}
	}
}
