<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimotpartinfosearch" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("search")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<form id="search" onsubmit="imBack(imValues(this)); return false">
<label><%=Tag("fpartno")%></label><input name="fpartno"> <%=Tag("to")%> <input name="tpartno"><br>
<label><%=Tag("sortby")%></label><select name="sortby"><option value="0"><%=Tag("sortbatch")%></option><option value="1"><%=Tag("sortbatchdate")%></option><option value="2"><%=Tag("sortpartdate")%></option><option value="3"><%=Tag("sortdate")%></option></select><br>
<button id="ok"><%=Tag("ok")%></button>
</form>
<script>if (window.opener && window.opener.p) imFill(document.forms.search, window.opener.p);</script>
</body></html>
