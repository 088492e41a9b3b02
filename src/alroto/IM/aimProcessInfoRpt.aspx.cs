/*
 * Serves a progress report page whose display settings come from one apdProcessInfoh row, chosen
 * by the refno query value. When the session has no USERNO, it rebuilds the session from query
 * values, taking the connection string from dbstr1 through VAimProcessInfo.DesDecrypt, so the page
 * can open in a fresh session. It then copies the row's columns into protected string fields for
 * the markup and formats the four date columns. Only on the first request does it run the base
 * page setup and load the IM language tags.
 */
using System;
using renrato.Components.IM;
using renrato.Components;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;
using System.Data;
using System.Data.SqlClient;

namespace renrato.alroto.IM
{
  /// <summary>
  /// aimProcessInfoRpt 的摘要说明。
  /// </summary>
  public class aimProcessInfoRpt : renrato.Components.common.NoFlowPage
  {
    protected string refno="";                          

    protected string timess="";
    protected string pagetime="";
    protected string days="";
    protected string histday="";
    protected string fromdate="";
    protected string todate="";
    protected string fromduedt="";
    protected string toduedt="";
    protected string sortby="";
    protected string cwidth="";
    protected string ranks="";

    protected string ifshowppartno="";
    protected string pagesize="";

    /// <summary>
    /// These fields have no initializer, so they stay null when no row matches, while the fields
    /// above stay empty strings.
    /// </summary>
    protected string isgreen;
    protected string isblue;
    protected string isyellow;
    protected string isred;
    protected string ifshowpdqty;
    protected string ifshownoqty;
    protected string iscustname;
    protected string isodref;
    protected string isoutdata;   //捞取呆滞
 
    private void Page_Load(object sender, System.EventArgs e)
    {
      refno=Request.QueryString["refno"];

      // Session restore: a request arriving without a USERNO in session copies identity, font and
      // connection values from the query string and sets the session timeout to 90 minutes.
      if (Session["USERNO"]==null)
      {
        if (Request.QueryString["dbstr1"]==null)
          base.Page_Load();
        Session["COMPID"] = Request.QueryString["compid1"];
        Session["USERNO"] = Request.QueryString["userno1"];
        Session["CURFUNC1"] = Request.QueryString["curfunc2"];
        Session["FONTTYPE"] = Request.QueryString["fonttype1"];
        // aimProcessInfolist encrypts with VAimProcessInfo.DesEncrypt and then swaps '+' for an
        // apostrophe, so swapping back here restores the encrypted text before decrypting.
        Session["DBStr"] = VAimProcessInfo.DesDecrypt(Request.QueryString["dbstr1"].Replace("'", "+"));
        Session.Timeout = 90;
      }
      // A missing refno is sent as an empty string, which matches only a row whose refno is empty;
      // only the first returned row is read.
      DataSet ds = SqlHelper.ExecuteDataset((string)Session["DBStr"],CommandType.Text,"select times,pagetime,days,histday,fromdate,todate,fromduedt,toduedt,sortby,cwidth,ranks,ifshowppartno,pagesize,isgreen,isblue,isyellow,isred,ifshowpdqty,ifshownoqty,iscustname,isodref,isoutdata from apdProcessInfoh where refno=@refno", new SqlParameter("@refno", refno ?? string.Empty));
      if(ds.Tables[0].Rows.Count>0)
      {
        timess = ds.Tables[0].Rows[0]["times"].ToString();
        pagetime = ds.Tables[0].Rows[0]["pagetime"].ToString();
        days = ds.Tables[0].Rows[0]["days"].ToString();
        histday = ds.Tables[0].Rows[0]["histday"].ToString();
        // The date columns keep only their date part in yyyy-MM-dd form; the other columns are
        // copied with ToString, so a NULL column becomes an empty string.
        fromdate =Convert.ToDateTime(ds.Tables[0].Rows[0]["fromdate"]).ToString("yyyy-MM-dd");
        todate =Convert.ToDateTime(ds.Tables[0].Rows[0]["todate"]).ToString("yyyy-MM-dd");
        fromduedt = Convert.ToDateTime(ds.Tables[0].Rows[0]["fromduedt"]).ToString("yyyy-MM-dd");
        toduedt = Convert.ToDateTime(ds.Tables[0].Rows[0]["toduedt"]).ToString("yyyy-MM-dd");
        sortby = ds.Tables[0].Rows[0]["sortby"].ToString();
        cwidth = ds.Tables[0].Rows[0]["cwidth"].ToString();
        ranks  = ds.Tables[0].Rows[0]["ranks"].ToString();

        ifshowppartno= ds.Tables[0].Rows[0]["ifshowppartno"].ToString();
        pagesize= ds.Tables[0].Rows[0]["pagesize"].ToString();

        isgreen=ds.Tables[0].Rows[0]["isgreen"].ToString();
        isblue=ds.Tables[0].Rows[0]["isblue"].ToString();
        isyellow=ds.Tables[0].Rows[0]["isyellow"].ToString();
        isred=ds.Tables[0].Rows[0]["isred"].ToString();
        ifshowpdqty=ds.Tables[0].Rows[0]["ifshowpdqty"].ToString();
        ifshownoqty=ds.Tables[0].Rows[0]["ifshownoqty"].ToString();
        iscustname=ds.Tables[0].Rows[0]["iscustname"].ToString();
        isodref=ds.Tables[0].Rows[0]["isodref"].ToString();
        isoutdata=ds.Tables[0].Rows[0]["isoutdata"].ToString();
      }
      //是否首次加载
      if(!this.Page.IsPostBack)
      {
        // Base setup and language tags run only on the first request, while the settings above are
        // reread on every request, postbacks included.
        base.Page_Load();
        LoadLanguageTags("IM");
      }
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      //
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
			base.OnInit(e);
    }
		    
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {    
			this.Load += new System.EventHandler(this.Page_Load);
    }
    #endregion
  }
}
