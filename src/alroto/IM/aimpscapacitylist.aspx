<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpscapacitylist" %>
<% string title = "pscapacity", page = "aimpscapacity", rpt = "aimpscapacityInfoRpt", sql = "select refno,apstype,convert(varchar(10),fmonth)+' - '+convert(varchar(10),tmonth) as months,remark from aimpscapacityh order by refno";
string[] cols = { "apstype", "fmonth" }; %>
<!-- #include file="aimvendlist.inc" -->
