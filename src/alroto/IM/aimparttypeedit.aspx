<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimparttypeedit" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("parttype")%></title><link rel="stylesheet" href="../../IncludeFile/im.css"></head>
<body>
<h3><%=Tag("parttype")%></h3>
<label><%=Tag("parttype")%></label><input name="parttype" readonly value="<%=Server.HtmlEncode(parttype)%>">
</body></html>
