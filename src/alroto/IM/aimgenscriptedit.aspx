<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimgenscriptedit" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("genscript")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("genscript")%>: <%=Server.HtmlEncode(strfiled)%></h3>
<p id="fields"><%=Tag("fieldno")%>:
<% foreach (string f in (strfields ?? "").Split(',')) if (f != "") { %><button type="button" onclick="put(this.textContent)"><%=Server.HtmlEncode(f)%></button> <% } %>
<% foreach (string o in new string[] { "+", "-", "*", "/", "(", ")" }) { %><button type="button" onclick="put(this.textContent)"><%=o%></button> <% } %></p>
<textarea id="script" rows="6" cols="60"></textarea><br>
<button type="button" id="ok" onclick="imBack({ field: '<%=HttpUtility.JavaScriptStringEncode(strfiled)%>', script: document.getElementById('script').value })"><%=Tag("ok")%></button>
<script>
function put(s) { var t = document.getElementById("script"); t.value += (t.value && !/\s$/.test(t.value) ? " " : "") + s; t.focus(); }
</script>
</body></html>
