using System;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.common
{
	/// <summary>
	/// Base of the pages of a document that goes through an approval flow. It shares the session check and the captions
	/// of NoFlowPage and decides the edit mode of the document the page opens.
	/// </summary>
	public class FlowPage : NoFlowPage
	{
		/// <summary>Edit mode of the document: 1 new, 2 change, 0 read-only (set by the page from its address, then by Page_Load).</summary>
		protected string leditmode = "";

		/// <summary>Function number of the document; Page_Load makes it the current function of the session.</summary>
		protected string curFunc = "";

		/// <summary>
		/// Checks the session and opens the document keyValue of table (key column keyField): none or not found is a new
		/// document (1); an approved one (dook = 1) or one moved to histTable is read-only (0); otherwise the page's mode
		/// stays (2 when it gave none).
		/// </summary>
		protected void Page_Load(string table, string histTable, string keyField, string keyValue)
		{
			Page_Load(curFunc);
			if (keyValue == null || keyValue == "")
			{
				leditmode = "1";
				return;
			}
			SqlParameter key = new SqlParameter("@key", keyValue);
			object dook = SqlHelper.ExecuteScalar(DBStr, CommandType.Text, "select isnull(dook,0) from " + table + " where " + keyField + "=@key", key);
			if (dook == null)
				leditmode = SqlHelper.ExecuteScalar(DBStr, CommandType.Text, "select " + keyField + " from " + histTable + " where " + keyField + "=@key", new SqlParameter("@key", keyValue)) == null ? "1" : "0";
			else if (Convert.ToBoolean(dook))
				leditmode = "0";
			else if (leditmode == null || leditmode == "")
				leditmode = "2";
		}
	}
}
