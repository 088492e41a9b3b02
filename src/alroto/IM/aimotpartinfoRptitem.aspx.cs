/*
 * Returns the report body for one refno as an XML document: an XML declaration followed by the
 * VAimotpartinfo.GetRpt output, sorted per sortby.
 */
using System;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimotpartinfoRptitem 的摘要说明。
	/// </summary>
	public partial class aimotpartinfoRptitem : System.Web.UI.Page
	{
		protected string refno="",sortby="";
		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			sortby=Request.QueryString["sortby"];
			Response.ContentType="text/xml";
			Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			// This is a plain Page, so no base check runs, and Session["DBStr"] must already hold
			// the connection string, as aimotpartinfoRpt sets it.
			Response.Write(global::renrato.Components.IM.VAimotpartinfo.GetRpt(refno,sortby,(string)Session["DBStr"]));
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
