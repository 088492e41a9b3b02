/*
 * Prepares the edit page: it reads refno, runs the base load with the "IM_MANAGE_APSVENDBASE"
 * string, and loads the IM language tags. It then binds two repeaters to value/text lists of
 * directories and documents. Both queries return the same strvalue/strtext column pair, so the
 * markup can treat the two lists alike.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.common;
using renrato.Components.IM;
using com.midarex.elvavan.DataAccessLayer;
using System.Data.SqlClient;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimpsvendBaseedit 的摘要说明。
	/// </summary>
	public class aimpsvendBaseedit : NoFlowPage
	{
		/// <summary>
		/// Bound to the directory rows of aimdirsharedh, ordered by directoryno.
		/// </summary>
		protected System.Web.UI.WebControls.Repeater CurHostList;
		/// <summary>
		/// Bound to the document rows of aimdatadocseth, ordered by docno.
		/// </summary>
		protected System.Web.UI.WebControls.Repeater CurDocList;
		protected string refno="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			base.Page_Load("IM_MANAGE_APSVENDBASE");

			base.LoadLanguageTags("IM");//载入内容语言！

			// Any exception from either query or bind is swallowed. The page still renders, with
			// whichever repeater was bound before the failure, and the other one stays empty.
			try
			{
				// strtext joins three columns with hyphens: directoryno D1, hostname H and
				// directorydesc X give "D1-H-X". With SQL Server's default concatenation, a NULL
				// in any part makes the whole text NULL.
				DataSet ds = SqlHelper.ExecuteDataset((string)this.Session["DBStr"], CommandType.Text, @"select directoryno as strvalue,directoryno+'-'+hostname+'-'+directorydesc  as strtext from aimdirsharedh order by  directoryno");//加载设备目录信息
				CurHostList.DataSource = ds;
				CurHostList.DataBind();

				ds = SqlHelper.ExecuteDataset((string)this.Session["DBStr"], CommandType.Text, @"select docno as strvalue,docno+'-'+docname as strtext from aimdatadocseth  order by docno");
				CurDocList.DataSource = ds;
				CurDocList.DataBind();

			}
			catch
			{}
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
