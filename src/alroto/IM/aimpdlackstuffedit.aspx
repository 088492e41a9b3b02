<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpdlackstuffedit" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("lackstuff")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("lackstuff")%></h3>
<form id="head" onsubmit="return false">
<label><%=Tag("refno")%></label><input name="refno"> <button type="button" onclick="location.href='?refno=' + encodeURIComponent(this.form.refno.value)"><%=Tag("edit")%></button><br>
<label><%=Tag("duedtrange")%></label><input name="fromdate" type="date"> <%=Tag("to")%> <input name="todate" type="date"><br>
<label><%=Tag("fpartno")%></label><input name="frompartno"> <%=Tag("to")%> <input name="topartno"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
<label><%=Tag("times")%></label><input name="times" size="5"> <%=Tag("pagetime")%> <input name="pagetime" size="5"> <%=Tag("days")%> <input name="days" size="5"><br>
<label><%=Tag("sortby")%></label><select name="sortby"><option value="1"><%=Tag("sortdue")%></option><option value="2"><%=Tag("sortpart")%></option><option value="3"><%=Tag("sortorder")%></option><option value="4"><%=Tag("sortvend")%></option></select><br>
<label><%=Tag("isoutdata")%></label><input type="checkbox" name="isoutdata">
<select name="hostno"><option value=""></option><asp:Repeater id="CurHostList" runat="server"><ItemTemplate><option value="<%# HttpUtility.HtmlEncode(Eval("strvalue")) %>"><%# HttpUtility.HtmlEncode(Eval("strtext")) %></option></ItemTemplate></asp:Repeater></select>
<select name="docno"><option value=""></option><asp:Repeater id="CurDocList" runat="server"><ItemTemplate><option value="<%# HttpUtility.HtmlEncode(Eval("strvalue")) %>"><%# HttpUtility.HtmlEncode(Eval("strtext")) %></option></ItemTemplate></asp:Repeater></select>
</form>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button>
<a href="aimlackstuffRpt.aspx?refno=<%=Server.UrlEncode(refno)%>" target="_blank"><%=Tag("dashboard")%></a></p>
<div id="answer"></div>
<script>
var user = "<%=Session["USERNO"]%>", row = imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAimlackstuff.Getitem(refno, DBStr))%>"))[0], mode = row ? "2" : "1";
if (row) imFill(document.forms.head, imAttrs(row));
document.forms.head.refno.readOnly = !!row;
function save(editmode) {
	var h = imValues(document.forms.head);
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	imPost("aimpdlackstuffsave.aspx", imDoc(h)).then(function (text) {
		if (imAnswer(text)) location.href = editmode == "3" ? "aimpdlackstuffedit.aspx" : "aimpdlackstuffedit.aspx?refno=" + encodeURIComponent(h.refno);
	});
}
</script>
</body></html>
