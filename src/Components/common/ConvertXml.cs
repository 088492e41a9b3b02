using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace renrato.Components.common
{
	/// <summary>
	/// Builds the persisted-rowset XML (&lt;xml&gt;&lt;rs:data&gt;&lt;z:row col=".."/&gt;&lt;/rs:data&gt;&lt;/xml&gt;)
	/// that the pages show and post back, from DataSets.
	/// </summary>
	public class ConvertXml
	{
		public const string RowsetUri = "urn:schemas-microsoft-com:rowset";
		public const string RowUri = "#RowsetSchema";

		/// <summary>The empty rowset document: the root element with its namespaces and no rs:data.</summary>
		public static string initData = "<xml xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00C04FC2D29E\" xmlns:rs=\"" + RowsetUri + "\" xmlns:z=\"" + RowUri + "\"></xml>";

		public static XmlNamespaceManager getNamespaceManager_rsz(XmlNameTable nameTable)
		{
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(nameTable);
			nsmgr.AddNamespace("rs", RowsetUri);
			nsmgr.AddNamespace("z", RowUri);
			return nsmgr;
		}

		/// <summary>A value as an XPath string literal: in double quotes when it holds an apostrophe.</summary>
		public static string XPathStr(string value)
		{
			return value.IndexOf('\'') < 0 ? "'" + value + "'" : "\"" + value + "\"";
		}

		public static XmlNamespaceManager getNamespaceManager(XmlNameTable nameTable)
		{
			return getNamespaceManager_rsz(nameTable);
		}

		/// <summary>Every row of every table of the set as a z:row under one rs:data; a column's value is an attribute, NULLs are left out.</summary>
		public static XmlDocument NodesToAttributes(DataSet ds)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(initData);
			XmlElement data = doc.CreateElement("rs", "data", RowsetUri);
			foreach (XmlNode row in RowsOf(ds))
				data.AppendChild(ToRow(doc, row));
			doc.DocumentElement.AppendChild(data);
			return doc;
		}

		public static string NodesToAttributes2(DataSet ds)
		{
			return NodesToAttributes(ds).InnerXml;
		}

		/// <summary>The master rows under rs:data, and every detail row as a z:row child of the first master row.</summary>
		public static XmlDocument AddChildNodes(DataSet master, DataSet detail)
		{
			XmlDocument doc = NodesToAttributes(master);
			XmlNode header = doc.DocumentElement.SelectSingleNode("rs:data/z:row", getNamespaceManager_rsz(doc.NameTable));
			if (header != null)
			{
				foreach (XmlNode row in RowsOf(detail))
					header.AppendChild(ToRow(doc, row));
			}
			return doc;
		}

		public static string AddChildNodes2(DataSet master, DataSet detail)
		{
			return AddChildNodes(master, detail).InnerXml;
		}

		/// <summary>The text of a password as asyuser stores it (Base64 of its UTF-8 bytes); text that is not Base64 stays as it is.</summary>
		public static string DeCode(string code)
		{
			if (code == null)
				return "";
			try { return Encoding.UTF8.GetString(Convert.FromBase64String(code)); }
			catch (FormatException) { return code; }
		}

		// The row elements of the DataSet's own XML, whose values are written as DataSet XML writes them.
		private static XmlNodeList RowsOf(DataSet ds)
		{
			XmlDocument source = new XmlDocument();
			source.LoadXml(ds.GetXml());
			return source.DocumentElement.ChildNodes;
		}

		private static XmlElement ToRow(XmlDocument doc, XmlNode source)
		{
			XmlElement row = doc.CreateElement("z", "row", RowUri);
			foreach (XmlNode field in source.ChildNodes)
			{
				if (field.NodeType == XmlNodeType.Element)
					row.SetAttribute(field.Name, field.InnerText);
			}
			return row;
		}
	}
}
