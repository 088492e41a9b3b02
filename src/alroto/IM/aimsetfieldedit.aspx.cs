/*
 * Copies refno from the query into a field for the markup; only on the first request does it also
 * run the base page load and the IM language tags, so postbacks just refresh refno.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using renrato.Components.common;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimsetfieldedit 的摘要说明。
	/// </summary>
	public class aimsetfieldedit : NoFlowPage
	{

		protected string refno="";
		private void Page_Load(object sender, System.EventArgs e)
		{
			refno=Request.QueryString["refno"];

			if (!IsPostBack) 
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
