/*
 * Starts item-report generation for one refno. If the session has no USERNO, the session is filled
 * from the query-string values compid1, userno1, curfunc2, fonttype1 and dbstr1, with a 90-minute
 * timeout. VAsgInstant.SetItemRpt then runs with refno, today's date as yyyy-MM-dd and the session
 * connection string.
 */
namespace renrato.alroto.IM
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;

	/// <summary>
	/// aimInstantGetItem 的摘要说明。
	/// </summary>
	public class aimInstantGetItem : System.Web.UI.Page
	{
		protected string refno="";
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			refno=Request.QueryString["refno"];
			if (Session["USERNO"]==null)
			{
				Session["COMPID"]=Request.QueryString["compid1"];
				Session["USERNO"]=Request.QueryString["userno1"];
				Session["CURFUNC1"]=Request.QueryString["curfunc2"];
				Session["FONTTYPE"]=Request.QueryString["fonttype1"];
				// Each apostrophe in dbstr1 is turned into '+' before DesDecrypt, because a
				// literal '+' in a query string is decoded as a space.
				Session["DBStr"]=renrato.Components.IM.VAsgInstant.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));	
				Session.Timeout = 90;
			}
			renrato.Components.IM.VAsgInstant.SetItemRpt(refno,System.DateTime.Now.ToString("yyyy-MM-dd"),(string)Session["DBStr"]);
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
