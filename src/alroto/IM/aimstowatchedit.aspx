<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimstowatchedit" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("stowatch")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("stowatch")%></h3>
<form id="head" onsubmit="return false">
<label><%=Tag("refno")%></label><input name="refno"> <button type="button" onclick="location.href='?refno=' + encodeURIComponent(this.form.refno.value)"><%=Tag("edit")%></button><br>
<label><%=Tag("fvendno")%></label><input name="fvendno"> <%=Tag("to")%> <input name="tvendno"><br>
<label><%=Tag("fromdate")%></label><input name="fromdate" type="date"> <%=Tag("to")%> <input name="todate" type="date"><br>
<label><%=Tag("frommattp")%></label><input name="frommattp"> <%=Tag("to")%> <input name="tomattp"><br>
<label><%=Tag("fpartno")%></label><input name="frompartno"> <%=Tag("to")%> <input name="topartno"><br>
<label><%=Tag("fromabc")%></label><input name="fromabc" size="5"> <%=Tag("to")%> <input name="toabc" size="5"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
<label><%=Tag("times")%></label><input name="times" size="5"> <%=Tag("pagetime")%> <input name="pagetime" size="5"> <%=Tag("days")%> <input name="days" size="5"> <%=Tag("histday")%> <input name="histday" size="5"><br>
<label><%=Tag("sortby")%></label><select name="lsortby"><option value="0"><%=Tag("sortpartppart")%></option><option value="1"><%=Tag("sortppartpart")%></option></select><br>
<label><%=Tag("isoutdata")%></label><input type="checkbox" name="isoutdata">
<select name="hostno"><option value=""></option><asp:Repeater id="CurHostList" runat="server"><ItemTemplate><option value="<%# Server.HtmlEncode(Eval("strvalue").ToString()) %>"><%# Server.HtmlEncode(Eval("strtext").ToString()) %></option></ItemTemplate></asp:Repeater></select>
<select name="docno"><option value=""></option><asp:Repeater id="CurDocList" runat="server"><ItemTemplate><option value="<%# Server.HtmlEncode(Eval("strvalue").ToString()) %>"><%# Server.HtmlEncode(Eval("strtext").ToString()) %></option></ItemTemplate></asp:Repeater></select>
</form>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button>
<a id="rpt" target="_blank"><%=Tag("dashboard")%></a></p>
<div id="answer"></div>
<script>
var user = "<%=Session["USERNO"]%>", row = imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAimstowatch.Getitem(refno ?? "", DBStr))%>"))[0], mode = row ? "2" : "1";
if (row) {
	var a = imAttrs(row);
	a.lsortby = a.sortby;
	imFill(document.forms.head, a);
	document.getElementById("rpt").href = "aimstowatchRpt.aspx?refno=" + encodeURIComponent(a.refno);
}
document.forms.head.refno.readOnly = !!row;
function save(editmode) {
	var h = imValues(document.forms.head);
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	imPost("aimstowatchsave.aspx", imDoc(h)).then(function (text) {
		if (imAnswer(text)) location.href = "aimstowatchedit.aspx" + (editmode == "3" ? "" : "?refno=" + encodeURIComponent(h.refno));
	});
}
</script>
</body></html>
