<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpsvendBaseUse" %>
<% string title = "psvendbase", page = "aimpsvendBase", savepage = "aimpsvendBaseUseSave.aspx", users = VAimpsvendBase.GetUser(refno, DBStr); %>
<!-- #include file="aimvenduse.inc" -->
