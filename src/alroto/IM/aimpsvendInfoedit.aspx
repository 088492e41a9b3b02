<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpsvendInfoedit" %>
<% string title = "psvendinfo", page = "aimpsvendInfo", savepage = "aimpsvendInfosave.aspx", item = VAimpsvendInfo.Getitem(refno, DBStr); bool plan = true, cap = false; %>
<!-- #include file="aimvendedit.inc" -->
