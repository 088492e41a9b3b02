/*
 * Edit page for one quality report refno. After calling the base Page_Load with function code
 * IM_MANAGE_QUALITY and loading the IM tags, it fills three repeaters with strvalue/strtext pairs.
 * These are shared directories from aimdirsharedh, document sets from aimdatadocseth and remote
 * hosts from aimremotehosth, each sorted by its key.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;
using System.Data.SqlClient;

namespace renrato.alroto.IM
{
	public class aimqualityinfoedit : NoFlowPage
	{
		protected System.Web.UI.WebControls.Repeater CurHostList;
		protected System.Web.UI.WebControls.Repeater CurDocList;
		protected System.Web.UI.WebControls.Repeater CurRehostList;
		protected string refno="";

		private void Page_Load(object sender, System.EventArgs e)
		{

			refno=Request.QueryString["refno"];
			base.Page_Load("IM_MANAGE_QUALITY"); 


			//在此处放置用户代码以初始化页面
            LoadLanguageTags("IM");
			// One try block covers all three lists, so an exception in an earlier query also
			// leaves the later repeaters unbound. The error is swallowed and the page still
			// renders.
			try
			{
                DataSet dscur = SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select directoryno as strvalue,directoryno+'-'+hostname+'-'+directorydesc  as strtext from aimdirsharedh order by  directoryno");
				CurHostList.DataSource=dscur ; 
				CurHostList.DataBind();

                dscur = SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select docno as strvalue,docno+'-'+docname as strtext from aimdatadocseth  order by docno");
				CurDocList.DataSource=dscur ; 
				CurDocList.DataBind();

                // strtext has the form hostno-hostdesc. A NULL description gives a NULL text under
                // SQL Server's default concatenation rules.
                dscur = SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select hostno as strvalue,hostno+'-'+hostdesc as  strtext from aimremotehosth order by hostno");
				CurRehostList.DataSource=dscur ; 
				CurRehostList.DataBind();

			}
			catch
			{}
		
		}

		#region Web Form Designer generated code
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
