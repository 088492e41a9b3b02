using System;
using System.Data.SqlClient;

namespace renrato.Components.SY
{
	/// <summary>Approval flows: the steps (asyflow: dotype in sortno order) a function's documents go through.</summary>
	public class AsyAlert
	{
		private string DBStr = "";

		public AsyAlert()
		{
		}

		/// <summary>The connection string of the company's database.</summary>
		public string setDBStr
		{
			set { DBStr = value; }
		}

		/// <summary>
		/// The step a document of the function goes to next, read inside the caller's transaction. Mode "m": the document
		/// was made or changed, so its flow starts again at the first step. "" when the function has no flow.
		/// </summary>
		public string GetNextFlow(SqlCommand cmd, string funcno, string mode)
		{
			SqlCommand command = new SqlCommand("select top 1 dotype from asyflow where funcno=@funcno order by sortno", cmd.Connection, cmd.Transaction);
			command.Parameters.AddWithValue("@funcno", funcno);
			return Convert.ToString(command.ExecuteScalar());
		}
	}
}
