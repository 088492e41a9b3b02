/*
 * Writes an XML declaration and then what VAimstowatch.Getthinlist returns for the partno and
 * field query values; this call takes the session's DBStr value first, ahead of partno and field,
 * while the report calls on the other pages take it last.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace renrato.alroto.IM
{
	public class aimstowatchthinlist : System.Web.UI.Page
	{

		protected string partno="";
		protected string field="";


		private void Page_Load(object sender, System.EventArgs e)
		{
			partno=Request.QueryString["partno"];
			field=Request.QueryString["field"];
			Response.ContentType = "text/xml";
			Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			Response.Write(renrato.Components.IM.VAimstowatch.Getthinlist((string)(this.Session["DBStr"]),partno,field));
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
