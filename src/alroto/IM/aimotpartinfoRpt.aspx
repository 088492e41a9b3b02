<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimotpartinfoRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("otpartinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<style>#rpt td { min-width: <%=cwidth%>px; }</style><script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("otpartinfo")%> <%=Server.HtmlEncode(refno)%></h3>
<p id="info"><%=Tag("histday")%> <%=histday%> | <%=Tag("days")%> <%=days%> | <%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%> | <%=Tag("isoutdata")%> <%=isoutdata%>
| <span id="page"></span> <button type="button" onclick="window.open('aimotpartinfosearch.aspx', 'search', 'width=420,height=260')"><%=Tag("search")%></button></p>
<div id="answer"></div><div id="rpt"></div>
<script>
var p = { refno: "<%=HttpUtility.JavaScriptStringEncode(refno)%>", sortby: "<%=sortby%>", fpartno: "", tpartno: "" }, size = Number("<%=pagesize%>") || 0, state = {}, load;
function on(v) { return /^(true|1)$/i.test(v); }
var cols = [["custno", "<%=Tag("custno")%>"], ["custname", "<%=Tag("custname")%>"], ["otnoteno", "<%=Tag("otnoteno")%>"], ["senddate", "<%=Tag("senddate")%>"], ["batno", "<%=Tag("batno")%>"]]
	.concat(on("<%=isord%>") ? [["odno", "<%=Tag("odno")%>"]] : [], [["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"], ["sizes", "<%=Tag("sizes")%>"],
		["qty", "<%=Tag("qty")%>"], ["unitdesc", "<%=Tag("unitdesc")%>"], ["goodqty", "<%=Tag("goodqty")%>"], ["flowstate", "<%=Tag("flowstate")%>"], ["flowdate", "<%=Tag("flowdate")%>"],
		["comment", "<%=Tag("comment")%>"], ["note", "<%=Tag("note")%>"], ["remark", "<%=Tag("remark")%>"], ["att", "<%=Tag("attachments")%>"]]);
function draw(doc, text) {
	if (imError(text)) { imAnswer(imError(text)); return; }
	var rows = imRows(doc).map(imAttrs).filter(function (a) { return (!p.fpartno || a.partno >= p.fpartno) && (!p.tpartno || a.partno <= p.tpartno); });
	rows.forEach(function (a) { a.att = [["isbapic", "bafilename"], ["isodpic", "odfilename"], ["ispdfile", "pdfilename"], ["ispdpic", "pdpicname"]].filter(function (f) { return on(a[f[0]]); }).map(function (f) { return a[f[1]]; }).join(", "); });
	rows = imPage(rows, size, state);
	imTable(document.getElementById("rpt"), rows, cols);
	document.getElementById("page").textContent = (state.page + 1) + "/" + state.pages;
}
// the search dialog's sort order and part range
function dialogBack(v) { p.sortby = v.sortby; p.fpartno = v.fpartno; p.tpartno = v.tpartno; state.page = null; load(); }
load = imReport(function () { return "aimotpartinfoRptitem.aspx?refno=" + encodeURIComponent(p.refno) + "&sortby=" + p.sortby; }, "<%=pagetime%>", draw);
</script>
</body></html>
