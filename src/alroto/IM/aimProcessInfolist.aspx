<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimProcessInfolist" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("processinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css"></head>
<body>
<h3><%=Tag("processinfo")%></h3>
<p><a href="aimProcessInfoedit.aspx"><%=Tag("new")%></a></p>
<table class="grid" id="list">
<tr><th><%=Tag("refno")%></th><th><%=Tag("custno")%></th><th><%=Tag("remark")%></th><th></th></tr>
<% string session = "&compid1=" + Server.UrlEncode((string)Session["COMPID"]) + "&userno1=" + Server.UrlEncode((string)Session["USERNO"]) + "&curfunc2=" + Server.UrlEncode((string)Session["CURFUNC"])
	+ "&fonttype1=" + Server.UrlEncode((string)Session["FONTTYPE"]) + "&dbstr1=" + Server.UrlEncode(dbstr1);
foreach (DataRow r in SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select refno,fromcustno,tocustno,remark from apdProcessInfoh order by refno").Tables[0].Rows) {
	string refno = Server.UrlEncode(r["refno"].ToString()); %>
<tr><td><%=Server.HtmlEncode(r["refno"].ToString())%></td><td><%=Server.HtmlEncode(r["fromcustno"] + " - " + r["tocustno"])%></td><td><%=Server.HtmlEncode(r["remark"].ToString())%></td>
<td><a href="aimProcessInfoedit.aspx?refno=<%=refno%>"><%=Tag("edit")%></a> <a href="aimProcessInfoUse.aspx?refno=<%=refno%>"><%=Tag("viewers")%></a>
<a href="aimProcessInfoRpt.aspx?refno=<%=refno%><%=session%>" target="_blank"><%=Tag("dashboard")%></a></td></tr>
<% } %>
</table>
</body></html>
