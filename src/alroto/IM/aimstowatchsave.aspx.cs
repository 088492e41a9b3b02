/*
 * Takes the XML document posted in the request body and passes it, with the session's DBStr value,
 * to VAimstowatch.SaveItem, then writes the returned text as text/xml; a malformed body makes Load
 * throw before anything is saved.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

namespace renrato.alroto.IM
{
	public class aimstowatchsave : renrato.Components.common.NoFlowPage
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load();
			XmlDocument Doc = new XmlDocument();
			Doc.Load(Request.InputStream);
			Response.ContentType = "text/xml";
			Response.Write(renrato.Components.IM.VAimstowatch.SaveItem(Doc,(string)(this.Session["DBStr"])));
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
