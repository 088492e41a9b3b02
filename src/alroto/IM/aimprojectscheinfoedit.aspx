<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimprojectscheinfoedit" %>
<%@ Import Namespace="renrato.Components.IM" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("projectscheinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("projectscheinfo")%></h3>
<form id="head" onsubmit="return false">
<label><%=Tag("refno")%></label><input name="refno"><br>
<label><%=Tag("duerange")%></label><input name="fduedt" type="date"> <%=Tag("to")%> <input name="tduedt" type="date"><br>
<label><%=Tag("fpartno")%></label><input name="fpartno"> <%=Tag("to")%> <input name="tpartno"><br>
<label><%=Tag("fbatno")%></label><input name="fbatno"> <%=Tag("to")%> <input name="tbatno"><br>
<label><%=Tag("fvendno")%></label><input name="fvendno"> <%=Tag("to")%> <input name="tvendno"><br>
<label><%=Tag("routetype")%></label><input name="routetype1" size="5"> <%=Tag("to")%> <input name="routetype2" size="5"> <%=Tag("levs")%> <input name="levs" size="3" value="0"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
<label><%=Tag("times")%></label><input name="times" size="5" value="30"> <%=Tag("pagetime")%> <input name="pagetime" size="5" value="30">
<%=Tag("histday")%> <input name="histday" size="5" value="0"> <%=Tag("days")%> <input name="days" size="5" value="30"><br>
<label><%=Tag("sortby")%></label><select name="sortby"><option value="0"><%=Tag("duedt")%></option><option value="1"><%=Tag("partno")%></option><option value="2"><%=Tag("batno")%></option></select><br>
<label><%=Tag("colours")%></label><input type="checkbox" name="isgreen" checked><span class="green"><%=Tag("done")%></span> <input type="checkbox" name="isblue" checked><span class="blue"><%=Tag("notstarted")%></span>
<input type="checkbox" name="isyellow" checked><span class="yellow"><%=Tag("started")%></span> <input type="checkbox" name="isred" checked><span class="red"><%=Tag("overdue")%></span><br>
<label><%=Tag("display")%></label><input type="checkbox" name="ifshowppartno"><%=Tag("ppartno")%> <input type="checkbox" name="ifshowpdqty"><%=Tag("pdqty")%>
<input type="checkbox" name="ifshownoqty"><%=Tag("nosendqty")%> <input type="checkbox" name="isdeptdesc"><%=Tag("deptdesc")%><br>
<label><%=Tag("ranks")%></label><input name="ranks" size="3" value="5"> <%=Tag("cwidth")%> <input name="cwidth" size="5" value="120"> <%=Tag("pagesize")%> <input name="pagesize" size="5" value="10"><br>
</form>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button>
<a href="aimprojectscheinfolist.aspx"><%=Tag("projectscheinfo")%></a></p>
<div id="answer"></div>
<script>
var user = "<%=Session["USERNO"]%>", form = document.forms.head, row = imRows(imXml("<%=HttpUtility.JavaScriptStringEncode(VAimprojectscheinfo.Getitem(refno, DBStr))%>"))[0], mode = row ? "2" : "1";
if (row) imFill(form, imAttrs(row));
Array.prototype.forEach.call(form.querySelectorAll("[type=date]"), function (el) { if (el.value < "1901") el.value = ""; });
form.refno.readOnly = !!row;
function save(editmode) {
	var h = imValues(form);
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	imPost("aimprojectscheinfosave.aspx", imDoc(h)).then(function (text) {
		if (imAnswer(text)) location.href = editmode == "3" ? "aimprojectscheinfolist.aspx" : "aimprojectscheinfoedit.aspx?refno=" + encodeURIComponent(h.refno);
	});
}
</script>
</body></html>
