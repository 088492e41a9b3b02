/*
 * Loads the saved settings of one vendor APS base report, picked by refno, into string fields the
 * markup reads, such as the date range, column width, page size, select mode, shown days and
 * flags. A request with no user in session first fills the session from query values and a
 * connection string decrypted from dbstr1, which the settings query then uses. On the first
 * request the base load and the IM language tags run and the logo dialog opens.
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
	/// aimvendApsBaseRpt 的摘要说明。
	/// </summary>
	public class aimvendApsBaseRpt : NoFlowPage
	{

		protected string refno="";
		protected string timess="";
		protected string pagetime="";
		protected string fromdate="";
		protected string todate="";
		protected string cwidth="";
		protected string pagesize="";

		protected string selectmode="";
		protected string showdays="";
		protected string isbadamount="";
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
				// The apostrophe-to-'+' swap must happen before VAimvendapsBase.DesDecrypt,
				// because a '+' sent raw in a query would arrive as a space.
				this.Session["DBStr"]=renrato.Components.IM.VAimvendapsBase.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));
				this.Session.Timeout=90;
			}


			DataSet ds=SqlHelper.ExecuteDataset((string)this.Session["DBStr"],CommandType.Text,"select times,pagetime,fromdate,todate,cwidth,pagesize,selectmode,showdays,isbadamount,isoutdata from apdvendApsBaseh where refno=@refno",new SqlParameter("@refno",refno==null?"":refno));
			if (ds.Tables[0].Rows.Count>0)
			{
				timess=ds.Tables[0].Rows[0]["times"].ToString();
				pagetime=ds.Tables[0].Rows[0]["pagetime"].ToString();
				// Both dates are formatted as yyyy-MM-dd; a NULL in either column throws here.
				fromdate=Convert.ToDateTime(ds.Tables[0].Rows[0]["fromdate"]).ToString("yyyy-MM-dd"); 
				todate=Convert.ToDateTime(ds.Tables[0].Rows[0]["todate"]).ToString("yyyy-MM-dd"); 
				cwidth=ds.Tables[0].Rows[0]["cwidth"].ToString();
				pagesize=ds.Tables[0].Rows[0]["pagesize"].ToString();
				selectmode=ds.Tables[0].Rows[0]["selectmode"].ToString();
				showdays=ds.Tables[0].Rows[0]["showdays"].ToString();
				isbadamount=ds.Tables[0].Rows[0]["isbadamount"].ToString();
				isoutdata=ds.Tables[0].Rows[0]["isoutdata"].ToString();
			}
			if (!this.Page.IsPostBack) 
			{
				base.Page_Load();
				base.LoadLanguageTags("IM");

				// The 260 by 100 dialog is centred across and lifted 20 pixels: an availWidth of
				// 1024 gives left (1024-260)/2 = 382.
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
