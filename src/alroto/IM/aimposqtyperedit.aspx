<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimposqtyperedit" %>
<% string title = "posqtyper", page = "aimposqtyper"; %>
<!-- #include file="aimposstack.inc" -->
