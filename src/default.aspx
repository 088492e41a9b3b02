<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.SqlClient" %>
<%@ Import Namespace="System.Configuration" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<script runat="server">
	// The start page: a user of asyuser signs in by number; the session keys the pages read are filled here.
	string message = "";
	void Page_Load(object sender, EventArgs e)
	{
		if (Request.HttpMethod != "POST")
			return;
		string dbstr = ConfigurationManager.ConnectionStrings["DBStr"].ConnectionString;
		string userno = (Request.Form["userno"] ?? "").Trim();
		object found = SqlHelper.ExecuteScalar(dbstr, CommandType.Text, "select userno from asyuser where userno=@userno", new SqlParameter("@userno", userno));
		if (found == null)
		{
			Session.Clear();
			message = "Unknown user: " + Server.HtmlEncode(userno);
			return;
		}
		Session["USERNO"] = found.ToString();
		Session["COMPID"] = Convert.ToString(SqlHelper.ExecuteScalar(dbstr, CommandType.Text, "select top 1 compid from asycompany"));
		Session["FONTTYPE"] = ConfigurationManager.AppSettings["FontType"] ?? "";
		Session["DBStr"] = dbstr;
	}
	string[][] modules = {
		new string[] {"Remote hosts", "aimremotehostlist", "", ""},
		new string[] {"Position layouts", "aimposlayoutlist", "", ""},
		new string[] {"Stacking heights", "aimposstacklist", "", ""},
		new string[] {"Position quantity parameters", "aimposqtyperlist", "", ""},
		new string[] {"Part type", "", "aimparttypeedit", ""},
		new string[] {"Field sets", "", "aimsetfieldedit", ""},
		new string[] {"Production progress", "aimProcessInfolist", "", ""},
		new string[] {"Order on-time delivery", "", "aimorderotinfoedit", "aimorderotinfoRpt"},
		new string[] {"Instant order status", "", "", "aimforthwithmessageRpt"},
		new string[] {"Incoming/process quality", "aimqualityinfolist", "", ""},
		new string[] {"Shipment quality", "", "aimotqualityinfoedit", "aimotqualityinfoRpt"},
		new string[] {"Shipments by part", "", "aimotpartinfoedit", "aimotpartinfoRpt"},
		new string[] {"CPK", "", "", "aimcpkinfoRpt"},
		new string[] {"Process ability", "", "", "aimpdabilityinfoRpt"},
		new string[] {"Project flow", "aimprojectflowinfolist", "", ""},
		new string[] {"Due-date schedule", "aimprojectscheinfolist", "", ""},
		new string[] {"Capacity load", "aimpscapacitylist", "", ""},
		new string[] {"Supplier arrival details", "aimpsvendInfolist", "", ""},
		new string[] {"Supplier arrival base", "aimpsvendBaselist", "", ""},
		new string[] {"Vendor delivery performance", "", "aimvendApsBaseedit", "aimvendApsBaseRpt"},
		new string[] {"Purchase incoming", "aimpuindatainfolist", "", ""},
		new string[] {"Stock watch", "", "aimstowatchedit", "aimstowatchRpt"},
		new string[] {"Shop-floor vendors", "", "aimscenevendinfoedit", "aimscenevendInfoRpt"},
		new string[] {"Material requisition draft", "", "aimrepgtgetmatedit", ""},
		new string[] {"Material shortage", "", "aimpdlackstuffedit", "aimlackstuffRpt"},
		new string[] {"Instant materials", "", "aimInstantEdit", ""},
	};
</script>
<html>
<head><meta charset="utf-8"><title>IM</title><link rel="stylesheet" href="IncludeFile/im.css"></head>
<body>
<h3>IM</h3>
<form method="post" action="default.aspx">
	User number <input name="userno" value="<%=Session["USERNO"]%>"> <input type="submit" value="Sign in">
	<span class="error"><%=message%></span>
</form>
<% if (Session["USERNO"] != null) { %>
<p>Signed in as <b id="userno"><%=Server.HtmlEncode((string)Session["USERNO"])%></b></p>
<table>
<% foreach (string[] m in modules) { %>
	<tr><td><%=m[0]%></td>
	<td><% if (m[1] != "") { %><a href="alroto/IM/<%=m[1]%>.aspx">list</a><% } %>
	<% if (m[2] != "") { %><a href="alroto/IM/<%=m[2]%>.aspx">edit</a><% } %></td>
	<td><% if (m[3] != "") { %><form method="get" action="alroto/IM/<%=m[3]%>.aspx" target="_blank">refno <input name="refno" size="10"> <input type="submit" value="dashboard"></form><% } %></td></tr>
<% } %>
</table>
<% } %>
</body>
</html>
