<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimvendApsBaseRpt" %>
<% string title = "vendapsbase", check = "", item = "aimvendApsBaseRptItem.aspx", info = Tag("reportperiod") + " " + fromdate + " - " + todate,
	query = "&fromdate=" + fromdate + "&todate=" + todate + "&selectmode=" + selectmode + "&isoutdata=" + isoutdata,
	measures = "['apsqty','" + Tag("apsqty") + "'],['sendqty','" + Tag("sendqty") + "'],['backqty','" + Tag("backqty") + "'],['sendrate','" + Tag("sendrate") + "'],"
	+ "['badrate','" + Tag("badrate") + "'],['badamount','" + Tag("badamount") + "','','" + isbadamount + "']"; %>
<!-- #include file="aimvendrpt.inc" -->
