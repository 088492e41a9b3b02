/*
 * Reads an XML document from the request body, saves it through VAimpsvendBase.SaveUser using the
 * session DBStr, and writes back the returned string as text/xml.
 */
using System;

using System.Xml;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
	public class aimpsvendBaseUseSave : renrato.Components.common.NoFlowPage
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load();
			XmlDocument doc=new XmlDocument();
			// With no resolver, the parser does not fetch any DTD or external entity the posted
			// XML refers to.
			doc.XmlResolver=null;
			// An empty or malformed body throws XmlException here, so SaveUser is not called.
			doc.Load(Request.InputStream);
			string strResult=VAimpsvendBase.SaveUser(doc,(string)Session["DBStr"]);
			
			Response.ContentType = "text/xml";
			Response.Write(strResult);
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
		/// 设计器支持所需的方法 - 不重载
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
