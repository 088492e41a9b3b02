/*
 * Returns a report as XML: it reads refno and the date range fchkdate to tchkdate from the query
 * string, then writes an XML declaration followed by what VAimpdabilityinfo.GetRpt returns for
 * those values and the session's DBStr value.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using renrato.Components.IM;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimpdabilityinfoRptItem 的摘要描述
	/// </summary>
	public class aimpdabilityinfoRptItem : System.Web.UI.Page
	{
        private void Page_Load(object sender, System.EventArgs e)
        {
            #region Init()
            string refno, fchkdate, tchkdate;
            refno = Request.QueryString["refno"];
            // Both dates are passed on as raw query text, not parsed or checked here, and a date
            // that is absent arrives as null.
            fchkdate = Request.QueryString["fchkdate"];
            tchkdate = Request.QueryString["tchkdate"];
            #endregion
            Response.ContentType = "text/xml";
            Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            Response.Write(VAimpdabilityinfo.GetRpt(refno, fchkdate, tchkdate, (string)Session["DBStr"]));
        }

        # region Web Form Designer generated code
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
