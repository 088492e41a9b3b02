using System;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.SY
{
	/// <summary>Document numbers: the last number given per key and day is kept in asyseqno.</summary>
	public class VasySeqNo
	{
		private string DBStr = "";

		public VasySeqNo()
		{
		}

		/// <summary>The connection string of the company's database.</summary>
		public string setDBStr
		{
			set { DBStr = value; }
		}

		/// <summary>
		/// The next number of the key on the day: key + yyMMdd + four digits (CUSHION2405010001), taken inside the
		/// transaction of tranCmd (none: a transaction of its own), so that a rolled back document gives its number back.
		/// </summary>
		public string NextSeqno(string seqKey, DateTime docDate, SqlCommand tranCmd)
		{
			SqlCommand command = tranCmd == null ? SqlHelper.GetTranCommand1(DBStr) : new SqlCommand("", tranCmd.Connection, tranCmd.Transaction);
			try
			{
				command.Parameters.AddWithValue("@seqkey", seqKey);
				command.Parameters.AddWithValue("@seqdate", docDate.ToString("yyyyMMdd"));
				command.CommandText = "update asyseqno set lastno=lastno+1 where seqkey=@seqkey and seqdate=@seqdate";
				if (command.ExecuteNonQuery() == 0)
				{
					command.CommandText = "insert into asyseqno(seqkey,seqdate,lastno) values(@seqkey,@seqdate,1)";
					command.ExecuteNonQuery();
				}
				command.CommandText = "select lastno from asyseqno where seqkey=@seqkey and seqdate=@seqdate";
				string seqno = seqKey + docDate.ToString("yyMMdd") + Convert.ToInt32(command.ExecuteScalar()).ToString("0000");
				if (tranCmd == null)
					SqlHelper.SqlCommit(command);
				return seqno;
			}
			catch
			{
				if (tranCmd == null)
					SqlHelper.SqlRollback(command);
				throw;
			}
		}
	}
}
