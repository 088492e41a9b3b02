/*
 * Serves a report as XML. Page_Load copies the reference number, three date-range pairs, a select
 * mode and an output flag from the query string into protected fields. It then writes an XML
 * declaration followed by whatever VAimpsvendInfo.GetRpt returns for those values and the
 * session's DBStr connection. The class derives from Page, so no base-page setup runs first.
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
	public class aimpsvendRptItem : System.Web.UI.Page
	{
		/// <summary>
		/// Each of these fields is overwritten with the raw query-string value on every request. A
		/// missing parameter turns it into null rather than the empty initializer, and that null is
		/// passed on unchanged.
		/// </summary>
		protected string refno="";//传入切片参数
		protected string fromdate="";
		protected string todate="";
		protected string fduedt="";
		protected string tduedt="";
		protected string fdodt="";
		protected string tdodt="";
		protected string selectmode="";
        protected string isoutdata = "";

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			fromdate=Request.QueryString["fromdate"];
			todate=Request.QueryString["todate"];
			fduedt=Request.QueryString["fduedt"];
			tduedt=Request.QueryString["tduedt"];
			fdodt=Request.QueryString["fdodt"];
			tdodt=Request.QueryString["tdodt"];
	
			selectmode=Request.QueryString["selectmode"];
            isoutdata = Request.QueryString["isoutdata"];

			Response.ContentType = "text/xml";
			Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			Response.Write(VAimpsvendInfo.GetRpt(refno,fromdate,todate,fduedt,tduedt,fdodt,tdodt, selectmode, isoutdata, (string)Session["DBStr"]));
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
