/*
 * Loads the saved settings of one order report. A session without USERNO is filled from the query
 * string. The header row for refno is then read from aimorderotinfoh into protected fields. On the
 * first request the page also runs base setup, loads the IM language tags and opens the centred
 * logo dialog.
 */
namespace renrato.alroto.IM
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using com.midarex.elvavan.DataAccessLayer;
	using System.Data.SqlClient;

	/// <summary>
	/// aimorderotinfoRpt 的摘要说明。
	/// </summary>
	public class aimorderotinfoRpt : renrato.Components.common.NoFlowPage
	{
		/// <summary>
		/// Each field remains "" if no header row exists for refno.
		/// </summary>
		protected string refno="";
		protected string timess="";
		protected string pagetime="";
		protected string histday="";
		protected string days="";
		protected string fduedt="";
		protected string tduedt="";
		protected string sortby="";


		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面

			refno=Request.QueryString["refno"];
			if (Session["USERNO"]==null)
			{
				if (Request.QueryString["dbstr1"]==null)
					base.Page_Load();
				Session["COMPID"]=Request.QueryString["compid1"];
				Session["USERNO"]=Request.QueryString["userno1"];
				Session["CURFUNC1"]=Request.QueryString["curfunc2"];
				Session["FONTTYPE"]=Request.QueryString["fonttype1"];
				// This page decrypts dbstr1 through VAimmessage rather than VAimorderotinfo.
				Session["DBStr"]=renrato.Components.IM.VAimmessage.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));	
				Session.Timeout = 90;
			}

			// A null refno is sent as "". The session connection string must be set by this point.
			DataSet rs=SqlHelper.ExecuteDataset((string)Session["DBStr"],CommandType.Text,"select fduedt,tduedt,times,pagetime,histday,days,sortby from aimorderotinfoh where refno=@refno",new SqlParameter("@refno",refno==null?"":refno));
			if (rs.Tables[0].Rows.Count> 0)
			{
				timess=rs.Tables[0].Rows[0]["times"].ToString();
				pagetime=rs.Tables[0].Rows[0]["pagetime"].ToString();
				histday=rs.Tables[0].Rows[0]["histday"].ToString();	
				days=rs.Tables[0].Rows[0]["days"].ToString();	
				// The due dates become yyyy-MM-dd strings, so their time part is lost.
				fduedt=Convert.ToDateTime(rs.Tables[0].Rows[0]["fduedt"]).ToString("yyyy-MM-dd");
				tduedt=Convert.ToDateTime(rs.Tables[0].Rows[0]["tduedt"]).ToString("yyyy-MM-dd");		
				sortby=rs.Tables[0].Rows[0]["sortby"].ToString();
			}

			if (!IsPostBack)
			{
				Page_Load();
				LoadLanguageTags("IM");
				// The dialog is 260 by 100 pixels, with its top at (availHeight-100)/2-20 and its
				// left at (availWidth-260)/2.
				Response.Write("<script language=javascript>var popup=window.showModelessDialog('../IncludeFile/logo1.htm','logo','status=0;dialogHeight=100px;dialogwidth=260px;dialogtop='+((window.screen.availHeight-100)/2-20)+'px;dialogleft='+(window.screen.availWidth-260)/2+'px;help=0')</script>");		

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
