using System;
using System.Data;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.SY
{
	/// <summary>The company's parameter switches (asycomppara2).</summary>
	public class VasyCompanyPara
	{
		private string DBStr = "";

		public VasyCompanyPara()
		{
		}

		/// <summary>The connection string of the company's database.</summary>
		public string setDBStr
		{
			set { DBStr = value; }
		}

		/// <summary>1 when the company keeps quantities by size run (ifsizerun), else 0.</summary>
		public int IfSizeRun()
		{
			object ifsizerun = SqlHelper.ExecuteScalar(DBStr, CommandType.Text, "select top 1 ifsizerun from asycomppara2");
			return ifsizerun != null && ifsizerun != DBNull.Value && Convert.ToBoolean(ifsizerun) ? 1 : 0;
		}
	}
}
