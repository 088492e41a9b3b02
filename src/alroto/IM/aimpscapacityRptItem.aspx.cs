using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimpscapacityRptItem: the rows of the capacity-load dashboard (aimpscapacityInfoRpt) as XML.
	/// </summary>
	public class aimpscapacityRptItem : System.Web.UI.Page
	{
		protected string refno="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];

			Response.ContentType = "text/xml";
			Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			Response.Write(VAimcapacityinfo.GetRpt(refno,(string)Session["DBStr"]));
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
