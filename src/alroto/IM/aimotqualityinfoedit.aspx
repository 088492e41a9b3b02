<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimotqualityinfoedit" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("otqualityinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("otqualityinfo")%></h3>
<form id="head" onsubmit="return false">
<label><%=Tag("refno")%></label><input name="refno"> <button type="button" onclick="location.href='?refno=' + encodeURIComponent(this.form.refno.value)"><%=Tag("edit")%></button><br>
<label><%=Tag("fcustno")%></label><input name="fcustno"> <%=Tag("to")%> <input name="tcustno"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
<label><%=Tag("times")%></label><input name="times" size="5"> <%=Tag("pagetime")%> <input name="pagetime" size="5"><br>
<label><%=Tag("sortby")%></label><select name="sortby"><option value="0"><%=Tag("sortbatch")%></option><option value="1"><%=Tag("sortcustbatch")%></option><option value="2"><%=Tag("sortcustbatchpart")%></option></select><br>
<label><%=Tag("display")%></label><input type="checkbox" name="isbom"><%=Tag("isbom")%> <input type="checkbox" name="isord"><%=Tag("isord")%><br>
<label><%=Tag("cwidth")%></label><input name="cwidth" size="5"> <%=Tag("pagesize")%> <input name="pagesize" size="5"> <%=Tag("picno")%> <input name="picno" size="5"><br>
<label><%=Tag("isoutdata")%></label><input type="checkbox" name="isoutdata">
<select name="hostno"><option value=""></option><asp:Repeater id="CurHostList" runat="server"><ItemTemplate><option value="<%# HttpUtility.HtmlEncode(Eval("strvalue")) %>"><%# HttpUtility.HtmlEncode(Eval("strtext")) %></option></ItemTemplate></asp:Repeater></select>
<select name="docno"><option value=""></option><asp:Repeater id="CurDocList" runat="server"><ItemTemplate><option value="<%# HttpUtility.HtmlEncode(Eval("strvalue")) %>"><%# HttpUtility.HtmlEncode(Eval("strtext")) %></option></ItemTemplate></asp:Repeater></select><br>
<label><%=Tag("isrehost")%></label><input type="checkbox" name="isrehost">
<select name="rehostno"><option value=""></option><asp:Repeater id="CurRehostList" runat="server"><ItemTemplate><option value="<%# HttpUtility.HtmlEncode(Eval("strvalue")) %>"><%# HttpUtility.HtmlEncode(Eval("strtext")) %></option></ItemTemplate></asp:Repeater></select>
</form>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button>
<a href="aimotqualityinfoRpt.aspx?refno=<%=Server.UrlEncode(refno)%>" target="_blank"><%=Tag("dashboard")%></a></p>
<div id="answer"></div>
<script>
var user = "<%=Session["USERNO"]%>", row = imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAimotqualityinfo.Getitem(refno, DBStr))%>"))[0], mode = row ? "2" : "1";
if (row) imFill(document.forms.head, imAttrs(row));
document.forms.head.refno.readOnly = !!row;
function save(editmode) {
	var h = imValues(document.forms.head);
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	imPost("aimotqualityinfosave.aspx", imDoc(h)).then(function (text) {
		if (imAnswer(text)) location.href = editmode == "3" ? "aimotqualityinfoedit.aspx" : "aimotqualityinfoedit.aspx?refno=" + encodeURIComponent(h.refno);
	});
}
</script>
</body></html>
