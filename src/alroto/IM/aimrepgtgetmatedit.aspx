<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimrepgtgetmatedit" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("gtgetmat")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("gtgetmat")%> <%=Server.HtmlEncode(getmatno)%></h3>
<p id="info"><%=Tag("vendno")%> <%=Server.HtmlEncode(vendno)%> | <%=Tag("leditmode")%> <%=leditmode%> | <%=Tag("gthavepd")%> <%=gthavepd%> | <%=Tag("getqtyoversto")%> <%=getqtyoversto%>
| <%=Tag("bavendsel")%> <%=bavendsel%> | <%=Tag("ifsizerun")%> <%=ifsizerun%></p>
<form id="head" onsubmit="load(); return false">
<label><%=Tag("pdno")%></label><input name="pdno" value="<%=Server.HtmlEncode(pdno)%>"> <%=Tag("batno")%> <input name="batno" value="<%=Server.HtmlEncode(batno)%>"> <button><%=Tag("search")%></button></form>
<div id="answer"></div><div id="lines"></div>
<script>
var getmatno = "<%=HttpUtility.JavaScriptStringEncode(getmatno)%>", gthavepd = "<%=gthavepd%>", getqtyoversto = "<%=getqtyoversto%>", bavendsel = "<%=bavendsel%>", ifsizerun = "<%=ifsizerun%>", leditmode = "<%=leditmode%>";
var cols = [["pdno", "<%=Tag("pdno")%>"], ["vendname", "<%=Tag("vendname")%>"], ["batno", "<%=Tag("batno")%>"], ["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"],
	["ppartno", "<%=Tag("ppartno")%>"], ["ppartdesc", "<%=Tag("ppartdesc")%>"], ["pdqty", "<%=Tag("pdqty")%>"], ["unitdesc", "<%=Tag("unitdesc")%>"], ["duedt", "<%=Tag("duedt")%>"],
	["shipto", "<%=Tag("shipto")%>"], ["waitqty", "<%=Tag("waitqty")%>"], ["ngqty", "<%=Tag("ngqty")%>"]];
// the approved order's lines of the batch (10: no such approved order); a line still waiting for material is yellow
function load() {
	var f = document.forms.head;
	imGet("aimrepgtgetmatedititem.aspx?pdno=" + encodeURIComponent(f.pdno.value) + "&batno=" + encodeURIComponent(f.batno.value)).then(function (text) {
		imAnswer(text == "10" ? "<%=Tag("nopdno")%>" : "");
		imTable(document.getElementById("lines"), /^\s*</.test(text) ? imRows(imXml(text)) : [], cols, function (a) { return a.ngqty == "1" ? "yellow" : ""; });
	});
}
if (document.forms.head.pdno.value) load();
</script>
</body></html>
