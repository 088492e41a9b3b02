/*
 * Returns a vendor APS base report as XML. It reads refno, the date range, selectmode and
 * isoutdata from the query and passes them with the session's DBStr to VAimvendapsBase.GetRpt,
 * writing the result after an XML declaration. As a plain Page it does no base load and relies on
 * DBStr already being in the session.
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
	/// aimvendApsBaseRptItem 的摘要说明。
	/// </summary>
	public class aimvendApsBaseRptItem : System.Web.UI.Page
	{

		protected string refno = "";
		protected string fromdate = "";
		protected string todate = "";
		protected string selectmode = "";
		protected string isoutdata = "";
		private void Page_Load(object sender, EventArgs e)
		{
			this.refno = base.Request.QueryString["refno"];
			this.fromdate = base.Request.QueryString["fromdate"];
			this.todate = base.Request.QueryString["todate"];
			this.selectmode = base.Request.QueryString["selectmode"];
			this.isoutdata = base.Request.QueryString["isoutdata"];
			// Missing query values go to GetRpt as null; the declaration comes first because XML
			// allows nothing before it.
			base.Response.ContentType = "text/xml";
			base.Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			base.Response.Write(renrato.Components.IM.VAimvendapsBase.GetRpt(this.refno, this.fromdate, this.todate, this.selectmode, this.isoutdata, ((string) base.Session["DBStr"])));
		}

		protected override void OnInit(EventArgs e)
		{
			this.InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			base.Load += new EventHandler(this.Page_Load);
		}


	}
}
