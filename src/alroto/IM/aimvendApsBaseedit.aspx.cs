/*
 * Prepares the vendor APS base edit form by binding two repeaters to value/text lists of shared
 * directories and data documents. Unlike the watch edit page, it runs the base load with
 * IM_MANAGE_VENDAPSBASE and the language tags on every request, postbacks included.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.alroto.IM
{
	/// <summary>
	///aimvendApsBaseedit 的摘要说明。
	/// </summary>
	public class aimvendApsBaseedit : NoFlowPage
	{
		protected string refno="";
		protected System.Web.UI.WebControls.Repeater CurHostList;
		protected System.Web.UI.WebControls.Repeater CurDocList;

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			base.Page_Load("IM_MANAGE_VENDAPSBASE");
			base.LoadLanguageTags("IM");
			base.LoadLanguageTags("IM");

			// Any exception in the two queries is swallowed, so a failure leaves one or both
			// repeaters unbound while the page still loads.
			try {
				DataSet dt = SqlHelper.ExecuteDataset((string)this.Session["DBStr"], CommandType.Text, "select directoryno as strvalue,directoryno+'-'+hostname+'-'+directorydesc  as strtext from aimdirsharedh order by  directoryno");
				this.CurHostList.DataSource = dt;
				this.CurHostList.DataBind();

				dt = SqlHelper.ExecuteDataset((string)this.Session["DBStr"], CommandType.Text, "select docno as strvalue,docno+'-'+docname as strtext from aimdatadocseth  order by docno");
				this.CurDocList.DataSource = dt;
				this.CurDocList.DataBind();
			} catch {}
		}
		

		protected override void OnInit(EventArgs e)
		{

			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{    

			this.Load += new System.EventHandler(this.Page_Load);

		}

}
}
