/*
 * Serves one watch report as XML. Every filter arrives in the query string and is copied into a
 * field, then passed in order with the session's DBStr to VAimstowatch.GetRpt, whose text is
 * written after an XML declaration. The page derives from System.Web.UI.Page rather than
 * NoFlowPage, so it runs no base page load and depends on a session that already holds DBStr.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data.OleDb;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimstowatchRptItem 的摘要说明。
	/// </summary>
	public class aimstowatchRptItem : System.Web.UI.Page
	{

		protected string refno="";

		protected string fvendno="";
		protected string tvendno="";
		protected string fromdate="";
		protected string todate="";
		protected string frommattp="";
		protected string tomattp="";
		protected string frompartno="";
		protected string topartno="";
		protected string fromabc="";
		protected string toabc="";

		protected string ifgetdata="";
		protected string isoutdata="";


		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			refno=Request.QueryString["refno"];

			fvendno=Request.QueryString["fvendno"];
			tvendno=Request.QueryString["tvendno"];
			fromdate=Request.QueryString["fromdate"];
			todate=Request.QueryString["todate"];
			frommattp=Request.QueryString["frommattp"];
			tomattp=Request.QueryString["tomattp"];
			frompartno=Request.QueryString["frompartno"];
			topartno=Request.QueryString["topartno"];
			fromabc=Request.QueryString["fromabc"];
			toabc=Request.QueryString["toabc"];
			ifgetdata=Request.QueryString["ifgetdata"];
			isoutdata=Request.QueryString["isoutdata"];
			// The declaration is written first because XML allows nothing before it; any filter
			// missing from the query reaches GetRpt as null, not as an empty string.
			Response.ContentType = "text/xml";
			Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			Response.Write(renrato.Components.IM.VAimstowatch.GetRpt(refno,fvendno,tvendno,fromdate,todate,frommattp,tomattp,frompartno,topartno,fromabc,toabc,ifgetdata,isoutdata,(string)(this.Session["DBStr"])));
			
			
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
