using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
	public class aimposlayoutsave : renrato.Components.common.NoFlowPage
	{

		private void Page_Load(object sender, System.EventArgs e)
		{
      // Runs before the request body is read.
      base.Page_Load();
      // 放置必需的代码以初始化页面
      XmlDocument inxmldoc = new XmlDocument();
      // The body must be a well-formed XML document; Load throws on empty or malformed input,
      // before SaveItem is called.
      inxmldoc.Load(Request.InputStream);

			Response.ContentType = "text/xml";
      Response.Write(VAimposlayout.SaveItem(inxmldoc, (string)Session["DBStr"]));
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
