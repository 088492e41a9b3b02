/*
 * Accepts an XML document in the request body, hands it with the session connection string to
 * VAimProcessInfo.SaveUser and writes the returned string back as text/xml.
 */
using System;
using renrato.Components.IM;
using System.Xml ;

namespace renrato.alroto.IM
{
	/// <summary>
	/// 人员授权开关实体保存界面
	/// </summary>
	public class aimProcessInfoUseSave : renrato.Components.common.NoFlowPage
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
      base.Page_Load();
      // 放置必需的代码以初始化页面
      XmlDocument inxmldoc = new XmlDocument();
      // The whole request body must be well-formed XML, otherwise Load throws before SaveUser is
      // reached.
      inxmldoc.Load(Request.InputStream);
      string outStr = VAimProcessInfo.SaveUser(inxmldoc, (string)Session["DBStr"]);
      Response.ContentType = "text/xml";
      Response.Write(outStr);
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
