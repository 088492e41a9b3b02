/*
 * Loads the saved settings of one report, picked by the refno query value, into protected string
 * fields that the page markup reads. When the session holds no user, it is first filled from query
 * values. Those values include a connection string decrypted from dbstr1, so the later queries
 * have a DBStr to use. After the settings row, the company row is checked: a non-empty sub4 sets
 * isdms and dmsurl and also loads the current user's password, decoded. The base load and the IM
 * language tags run only on the first request.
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
	/// aimscenevendInfoRpt 的摘要说明。
	/// </summary>
	public class aimscenevendInfoRpt : NoFlowPage
	{


		/// <summary>
		/// Every setting field starts as an empty string, so the markup gets "" for each field when
		/// no row matches refno.
		/// </summary>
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
		protected string planmater="";
		protected string isoutdata="";
		protected string isrehost="";
		protected string rehostno="";
		protected string isdms="";
		protected string pwd="";
		protected string dmsurl="";

		private void Page_Load(object sender, System.EventArgs e)
		{

			refno=Request.QueryString["refno"];

			if (this.Session["USERNO"]==null)
			{
				if (Request.QueryString["dbstr1"]==null)
					base.Page_Load();
				this.Session["COMPID"] = Request.QueryString["compid1"];
				this.Session["USERNO"] = Request.QueryString["userno1"];
				this.Session["CURFUNC1"] = Request.QueryString["curfunc2"];
				this.Session["FONTTYPE"] = Request.QueryString["fonttype1"];
				// Each apostrophe is turned back into '+' before decrypting, because a raw '+' in
				// a query string is read as a space.
				this.Session["DBStr"]=renrato.Components.IM.VAimsceneInfo.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));
				// The session built from the query stays alive for 90 minutes of inactivity.
				this.Session.Timeout=90;
			}

			// A missing refno is sent as an empty string rather than null, so the query finds no
			// row and the defaults stay.
			DataSet ds=SqlHelper.ExecuteDataset((string)this.Session["DBStr"],CommandType.Text,"select times,pagetime,cwidth,pagesize,sortby,fvendno,tvendno,isbom,isord,picno,planmater,isoutdata,isrehost,rehostno from apdscenevendInfoh where refno=@refno",new SqlParameter("@refno",refno==null?"":refno));
			if (ds.Tables[0].Rows.Count>0)
			{
				timess=ds.Tables[0].Rows[0]["times"].ToString();
				pagetime=ds.Tables[0].Rows[0]["pagetime"].ToString();
				cwidth=ds.Tables[0].Rows[0]["cwidth"].ToString();
				pagesize=ds.Tables[0].Rows[0]["pagesize"].ToString();
				sortby=ds.Tables[0].Rows[0]["sortby"].ToString();
				fvendno=ds.Tables[0].Rows[0]["fvendno"].ToString();
				tvendno=ds.Tables[0].Rows[0]["tvendno"].ToString();
				isbom=ds.Tables[0].Rows[0]["isbom"].ToString();
				isord=ds.Tables[0].Rows[0]["isord"].ToString();
				picno=ds.Tables[0].Rows[0]["picno"].ToString();
				planmater=ds.Tables[0].Rows[0]["planmater"].ToString();
				isoutdata=ds.Tables[0].Rows[0]["isoutdata"].ToString();
				isrehost=ds.Tables[0].Rows[0]["isrehost"].ToString();
				rehostno=ds.Tables[0].Rows[0]["rehostno"].ToString();
			}
			ds=SqlHelper.ExecuteDataset((string)this.Session["DBStr"],CommandType.Text,"select sub4 from asycompany");
			if (ds.Tables[0].Rows.Count>0 && ds.Tables[0].Rows[0][0].ToString()!="")
			{
				isdms="True";
				dmsurl=ds.Tables[0].Rows[0][0].ToString();
				string userno=(string)this.Session["userno"];
				object obj=SqlHelper.ExecuteScalar((string)this.Session["DBStr"],CommandType.Text,"select password from asyuser where userno=@userno",new SqlParameter("@userno",userno==null?"":userno));
				pwd=Convert.ToString(obj);
				pwd=renrato.Components.common.ConvertXml.DeCode(pwd);
			}

			if (!this.Page.IsPostBack) 
			{
				base.Page_Load();
				base.LoadLanguageTags("IM");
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
