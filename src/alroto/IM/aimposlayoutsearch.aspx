<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimposlayoutsearch" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("search")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("poslayout")%>: <%=Tag("search")%></h3>
<form id="find" onsubmit="imBack(imValues(this)); return false">
<label><%=Tag("layoutno")%></label><input name="layoutno" value="<%=Server.HtmlEncode(layoutno)%>"><br>
<label><%=Tag("fposid")%> - <%=Tag("tposid")%></label><input name="fposid" size="8" value="<%=Server.HtmlEncode(fposid)%>"> - <input name="tposid" size="8" value="<%=Server.HtmlEncode(tposid)%>"><br>
<label><%=Tag("posdesc")%></label><input name="posdesc" value="<%=Server.HtmlEncode(posdesc)%>"><br>
<button id="ok"><%=Tag("ok")%></button>
</form>
</body></html>
