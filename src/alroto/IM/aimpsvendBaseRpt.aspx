<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpsvendBaseRpt" %>
<% string title = "psvendbase", check = "aimpsvendBaseCheckUse.aspx", item = "aimpsvendBaseRptItem.aspx", info = Tag("reportperiod") + " " + fromdate + " - " + todate + " | " + Tag("arrivaldates") + " " + fduedt + " - " + tduedt + " | " + Tag("plandates") + " " + fdodt + " - " + tdodt,
	query = "&fromdate=" + fromdate + "&todate=" + todate + "&fduedt=" + fduedt + "&tduedt=" + tduedt + "&fdodt=" + fdodt + "&tdodt=" + tdodt + "&selectmode=" + selectmode + "&isoutdata=" + isoutdata,
	measures = "['apsqty','" + Tag("apsqty") + "'],['allocationqty','" + Tag("allocationqty") + "','style'],['sendqty','" + Tag("sendqty") + "'],['backqty','" + Tag("backqty") + "'],"
	+ "['sendrate','" + Tag("sendrate") + "'],['badamount','" + Tag("badamount") + "','','" + isbadamount + "']"; %>
<!-- #include file="aimvendrpt.inc" -->
