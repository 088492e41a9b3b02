using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
	/// <summary>
	/// Accepts an XML document posted in the request body, saves it through VAimpsvendInfo.SaveUser
	/// and writes the returned text back as XML.
	/// </summary>
	public class aimpsvendInfoUseSave : renrato.Components.common.NoFlowPage
	{

		private void Page_Load(object sender, System.EventArgs e)
		{
            base.Page_Load();

			//在此处放置用户代码以初始化页面
            XmlDocument Doc = new XmlDocument();

			// An empty or malformed body makes Load throw an XmlException, so SaveUser is never
			// reached.
			Doc.Load(Request.InputStream);

            string msgstr = VAimpsvendInfo.SaveUser(Doc, (string)Session["DBStr"]);

			Response.ContentType = "text/xml";
			Response.Write(msgstr);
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
