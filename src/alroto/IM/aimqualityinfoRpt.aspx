<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimqualityinfoRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("qualityinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<style>#rpt td { min-width: <%=cwidth%>px; }</style><script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("qualityinfo")%> <%=Server.HtmlEncode(refno)%></h3>
<p id="info"><%=Tag("fvendno")%> <span id="range"><%=Server.HtmlEncode(fvendno + " - " + tvendno)%></span> | <%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%>
| <%=Tag("isoutdata")%> <%=isoutdata%> | <%=Tag("isrehost")%> <%=isrehost%> <%=Server.HtmlEncode(rehostno)%> | <%=isdms == "True" ? Server.HtmlEncode(dmsurl) : ""%>
| <span id="page"></span> <button type="button" onclick="window.open('aimqualitysearch.aspx', 'search', 'width=420,height=260')"><%=Tag("search")%></button></p>
<div id="answer"></div><div id="rpt"></div>
<script>
var p = { refno: "<%=HttpUtility.JavaScriptStringEncode(refno)%>", sortby: "<%=sortby%>", fvendno: "<%=HttpUtility.JavaScriptStringEncode(fvendno)%>", tvendno: "<%=HttpUtility.JavaScriptStringEncode(tvendno)%>", isoutdata: "<%=isoutdata%>" };
var user = "<%=HttpUtility.JavaScriptStringEncode((string)Session["USERNO"])%>", size = Number("<%=pagesize%>") || 0, picno = Number("<%=picno%>") || 0, state = {}, pics, load;
function on(v) { return /^(true|1)$/i.test(v); }
var cols = [["billnotype", "<%=Tag("billnotype")%>"], ["vendno", "<%=Tag("vendno")%>"], ["vendname", "<%=Tag("vendname")%>"], ["billno", "<%=Tag("billno")%>"], ["batno", "<%=Tag("batno")%>"]]
	.concat(on("<%=isord%>") ? [["odno", "<%=Tag("odno")%>"]] : [], [["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"]],
		on("<%=isbom%>") ? [["ppartno", "<%=Tag("ppartno")%>"], ["ppartdesc", "<%=Tag("ppartdesc")%>"], ["psizes", "<%=Tag("psizes")%>"]] : [],
		[["qty", "<%=Tag("qty")%>"], ["comment", "<%=Tag("comment")%>"], ["note", "<%=Tag("note")%>"], ["remark", "<%=Tag("remark")%>"]], picno > 0 ? [["", "<%=Tag("pictures")%>"]] : []);
function part(a) { return a.billnotype == "INPQC" || a.billnotype == "OUTPQC" ? a.ppartno : a.partno; }
function draw(doc, text) {
	if (imError(text)) { imAnswer(imError(text)); return; }
	var rows = imRows(doc).map(imAttrs).filter(function (a) { return (!p.fvendno || a.vendno >= p.fvendno) && (!p.tvendno || a.vendno <= p.tvendno); });
	rows = imPage(rows, size, state);
	imTable(document.getElementById("rpt"), rows, cols);
	// the part pictures, once the rows are there
	if (picno > 0 && !pics) imGet("aimqualityRptItem.aspx?style=1&refno=" + encodeURIComponent(p.refno) + "&userno=" + encodeURIComponent(user)).then(function (t) { pics = imPicMap(t); imPicCells(document.getElementById("rpt"), rows, pics, picno, part); });
	else if (picno > 0) imPicCells(document.getElementById("rpt"), rows, pics, picno, part);
	document.getElementById("page").textContent = (state.page + 1) + "/" + state.pages;
}
// the search dialog's vendor range and sort order
function dialogBack(v) {
	p.fvendno = v.fvendno; p.tvendno = v.tvendno; p.sortby = v.sortby; state.page = null;
	document.getElementById("range").textContent = v.fvendno + " - " + v.tvendno;
	load();
}
imGet("aimqualityCheckUse.aspx?refno=" + encodeURIComponent(p.refno) + "&userno=" + encodeURIComponent(user)).then(function (t) {
	if (t != "one") { imAnswer("<%=Tag("noright")%>"); return; }
	load = imReport(function () { return "aimqualityRptItem.aspx?" + new URLSearchParams(p); }, "<%=pagetime%>", draw);
});
</script>
</body></html>
