/*
 * Passes refno from the query string to the page markup on the first request, then runs the base
 * load and loads the IM language tags.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.common;
using renrato.Components.IM;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimpscapacityUse 的摘要说明。
	/// </summary>
	public class aimpscapacityUse : NoFlowPage 
	{
		/// <summary>
		/// Assigned only on the first request, so on a postback it keeps its empty default.
		/// </summary>
		protected string refno="";
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)  
			{
				refno=Request.QueryString["refno"];
				base.Page_Load();  

				base.LoadLanguageTags("IM");//载入内容语言！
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
