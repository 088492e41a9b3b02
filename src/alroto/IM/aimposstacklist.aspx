<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimposstacklist" %>
<% string title = "posstack", page = "aimposstack"; %>
<!-- #include file="aimposstacklist.inc" -->
