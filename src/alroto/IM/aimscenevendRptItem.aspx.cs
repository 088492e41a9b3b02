/*
 * Serves several requests of one page, choosing by the style query value; each case calls a
 * different VAimsceneInfo method with query values and the session's DBStr value. Styles 1 and 4
 * write that method's output alone and return. Every other style first gets an XML declaration.
 * Styles 2 and 3 pass the sort, outdata and page settings, and style 3 adds batch, date and
 * due-date ranges and a part number. Any other style, including none, gets GetRpt with the vendor
 * range, userno and analysistype.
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
	public class aimscenevendRptItem : System.Web.UI.Page
	{
		protected string refno="";//传入切片参数
		protected string sortby="";
		protected string fvendno="";
		protected string tvendno="";
		protected string isoutdata="";
		protected string style="";
		protected string userno="";
		protected string pageno="";
		protected string pagesize="";
		protected string analysistype="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			sortby=Request.QueryString["sortby"];
			fvendno=Request.QueryString["fvendno"];
			tvendno=Request.QueryString["tvendno"];
			isoutdata=Request.QueryString["isoutdata"];
			userno=Request.QueryString["userno"];
			style=Request.QueryString["style"];
			pageno=Request.QueryString["pageno"];
			pagesize=Request.QueryString["pagesize"];
			analysistype=Request.QueryString["analysistype"];

			Response.ContentType = "text/xml";
			// A request without style leaves it null, which matches no case here or below, so it
			// reaches the default report.
			switch(style)
			{
				case "1"://零件圖片
					// Convert.ToInt32 turns an absent pageno or pagesize into 0 and throws
					// FormatException on non-numeric text; style 4 is the only branch that
					// converts neither.
					Response.Write(VAimsceneInfo.GetRemotePic(refno, userno, Convert.ToInt32(pageno), Convert.ToInt32(pagesize), (string)Session["DBStr"]));
					return;
				case "4"://切換狀態
					Response.Write(VAimsceneInfo.AddState(refno, Request.QueryString["pdseqno"], Request.QueryString["statemode"], (string)Session["DBStr"]));
					return;
			}
			Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			switch(style)
			{
				case "2"://重新排序
					Response.Write(VAimsceneInfo.GetResRpt(refno, sortby, isoutdata, Convert.ToInt32(pageno), Convert.ToInt32(pagesize), (string)Session["DBStr"]));
					break;
				case "3"://查詢
					Response.Write(VAimsceneInfo.GetSearch(refno, sortby, isoutdata, Convert.ToInt32(pageno), Convert.ToInt32(pagesize), Request.QueryString["fbatno"], Request.QueryString["tbatno"],
						Request.QueryString["fdate"], Request.QueryString["tdate"], Request.QueryString["fduedt"], Request.QueryString["tduedt"], Request.QueryString["ppartno"], (string)Session["DBStr"]));
					break;
				default:
					Response.Write(VAimsceneInfo.GetRpt(refno, fvendno, tvendno, sortby, isoutdata, userno, Convert.ToInt32(pageno), Convert.ToInt32(pagesize), analysistype, (string)Session["DBStr"]));
					break;
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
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
