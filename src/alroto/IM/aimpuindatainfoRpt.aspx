<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpuindatainfoRpt" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("puindatainfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("puindatainfo")%> <%=Server.HtmlEncode(refno)%></h3>
<form id="p" onsubmit="load(); return false"><input type="hidden" name="refno" value="<%=Server.HtmlEncode(refno)%>"><input type="hidden" name="isoutdata" value="<%=isoutdata%>">
<%=Tag("fduedt")%> <input name="fduedt" type="date" value="<%=fduedt%>"> <%=Tag("to")%> <input name="tduedt" type="date" value="<%=tduedt%>">
<select name="sortby"><option value="0"><%=Tag("sortnone")%></option><option value="1"><%=Tag("sortpupartdate")%></option><option value="2"><%=Tag("sortpudatepart")%></option>
<option value="3"><%=Tag("sortpupartbat")%></option><option value="4"><%=Tag("sortpartdate")%></option><option value="5"><%=Tag("sortpartbat")%></option></select>
<button><%=Tag("ok")%></button> | <%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%> | <%=Tag("warndays")%> <%=days%> | <%=Tag("isoutdata")%> <%=isoutdata%></form>
<div id="answer"></div><div id="rpt"></div>
<script>
var user = "<%=HttpUtility.JavaScriptStringEncode((string)Session["USERNO"])%>", f = document.forms.p, load;
var sw = imAttrs(imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAimpuindatainfo.Getitem(refno, DBStr))%>"))[0]);
f.sortby.value = "<%=sortby%>";
var cols = [["puno", "<%=Tag("puno")%>"], ["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"], ["sizes", "<%=Tag("sizes")%>"], ["batno", "<%=Tag("batno")%>"],
	["pudate", "<%=Tag("pudate")%>"], ["puqty", "<%=Tag("puqty")%>"], ["ingetdate", "<%=Tag("ingetdate")%>"], ["ingetqty", "<%=Tag("ingetqty")%>"], ["inchkdate", "<%=Tag("inchkdate")%>"],
	["inchkqty", "<%=Tag("inchkqty")%>"], ["instodate", "<%=Tag("instodate")%>"], ["instoqty", "<%=Tag("instoqty")%>"], ["shiptoname", "<%=Tag("shiptoname")%>"]];
// the cells of each stage take the colour of its type
var stages = { ingettype: [7, 8], inchktype: [9, 10], instotype: [11, 12] };
function draw(doc, text) {
	if (!doc || !doc.getElementsByTagNameNS(RS, "data").length) { imAnswer(imError(text) || text); return; }
	var rows = imRows(doc), el = document.getElementById("rpt");
	imTable(el, rows, cols);
	Array.prototype.forEach.call(el.querySelectorAll("tr[data-i]"), function (tr) {
		var a = imAttrs(rows[tr.getAttribute("data-i")]);
		for (var k in stages) stages[k].forEach(function (c) { tr.cells[c].className = imStyle(a[k], sw); });
	});
}
imGet("aimpuindatainfoCheck.aspx?refno=" + encodeURIComponent(f.refno.value) + "&userno=" + encodeURIComponent(user)).then(function (t) {
	if (t != "one") { imAnswer("<%=Tag("noright")%>"); return; }
	load = imReport(function () { return "aimpuindatainfoRptitem.aspx?" + new URLSearchParams(new FormData(f)); }, "<%=pagetime%>", draw);
});
</script>
</body></html>
