using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using ExcelDataReader;

namespace renrato.Components.IM
{
	/// <summary>
	/// Reads the workbooks of the shared directories (the data documents of the reports that take their rows from Excel).
	/// Query reads a sheet of an .xls or .xlsx file through the ExcelDataReader package;
	/// GetCommand/EndCommand give an OLE DB command on a workbook, as VAimstowatch reads one row by row.
	/// </summary>
	public static class ExcelHelper
	{
		/// <summary>
		/// The sheet <paramref name="sheet"/> of the workbook at <paramref name="excelPath"/> as a table:
		/// the first row that is not empty gives the column names (an empty one is named F1, F2... by its position, a repeated one gets a number),
		/// each following row that is not wholly empty is a row; a cell holds its value as the workbook types it
		/// (double, DateTime, bool or string) and an empty cell is DBNull. The columns are of type object, so that
		/// the tables of several workbooks merge whatever their cells hold.
		/// The table is named after the sheet; the sheet is found by its name, whatever its case.
		/// </summary>
		public static DataTable Query(string excelPath, string sheet)
		{
			string name = sheet == null ? "" : sheet.Trim();
			if (name.EndsWith("$"))
				name = name.Substring(0, name.Length - 1);

			using (FileStream stream = new FileStream(LocalPath(excelPath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
			{
				do
				{
					if (string.Equals(reader.Name, name, StringComparison.OrdinalIgnoreCase))
						return ReadSheet(reader, name);
				}
				while (reader.NextResult());
			}
			throw new Exception("The workbook " + excelPath + " has no sheet " + name);
		}

		/// <summary>
		/// The path as the file system of this host takes it. Where '/' is the separator (Mono on Linux) the callers'
		/// share paths \\host/directory + Path.Combine's '/' + file have no '\' after the host, which Mono's FileStream
		/// refuses ("UNC paths should be of the form \\server\share"); with every '\' made '/' the path is //host/directory/file,
		/// a local folder (e.g. host "tmp" gives /tmp/directory/file).
		/// </summary>
		private static string LocalPath(string path)
		{
			if (Path.DirectorySeparatorChar != '\\')
				return path.Replace('\\', '/');
			return path;
		}

		/// <summary>The rows of the reader's current sheet, as a table whose columns are named by the first row.</summary>
		private static DataTable ReadSheet(IExcelDataReader reader, string name)
		{
			ArrayList rows = new ArrayList();
			int width = 0;
			while (reader.Read())
			{
				object[] values = new object[reader.FieldCount];
				bool empty = true;
				for (int c = 0; c < values.Length; c++)
				{
					object v = reader.GetValue(c);
					if (v == null || (v is string && ((string)v).Length == 0))
						v = DBNull.Value;
					else
						empty = false;
					values[c] = v;
				}
				if (empty)
					continue;
				rows.Add(values);
				width = Math.Max(width, values.Length);
			}

			DataTable dt = new DataTable(name);
			object[] header = rows.Count > 0 ? (object[])rows[0] : new object[0];
			for (int c = 0; c < width; c++)
			{
				string caption = c < header.Length ? Convert.ToString(header[c]).Trim() : "";
				if (caption == "")
					caption = "F" + (c + 1);
				string unique = caption;
				for (int n = 1; dt.Columns.Contains(unique); n++)
					unique = caption + n;
				dt.Columns.Add(unique, typeof(object));
			}
			dt.BeginLoadData();
			for (int r = 1; r < rows.Count; r++)
				dt.LoadDataRow((object[])rows[r], true);
			dt.EndLoadData();
			return dt;
		}

		/// <summary>
		/// A command on an open OLE DB connection to the workbook (header row = column names);
		/// the caller sets CommandText ("select * from [sheet$]") and hands the command back to EndCommand.
		/// Needs the Jet/ACE OLE DB provider of Windows. Mono has no OLE DB: its OleDbConnection throws NotImplementedException
		/// when made and again from its finalizer, which ends the process, so on Mono no connection is made and this throws.
		/// </summary>
		public static OleDbCommand GetCommand(string excelPath)
		{
			if (Type.GetType("Mono.Runtime") != null)
				throw new NotSupportedException("OLE DB is not available on Mono: the workbook " + excelPath + " cannot be opened through it");
			string connString;
			if (Path.GetExtension(excelPath).ToLower() == ".xls")
				connString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + excelPath + ";Extended Properties='Excel 8.0;HDR=YES;IMEX=1'";
			else
				connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + excelPath + ";Extended Properties='Excel 12.0;HDR=YES;IMEX=1'";
			OleDbConnection conn = new OleDbConnection(connString);
			try
			{
				conn.Open();
			}
			catch
			{
				conn.Dispose();
				throw;
			}
			return conn.CreateCommand();
		}

		/// <summary>Closes the connection of a command from GetCommand.</summary>
		public static void EndCommand(OleDbCommand cmd)
		{
			if (cmd == null)
				return;
			OleDbConnection conn = cmd.Connection;
			cmd.Dispose();
			if (conn != null)
			{
				conn.Close();
				conn.Dispose();
			}
		}
	}
}
