/*
 * Opens the instant report page. refno and timess come from the query string, and a session
 * without USERNO is filled from query-string values. Base setup and the IM language tags run only
 * on the first request.
 */
namespace renrato.alroto.IM
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;

	/// <summary>
	/// aimInstantGetRpt 的摘要说明。
	/// </summary>
	public class aimInstantGetRpt : renrato.Components.common.NoFlowPage
	{
		protected string refno="";
		protected string timess="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			refno=Request.QueryString["refno"];
			timess=Request.QueryString["timess"];
			if (Session["USERNO"]==null)
			{
				// If dbstr1 is absent, the base page's Page_Load runs before the session keys are
				// copied. If it is present, its decrypted text becomes Session["DBStr"].
				if (Request.QueryString["dbstr1"]==null)
					base.Page_Load();
				Session["COMPID"]=Request.QueryString["compid1"];
				Session["USERNO"]=Request.QueryString["userno1"];
				Session["CURFUNC1"]=Request.QueryString["curfunc2"];
				Session["FONTTYPE"]=Request.QueryString["fonttype1"];
				Session["DBStr"]=renrato.Components.IM.VAsgInstant.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));	
				Session.Timeout = 90;
			}

			

			// On postback the fields and session check run again, but base setup and the language
			// tags are not reloaded.
			if (!IsPostBack)
			{
				Page_Load();
				LoadLanguageTags("IM");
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
