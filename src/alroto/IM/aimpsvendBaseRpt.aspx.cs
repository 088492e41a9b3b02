/*
 * Shows a report whose settings come from the apdApsvendBaseh header row keyed by refno. The
 * protected fields carry them to the page markup as strings, with the six date columns
 * reformatted. When the session has no USERNO, the page first rebuilds the session from
 * query-string values, decrypting dbstr1 into the connection string. The header query depends on
 * that restored DBStr, so the order of the steps matters. On the first request it also writes a
 * script that opens a small modeless dialog.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;
using System.Data.SqlClient;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimpsvendBaseRpt 的摘要说明。
	/// </summary>
	public class aimpsvendBaseRpt : NoFlowPage
	{
		/// <summary>
		/// This field and the others stay empty strings when no header row matches.
		/// </summary>
		protected string refno="";
		protected string timess="";
		protected string pagetime="";
		protected string fromdate="";
		protected string todate="";
		protected string fduedt="";
		protected string tduedt="";
		protected string fdodt="";
		protected string tdodt="";
		protected string cwidth="";
		protected string pagesize="";
		protected string selectmode="";
		protected string showdays="";
		protected string isbadamount="";
		protected string isoutdata="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			// Runs only when the session has no USERNO. Each key below is then overwritten from
			// the query string, and a missing key stores null.
			if(Session["USERNO"]==null)
			{
				// Without dbstr1, the base load runs before the session keys are filled.
				if(Request.QueryString["dbstr1"]==null)
					base.Page_Load();
				Session["COMPID"]=Request.QueryString["compid1"];
				Session["USERNO"]=Request.QueryString["userno1"];
				Session["CURFUNC1"]=Request.QueryString["curfunc2"];
				Session["FONTTYPE"]=Request.QueryString["fonttype1"];
				// Apostrophes go back to '+', reversing the list page's swap, before the text is
				// decrypted into DBStr.
				Session["DBStr"]=VAimpsvendBase.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));

				// The timeout is in minutes, so the rebuilt session lives for 90 idle minutes.
				Session.Timeout=90;
			}
			
			// A null refno is sent as DBNull.Value, so @refno is always bound.
			DataSet ds=SqlHelper.ExecuteDataset((string)Session["DBStr"],CommandType.Text,"select times,pagetime,fromdate,todate,fduedt,tduedt,fdodt,tdodt,cwidth,pagesize,selectmode,showdays,isbadamount,isoutdata from apdApsvendBaseh where refno=@refno",new SqlParameter("@refno",(object)refno??DBNull.Value));
			// Only the first row is read. With none, every field keeps its empty default.
			if(ds.Tables[0].Rows.Count>0)
			{
				timess=ds.Tables[0].Rows[0]["times"].ToString();
				pagetime=ds.Tables[0].Rows[0]["pagetime"].ToString();
				// Each date is written as a four-digit year, two-digit month and two-digit day
				// joined by hyphens. A DBNull in any of the six date columns makes
				// Convert.ToDateTime throw, so those columns must be filled.
				fromdate=System.Convert.ToDateTime(ds.Tables[0].Rows[0]["fromdate"]).ToString("yyyy-MM-dd");
				todate=System.Convert.ToDateTime(ds.Tables[0].Rows[0]["todate"]).ToString("yyyy-MM-dd");
				fduedt=System.Convert.ToDateTime(ds.Tables[0].Rows[0]["fduedt"]).ToString("yyyy-MM-dd");
				tduedt=System.Convert.ToDateTime(ds.Tables[0].Rows[0]["tduedt"]).ToString("yyyy-MM-dd");
				fdodt=System.Convert.ToDateTime(ds.Tables[0].Rows[0]["fdodt"]).ToString("yyyy-MM-dd");
				tdodt=System.Convert.ToDateTime(ds.Tables[0].Rows[0]["tdodt"]).ToString("yyyy-MM-dd");
				cwidth=ds.Tables[0].Rows[0]["cwidth"].ToString();
				pagesize=ds.Tables[0].Rows[0]["pagesize"].ToString();
				selectmode=ds.Tables[0].Rows[0]["selectmode"].ToString();
				showdays=ds.Tables[0].Rows[0]["showdays"].ToString();
				isbadamount=ds.Tables[0].Rows[0]["isbadamount"].ToString();
				isoutdata=ds.Tables[0].Rows[0]["isoutdata"].ToString();
			}
			
			// The base load, the language tags and the dialog script run only on the first
			// request.
			if(!this.Page.IsPostBack)
			{
				base.Page_Load();  
				base.LoadLanguageTags("IM");//载入内容语言！

				// The script is written during Load, so it comes ahead of the page's rendered
				// markup. The offsets center a 260 by 100 pixel dialog and lift it 20px. With
				// availWidth 1280, left is (1280-260)/2 = 510px; with availHeight 1040, top is
				// (1040-100)/2-20 = 450px.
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
