/*
 * Prepares the edit page for one refno by filling two repeaters with value/text pairs: shared
 * directories from aimdirsharedh and document sets from aimdatadocseth, each ordered by its
 * number.
 */
using System;

using renrato.Components.common;
namespace renrato.alroto.IM
{
	/// <summary>
	/// aimotpartinfoedit 的摘要说明。
	/// </summary>
	public partial class aimotpartinfoedit : NoFlowPage
	{
		protected string refno="";
		protected  System.Web.UI.WebControls.Repeater  CurHostList,CurDocList;
		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
				
			base.Page_Load();
			base.LoadLanguageTags("IM");

            // Any failing query is swallowed. Because both binds share one try, a failure in the
            // directory query also leaves the document list unbound.
            try
            {
                // strtext joins the parts with '-', so D1, srv and Docs give D1-srv-Docs. Under
                // SQL Server's default setting, a NULL part makes the whole text NULL.
                System.Data.DataSet CurDs =
                        com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset((string)Session["DBStr"], System.Data.CommandType.Text,
                        "select directoryno as strvalue,directoryno+'-'+hostname+'-'+directorydesc  as strtext from aimdirsharedh order by  directoryno");

                this.CurHostList.DataSource = CurDs;
                this.CurHostList.DataBind();

                CurDs =com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset((string)Session["DBStr"], System.Data.CommandType.Text,
                        "select docno as strvalue,docno+'-'+docname as strtext from aimdatadocseth  order by docno");

                this.CurDocList.DataSource = CurDs;
                this.CurDocList.DataBind();

            }
            catch { }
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
