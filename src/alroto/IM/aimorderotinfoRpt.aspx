<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimorderotinfoRpt" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.SqlClient" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("orderotinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("orderotinfo")%> <%=Server.HtmlEncode(refno)%></h3>
<form id="q" onsubmit="load(); return false"><%=Tag("duedtrange")%> <input name="fduedt" type="date" value="<%=fduedt%>"> <%=Tag("to")%> <input name="tduedt" type="date" value="<%=tduedt%>">
<%=Tag("sortby")%> <select name="sortby"><option value="0"><%=Tag("sortcustpart")%></option><option value="2"><%=Tag("sortpartcust")%></option><option value="3"><%=Tag("sortpart")%></option></select>
<button><%=Tag("search")%></button> | <%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%></form>
<p><span class="green"><%=Tag("style1")%></span> <span class="yellow"><%=Tag("style2")%></span> <span class="blue"><%=Tag("style3")%></span> <span class="red"><%=Tag("style4")%></span></p>
<div id="answer"></div><div id="rpt"></div>
<script>
<% DataTable sw = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select isgreen,isblue,isyellow,isred from aimorderotinfoh where refno=@refno", new SqlParameter("@refno", refno ?? "")).Tables[0]; %>
var switches = { <% foreach (DataColumn c in sw.Columns) { %><%=c.ColumnName%>: "<%=sw.Rows.Count > 0 ? sw.Rows[0][c] : ""%>", <% } %> };
var f = document.forms.q, hist = Number("<%=histday%>") || 0, ahead = Number("<%=days%>") || 0, load;
f.sortby.value = "<%=sortby%>" || "0";
// a rolling window when the configuration gives days back / ahead
function day(n) { var d = new Date(); d.setDate(d.getDate() + n); return d.toISOString().substr(0, 10); }
if (hist || ahead) { f.fduedt.value = day(-hist); f.tduedt.value = day(ahead); }
function draw(doc, text) {
	if (!doc || imError(text)) { imAnswer(imError(text) || text); return; }
	var rows = imRows(doc).map(imAttrs), h = "<table class=\"grid\"><tr><th><%=Tag("custno")%></th><th><%=Tag("custname")%></th><th><%=Tag("partno")%></th><th><%=Tag("partdesc")%></th><th><%=Tag("sizes")%></th>";
	for (var i = 0; rows[0] && ("duedate_" + i) in rows[0]; i++) h += "<th>" + rows[0]["duedate_" + i].substr(5) + "</th>";
	rows.forEach(function (a) {
		h += "<tr>" + ["custno", "custname", "partno", "partdesc", "sizes"].map(function (c) { return "<td>" + imEscape(a[c]) + "</td>"; }).join("");
		for (var i = 0; ("duedate_" + i) in a; i++)
			h += "<td class=\"" + imStyle(a["style_" + i], switches) + "\">" + (a["style_" + i] != "0" ? a["qty_" + i] + " / " + a["nosendqty_" + i] : "") + "</td>";
		h += "</tr>";
	});
	document.getElementById("rpt").innerHTML = h + "</table>";
	imAnswer("");
}
load = imReport(function () { return "aimorderotinfoRptitem.aspx?refno=" + encodeURIComponent("<%=HttpUtility.JavaScriptStringEncode(refno)%>") + "&fduedt=" + f.fduedt.value + "&tduedt=" + f.tduedt.value + "&sortby=" + f.sortby.value; }, "<%=pagetime%>", draw);
</script>
</body></html>
