<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimProcessInfoedit" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("processinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("processinfo")%></h3>
<form id="head" onsubmit="return false">
<label><%=Tag("refno")%></label><input name="refno"><br>
<label><%=Tag("custno")%></label><input name="fromcustno"> <%=Tag("to")%> <input name="tocustno"><br>
<label><%=Tag("oddate")%></label><input name="fromdate" type="date"> <%=Tag("to")%> <input name="todate" type="date"><br>
<label><%=Tag("duedt")%></label><input name="fromduedt" type="date"> <%=Tag("to")%> <input name="toduedt" type="date"><br>
<label><%=Tag("partno")%></label><input name="frompartno"> <%=Tag("to")%> <input name="topartno"><br>
<label><%=Tag("batno")%></label><input name="frombatno"> <%=Tag("to")%> <input name="tobatno"><br>
<label><%=Tag("prodvend")%></label><input name="fvendno"> <%=Tag("to")%> <input name="tvendno"><br>
<label><%=Tag("routetype")%></label><input name="routetype1" size="5"> <%=Tag("to")%> <input name="routetype2" size="5"> <%=Tag("levs")%> <input name="levs" size="3" value="0"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
<label><%=Tag("times")%></label><input name="times" size="5" value="30"> <%=Tag("pagetime")%> <input name="pagetime" size="5" value="30">
<%=Tag("histday")%> <input name="histday" size="5" value="0"> <%=Tag("days")%> <input name="days" size="5" value="0"><br>
<label><%=Tag("sortby")%></label><input type="radio" name="lsortby" value="0" checked><%=Tag("duedt")%> <input type="radio" name="lsortby" value="1"><%=Tag("custno")%>
<input type="radio" name="lsortby" value="2"><%=Tag("odno")%> <input type="radio" name="lsortby" value="3"><%=Tag("partno")%><br>
<label><%=Tag("colours")%></label><input type="checkbox" name="isgreen" checked><span class="green"><%=Tag("done")%></span> <input type="checkbox" name="isyellow" checked><span class="yellow"><%=Tag("started")%></span>
<input type="checkbox" name="isblue" checked><span class="blue"><%=Tag("notstarted")%></span> <input type="checkbox" name="isred" checked><span class="red"><%=Tag("overdue")%></span><br>
<label><%=Tag("display")%></label><input type="checkbox" name="iscustname"><%=Tag("custname")%> <input type="checkbox" name="isodref"><%=Tag("odref")%> <input type="checkbox" name="ifshowppartno"><%=Tag("parentpart")%>
<input type="checkbox" name="ifshowpdqty"><%=Tag("producedqty")%> <input type="checkbox" name="ifshownoqty"><%=Tag("pdbalance")%> <input type="checkbox" name="isordoutqty"><%=Tag("isordoutqty")%><br>
<label><%=Tag("ranks")%></label><input name="ranks" size="3" value="5"> <%=Tag("cwidth")%> <input name="cwidth" size="5" value="120"> <%=Tag("pagesize")%> <input name="pagesize" size="5" value="10"><br>
<label><%=Tag("isoutdata")%></label><input type="checkbox" name="isoutdata">
<select name="hostseqno"><option value=""></option><asp:Repeater id="CurHostList" runat="server"><ItemTemplate><option value="<%# Server.HtmlEncode(Eval("strvalue").ToString()) %>"><%# Server.HtmlEncode(Eval("strtext").ToString()) %></option></ItemTemplate></asp:Repeater></select>
<select name="docno"><option value=""></option><asp:Repeater id="CurDocList" runat="server"><ItemTemplate><option value="<%# Server.HtmlEncode(Eval("strvalue").ToString()) %>"><%# Server.HtmlEncode(Eval("strtext").ToString()) %></option></ItemTemplate></asp:Repeater></select>
</form>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button>
<a href="aimProcessInfolist.aspx"><%=Tag("processinfo")%></a></p>
<div id="answer"></div>
<script>
var user = "<%=Session["USERNO"]%>", form = document.forms.head, row = imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAimProcessInfo.Getitem(refno, DBStr))%>"))[0], mode = row ? "2" : "1";
if (row) { var a = imAttrs(row); a.lsortby = a.sortby; imFill(form, a); }
Array.prototype.forEach.call(form.querySelectorAll("[type=date]"), function (el) { if (el.value < "1901") el.value = ""; });
form.refno.readOnly = !!row;
function save(editmode) {
	var h = imValues(form);
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	imPost("aimProcessInfosave.aspx", imDoc(h)).then(function (text) {
		if (imAnswer(text)) location.href = editmode == "3" ? "aimProcessInfolist.aspx" : "aimProcessInfoedit.aspx?refno=" + encodeURIComponent(h.refno);
	});
}
</script>
</body></html>
