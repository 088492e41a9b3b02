<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpscapacityInfoRpt" %>
<% string title = "pscapacity", check = "aimpscapacityCheckUse.aspx", item = "aimpscapacityRptItem.aspx", query = "", selectmode = "", info = Tag("fmonth") + " " + fmonth + " - " + tmonth,
	measures = "['loadcapacity','" + Tag("loadcapacity") + "','color1','" + isloadcapacity + "'],['loadorders','" + Tag("loadorders") + "','color2','" + isloadorders + "'],"
	+ "['standardaps','" + Tag("standardaps") + "','','" + isstandardaps + "'],['scheduledaps','" + Tag("scheduledaps") + "','','" + isscheduledaps + "'],['notrankedaps','" + Tag("notrankedaps") + "','','" + isnotrankedaps + "']"; %>
<!-- #include file="aimvendrpt.inc" -->
