<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimforthwithmessageRpt" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.SqlClient" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("forthwithmessage")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("forthwithmessage")%> <%=Server.HtmlEncode(refno)%></h3>
<% string oseqno = Request.QueryString["oseqno"]; if (oseqno != null) {
// the stage details of one row (?oseqno={seqno}): the detail tables apdforthwithmesssagei0..i9
string[] names = { "sttype", "putype", "pdtype", "receipt", "iqctype", "gttype", "pqctype", "oqctype", "ottype", "gptype" };
for (int n = 0; n < 10; n++) { DataTable t = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select * from apdforthwithmesssagei" + n + " where refno=@refno and upper(oseqno)=upper(@oseqno)",
	new SqlParameter("@refno", refno ?? ""), new SqlParameter("@oseqno", oseqno)).Tables[0]; if (t.Rows.Count == 0) continue; %>
<h4><%=Tag(names[n])%></h4><table class="grid"><tr><% foreach (DataColumn c in t.Columns) if (c.Ordinal > 1) { %><th><%=Tag(c.ColumnName)%></th><% } %></tr>
<% foreach (DataRow r in t.Rows) { %><tr><% foreach (DataColumn c in t.Columns) if (c.Ordinal > 1) { %><td><%=Server.HtmlEncode(r[c] is DateTime ? ((DateTime)r[c]).ToString("yyyy-MM-dd") : r[c].ToString())%></td><% } %></tr><% } %></table>
<% } } else { %>
<p><%=Tag("fcustno")%> <%=Server.HtmlEncode(fromcustno)%> - <%=Server.HtmlEncode(tocustno)%> | <%=Tag("fpartno")%> <%=Server.HtmlEncode(frompartno)%> - <%=Server.HtmlEncode(topartno)%>
| <%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%> | <%=Tag("isoutdata")%> <%=isoutdata%></p>
<form id="q" onsubmit="pageno = 0; type = '0'; load(); return false">
<%=Tag("oddaterange")%> <input name="fromdate" type="date" value="<%=fromdate%>"> <%=Tag("to")%> <input name="todate" type="date" value="<%=todate%>">
<%=Tag("duedtrange")%> <input name="fromduedt" type="date" value="<%=fromduedt%>"> <%=Tag("to")%> <input name="toduedt" type="date" value="<%=toduedt%>">
<%=Tag("pagesize")%> <input name="pagesize" size="3" value="20"> <button><%=Tag("search")%></button>
<button type="button" onclick="pageno--; load()">&lt;</button> <span id="page"></span> <button type="button" onclick="pageno++; load()">&gt;</button></form>
<p><span class="green"><%=Tag("stat1")%></span> <span class="yellow"><%=Tag("stat2")%></span> <span class="blue"><%=Tag("stat3")%></span> <span class="red"><%=Tag("stat4")%></span></p>
<div id="answer"></div><div id="rpt"></div>
<script>
var f = document.forms.q, pageno = 0, pages = 1, type = "0", last = 0, rows = [], load;
var hist = Number("<%=histday%>") || 0, ahead = Number("<%=days%>") || 0;
function day(n) { var d = new Date(); d.setDate(d.getDate() + n); return d.toISOString().substr(0, 10); }
// a rolling due-date window when the configuration gives days back / ahead
if (hist || ahead) { f.fromduedt.value = day(-hist); f.toduedt.value = day(ahead); }
["fromdate", "todate", "fromduedt", "toduedt"].forEach(function (k) { if (/^1900/.test(f[k].value)) f[k].value = ""; });
var cols = [["sortno", "#"], ["custno", "<%=Tag("custno")%>"], ["custname", "<%=Tag("custname")%>"], ["odno", "<%=Tag("odno")%>"], ["planno", "<%=Tag("planno")%>"],
	["batno", "<%=Tag("batno")%>"], ["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"], ["ordqty", "<%=Tag("ordqty")%>"], ["planqty", "<%=Tag("planqty")%>"], ["duedt", "<%=Tag("duedt")%>"]];
var stages = [["sttype", "<%=Tag("sttype")%>"], ["battype", "<%=Tag("battype")%>"], ["pdtype", "<%=Tag("pdtype")%>"], ["putype", "<%=Tag("putype")%>"], ["iqctype", "<%=Tag("iqctype")%>"],
	["gttype", "<%=Tag("gttype")%>"], ["pqctype", "<%=Tag("pqctype")%>"], ["oqctype", "<%=Tag("oqctype")%>"], ["ottype", "<%=Tag("ottype")%>"], ["gptype", "<%=Tag("gptype")%>"]];
var stat = ["", "<%=Tag("stat1")%>", "<%=Tag("stat2")%>", "<%=Tag("stat3")%>", "<%=Tag("stat4")%>"];
function url() {
	pageno = (pageno % pages + pages) % pages;
	// the order list is built anew on a query and once the refresh time has passed
	if (Date.now() - last > (Number("<%=timess%>") || 0) * 60000) type = "0";
	var u = "aimforthwithmessageRptItem.aspx?refno=" + encodeURIComponent("<%=HttpUtility.JavaScriptStringEncode(refno)%>") + "&analysistype=" + type + "&pageno=" + pageno + "&pagesize=" + (Number(f.pagesize.value) || 20);
	["fromdate", "todate", "fromduedt", "toduedt"].forEach(function (k) { u += "&" + k + "=" + f[k].value; });
	if (type == "0") last = Date.now();
	type = "1";
	return u;
}
<% DataTable sw = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select isgreen,isblue,isyellow,isred from apdforthwithmesssageh where refno=@refno", new SqlParameter("@refno", refno ?? "")).Tables[0]; %>
var switches = { <% foreach (DataColumn c in sw.Columns) { %><%=c.ColumnName%>: "<%=sw.Rows.Count > 0 ? sw.Rows[0][c] : ""%>", <% } %> };
function draw(doc, text) {
	if (!doc || imError(text)) { imAnswer(imError(text) || text); return; }
	var info = doc.getElementsByTagName("pageinfo")[0], n = Number(info.getAttribute("recordcount"));
	pageno = Number(info.getAttribute("pageno"));
	pages = Math.max(1, Math.ceil(n / (Number(f.pagesize.value) || 20)));
	document.getElementById("page").textContent = (pageno + 1) + "/" + pages + " (" + n + ")";
	rows = imRows(doc).map(imAttrs);
	imTable(document.getElementById("rpt"), rows, cols.concat(stages), null, detail);
	// the stage cells: coloured by their status code, named by it
	Array.prototype.forEach.call(document.querySelectorAll("#rpt tr[data-i]"), function (tr) {
		stages.forEach(function (s, i) { var c = tr.cells[cols.length + i], v = rows[tr.getAttribute("data-i")][s[0]]; c.className = imStyle(v, switches); c.textContent = stat[v] || ""; });
	});
	imAnswer("");
}
// a row's stage details, on a click
function detail(r) { window.open("aimforthwithmessageRpt.aspx?refno=" + encodeURIComponent("<%=HttpUtility.JavaScriptStringEncode(refno)%>") + "&oseqno=" + encodeURIComponent("{" + r.seqno + "}"), "detail"); }
load = imReport(url, 0, draw);
// the dashboard turns its pages every pagetime seconds
if (Number("<%=pagetime%>") > 0) setInterval(function () { pageno++; load(); }, Number("<%=pagetime%>") * 1000);
</script>
<% } %>
</body></html>
