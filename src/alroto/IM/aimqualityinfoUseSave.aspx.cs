/*
 * Saves posted data. Page_Load runs the base page setup and parses the request body as an XML
 * document. It writes back, as text/xml, the message string that VAimqualityinfo.SaveUser returns
 * for that document and the session's DBStr connection. A body that is not well-formed XML makes
 * XmlDocument.Load throw before SaveUser is reached.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
    public class aimqualityinfoUseSave : renrato.Components.common.NoFlowPage
    {

        private void Page_Load(object sender, System.EventArgs e)
        {
            base.Page_Load();

            //在此处放置用户代码以初始化页面
            XmlDocument Doc = new XmlDocument();

            Doc.Load(Request.InputStream);

            string msgstr = VAimqualityinfo.SaveUser(Doc, (string)Session["DBStr"]);

            Response.ContentType = "text/xml";
            Response.Write(msgstr);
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
