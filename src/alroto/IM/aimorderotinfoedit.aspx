<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimorderotinfoedit" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("orderotinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("orderotinfo")%></h3>
<form id="head" onsubmit="return false">
<label><%=Tag("refno")%></label><input name="refno"> <button type="button" onclick="location.href='?refno=' + encodeURIComponent(this.form.refno.value)"><%=Tag("edit")%></button><br>
<label><%=Tag("fcustno")%></label><input name="fcustno"> <%=Tag("to")%> <input name="tcustno"><br>
<label><%=Tag("duedtrange")%></label><input name="fduedt" type="date"> <%=Tag("to")%> <input name="tduedt" type="date"><br>
<label><%=Tag("fpartno")%></label><input name="fpartno"> <%=Tag("to")%> <input name="tpartno"><br>
<label><%=Tag("fbatno")%></label><input name="fbatno"> <%=Tag("to")%> <input name="tbatno"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
<label><%=Tag("times")%></label><input name="times" size="5"> <%=Tag("pagetime")%> <input name="pagetime" size="5"><br>
<label><%=Tag("histday")%></label><input name="histday" size="5"> <%=Tag("days")%> <input name="days" size="5"><br>
<label><%=Tag("sortby")%></label><select name="sortby"><option value="0"><%=Tag("sortcustpart")%></option><option value="2"><%=Tag("sortpartcust")%></option><option value="3"><%=Tag("sortpart")%></option></select><br>
<label><%=Tag("colours")%></label><input type="checkbox" name="isgreen"><%=Tag("isgreen")%> <input type="checkbox" name="isblue"><%=Tag("isblue")%>
<input type="checkbox" name="isyellow"><%=Tag("isyellow")%> <input type="checkbox" name="isred"><%=Tag("isred")%><br>
</form>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button> <a href="aimorderotinfoedit.aspx"><%=Tag("new")%></a></p>
<div id="answer"></div>
<table class="grid"><tr><th><%=Tag("refno")%></th><th><%=Tag("remark")%></th><th></th></tr>
<% string q = "&compid1=" + Server.UrlEncode((string)Session["COMPID"]) + "&userno1=" + Server.UrlEncode((string)Session["USERNO"]) + "&curfunc2=" + Server.UrlEncode((string)Session["CURFUNC1"])
	+ "&fonttype1=" + Server.UrlEncode((string)Session["FONTTYPE"]) + "&dbstr1=" + Server.UrlEncode(VAimmessage.DesEncrypt(DBStr).Replace("+", "'"));
foreach (DataRow r in SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select refno,remark from aimorderotinfoh order by refno").Tables[0].Rows) { string k = Server.UrlEncode(r["refno"].ToString()); %>
<tr><td><a href="?refno=<%=k%>"><%=Server.HtmlEncode(r["refno"].ToString())%></a></td><td><%=Server.HtmlEncode(r["remark"].ToString())%></td>
<td><a href="aimorderotinfoRpt.aspx?refno=<%=k + q%>" target="_blank"><%=Tag("dashboard")%></a></td></tr>
<% } %>
</table>
<script>
var user = "<%=Session["USERNO"]%>", row = imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAimorderotinfo.Getitem(refno, DBStr))%>"))[0], mode = row ? "2" : "1";
if (row) imFill(document.forms.head, imAttrs(row));
document.forms.head.refno.readOnly = !!row;
function save(editmode) {
	var h = imValues(document.forms.head);
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	imPost("aimorderotinfosave.aspx", imDoc(h)).then(function (text) {
		if (imAnswer(text)) location.href = editmode == "3" ? "aimorderotinfoedit.aspx" : "aimorderotinfoedit.aspx?refno=" + encodeURIComponent(h.refno);
	});
}
</script>
</body></html>
