/*
 * Edit page for the agtgetmath record whose getmatno comes from the query string; it is built on
 * FlowPage rather than NoFlowPage. Page_Load reads the edit mode and keys, sets curFunc to
 * GT_MANAGE_AGTGETMAT and calls the base Page_Load with the header table, history table, key
 * column and getmatno. It then loads the GT language tags and reads company switches into string
 * fields for the markup.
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
using com.midarex.elvavan.DataAccessLayer;
using System.Data.SqlClient;
using renrato.Components.SY;

namespace renrato.alroto.IM
{
	public class aimrepgtgetmatedit : FlowPage
	{
		protected string getmatno="";
		protected string vendno="";
		protected string pdno="";
		protected string batno="";
		protected string gthavepd="False";			
		protected string getqtyoversto="False";
		protected string ifsizerun="0";
		protected string bavendsel="False";

		private void Page_Load(object sender, System.EventArgs e)
		{
			leditmode=Request.QueryString["editmode"];
			getmatno=Request.QueryString["getmatno"];
			vendno=Request.QueryString["vendno"];
			pdno=Request.QueryString["pdno"];
			batno=Request.QueryString["batno"];
		
			//在此处放置用户代码以初始化页面
			curFunc="GT_MANAGE_AGTGETMAT";
			base.Page_Load("agtgetmath","agtgetmathist","getmatno",getmatno); 
            LoadLanguageTags("GT");
			DataSet objDS=SqlHelper.ExecuteDataset((string)Session["DBStr"],CommandType.Text, "select gthavepd,getqtyoversto,bavendsel from asycomppara2");
			// The three flags keep their "False" defaults when asycomppara2 has no row. They are
			// read by position, so the select's column order has to stay gthavepd, getqtyoversto,
			// bavendsel.
			if(objDS.Tables[0].Rows.Count>0)
			{
				gthavepd=System.Convert.ToString(objDS.Tables[0].Rows[0][0]);
				getqtyoversto=System.Convert.ToString(objDS.Tables[0].Rows[0][1]);
				bavendsel=System.Convert.ToString(objDS.Tables[0].Rows[0][2]);
			}

			VasyCompanyPara CompanyParaSWITCH=new VasyCompanyPara();
			CompanyParaSWITCH.setDBStr=(string)Session["DBStr"];
			// The "0" default of ifsizerun is always replaced here by the string form of
			// IfSizeRun's result, which is read after setDBStr is assigned.
			ifsizerun=System.Convert.ToString(CompanyParaSWITCH.IfSizeRun());
			CompanyParaSWITCH=null;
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
