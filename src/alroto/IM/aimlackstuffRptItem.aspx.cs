/*
 * Serves lack-stuff report rows as XML. It passes refno, the date range, the part range and sortby
 * from the query string, plus the session connection string, to VAimlackstuff.GetRpt. The result
 * is written after an XML declaration.
 */
namespace renrato.alroto.IM
{
	using System;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;

	/// <summary>
	/// aimlackstuffRptItem 的摘要说明。
	/// </summary>
	public class aimlackstuffRptItem : System.Web.UI.Page
	{
		/// <summary>
		/// Each field holds raw query-string text, which is null when absent, and is passed on
		/// unchanged.
		/// </summary>
		protected string refno="";
		protected string fromdate="";
		protected string todate="";
		protected string frompartno="";
		protected string topartno="";	
		protected string sortby="";
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			refno=Request.QueryString["refno"];
			fromdate=Request.QueryString["fromdate"];
			todate=Request.QueryString["todate"];
			frompartno=Request.QueryString["frompartno"];
			topartno=Request.QueryString["topartno"];
			sortby=Request.QueryString["sortby"];
		
			// The content type and declaration are written before GetRpt's text, which follows the
			// declaration directly.
			Response.ContentType="text/xml";
			Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			Response.Write(renrato.Components.IM.VAimlackstuff.GetRpt(refno,fromdate,todate,frompartno,topartno,sortby,(string)Session["DBStr"]));		
		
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
