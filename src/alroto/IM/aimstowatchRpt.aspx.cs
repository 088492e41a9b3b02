/*
 * Loads the saved criteria of one watch report, picked by refno, into string fields the page
 * markup reads, such as the vendor, date, material type, part number and ABC ranges. A request
 * with no user in session first fills the session from query values and from a connection string
 * decrypted from dbstr1. On the first request the base load and the IM language tags run, and a
 * small modeless dialog showing logo1.htm opens in the browser.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimstowatchRpt 的摘要说明。
	/// </summary>
	public class aimstowatchRpt : NoFlowPage
	{
		protected string refno="";

		protected string timess="";
		protected string pagetime="";
		protected string days="";
		protected string histday="";
		protected string fvendno="";
		protected string tvendno="";
		protected string fromdate="";
		protected string todate="";
		protected string frommattp="";
		protected string tomattp="";
		protected string frompartno="";
		protected string topartno="";
		protected string fromabc="";
		protected string toabc="";
		protected string sortby="";
		protected string isoutdata="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			// 在此处放置用户代码以初始化页面

			if (this.Session["USERNO"]==null)
			{
				if (Request.QueryString["dbstr1"]==null)
					base.Page_Load();
				this.Session["COMPID"] = Request.QueryString["compid1"];
				this.Session["USERNO"] = Request.QueryString["userno1"];
				this.Session["CURFUNC1"] = Request.QueryString["curfunc2"];
				this.Session["FONTTYPE"] = Request.QueryString["fonttype1"];
				this.Session["DBStr"]=renrato.Components.IM.VAimstowatch.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));
				this.Session.Timeout=90;
			}


			// An absent refno becomes an empty parameter, which leaves every field at its ""
			// default.
			DataSet ds=SqlHelper.ExecuteDataset((string)this.Session["DBStr"],CommandType.Text,"select times,pagetime,days,histday,fvendno,tvendno,fromdate,todate,frommattp,tomattp,frompartno,topartno,fromabc,toabc,sortby,isoutdata from aststowatch where refno=@refno",new SqlParameter("@refno",refno==null?"":refno));
			if (ds.Tables[0].Rows.Count>0)
			{
				timess=ds.Tables[0].Rows[0]["times"].ToString();
				pagetime=ds.Tables[0].Rows[0]["pagetime"].ToString();
				days=ds.Tables[0].Rows[0]["days"].ToString();
				histday=ds.Tables[0].Rows[0]["histday"].ToString();

				fvendno=ds.Tables[0].Rows[0]["fvendno"].ToString();
				tvendno=ds.Tables[0].Rows[0]["tvendno"].ToString();
				// Dates are written as yyyy-MM-dd with the time part dropped; a NULL fromdate or
				// todate makes Convert.ToDateTime throw, so a matched row needs both dates.
				fromdate=Convert.ToDateTime(ds.Tables[0].Rows[0]["fromdate"]).ToString("yyyy-MM-dd");
				todate=Convert.ToDateTime(ds.Tables[0].Rows[0]["todate"]).ToString("yyyy-MM-dd");
				frommattp=ds.Tables[0].Rows[0]["frommattp"].ToString();
				tomattp=ds.Tables[0].Rows[0]["tomattp"].ToString();
				frompartno=ds.Tables[0].Rows[0]["frompartno"].ToString();
				topartno=ds.Tables[0].Rows[0]["topartno"].ToString();
				fromabc=ds.Tables[0].Rows[0]["fromabc"].ToString();
				toabc=ds.Tables[0].Rows[0]["toabc"].ToString();
				sortby=ds.Tables[0].Rows[0]["sortby"].ToString();
				isoutdata=ds.Tables[0].Rows[0]["isoutdata"].ToString();
			}

			if (!this.Page.IsPostBack) 
			{
				base.Page_Load();
				base.LoadLanguageTags("IM");

				// The dialog is 260 by 100 pixels, centred across and raised 20 pixels: on a 1280
				// by 900 available screen, left is (1280-260)/2 = 510 and top is (900-100)/2-20 =
				// 380.
				Response.Write("<script language=javascript>var popup=window.showModelessDialog('../IncludeFile/logo1.htm','logo','status=0;dialogHeight=100px;dialogwidth=260px;dialogtop='+((window.screen.availHeight-100)/2-20)+'px;dialogleft='+(window.screen.availWidth-260)/2+'px;help=0')</script>");
			}
		}

		protected override void OnInit(EventArgs e)
		{

			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{    

			this.Load += new System.EventHandler(this.Page_Load);

		}
}
}
