<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimInstantEdit" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("instant")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("instant")%></h3>
<form id="head" onsubmit="return false">
<label><%=Tag("refno")%></label><input name="refno"> <button type="button" onclick="location.href='?refno=' + encodeURIComponent(this.form.refno.value)"><%=Tag("edit")%></button><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
<table class="grid"><tr><th><%=Tag("section")%></th><th><%=Tag("fpartno")%></th><th><%=Tag("seapartno")%></th><th><%=Tag("dates")%></th><th><%=Tag("lockdate")%></th><th><%=Tag("vendno")%></th><th></th></tr>
<% for (int n = 1; n <= 8; n++) { %>
<tr><td><%=Tag("instant" + n)%></td>
<td><% if (n < 7) { %><input name="fpartno<%=n%>" size="10"> <%=Tag("to")%> <input name="tpartno<%=n%>" size="10"><% } %></td>
<td><input name="fseapartno<%=n%>" size="10"> <%=Tag("to")%> <input name="tseapartno<%=n%>" size="10"></td>
<td><input name="fdate<%=n%>" type="date"> <%=Tag("to")%> <input name="tdate<%=n%>" type="date"></td>
<td><input name="lockdate<%=n%>" type="date"></td>
<td><% if (n != 7) { %><input name="vendno<%=n%>" size="10"><% } %></td>
<td><% if (n == 3) { %><%=Tag("storerange")%> <input name="fstoreno3" size="8"> <%=Tag("to")%> <input name="tstoreno3" size="8">
	<%=Tag("storetype")%> <select name="storetype"><option value=""></option><asp:Literal id="ltStoretype" runat="server" /></select><% } %>
<% if (n == 7) { %><%=Tag("ctrange")%> <input name="fctno7" size="10"> <%=Tag("to")%> <input name="tctno7" size="10"><% } %></td></tr>
<% } %>
</table>
<label><%=Tag("times")%></label><input name="times" size="5"> <%=Tag("pagetime")%> <input name="pagetime" size="5"><br>
<label><%=Tag("colours")%></label><input type="checkbox" name="isgreen"><%=Tag("isgreen")%> <input type="checkbox" name="isblue"><%=Tag("isblue")%>
<input type="checkbox" name="isyellow"><%=Tag("isyellow")%> <input type="checkbox" name="isred"><%=Tag("isred")%><br>
<label></label><input type="checkbox" name="iflock"><%=Tag("iflock")%> <input type="checkbox" name="iftranvend"><%=Tag("iftranvend")%>
<input type="checkbox" name="isoutdata"><%=Tag("isoutdata")%><br>
</form>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button> <a href="aimInstantEdit.aspx"><%=Tag("new")%></a></p>
<div id="answer"></div>
<table class="grid"><tr><th><%=Tag("refno")%></th><th><%=Tag("remark")%></th><th></th></tr>
<% string q = "&compid1=" + Server.UrlEncode((string)Session["COMPID"]) + "&userno1=" + Server.UrlEncode((string)Session["USERNO"]) + "&curfunc2=" + Server.UrlEncode((string)Session["CURFUNC1"])
	+ "&fonttype1=" + Server.UrlEncode((string)Session["FONTTYPE"]) + "&dbstr1=" + Server.UrlEncode(VAsgInstant.DesEncrypt(DBStr).Replace("+", "'"));
foreach (DataRow r in SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select refno,remark,times,pagetime from asgInstanth order by refno").Tables[0].Rows) { string k = Server.UrlEncode(r["refno"].ToString()); %>
<tr><td><a href="?refno=<%=k%>"><%=Server.HtmlEncode(r["refno"].ToString())%></a></td><td><%=Server.HtmlEncode(r["remark"].ToString())%></td>
<td><a href="aimInstantRpt.aspx?refno=<%=k%>&timess=<%=r["times"]%>&pagetime=<%=r["pagetime"]%><%=q%>" target="_blank"><%=Tag("dashboard")%></a></td></tr>
<% } %>
</table>
<script>
var user = "<%=Session["USERNO"]%>", f = document.forms.head, row = imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAsgInstant.Getitem(refno, DBStr))%>"))[0], mode = row ? "2" : "1";
if (row) imFill(f, imAttrs(row));
// an empty date is kept as 1900-01-01
Array.prototype.forEach.call(f.elements, function (el) { if (el.type == "date" && el.value <= "1900-01-01") el.value = ""; });
f.refno.readOnly = !!row;
function save(editmode) {
	var h = imValues(f);
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	imPost("aimInstantsave.aspx", imDoc(h)).then(function (text) {
		if (imAnswer(text)) location.href = editmode == "3" ? "aimInstantEdit.aspx" : "aimInstantEdit.aspx?refno=" + encodeURIComponent(h.refno);
	});
}
</script>
</body></html>
