<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpsvendBaseedit" %>
<% string title = "psvendbase", page = "aimpsvendBase", savepage = "aimpsvendBasesave.aspx", item = VAimpsvendBase.Getitem(refno, DBStr); bool plan = true, cap = false; %>
<!-- #include file="aimvendedit.inc" -->
