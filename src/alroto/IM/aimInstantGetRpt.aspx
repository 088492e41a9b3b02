<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimInstantGetRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<p><span class="green"><%=Tag("instantstyle1")%></span> <span class="yellow"><%=Tag("instantstyle2")%></span> <span class="blue"><%=Tag("instantstyle3")%></span> <span class="red"><%=Tag("instantstyle4")%></span></p>
<div id="answer"></div><div id="rpt"></div>
<script>
var refno = encodeURIComponent("<%=HttpUtility.JavaScriptStringEncode(refno)%>"), sections = {};
<% for (int n = 1; n <= 8; n++) { %>sections["<%=n%>"] = "<%=Tag("instant" + n)%>";
<% } %>
// regenerate the rows where the run interval has passed, then draw them
imGet("aimInstantGetItem.aspx?refno=" + refno).then(function () {
	imReport("aimInstantRptItem.aspx?refno=" + refno, 0, function (doc, text) {
		if (!doc || imError(text)) { imAnswer(imError(text) || text); return; }
		var rows = imRows(doc).map(imAttrs);
		rows.forEach(function (a) { a.Instant = sections[a.Instant] || a.Instant; });
		imTable(document.getElementById("rpt"), rows, [["Instant", "<%=Tag("section")%>"], ["seapartno", "<%=Tag("seapartno")%>"], ["seapartdesc", "<%=Tag("seapartdesc")%>"],
			["vendno", "<%=Tag("vendno")%>"], ["vendname", "<%=Tag("vendname")%>"], ["dodt", "<%=Tag("dodt")%>"], ["lockdate", "<%=Tag("lockdate")%>"],
			["weight3", "<%=Tag("qty")%>"], ["unitdesc", "<%=Tag("unitdesc")%>"], ["remark", "<%=Tag("remark")%>"]],
			function (a) { return imStyle(a.style, a); });
	});
});
</script>
</body></html>
