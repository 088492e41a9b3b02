/*
 * Serves the project flow report page, reading its timing settings (times, pagetime, days,
 * histday) from the aimprojectflowinfoh row for the refno query value. A request without USERNO in
 * session rebuilds the session from query values, decrypting dbstr1 with VAimViewUser.DesDecrypt.
 * Base setup and IM language tags run only on the first request.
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
  /// aimprojectflowinfoRpt 的摘要说明。
  /// </summary>
  public class aimprojectflowinfoRpt : renrato.Components.common.NoFlowPage
  {
    protected string refno="";                          
    protected string timess="";
    protected string pagetime="";
    protected string days="";
    protected string histday="";

    private void Page_Load(object sender, System.EventArgs e)
    {
      refno=Request.QueryString["refno"];

      if (Session["USERNO"]==null)
      {
        if (Request.QueryString["dbstr1"]==null)
          base.Page_Load();
        Session["COMPID"] = Request.QueryString["compid1"];
        Session["USERNO"] = Request.QueryString["userno1"];
        Session["CURFUNC1"] = Request.QueryString["curfunc2"];
        Session["FONTTYPE"] = Request.QueryString["fonttype1"];
        // aimprojectflowinfolist encrypts with VAimViewUser.DesEncrypt and replaces '+' with an
        // apostrophe, so the apostrophes are turned back before decrypting.
        Session["DBStr"] = VAimViewUser.DesDecrypt(Request.QueryString["dbstr1"].Replace("'", "+"));
        Session.Timeout = 90;
      }
      DataSet ds = SqlHelper.ExecuteDataset((string)Session["DBStr"],CommandType.Text,"select times,pagetime,days,histday from aimprojectflowinfoh where refno=@refno", new SqlParameter("@refno", refno ?? string.Empty));
      // With no matching row, the four fields stay empty strings; matched values are copied as
      // text, with NULL becoming empty.
      if (ds.Tables[0].Rows.Count > 0)
      {
        timess = ds.Tables[0].Rows[0]["times"].ToString();
        pagetime = ds.Tables[0].Rows[0]["pagetime"].ToString();
        days = ds.Tables[0].Rows[0]["days"].ToString();
        histday = ds.Tables[0].Rows[0]["histday"].ToString();
      }
      // The settings above are reread on every request, postbacks included.
      if (!this.Page.IsPostBack)
      {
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
