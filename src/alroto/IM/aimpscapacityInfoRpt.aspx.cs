/*
 * Shows a capacity report whose settings come from the aimpscapacityh header row keyed by refno.
 * The protected fields carry those settings as strings to the page markup. When the session has no
 * USERNO, the page first rebuilds the session from query-string values, including a connection
 * string the list page encrypted into dbstr1. The header query reads Session["DBStr"], so this
 * restore has to come before it.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using renrato.Components.common;
using renrato.Components.IM;
using com.midarex.elvavan.DataAccessLayer;
using System.Data.SqlClient;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimpscapacityInfoRpt 的摘要说明。
	/// </summary>
	public class aimpscapacityInfoRpt : NoFlowPage
	{
		protected string refno="";
		/// <summary>
		/// This field and the others below it stay empty strings when no header row is found.
		/// </summary>
		protected string timess="";
		protected string pagetime="";
		protected string fmonth="";
		protected string tmonth="";
		protected string isloadcapacity="";
		protected string isloadorders="";
		protected string isstandardaps="";
		protected string isscheduledaps="";
		protected string isnotrankedaps="";
		protected string isoutdata="";
		protected string cwidth="";
		protected string pagesize="";




		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			
			// Runs only when the session has no USERNO. Each key below is then overwritten from
			// the query string, and a key missing from the URL stores null.
			if(Session["USERNO"]==null)
			{
				// When no dbstr1 is supplied, the base load runs before the session keys are set.
				if(Request.QueryString["dbstr1"]==null)
					base.Page_Load();
				Session["COMPID"]=Request.QueryString["compid1"];
				Session["USERNO"]=Request.QueryString["userno1"];
				Session["CURFUNC1"]=Request.QueryString["curfunc2"];
				Session["FONTTYPE"]=Request.QueryString["fonttype1"];
				// Turns apostrophes back into '+', undoing the list page's swap, and then decrypts
				// the result into the session connection string.
				Session["DBStr"]=VAimcapacityinfo.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));
				// Session.Timeout is measured in minutes, so the rebuilt session lasts for 90 idle
				// minutes.
				Session.Timeout=90;
			}
			
			// A null refno is sent as DBNull.Value, so the @refno parameter always carries a
			// value.
			DataSet ds=SqlHelper.ExecuteDataset((string)Session["DBStr"],CommandType.Text,"select fmonth,tmonth,isloadcapacity,isloadorders,isstandardaps,isscheduledaps,isnotrankedaps,times,pagetime,isoutdata,cwidth,pagesize from aimpscapacityh where refno=@refno",new SqlParameter("@refno",(object)refno??DBNull.Value));
			// Only the first row is read. With no rows, every field keeps its empty default.
			if(ds.Tables[0].Rows.Count>0)
			{
				timess=ds.Tables[0].Rows[0]["times"].ToString();
				pagetime=ds.Tables[0].Rows[0]["pagetime"].ToString();
				fmonth=ds.Tables[0].Rows[0]["fmonth"].ToString();
				tmonth=ds.Tables[0].Rows[0]["tmonth"].ToString();
				isloadcapacity=ds.Tables[0].Rows[0]["isloadcapacity"].ToString();
				isloadorders=ds.Tables[0].Rows[0]["isloadorders"].ToString();
				isstandardaps=ds.Tables[0].Rows[0]["isstandardaps"].ToString();
				isscheduledaps=ds.Tables[0].Rows[0]["isscheduledaps"].ToString();
				isnotrankedaps=ds.Tables[0].Rows[0]["isnotrankedaps"].ToString();
				isoutdata=ds.Tables[0].Rows[0]["isoutdata"].ToString();
				cwidth=ds.Tables[0].Rows[0]["cwidth"].ToString();
				pagesize=ds.Tables[0].Rows[0]["pagesize"].ToString();
			}
			
			// The base load and the IM language tags run only on the first request, after the
			// header fields have been filled.
			if(!this.Page.IsPostBack)
			{
				base.Page_Load();  
				base.LoadLanguageTags("IM");//载入内容语言！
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
