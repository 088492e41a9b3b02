using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace renrato.Components.IM
{
	/// <summary>
	/// SOAP client proxy (as wsdl.exe would generate it) of the remote TPS web service at
	/// http://&lt;host&gt;/services/TPSService. Document/literal, wrapped; the callers set Url (and Timeout).
	/// The service of this project's runs is stubs/tps.
	/// </summary>
	[DesignerCategory("code")]
	[WebServiceBinding(Name = "TPSServiceSoapBinding", Namespace = GetoutdataXml.ServiceNamespace)]
	public class GetoutdataXml : SoapHttpClientProtocol
	{
		public const string ServiceNamespace = "urn:TPSService";

		public GetoutdataXml()
		{
		}

		/// <summary>The companies/databases of the remote host, as rowset XML (compno, compdesc, hostid, dbno, dbdesc).</summary>
		[SoapDocumentMethod("", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElement("queryDBListReturn")]
		public string queryDBList()
		{
			object[] results = this.Invoke("queryDBList", new object[0]);
			return (string)results[0];
		}

		/// <summary>Runs procedure spName with statement sql on database hostdb of the remote host; the result as rowset XML.</summary>
		[SoapDocumentMethod("", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElement("queryDataFromSPReturn")]
		public string queryDataFromSP(string hostdb, string hostid, string spName, string sql)
		{
			object[] results = this.Invoke("queryDataFromSP", new object[] { hostdb, hostid, spName, sql });
			return (string)results[0];
		}

		/// <summary>The pictures of the part numbers of the posted rowset (partsXml), as XML.</summary>
		[SoapDocumentMethod("", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElement("queryPartsPicReturn")]
		public string queryPartsPic(string dbName, string userno, string password, string partsXml)
		{
			object[] results = this.Invoke("queryPartsPic", new object[] { dbName, userno, password, partsXml });
			return (string)results[0];
		}
	}
}
