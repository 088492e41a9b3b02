<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpuindatainfoedit" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("puindatainfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("puindatainfo")%></h3>
<form id="head" onsubmit="return false">
<label><%=Tag("refno")%></label><input name="refno"><br>
<label><%=Tag("fvendno")%></label><input name="fvendno"> <%=Tag("to")%> <input name="tvendno"><br>
<label><%=Tag("fduedt")%></label><input name="fduedt" type="date"> <%=Tag("to")%> <input name="tduedt" type="date"><br>
<label><%=Tag("fpartno")%></label><input name="fpartno"> <%=Tag("to")%> <input name="tpartno"><br>
<label><%=Tag("fbatno")%></label><input name="fbatno"> <%=Tag("to")%> <input name="tbatno"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
<label><%=Tag("times")%></label><input name="times" size="5"> <%=Tag("pagetime")%> <input name="pagetime" size="5"> <%=Tag("warndays")%> <input name="days" size="5"><br>
<label><%=Tag("sortby")%></label><select name="sortby"><option value="0"><%=Tag("sortnone")%></option><option value="1"><%=Tag("sortpupartdate")%></option><option value="2"><%=Tag("sortpudatepart")%></option>
<option value="3"><%=Tag("sortpupartbat")%></option><option value="4"><%=Tag("sortpartdate")%></option><option value="5"><%=Tag("sortpartbat")%></option></select><br>
<label><%=Tag("colours")%></label><input type="checkbox" name="isgreen"><%=Tag("isgreen")%> <input type="checkbox" name="isblue"><%=Tag("isblue")%>
<input type="checkbox" name="isyellow"><%=Tag("isyellow")%> <input type="checkbox" name="isred"><%=Tag("isred")%><br>
<label><%=Tag("isoutdata")%></label><input type="checkbox" name="isoutdata">
<select name="hostno"><option value=""></option><asp:Repeater id="CurHostList" runat="server"><ItemTemplate><option value="<%# Server.HtmlEncode(Eval("strvalue").ToString()) %>"><%# Server.HtmlEncode(Eval("strtext").ToString()) %></option></ItemTemplate></asp:Repeater></select>
<select name="docno"><option value=""></option><asp:Repeater id="CurDocList" runat="server"><ItemTemplate><option value="<%# Server.HtmlEncode(Eval("strvalue").ToString()) %>"><%# Server.HtmlEncode(Eval("strtext").ToString()) %></option></ItemTemplate></asp:Repeater></select>
</form>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button>
<a href="aimpuindatainfolist.aspx"><%=Tag("puindatainfo")%></a></p>
<div id="answer"></div>
<script>
var user = "<%=Session["USERNO"]%>", row = imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAimpuindatainfo.Getitem(refno, DBStr))%>"))[0], mode = row ? "2" : "1";
if (row) imFill(document.forms.head, imAttrs(row));
document.forms.head.refno.readOnly = !!row;
function save(editmode) {
	var h = imValues(document.forms.head);
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	imPost("aimpuindatainfosave.aspx", imDoc(h)).then(function (text) {
		if (imAnswer(text)) location.href = editmode == "3" ? "aimpuindatainfolist.aspx" : "aimpuindatainfoedit.aspx?refno=" + encodeURIComponent(h.refno);
	});
}
</script>
</body></html>
