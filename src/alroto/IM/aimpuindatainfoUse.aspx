<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpuindatainfoUse" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("viewers")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("viewers")%>: <%=Server.HtmlEncode(refno)%></h3>
<table class="grid" id="users"><tr><th><%=Tag("userno")%></th><th><%=Tag("username")%></th><th><%=Tag("display")%></th></tr>
<% foreach (DataRow r in SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select userno,lname from asyuser order by userno").Tables[0].Rows) { %>
<tr><td><%=Server.HtmlEncode(r["userno"].ToString())%></td><td><%=Server.HtmlEncode(r["lname"].ToString())%></td><td><input type="checkbox" name="<%=Server.HtmlEncode(r["userno"].ToString())%>"></td></tr>
<% } %>
</table>
<p><button type="button" id="save" onclick="save()"><%=Tag("save")%></button> <a href="aimpuindatainfolist.aspx"><%=Tag("puindatainfo")%></a></p>
<div id="answer"></div>
<script>
var user = "<%=Session["USERNO"]%>", refno = "<%=HttpUtility.JavaScriptStringEncode(refno)%>", boxes = document.querySelectorAll("#users input");
imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAimpuindatainfo.GetUser(refno, DBStr))%>")).forEach(function (h) {
	imRows(null, h).forEach(function (r) { var a = imAttrs(r), b = document.getElementsByName(a.userno)[0]; if (b) b.checked = a.display == "true"; });
});
function save() {
	var lines = Array.prototype.map.call(boxes, function (b, i) { return { tmpid: i + 1, userno: b.name, display: b.checked ? "1" : "0", lasteditby: user }; });
	imPost("aimpuindatainfoUseSave.aspx", imDoc({ refno: refno, editmode: "2" }, lines)).then(imAnswer);
}
</script>
</body></html>
