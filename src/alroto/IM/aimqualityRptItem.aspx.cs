/*
 * Answers report requests as XML in two modes, chosen by the style query value. With style "1" it
 * writes the VAimqualityinfo.GetRemotePic output for refno and userno, with no XML declaration,
 * and returns. Any other style, including none, writes a UTF-8 declaration followed by GetRpt for
 * refno, the vendor range, the sort key and the isoutdata flag.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
	public class aimqualityRptItem : System.Web.UI.Page
	{
		protected string refno="";//传入切片参数
		protected string sortby="";
		protected string fvendno="";
		protected string tvendno="";
		protected string isoutdata="";
		protected string style="";
		protected string userno="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];
			sortby=Request.QueryString["sortby"];
			fvendno=Request.QueryString["fvendno"];
			tvendno=Request.QueryString["tvendno"];
			isoutdata=Request.QueryString["isoutdata"];
			userno=Request.QueryString["userno"];
			style=Request.QueryString["style"];

			Response.ContentType = "text/xml";
			// The comparison is exact, so values such as "01" or " 1" fall through to the report
			// branch.
			if(style=="1")
			{
                Response.Write(VAimqualityinfo.GetRemotePic(refno, userno, (string)Session["DBStr"]));

				return;
			}
			Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            Response.Write(VAimqualityinfo.GetRpt(refno, fvendno, tvendno, sortby, isoutdata, (string)Session["DBStr"]));
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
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
