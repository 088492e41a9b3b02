/*
 * Code-behind for a CPK report page. It reads the report settings for the refno given in the query
 * string from aimcpkinfoh into protected string fields for the page markup. When the session has
 * no USERNO, it first fills the session from query-string values, including a connection string
 * decrypted by VAimViewUser.DesDecrypt. On the first request it also runs the base page setup and
 * loads the "IM" language tags.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using renrato.Components.common;
using renrato.Components.IM;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimcpkinfoRpt 的摘要描述
	/// </summary>
	public class aimcpkinfoRpt: NoFlowPage
	{
        #region 外部參數
        /// <summary>
        /// Each field keeps its empty default when no header row matches refno.
        /// </summary>
        protected string refno = "";
        protected string timess = "";
        protected string pagetime = "";
        protected string pagesize = "";
        protected string ranks = "";
        protected string showdays = "";
        protected string selectmode = "";
        protected string fchkdate = "";
        protected string tchkdate = "";
        protected string analysistype = "";
        #endregion
        private void Page_Load(object sender, System.EventArgs e)
        {
            refno = Request.QueryString["refno"];

            #region For Run By clsIEcsx,Visitor as null

            // Lets the page run without a logged-in session by rebuilding COMPID, USERNO,
            // CURFUNC1, FONTTYPE and DBStr from query parameters.
            if (Session["USERNO"] == null)
            {
                if (Request.QueryString["dbstr1"] == null)
                    base.Page_Load();
                Session["COMPID"] = Request.QueryString["compid1"];
                Session["USERNO"] = Request.QueryString["userno1"];
                Session["CURFUNC1"] = Request.QueryString["curfunc2"];
                Session["FONTTYPE"] = Request.QueryString["fonttype1"];
                // Each apostrophe in dbstr1 becomes a plus sign before decryption.
                Session["DBStr"] = VAimViewUser.DesDecrypt(Request.QueryString["dbstr1"].Replace("'", "+"));
                // Session.Timeout is in minutes, so this session lasts 90 minutes of inactivity.
                Session.Timeout = 90;
            }
            #endregion
            #region 撈取相關資訊
            DataSet ds1 = SqlHelper.ExecuteDataset((string)this.Session["DBStr"], CommandType.Text, "select times,pagetime,pagesize,ranks,showdays,selectmode,fchkdate,tchkdate,analysistype from aimcpkinfoh where refno=@refno", new SqlParameter("@refno", refno ?? ""));
            // Only the first row is read; with no row, every field stays empty.
            if (ds1.Tables[0].Rows.Count > 0)
            {
                timess = ds1.Tables[0].Rows[0]["times"].ToString();
                pagetime = ds1.Tables[0].Rows[0]["pagetime"].ToString();
                pagesize = ds1.Tables[0].Rows[0]["pagesize"].ToString();
                ranks = ds1.Tables[0].Rows[0]["ranks"].ToString();
                showdays = ds1.Tables[0].Rows[0]["showdays"].ToString();
                selectmode = ds1.Tables[0].Rows[0]["selectmode"].ToString();
                // Dates are reformatted as yyyy-MM-dd, so the row must hold values convertible to
                // DateTime here.
                fchkdate = System.Convert.ToDateTime(ds1.Tables[0].Rows[0]["fchkdate"]).ToString("yyyy-MM-dd");
                tchkdate = System.Convert.ToDateTime(ds1.Tables[0].Rows[0]["tchkdate"]).ToString("yyyy-MM-dd");
                analysistype = ds1.Tables[0].Rows[0]["analysistype"].ToString();
            }
            #endregion
            // Base setup and language loading run on the first request only, not on postbacks.
            if (!Page.IsPostBack)
            {
                //送出網頁必須要有的物件設定
                Page_Load();
                #region 語系
                //讀取語系資料-共用
                LoadLanguageTags("IM");
                #endregion
            }
        }

        # region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent hooks Page_Load to Load before the base OnInit runs.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 此為 ASP.NET Web Form 設計工具所需的呼叫。
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// 設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
	}
}
