/*
 * Saves progress-report settings: after the base page setup, it parses the request body as XML,
 * passes it with the session connection string to VAimProcessInfo.SaveItem and writes the returned
 * string as text/xml.
 */
using System;
using renrato.Components.IM;
using System.Xml;
using System.Web;

namespace renrato.alroto.IM
{
	/// <summary>
	/// 生产进度跟踪开关参数实体保存界面
	/// </summary>
	public class aimProcessInfosave : renrato.Components.common.NoFlowPage
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
      base.Page_Load();
      XmlDocument inxmldoc = new XmlDocument();
      // An empty or malformed body makes Load throw, so SaveItem is not reached.
      inxmldoc.Load(Request.InputStream);
			Response.ContentType = "text/xml";
      Response.Write(VAimProcessInfo.SaveItem(inxmldoc, (string)Session["DBStr"]));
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
