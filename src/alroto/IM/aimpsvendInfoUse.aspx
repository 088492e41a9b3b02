<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpsvendInfoUse" %>
<% string title = "psvendinfo", page = "aimpsvendInfo", savepage = "aimpsvendInfoUseSave.aspx", users = VAimpsvendInfo.GetUser(refno, DBStr); %>
<!-- #include file="aimvenduse.inc" -->
