<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimqualityinfolist" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("qualityinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css"></head>
<body>
<h3><%=Tag("qualityinfo")%></h3>
<p><a href="aimqualityinfoedit.aspx"><%=Tag("new")%></a></p>
<table class="grid" id="list">
<tr><th><%=Tag("refno")%></th><th><%=Tag("fvendno")%></th><th><%=Tag("remark")%></th><th></th></tr>
<% string session = "&compid1=" + Server.UrlEncode((string)Session["COMPID"]) + "&userno1=" + Server.UrlEncode((string)Session["USERNO"]) + "&curfunc2=" + Server.UrlEncode((string)Session["CURFUNC"])
	+ "&fonttype1=" + Server.UrlEncode((string)Session["FONTTYPE"]) + "&dbstr1=" + Server.UrlEncode(dbstr1);
foreach (DataRow r in SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select refno,fvendno,tvendno,remark from aimqualityinfoh order by refno").Tables[0].Rows) {
	string refno = Server.UrlEncode(r["refno"].ToString()); %>
<tr><td><%=Server.HtmlEncode(r["refno"].ToString())%></td><td><%=Server.HtmlEncode(r["fvendno"] + " - " + r["tvendno"])%></td><td><%=Server.HtmlEncode(r["remark"].ToString())%></td>
<td><a href="aimqualityinfoedit.aspx?refno=<%=refno%>"><%=Tag("edit")%></a> <a href="aimqualityinfoUse.aspx?refno=<%=refno%>"><%=Tag("viewers")%></a>
<a href="aimqualityinfoRpt.aspx?refno=<%=refno%><%=session%>" target="_blank"><%=Tag("dashboard")%></a></td></tr>
<% } %>
</table>
</body></html>
