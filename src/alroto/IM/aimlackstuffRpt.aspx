<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimlackstuffRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("lackstuff")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("lackstuff")%> <%=Server.HtmlEncode(refno)%></h3>
<p id="info"><%=Tag("duedtrange")%> <%=fromdate%> - <%=todate%> | <%=Tag("fpartno")%> <%=Server.HtmlEncode(frompartno + " - " + topartno)%> | <%=Tag("days")%> <%=days%>
| <%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%> | <%=Tag("isoutdata")%> <%=isoutdata%></p>
<p><span class="red"><%=Tag("lackdue")%></span> <span class="blue"><%=Tag("lacklater")%></span></p>
<div id="answer"></div><div id="rpt"></div>
<script>
var cols = [["pdno", "<%=Tag("pdno")%>"], ["batno", "<%=Tag("batno")%>"], ["vendno", "<%=Tag("vendno")%>"], ["vendname", "<%=Tag("vendname")%>"], ["duedt", "<%=Tag("duedt")%>"],
	["ppartno", "<%=Tag("ppartno")%>"], ["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"], ["sizes", "<%=Tag("sizes")%>"],
	["reqqty", "<%=Tag("reqqty")%>"], ["recqty", "<%=Tag("recqty")%>"], ["lackqty", "<%=Tag("lackqty")%>"]];
imReport("aimlackstuffRptItem.aspx?refno=<%=HttpUtility.UrlEncode(refno)%>&fromdate=<%=fromdate%>&todate=<%=todate%>&frompartno=<%=HttpUtility.UrlEncode(frompartno)%>&topartno=<%=HttpUtility.UrlEncode(topartno)%>&sortby=<%=sortby%>",
	"<%=pagetime%>", function (doc, text) {
		if (!doc || imError(text)) { imAnswer(imError(text) || text); return; }
		imTable(document.getElementById("rpt"), imRows(doc), cols, function (a) { return imStyle(a.style); });
	});
</script>
</body></html>
