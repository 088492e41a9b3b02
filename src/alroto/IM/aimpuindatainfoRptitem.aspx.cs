/*
 * Returns report data as XML. Page_Load copies refno, a due-date range, a sort key and the
 * isoutdata flag from the query string. It writes a UTF-8 XML declaration and then the output of
 * VAimpuindatainfo.GetRpt for those values and the session's DBStr connection.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
	public class aimpuindatainfoRptitem : System.Web.UI.Page
	{
		/// <summary>
		/// Values are taken exactly as they appear in the query string; absent parameters become
		/// null and are passed on as null.
		/// </summary>
		protected string refno="";//传入切片参数
		protected string fduedt="";
		protected string tduedt="";
		protected string sortby="";
		protected string isoutdata="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			fduedt=Request.QueryString["fduedt"];
			tduedt=Request.QueryString["tduedt"];
			sortby=Request.QueryString["sortby"];
			isoutdata=Request.QueryString["isoutdata"];			

			Response.ContentType = "text/xml";
            Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            Response.Write(VAimpuindatainfo.GetRpt(refno, fduedt, tduedt, sortby, isoutdata, (string)Session["DBStr"]));
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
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
