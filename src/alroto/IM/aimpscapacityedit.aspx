<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpscapacityedit" %>
<% string title = "pscapacity", page = "aimpscapacity", savepage = "aimpscapacitysave.aspx", item = VAimcapacityinfo.Getitem(refno, DBStr); bool plan = false, cap = true; %>
<!-- #include file="aimvendedit.inc" -->
