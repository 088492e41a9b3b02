<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimstowatchRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("stowatch")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("stowatch")%> <%=Server.HtmlEncode(refno)%></h3>
<form id="p" onsubmit="load(); return false"><% foreach (string[] k in new string[][] { new[] {"refno", refno}, new[] {"fvendno", fvendno}, new[] {"tvendno", tvendno}, new[] {"frommattp", frommattp}, new[] {"tomattp", tomattp},
	new[] {"frompartno", frompartno}, new[] {"topartno", topartno}, new[] {"fromabc", fromabc}, new[] {"toabc", toabc}, new[] {"isoutdata", isoutdata}, new[] {"ifgetdata", "1"} }) { %><input type="hidden" name="<%=k[0]%>" value="<%=Server.HtmlEncode(k[1])%>"><% } %>
<%=Tag("fromdate")%> <input name="fromdate" type="date" value="<%=fromdate%>" onchange="ifgetdata.value = '0'"> <%=Tag("to")%> <input name="todate" type="date" value="<%=todate%>" onchange="ifgetdata.value = '0'">
<button><%=Tag("ok")%></button> | <%=Tag("fvendno")%> <%=Server.HtmlEncode(fvendno + " - " + tvendno)%> | <%=Tag("frommattp")%> <%=Server.HtmlEncode(frommattp + " - " + tomattp)%>
| <%=Tag("fpartno")%> <%=Server.HtmlEncode(frompartno + " - " + topartno)%> | <%=Tag("fromabc")%> <%=Server.HtmlEncode(fromabc + " - " + toabc)%>
| <%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%> | <%=Tag("days")%> <%=days%> | <%=Tag("histday")%> <%=histday%> | <%=Tag("sortby")%> <%=sortby%> | <%=Tag("isoutdata")%> <%=isoutdata%></form>
<div id="answer"></div><div id="rpt"></div><div id="thin"></div>
<script>
var cols = [["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"], ["sizes", "<%=Tag("sizes")%>"], ["ppartno", "<%=Tag("ppartno")%>"]];
var thincols = [["vendno", "<%=Tag("vendno")%>"], ["vendname", "<%=Tag("vendname")%>"], ["ppartno", "<%=Tag("ppartno")%>"], ["storetpno", "<%=Tag("storetpno")%>"],
	["storetpdesc", "<%=Tag("storetpdesc")%>"], ["indate", "<%=Tag("indate")%>"], ["qty", "<%=Tag("qty")%>"]];
function rsData(doc, text) { return doc && doc.getElementsByTagNameNS(RS, "data").length ? true : (imAnswer(imError(text) || text), false); }
// one line per part: its vendors' stock side by side; a click on a vendor lists that vendor's stock of the part (on the part: all vendors)
function draw(doc, text) {
	if (!rsData(doc, text)) return;
	var rows = imRows(doc).map(imAttrs), n = 0, c = cols.slice(), el = document.getElementById("rpt");
	rows.forEach(function (a) { for (var j = 0; ("vendno_" + j) in a; j++) a["v" + j] = a["vendname_" + j] + " (" + a["vendno_" + j] + "): " + a["finqty_" + j]; n = Math.max(n, j); });
	for (var j = 0; j < n; j++) c.push(["v" + j, "<%=Tag("vendno")%> " + (j + 1)]);
	imTable(el, rows, c);
	Array.prototype.forEach.call(el.querySelectorAll("tr[data-i] td"), function (td) {
		td.onclick = function () { var a = rows[td.parentNode.getAttribute("data-i")], j = td.cellIndex - cols.length; thin(a.partno, j >= 0 ? a["vendno_" + j] || "" : ""); };
	});
}
function thin(partno, field) {
	imGet("aimstowatchthinlist.aspx?partno=" + encodeURIComponent(partno) + "&field=" + encodeURIComponent(field)).then(function (t) {
		var doc = imXml(t);
		if (rsData(doc, t)) imTable(document.getElementById("thin"), imRows(doc), [["partno", "<%=Tag("partno")%>"]].concat(thincols));
	});
}
var load = imReport(function () { return "aimstowatchRptItem.aspx?" + new URLSearchParams(new FormData(document.forms.p)); }, "<%=pagetime%>", draw);
</script>
</body></html>
