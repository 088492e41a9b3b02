/*
 * Builds the quality report page for one header record. It seeds the session from query-string
 * values when no user is logged in, loads the aimotqualityinfoh row chosen by refno into protected
 * fields the markup renders, and then checks the company record for a DMS address. When one is
 * set, it also fills dmsurl and the current user's decoded password. Both lookups run on every
 * request, postbacks included.
 */
using System;
using renrato.Components.common;
namespace renrato.alroto.IM
{
	/// <summary>
	/// aimotqualityinfoRpt 的摘要说明。
	/// </summary>
	public partial class aimotqualityinfoRpt : NoFlowPage
    {
        protected string refno = "", timess = "", pagetime = "", cwidth = "", pagesize = "", sortby = "", isbom = "", isord = "", picno = "", isoutdata = "",isrehost="";
        /// <summary>
        /// These fields hold the DMS link; isdms stays empty unless asycompany.sub4 holds a value.
        /// </summary>
        protected string fcustno = "", tcustno = "",rehostno="",isdms="",pwd="",dmsurl="";
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			refno=Request.QueryString["refno"];
			// Same seeding as aimotpartinfoRpt, except that the connection string is decrypted
			// with VAimsceneInfo.DesDecrypt after apostrophes become '+'.
			if(Session["USERNO"]==null)
			{
				if(Request.QueryString["dbstr1"]==null)
					base.Page_Load();
				Session["COMPID"]=Request.QueryString["compid1"];
				Session["USERNO"]=Request.QueryString["userno1"];
				Session["CURFUNC1"]=Request.QueryString["curfunc2"];
				Session["FONTTYPE"]=Request.QueryString["fonttype1"];
                Session["DBStr"] = global::renrato.Components.IM.VAimsceneInfo.DesDecrypt(Request.QueryString["dbstr1"].Replace("'","+"));
				Session.Timeout=90;
			}
			// fcustno, tcustno, isrehost and rehostno replace the days and histday columns of the
			// part-info header. With no matching row, all fields stay empty.
			System.Data.DataSet CurDs =com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset((string)Session["DBStr"],System.Data.CommandType.Text,
				"select times,pagetime,cwidth,pagesize,sortby,fcustno,tcustno,isbom,isord,picno,isoutdata,isrehost,rehostno from aimotqualityinfoh where refno=@refno",
				new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@refno", refno ?? "") });
			if(CurDs.Tables[0].Rows.Count>0)
			{
				timess=CurDs.Tables[0].Rows[0]["times"].ToString();
				pagetime=CurDs.Tables[0].Rows[0]["pagetime"].ToString();
				cwidth=CurDs.Tables[0].Rows[0]["cwidth"].ToString();
				pagesize=CurDs.Tables[0].Rows[0]["pagesize"].ToString();
				sortby=CurDs.Tables[0].Rows[0]["sortby"].ToString();
				fcustno=CurDs.Tables[0].Rows[0]["fcustno"].ToString();
				tcustno=CurDs.Tables[0].Rows[0]["tcustno"].ToString();
				isbom=CurDs.Tables[0].Rows[0]["isbom"].ToString();
				isord=CurDs.Tables[0].Rows[0]["isord"].ToString();
				picno=CurDs.Tables[0].Rows[0]["picno"].ToString();
				isoutdata=CurDs.Tables[0].Rows[0]["isoutdata"].ToString();
                isrehost=CurDs.Tables[0].Rows[0]["isrehost"].ToString();
                rehostno = CurDs.Tables[0].Rows[0]["rehostno"].ToString();
			}

            // Only the first row's first column is checked. A NULL sub4 turns into an empty string
            // through ToString, so it counts as unset.
            CurDs = com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset((string)Session["DBStr"], System.Data.CommandType.Text, "select sub4 from asycompany");
            if (CurDs.Tables[0].Rows.Count > 0 && CurDs.Tables[0].Rows[0][0].ToString() != "")
            {
                isdms = "True";
                dmsurl = CurDs.Tables[0].Rows[0][0].ToString();
                // Convert.ToString gives an empty string when no asyuser row matches, and that
                // value is still passed to ConvertXml.DeCode.
                object obj = com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteScalar((string)Session["DBStr"], System.Data.CommandType.Text, "select password from asyuser where userno=@userno",
                    new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@userno", (string)Session["userno"] ?? "") });
                pwd = Convert.ToString(obj);
                pwd = renrato.Components.common.ConvertXml.DeCode(pwd);
            }
			if(!Page.IsPostBack)
			{
				base.Page_Load();
				base.LoadLanguageTags("IM");
				// Opens the same centred 260x100 logo dialog as the part-info report, only on the
				// first request.
				Response.Write("<script language=javascript>var popup=window.showModelessDialog('../IncludeFile/logo1.htm','logo','status=0;dialogHeight=100px;dialogwidth=260px;dialogtop='+((window.screen.availHeight-100)/2-20)+'px;dialogleft='+(window.screen.availWidth-260)/2+'px;help=0')</script>");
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
