using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml;

namespace IM.Tests
{
	/// <summary>The started program as the tests reach it: its settings, its database and its pages over HTTP.</summary>
	public static class Host
	{
		public const string Ns = "xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"";
		public static readonly string Root = FindRoot();
		static readonly XmlDocument config = LoadConfig();

		public static string Setting(string key)
		{
			return ((XmlElement)config.SelectSingleNode("//appSettings/add[@key='" + key + "']")).GetAttribute("value");
		}

		public static string DBStr
		{
			get { return ((XmlElement)config.SelectSingleNode("//connectionStrings/add[@name='DBStr']")).GetAttribute("connectionString"); }
		}

		public static string BaseUrl
		{
			get { return "http://127.0.0.1:" + Setting("WebPort") + "/"; }
		}

		/// <summary>A browser session signed in on the start page as the user (none: not signed in).</summary>
		public static HttpClient Client(string userno = "supervisor")
		{
			HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
			client.BaseAddress = new Uri(BaseUrl);
			if (userno != null)
				Post(client, "default.aspx", new Dictionary<string, string> { { "userno", userno } });
			return client;
		}

		public static string Get(HttpClient client, string url)
		{
			HttpResponseMessage response = client.GetAsync(url).Result;
			return response.Content.ReadAsStringAsync().Result;
		}

		public static string Post(HttpClient client, string url, Dictionary<string, string> form)
		{
			return client.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Posts a rowset XML document to a save page, as the views do, and gives the answer.</summary>
		public static string PostXml(HttpClient client, string url, string xml)
		{
			return client.PostAsync(url, new StringContent(xml, System.Text.Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Runs SQL on the database with the values as @p0, @p1 ...; the first column of the first row.</summary>
		public static object Sql(string sql, params object[] values)
		{
			return com.midarex.elvavan.DataAccessLayer.SqlHelper.ExecuteScalar(DBStr, CommandType.Text, sql, values.Select((v, i) => new SqlParameter("@p" + i, v)).ToArray());
		}

		/// <summary>Every z:row of a rowset document, header and lines.</summary>
		public static XmlElement[] Rows(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.SelectNodes("//*[local-name()='row']").Cast<XmlElement>().ToArray();
		}

		/// <summary>Today plus days, as the pages write dates.</summary>
		public static string Day(int days)
		{
			return DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
		}

		static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "src", "web.config")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}

		static XmlDocument LoadConfig()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(Root, "src", "web.config"));
			return doc;
		}
	}
}
