/*
 * Returns one block of progress report XML built from filters passed in the query string. It
 * writes an XML declaration, then either the sub-report for one refno and seqno or a page of the
 * main report from the date ranges, sort, isoutdata flag, paging and analysis type. No NoFlowPage
 * setup runs, since the class derives directly from Page.
 */
using System;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimProcessRptItem 的摘要说明。
	/// </summary>
	public class aimProcessRptItem : System.Web.UI.Page
	{
    protected string refno="";
    protected string fromdate="";
    protected string todate="";
    protected string fromduedt="";
    protected string toduedt="";
    protected string sortby="";
    protected string seqno="";
    protected string isoutdata="";   //捞取呆滞

    protected string pageno="";
    protected string pagesize="";
    protected  string analysistype="";
		private void Page_Load(object sender, System.EventArgs e)
		{
      refno=Request.QueryString["refno"];
      fromdate=Request.QueryString["fromdate"];
      todate=Request.QueryString["todate"];
      fromduedt=Request.QueryString["fromduedt"];
      toduedt=Request.QueryString["toduedt"];
      sortby=Request.QueryString["sortby"];
      seqno=Request.QueryString["seqno"];
      isoutdata=Request.QueryString["isoutdata"];

      pageno=Request.QueryString["pageno"];
      pagesize=Request.QueryString["pagesize"];
      analysistype = Request.QueryString["analysistype"];
      Response.ContentType = "text/xml";
      Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
      // Any sub value, even an empty one, picks the sub-report; only when sub is absent are pageno
      // and pagesize parsed.
      if(Request.QueryString["sub"] !=null)
      {
        Response.Write(VAimProcessInfo.GetbRptSub(refno,seqno,(string)Session["DBStr"]));
      }
      else
      {
        // Convert.ToInt32 turns a missing pageno or pagesize into 0 and throws FormatException on
        // non-numeric text, after the declaration has already been written.
        Response.Write(VAimProcessInfo.GetRpt(refno,fromdate,todate,fromduedt,toduedt,sortby,isoutdata,Convert.ToInt32(pageno),Convert.ToInt32(pagesize),analysistype,(string)Session["DBStr"]));
      }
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
