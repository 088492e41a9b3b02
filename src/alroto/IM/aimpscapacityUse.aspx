<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpscapacityUse" %>
<% string title = "pscapacity", page = "aimpscapacity", savepage = "aimpscapacityUsesave.aspx", users = VAimcapacityinfo.GetUser(refno, DBStr); %>
<!-- #include file="aimvenduse.inc" -->
