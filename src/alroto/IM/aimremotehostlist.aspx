<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimremotehostlist" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("hostlist")%></title><link rel="stylesheet" href="../../IncludeFile/im.css"></head>
<body>
<h3><%=Tag("hostlist")%></h3>
<p><a href="aimremotehostedit.aspx"><%=Tag("new")%></a></p>
<table class="grid" id="list">
<tr><th><%=Tag("hostno")%></th><th><%=Tag("hostdesc")%></th><th><%=Tag("hostip")%></th><th><%=Tag("remark")%></th><th></th></tr>
<% foreach (DataRow r in SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select hostno,hostdesc,hostip,remark from aimremotehosth order by hostno").Tables[0].Rows) { %>
<tr><td><%=Server.HtmlEncode(r["hostno"].ToString())%></td><td><%=Server.HtmlEncode(r["hostdesc"].ToString())%></td>
<td><%=Server.HtmlEncode(r["hostip"].ToString())%></td><td><%=Server.HtmlEncode(r["remark"].ToString())%></td>
<td><a href="aimremotehostedit.aspx?hostno=<%=Server.UrlEncode(r["hostno"].ToString())%>"><%=Tag("edit")%></a></td></tr>
<% } %>
</table>
</body></html>
