/*
 * Prepares the timed quality report page for one refno. Page_Load fills a session from
 * query-string values when no user is logged in, then reads the report's settings from
 * aimqualityinfoh into protected fields for the markup. It next checks asycompany for a DMS
 * address; when one is set, it also loads and decodes the stored password for the session's
 * userno. On the first request it runs the base setup, loads the IM language tags and opens a
 * modeless logo dialog. Every query uses Session["DBStr"], so the session step has to come first.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using renrato.Components.common;
using renrato.Components.IM;
using com.midarex.elvavan.DataAccessLayer;
using System.Data.SqlClient;

namespace renrato.alroto.IM
{
	public class aimqualityinfoRpt : NoFlowPage
	{
		protected string refno="";

		protected string timess="";
		protected string pagetime="";
		protected string cwidth="";
		protected string pagesize="";
		protected string sortby="";
		protected string fvendno="";
		protected string tvendno="";
		protected string isbom="";
		protected string isord="";
		protected string picno="";
		protected string isoutdata="";
		protected string isrehost="";
		protected string rehostno="";
		protected string isdms="";
		protected string pwd="";
		protected string dmsurl="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			//在此处放置用户代码以初始化页面

			refno=Request.QueryString["refno"];

			// When USERNO is empty, the session is filled from compid1, userno1, curfunc2,
			// fonttype1 and the encrypted dbstr1.
			if(Session["USERNO"]==null)
			{
				if(Request.QueryString["dbstr1"]==null)
					base.Page_Load();
				Session["COMPID"]=Request.QueryString["compid1"];
				Session["USERNO"]=Request.QueryString["userno1"];
				Session["CURFUNC1"]=Request.QueryString["curfunc2"];
				Session["FONTTYPE"]=Request.QueryString["fonttype1"];
				// The list page writes each '+' as a single quote inside dbstr1, so the quote is
				// turned back into '+' before DesDecrypt.
				Session["DBStr"]=VAimqualityinfo.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));
				Session.Timeout=90;
			}

            // A null refno is sent as DBNull, which matches no row and leaves every setting field
            // at its empty default.
            DataSet objDSitemJS = SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select times,pagetime,cwidth,pagesize,sortby,fvendno,tvendno,isbom,isord,picno,isoutdata,isrehost,rehostno from aimqualityinfoh where refno=@refno", new SqlParameter("@refno", (object)refno ?? DBNull.Value));

			// Each column is copied with ToString, so a NULL column becomes an empty string
			// instead of throwing.
			if(objDSitemJS.Tables[0].Rows.Count>0)
			{
				timess =objDSitemJS.Tables[0].Rows[0]["times"].ToString() ;
				pagetime =objDSitemJS.Tables[0].Rows[0]["pagetime"].ToString() ;

				cwidth =objDSitemJS.Tables[0].Rows[0]["cwidth"].ToString() ;
				pagesize =objDSitemJS.Tables[0].Rows[0]["pagesize"].ToString() ;
				sortby =objDSitemJS.Tables[0].Rows[0]["sortby"].ToString() ;

				fvendno =objDSitemJS.Tables[0].Rows[0]["fvendno"].ToString() ;
				tvendno =objDSitemJS.Tables[0].Rows[0]["tvendno"].ToString() ;
				isbom =objDSitemJS.Tables[0].Rows[0]["isbom"].ToString() ;
				isord =objDSitemJS.Tables[0].Rows[0]["isord"].ToString() ;
				picno =objDSitemJS.Tables[0].Rows[0]["picno"].ToString() ;

				isoutdata =objDSitemJS.Tables[0].Rows[0]["isoutdata"].ToString() ;
				isrehost =objDSitemJS.Tables[0].Rows[0]["isrehost"].ToString() ;
				rehostno =objDSitemJS.Tables[0].Rows[0]["rehostno"].ToString() ;

			}

			objDSitemJS = SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select sub4 from asycompany");
			// isdms becomes "True" only when asycompany has a row whose first column is non-empty.
			// Otherwise isdms, dmsurl and pwd all stay empty.
			if(objDSitemJS.Tables[0].Rows.Count>0 && objDSitemJS.Tables[0].Rows[0][0].ToString()!="")
			{
				isdms="True";
				dmsurl=objDSitemJS.Tables[0].Rows[0][0].ToString();
                // If no user row matches, ExecuteScalar gives null and Convert.ToString turns that
                // into an empty string, so DeCode receives an empty string.
                object obj = SqlHelper.ExecuteScalar((string)Session["DBStr"], CommandType.Text, "select password from asyuser where userno=@userno", new SqlParameter("@userno", (object)(string)Session["userno"] ?? DBNull.Value));
				pwd=Convert.ToString(obj) ;
				pwd=ConvertXml.DeCode(pwd);
			}

			if(!Page.IsPostBack)
			{
				base.Page_Load(); 
                LoadLanguageTags("IM");
				Response.Write("<script language=javascript>var popup=window.showModelessDialog('../IncludeFile/logo1.htm','logo','status=0;dialogHeight=100px;dialogwidth=260px;dialogtop='+((window.screen.availHeight-100)/2-20)+'px;dialogleft='+(window.screen.availWidth-260)/2+'px;help=0')</script>");

			}

		}

		#region Web Form Designer generated code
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
