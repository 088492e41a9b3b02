/*
 * Builds the data for an edit page. It reads the refno query value, runs the base page setup, then
 * fills three repeaters with value/text pairs read through the connection string in
 * Session["DBStr"].
 */
namespace renrato.alroto.IM
{
	/// <summary>
	/// aimscenevendinfoedit	

	/// </summary>
	public class aimscenevendinfoedit :renrato.Components.common.NoFlowPage
	{
		protected System.Web.UI.WebControls.Repeater CurHostList;
		protected System.Web.UI.WebControls.Repeater CurDocList;
		protected System.Web.UI.WebControls.Repeater CurRehostList;
		/// <summary>
		/// Empty until Page_Load assigns the refno query value, which may be null when the query
		/// string lacks it.
		/// </summary>
		protected string refno="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			base.Page_Load("IM_MANAGE_SCENEVENDINFO");
			base.LoadLanguageTags("IM");
			// 在此处放置用户代码以初始化页面
			for(;;)
			{
				try
				{
					// For example, a row with directoryno D1, hostname srv and directorydesc share
					// gives strtext "D1-srv-share".
					System.Data.DataSet ds=com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset((string)Session["DBStr"],System.Data.CommandType.Text,
						"select directoryno as strvalue,directoryno+'-'+hostname+'-'+directorydesc  as strtext from aimdirsharedh order by  directoryno");
					CurHostList.DataSource=ds;
					CurHostList.DataBind();

					ds=com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset((string)Session["DBStr"],System.Data.CommandType.Text,
						"select docno as strvalue,docno+'-'+docname as strtext from aimdatadocseth  order by docno");
					CurDocList.DataSource=ds;
					CurDocList.DataBind();

					ds=com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset((string)Session["DBStr"],System.Data.CommandType.Text,
						"select hostno as strvalue,hostno+'-'+hostdesc as  strtext from aimremotehosth order by hostno");
					CurRehostList.DataSource=ds;
					CurRehostList.DataBind();
				}
				catch
				{
					break;
				}

				break;
			}
			
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的
			//
			InitializeComponent();
			// Called after InitializeComponent, so Page_Load is already attached to Load.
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
