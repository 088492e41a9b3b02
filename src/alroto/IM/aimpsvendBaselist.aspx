<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpsvendBaselist" %>
<% string title = "psvendbase", page = "aimpsvendBase", rpt = "aimpsvendBaseRpt", sql = "select refno,convert(varchar(10),fromdate,121)+' - '+convert(varchar(10),todate,121) as period,isnull(fvendno,'')+' - '+isnull(tvendno,'') as vendors,remark from apdApsvendBaseh order by refno";
string[] cols = { "reportperiod", "fvendno" }; %>
<!-- #include file="aimvendlist.inc" -->
