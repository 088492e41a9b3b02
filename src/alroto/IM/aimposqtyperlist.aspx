<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimposqtyperlist" %>
<% string title = "posqtyper", page = "aimposqtyper"; %>
<!-- #include file="aimposstacklist.inc" -->
