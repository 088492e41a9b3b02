<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimvendApsBaseedit" %>
<% string title = "vendapsbase", page = "", savepage = "aimvendApsBasesave.aspx", item = VAimvendapsBase.Getitem(refno, DBStr); bool plan = false, cap = false; %>
<!-- #include file="aimvendedit.inc" -->
