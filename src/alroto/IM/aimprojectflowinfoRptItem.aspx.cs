/*
 * Writes one page of the project flow report as XML: an XML declaration, then the
 * VAimprojectflowinfo.GetRpt output for the refno, due-date range, page number, page size and
 * analysis type from the query string, using the session connection string.
 */
using renrato.Components.IM;
using System;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimprojectflowinfoRptItem 的摘要说明。
	/// </summary>
	public class aimprojectflowinfoRptItem : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
      string refno = Request.QueryString["refno"];
      string fduedt = Request.QueryString["fduedt"];
      string tduedt= Request.QueryString["tduedt"];
      string pageno=Request.QueryString["pageno"];
      string pagesize=Request.QueryString["pagesize"];
      string analysistype = Request.QueryString["analysistype"];

      Response.ContentType = "text/xml";
      Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
      // A missing pageno or pagesize converts to 0; non-numeric text throws FormatException after
      // the declaration has been written.
      Response.Write(VAimprojectflowinfo.GetRpt(refno,fduedt,tduedt,Convert.ToInt32(pageno),Convert.ToInt32(pagesize),analysistype,(string)Session["DBStr"]));      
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
