using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Web.UI;

namespace renrato.Components.common
{
	/// <summary>
	/// Base of the pages that are not part of an approval flow: it checks that the session has a user,
	/// keeps the current function number and loads the captions of the module for the view.
	/// </summary>
	public class NoFlowPage : Page
	{
		/// <summary>Captions of the module, by tag id (filled by LoadLanguageTags).</summary>
		protected Hashtable LanguageTags = new Hashtable();

		/// <summary>The connection string of the session.</summary>
		protected string DBStr
		{
			get { return (string)Session["DBStr"]; }
		}

		/// <summary>A visitor without a session user goes to the start page.</summary>
		protected void Page_Load()
		{
			if (Session["USERNO"] == null || Session["USERNO"].ToString() == "" || Session["DBStr"] == null)
			{
				Response.Redirect("~/default.aspx", true);
			}
		}

		/// <summary>As Page_Load(), and the function number becomes the current function of the session.</summary>
		protected void Page_Load(string funcno)
		{
			Page_Load();
			Session["CURFUNC"] = funcno;
		}

		/// <summary>
		/// Loads the captions of the module from &lt;module&gt;.xml beside the pages
		/// (&lt;tags&gt;&lt;tag id=".." caption=".."/&gt;&lt;/tags&gt;); an attribute named as the session's
		/// FONTTYPE, where the file has it, gives the caption in that language.
		/// </summary>
		protected void LoadLanguageTags(string module)
		{
			string file = Server.MapPath(module + ".xml");
			if (!File.Exists(file))
				return;
			string fonttype = Session["FONTTYPE"] == null ? "" : Session["FONTTYPE"].ToString();
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlElement tag in doc.SelectNodes("//tag"))
			{
				string caption = fonttype != "" && tag.HasAttribute(fonttype) ? tag.GetAttribute(fonttype) : tag.GetAttribute("caption");
				LanguageTags[tag.GetAttribute("id")] = caption;
			}
		}

		/// <summary>The caption of a tag, or the tag id when the module has none.</summary>
		protected string Tag(string id)
		{
			object caption = LanguageTags[id];
			return caption == null ? id : (string)caption;
		}
	}
}
