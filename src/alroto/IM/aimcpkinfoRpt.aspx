<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimcpkinfoRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("cpkinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("cpkinfo")%>: <%=Server.HtmlEncode(refno)%></h3>
<form id="range" onsubmit="return false">
<span id="dates"><%=Tag("fchkdate")%> <input name="fchkdate" type="date" value="<%=fchkdate%>"> - <input name="tchkdate" type="date" value="<%=tchkdate%>"></span>
<button type="button" id="refresh" onclick="load()"><%=Tag("refresh")%></button>
<button type="button" onclick="go(-1)">&lt;</button> <span id="page"></span> <button type="button" onclick="go(1)">&gt;</button>
</form>
<div id="answer"></div>
<div id="rpt"></div>
<script>
var form = document.forms.range, rows = [], pageno = 0, pagesize = Number("<%=pagesize%>") || 0, showdays = Number("<%=showdays%>");
document.getElementById("rpt").style.maxWidth = 365 * (Number("<%=ranks%>") || 3) + "px"; // ranks charts a line
function day(n) { return new Date(Date.now() + n * 864e5).toISOString().substr(0, 10); }
// date mode (selectmode 0) reads the dashboard's inspection dates, by default the last showdays days; else the latest sheets
if ("<%=selectmode%>" != "0") document.getElementById("dates").style.display = "none";
else if (form.fchkdate.value < "1901") { form.fchkdate.value = day(-showdays); form.tchkdate.value = day(0); }
function url() { return "aimcpkinfoRptItem.aspx?refno=<%=HttpUtility.UrlEncode(refno)%>&fchkdate=" + form.fchkdate.value + "&tchkdate=" + form.tchkdate.value; }
function draw(doc, text) { imAnswer(imError(text)); rows = doc ? imRows(doc) : []; pageno = 0; go(0); }
// pagesize columns (date, part, parent part) a page, one chart per check item
function go(d) {
	var pages = pagesize > 0 ? Math.max(1, Math.ceil(rows.length / pagesize)) : 1;
	pageno = (pageno + d + pages) % pages;
	document.getElementById("page").textContent = (pageno + 1) + " / " + pages;
	imCharts(document.getElementById("rpt"), pagesize > 0 ? rows.slice(pageno * pagesize, (pageno + 1) * pagesize) : rows, function (a) {
		return (a.chkdate || "") + "  " + a.partno + " " + (a.partdesc || "") + " / " + (a.ppartno || "") + " " + (a.ppartdesc || "") + " " + (a.sizes || ""); });
}
var load = imReport(url, 0, draw);
if (Number("<%=pagetime%>") > 0) setInterval(function () { if (pagesize > 0 && (pageno + 1) * pagesize < rows.length) go(1); else load(); }, 1000 * Number("<%=pagetime%>"));
</script>
</body></html>
