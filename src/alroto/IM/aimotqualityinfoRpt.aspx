<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimotqualityinfoRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("otqualityinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<style>#rpt td { min-width: <%=cwidth%>px; }</style><script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("otqualityinfo")%> <%=Server.HtmlEncode(refno)%></h3>
<p id="info"><%=Tag("fcustno")%> <%=Server.HtmlEncode(fcustno + " - " + tcustno)%> | <%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%>
| <%=Tag("isoutdata")%> <%=isoutdata%> | <%=Tag("isrehost")%> <%=isrehost%> <%=Server.HtmlEncode(rehostno)%> | <%=isdms == "True" ? Server.HtmlEncode(dmsurl) : ""%> | <span id="page"></span></p>
<div id="answer"></div><div id="rpt"></div>
<script>
var refno = "<%=HttpUtility.JavaScriptStringEncode(refno)%>", user = "<%=HttpUtility.JavaScriptStringEncode((string)Session["USERNO"])%>";
var size = Number("<%=pagesize%>") || 0, picno = Number("<%=picno%>") || 0, state = {}, pics;
function on(v) { return /^(true|1)$/i.test(v); }
var cols = [["custno", "<%=Tag("custno")%>"], ["custname", "<%=Tag("custname")%>"], ["billno", "<%=Tag("billno")%>"], ["billnotype", "<%=Tag("billnotype")%>"], ["batno", "<%=Tag("batno")%>"]]
	.concat(on("<%=isord%>") ? [["odno", "<%=Tag("odno")%>"]] : [], [["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"], ["sizes", "<%=Tag("sizes")%>"],
		["qty", "<%=Tag("qty")%>"], ["unitdesc", "<%=Tag("unitdesc")%>"], ["comment", "<%=Tag("comment")%>"], ["note", "<%=Tag("note")%>"], ["remark", "<%=Tag("remark")%>"],
		["att", "<%=Tag("attachments")%>"]], picno > 0 ? [["", "<%=Tag("pictures")%>"]] : []);
function draw(doc, text) {
	if (imError(text)) { imAnswer(imError(text)); return; }
	var rows = imRows(doc).map(imAttrs);
	rows.forEach(function (a) { a.att = [["isbapic", "bafilename"], ["isodpic", "odfilename"], ["ispdfile", "pdfilename"], ["ispdpic", "pdpicname"]].filter(function (f) { return on(a[f[0]]); }).map(function (f) { return a[f[1]]; }).join(", "); });
	rows = imPage(rows, size, state);
	imTable(document.getElementById("rpt"), rows, cols);
	// the part pictures, once the rows are there
	if (picno > 0 && !pics) imGet("aimotqualityRptItem.aspx?style=1&refno=" + encodeURIComponent(refno) + "&userno=" + encodeURIComponent(user)).then(function (t) { pics = imPicMap(t); imPicCells(document.getElementById("rpt"), rows, pics, picno, function (a) { return a.partno; }); });
	else if (picno > 0) imPicCells(document.getElementById("rpt"), rows, pics, picno, function (a) { return a.partno; });
	document.getElementById("page").textContent = (state.page + 1) + "/" + state.pages;
}
imReport("aimotqualityRptItem.aspx?refno=" + encodeURIComponent(refno) + "&sortby=<%=sortby%>", "<%=pagetime%>", draw);
</script>
</body></html>
