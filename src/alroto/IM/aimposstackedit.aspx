<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimposstackedit" %>
<% string title = "posstack", page = "aimposstack"; %>
<!-- #include file="aimposstack.inc" -->
