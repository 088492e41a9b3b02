/*
 * Looks up items by pdno and batno through VAimrepstoreinfo.GetItemByPdno and returns the result.
 * A result of exactly "10" is written on its own, without an XML declaration, so the caller can
 * tell that code apart. Any other result is prefixed with a UTF-8 XML declaration.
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
	public class aimrepgtgetmatedititem : System.Web.UI.Page
	{
		protected string pdno="";
		protected string batno="";

		private void Page_Load(object sender, System.EventArgs e)
		{

			pdno=Request.QueryString["pdno"];
			batno=Request.QueryString["batno"];
			
			string msgstr="";
			Response.ContentType = "text/xml";

			//以下只能是以pno方式获取关件
			msgstr=VAimrepstoreinfo.GetItemByPdno(pdno,batno, (string)Session["DBStr"]);
			// The content type stays text/xml even for the bare "10" reply.
			if(msgstr=="10")
			{
				Response.Write("10");
				return;
			}
			else
			{
				Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				Response.Write(msgstr);
			}
			
		
		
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
