using System;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.BS
{
	/// <summary>Helpers of the documents that go through an approval flow.</summary>
	public class DataTools
	{
		/// <summary>
		/// True when the document (the row of table matching where) goes through no approval flow: the function has no
		/// step in asyflow, or the document is not there. Runs inside the caller's transaction (none: on dbstr).
		/// </summary>
		public static bool IsNoByFlow(string funcno, string dbstr, string where, string table, SqlCommand tranCmd)
		{
			SqlCommand command = tranCmd == null ? SqlHelper.GetCommand1(dbstr) : new SqlCommand("", tranCmd.Connection, tranCmd.Transaction);
			try
			{
				command.CommandText = "select count(*) from asyflow where funcno=@funcno";
				command.Parameters.AddWithValue("@funcno", funcno);
				if (Convert.ToInt32(command.ExecuteScalar()) == 0)
					return true;
				command.CommandText = "select count(*) from " + table + " where " + where;
				return Convert.ToInt32(command.ExecuteScalar()) == 0;
			}
			finally
			{
				if (tranCmd == null)
					SqlHelper.EndCommand(command);
			}
		}
	}
}
