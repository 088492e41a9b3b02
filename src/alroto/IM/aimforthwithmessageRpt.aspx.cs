/*
 * Loads the saved settings of one forthwith-message report. After filling a session that lacks
 * USERNO from the query string, it selects the header row for refno from apdforthwithmesssageh. It
 * copies that row's columns into protected string fields that the deriving .aspx page can read.
 * Base setup and the IM language tags run on the first request only. Decryption of dbstr1 goes
 * through VAimmessage.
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
	/// aimforthwithmessageRpt 的摘要说明。
	/// </summary>
	public class aimforthwithmessageRpt : renrato.Components.common.NoFlowPage
	{
		/// <summary>
		/// Each field starts as "" and keeps that value when no header row matches refno.
		/// </summary>
		protected string refno="";
		protected string timess="";
		protected string pagetime="";
		protected string days="";
		protected string histday="";
		protected string fromcustno="";
		protected string tocustno="";
		protected string fromdate="";
		protected string todate="";
		protected string fromduedt="";
		protected string toduedt="";
		protected string frompartno="";
		protected string topartno="";
		protected string sortby="";
		protected string isoutdata="";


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
				Session["DBStr"]=renrato.Components.IM.VAimmessage.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));	
				Session.Timeout = 90;
			}

			// refno is sent as a SQL parameter, and a null refno becomes "", so only a header
			// stored with an empty key would match. Session["DBStr"] must already be set at this
			// point.
			DataSet rs=SqlHelper.ExecuteDataset((string)Session["DBStr"],CommandType.Text,"select times,pagetime,days,histday,fromcustno,tocustno,fromdate,todate,fromduedt,toduedt,frompartno,topartno,sortby,isoutdata from apdforthwithmesssageh where refno=@refno",new SqlParameter("@refno",refno==null?"":refno));
			if (rs.Tables[0].Rows.Count> 0)
			{
				// Only the first matching row is read. Its times column lands in timess.
				timess=rs.Tables[0].Rows[0]["times"].ToString();
				pagetime=rs.Tables[0].Rows[0]["pagetime"].ToString();
				days=rs.Tables[0].Rows[0]["days"].ToString();	
				histday=rs.Tables[0].Rows[0]["histday"].ToString();
				fromcustno=rs.Tables[0].Rows[0]["fromcustno"].ToString();
				tocustno=rs.Tables[0].Rows[0]["tocustno"].ToString();
				// Dates are reformatted as yyyy-MM-dd, so any time part is dropped: 14:30 on a
				// given day yields just that day.
				fromdate=Convert.ToDateTime(rs.Tables[0].Rows[0]["fromdate"]).ToString("yyyy-MM-dd");
				todate =Convert.ToDateTime(rs.Tables[0].Rows[0]["todate"]).ToString("yyyy-MM-dd");
				fromduedt=Convert.ToDateTime(rs.Tables[0].Rows[0]["fromduedt"]).ToString("yyyy-MM-dd");
				toduedt=Convert.ToDateTime(rs.Tables[0].Rows[0]["toduedt"]).ToString("yyyy-MM-dd");
				frompartno=rs.Tables[0].Rows[0]["frompartno"].ToString();
				topartno=rs.Tables[0].Rows[0]["topartno"].ToString();
				sortby=rs.Tables[0].Rows[0]["sortby"].ToString();	
				isoutdata=rs.Tables[0].Rows[0]["isoutdata"].ToString();
			
			}

			// The header query runs on postbacks too; only base setup and language tags are
			// limited to the first request.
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
