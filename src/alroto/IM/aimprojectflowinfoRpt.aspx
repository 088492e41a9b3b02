<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimprojectflowinfoRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("projectflowinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("projectflowinfo")%>: <%=Server.HtmlEncode(refno)%></h3>
<form id="range" onsubmit="return false">
<%=Tag("duerange")%> <input name="fduedt" type="date"> - <input name="tduedt" type="date"> <%=Tag("pagesize")%> <input name="pagesize" size="3" value="20">
<button type="button" id="refresh" onclick="regen = 0; load()"><%=Tag("refresh")%></button>
<button type="button" onclick="go(-1)">&lt;</button> <span id="page"></span> <button type="button" onclick="go(1)">&gt;</button>
</form>
<div id="answer"></div>
<div id="rpt"></div>
<script>
var refno = "<%=HttpUtility.JavaScriptStringEncode(refno)%>", times = Number("<%=timess%>") || 0, pagetime = Number("<%=pagetime%>") || 0;
var form = document.forms.range, pageno = 0, pages = 1, regen = 0, load;
function day(n) { return new Date(Date.now() + n * 864e5).toISOString().substr(0, 10); }
form.fduedt.value = day(-Number("<%=histday%>")); form.tduedt.value = day(Number("<%=days%>"));
function pagesize() { return Number(form.pagesize.value) || 20; }
var cols = [["sortno", "<%=Tag("sortno")%>"], ["odno", "<%=Tag("odno")%>"], ["custno", "<%=Tag("custno")%>"], ["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"],
	["batno", "<%=Tag("batno")%>"], ["duedt", "<%=Tag("duedt")%>"], ["qty", "<%=Tag("qty")%>"]];
// the steps as done / needed, coloured by their style: 1 done, 2 not started, 3 started, 4 overdue (0: no colour)
var steps = [["pu", "purecqty", "puqty", "<%=Tag("steppu")%>"], ["pd", "finqty", "pdqty", "<%=Tag("steppd")%>"], ["chk", "chkqty", "qty", "<%=Tag("stepchk")%>"], ["ot", "otqty", "qty", "<%=Tag("stepot")%>"]];
// the order list is made again (analysistype 0) at the start, on refresh and every `times` minutes
function url() {
	var a = !regen || times > 0 && Date.now() - regen >= times * 60000 ? 0 : 1;
	if (!a) { regen = Date.now(); pageno = 0; }
	return "aimprojectflowinfoRptItem.aspx?refno=" + encodeURIComponent(refno) + "&fduedt=" + form.fduedt.value + "&tduedt=" + form.tduedt.value
		+ "&pageno=" + pageno + "&pagesize=" + pagesize() + "&analysistype=" + a;
}
function draw(doc, text) {
	var error = imError(text);
	imAnswer(error);
	if (error || !doc) return;
	var info = doc.getElementsByTagName("pageinfo")[0], h = "<table class='grid'><tr>";
	pageno = Number(info.getAttribute("pageno")); pages = Math.max(1, Math.ceil(Number(info.getAttribute("recordcount")) / pagesize()));
	document.getElementById("page").textContent = (pageno + 1) + " / " + pages;
	cols.concat(steps).forEach(function (c) { h += "<th>" + c[c.length - 1] + "</th>"; });
	imRows(doc).forEach(function (r) {
		var a = imAttrs(r);
		h += "<tr>" + cols.map(function (c) { return "<td>" + imEscape(imValue(a[c[0]] || "")) + "</td>"; }).join("")
			+ steps.map(function (s) { return "<td class='" + imStyle(a[s[0] + "style"]) + "'>" + (Number(a[s[2]]) ? a[s[1]] + " / " + a[s[2]] : "") + "</td>"; }).join("") + "</tr>";
	});
	document.getElementById("rpt").innerHTML = h + "</table>";
}
function go(d) { pageno = (pageno + d + pages) % pages; load(); }
load = imReport(url, 0, draw);
if (pagetime > 0) setInterval(function () { go(1); }, pagetime * 1000);
</script>
</body></html>
