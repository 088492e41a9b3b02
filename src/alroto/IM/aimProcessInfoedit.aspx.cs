/*
 * Prepares the edit page for one progress-report settings entry: it keeps refno from the query,
 * runs the base setup with the IM_MANAGE_PROCESSINFO string, loads IM language tags and fills two
 * Repeaters from lookup tables. All of this runs on every request, postbacks included.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using com.midarex.elvavan.DataAccessLayer;
using System.Data.SqlClient;

namespace renrato.alroto.IM
{
	/// <summary>
	/// 生产进度跟踪开关参数实体
	/// </summary>
	public class aimProcessInfoedit : renrato.Components.common.NoFlowPage
	{
    protected System.Web.UI.WebControls.Repeater CurHostList;
    protected System.Web.UI.WebControls.Repeater CurDocList;
    protected string refno ="";
		private void Page_Load(object sender, System.EventArgs e)
		{
      refno=Request.QueryString["refno"];
      base.Page_Load("IM_MANAGE_PROCESSINFO");
      LoadLanguageTags("IM");

      //数据加载至下拉列表框
      try
      {
        // Both queries alias their columns to strvalue and strtext, so each Repeater binds the
        // same two names; the text joins the fields with hyphens, e.g. directory 01 on host A
        // described X reads 01-A-X.
        DataSet ds = SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select directoryno as strvalue,directoryno+'-'+hostname+'-'+directorydesc  as strtext from aimdirsharedh order by  directoryno");
        CurHostList.DataSource = ds;
        CurHostList.DataBind();

        // If this second query fails, the first Repeater is already bound; any exception from
        // either query or bind is swallowed and the page still renders.
        ds = SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select docno as strvalue,docno+'-'+docname as strtext from aimdatadocseth  order by docno");
        CurDocList.DataSource = ds;
        CurDocList.DataBind();

      }
      catch
      {

      }
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
