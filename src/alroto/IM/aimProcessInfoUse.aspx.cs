/*
 * Opens the user-assignment page for one progress report: on the first request only, it keeps the
 * refno query value for the markup, runs the base page setup and loads the IM language tags; on
 * postback refno keeps its empty initial value.
 */
using System;
using renrato.Components.IM;
using System.Web.UI.WebControls  ;
using renrato.Components;

namespace renrato.alroto.IM
{
	/// <summary>
	/// aimProcessInfoUse 的摘要说明.
	/// </summary>
	public class aimProcessInfoUse : renrato.Components.common.NoFlowPage
	{
    protected string refno="";
		private void Page_Load(object sender, System.EventArgs e)
		{
      if (!IsPostBack)
      {
      //读取aimProcessInfo中进度报表编号refno
      refno = Request.QueryString["refno"];
      //检查权限，然后初始化界面内容
      base.Page_Load();
      LoadLanguageTags("IM");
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
