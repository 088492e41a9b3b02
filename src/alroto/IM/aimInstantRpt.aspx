<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimInstantRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("instant")%></title><link rel="stylesheet" href="../../IncludeFile/im.css"></head>
<body>
<h3><%=Tag("instant")%> <%=Server.HtmlEncode(refno)%></h3>
<p><%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%></p>
<iframe id="board" src="aimInstantGetRpt.aspx?refno=<%=Server.UrlEncode(refno)%>&timess=<%=Server.UrlEncode(timess)%>" style="width:100%;height:80vh;border:0"></iframe>
<script>
// the board reloads itself (regenerated where times minutes have passed) every pagetime seconds
if (Number("<%=pagetime%>") > 0) setInterval(function () { document.getElementById("board").contentWindow.location.reload(); }, Number("<%=pagetime%>") * 1000);
</script>
</body></html>
