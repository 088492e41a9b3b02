/*
 * Builds a store-type picker for the instant edit page. On every request it reads refno from the
 * query string and runs the base page's parameterless Page_Load. It then queries aststoretype,
 * renders each row as an HTML option into the ltStoretype literal, and loads the IM language tags.
 */
namespace renrato.alroto.IM
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;

	/// <summary>
	/// aimInstantEdit 的摘要说明。
	/// </summary>
	public class aimInstantEdit : renrato.Components.common.NoFlowPage
	{
		protected string refno="";
	
		protected System.Web.UI.WebControls.Literal ltStoretype;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			refno=Request.QueryString["refno"];
			
			Page_Load();
			// Codes are trimmed in SQL, so a row ("A1 ", "Main") becomes <option
			// value="A1">Main</option>. The connection comes from the base page's DBStr, not from
			// the session.
			DataSet rs = com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteDataset(this.DBStr,System.Data.CommandType.Text,"select storetpno=ltrim(rtrim(storetpno)),storetpdesc from aststoretype");
			
			string storetypeStr="";

			for(int i=0;i<rs.Tables[0].Rows.Count;i++)
				storetypeStr+="<option value=\""+rs.Tables[0].Rows[i][0]+"\">"+rs.Tables[0].Rows[i][1]+"</option>";

			ltStoretype.Text=storetypeStr;
			
			LoadLanguageTags("IM");
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so Page_Load is attached to the Load
			// event before that event fires.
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
