/*
 * XML endpoint with two modes. With no style value it writes a UTF-8 declaration and
 * VAimremotehost.Getitem for hostno and the session's DBStr. With any style value it writes
 * VAimremotehost.Recitem for hostip, with no declaration and no database connection.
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
	public class aimremotehostitem : System.Web.UI.Page
	{
		protected string hostno="";
		protected string style="";
		protected string hostip="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			hostno=Request.QueryString["hostno"];
			style=Request.QueryString["style"];
			hostip=Request.QueryString["hostip"];

			Response.ContentType = "text/xml";

			// The non-short-circuit | evaluates both comparisons; a style that is either null or
			// empty selects the item branch.
			if(style==""|style==null)
			{
                Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                Response.Write(VAimremotehost.Getitem(hostno, (string)Session["DBStr"]));
				return;
			}

			Response.Write(VAimremotehost.Recitem(hostip));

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
