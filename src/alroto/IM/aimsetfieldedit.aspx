<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimsetfieldedit" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("setfield")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("setfield")%></h3>
<form id="head" onsubmit="location.href = 'aimsetfieldedit.aspx?refno=' + encodeURIComponent(this.refno.value); return false">
<label><%=Tag("refno")%></label><input name="refno"> <button type="button" onclick="location.href='?refno=' + encodeURIComponent(this.form.refno.value)"><%=Tag("edit")%></button><br>
<label><%=Tag("refdesc")%></label><input name="refdesc"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
</form>
<table class="grid" id="lines"><tr><th><%=Tag("sortno")%></th><th><%=Tag("fieldno")%></th><th><%=Tag("fielddesc")%></th><th><%=Tag("fieldlen")%></th><th><%=Tag("script")%></th><th></th></tr></table>
<button type="button" onclick="addLine({})"><%=Tag("addline")%></button>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button></p>
<div id="answer"></div>
<script>
// A field set: per field its caption, width and script (kept in the line's remark); the script is composed in aimgenscriptedit.
var user = "<%=Session["USERNO"]%>", refno = "<%=HttpUtility.JavaScriptStringEncode(refno)%>", mode = "1", removed = [], scripted;
var fields = ["sortno", "fieldno", "fielddesc", "fieldlen", "remark"];
function addLine(a) {
	var tr = document.getElementById("lines").insertRow(-1);
	tr.seqno = a.seqno || "";
	fields.forEach(function (f) { tr.insertCell(-1).innerHTML = "<input name='" + f + "' size='" + (f == "remark" ? 40 : 10) + "' value=\"" + imEscape(a[f]) + "\">"; });
	tr.oninput = function () { tr.changed = true; };
	tr.insertCell(-1).innerHTML = "<button type='button'>...</button> <button type='button'>x</button>";
	tr.cells[5].children[0].onclick = function () {
		scripted = tr;
		var all = Array.prototype.slice.call(document.getElementsByName("fieldno")).map(function (el) { return el.value; });
		window.open("aimgenscriptedit.aspx?strfields=" + encodeURIComponent(all.join(",")) + "&strfiled=" + encodeURIComponent(tr.cells[1].firstChild.value), "script", "width=520,height=360");
	};
	tr.cells[5].children[1].onclick = function () { if (tr.seqno) removed.push(tr.seqno); tr.remove(); };
	if (!a.sortno) tr.cells[0].firstChild.value = document.getElementById("lines").rows.length - 1;
}
function dialogBack(v) {
	scripted.cells[4].firstChild.value = v.script;
	scripted.changed = true;
}
function save(editmode) {
	var h = imValues(document.forms.head), lines = [];
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	Array.prototype.slice.call(document.getElementById("lines").rows, 1).forEach(function (tr) {
		if (tr.seqno && !tr.changed) return;
		var l = { editmode: tr.seqno ? "2" : "1", seqno: tr.seqno, createby: user, lasteditby: user };
		fields.forEach(function (f, i) { l[f] = tr.cells[i].firstChild.value; });
		lines.push(l);
	});
	removed.forEach(function (s) { lines.push({ editmode: "3", seqno: s }); });
	imPost("aimsetfieldsave.aspx", imDoc(h, lines)).then(function (text) {
		if (imAnswer(text)) location.href = "aimsetfieldedit.aspx" + (editmode == "3" ? "" : "?refno=" + encodeURIComponent(h.refno));
	});
}
if (refno) {
	var doc = imXml("<%=HttpUtility.JavaScriptStringEncode(string.IsNullOrEmpty(refno) ? "" : renrato.Components.IM.VAimsetfields.Getitem(refno, (string)Session["DBStr"]))%>"), head = imRows(doc)[0];
	document.forms.head.refno.value = refno;
	if (head) {
		mode = "2";
		imFill(document.forms.head, imAttrs(head));
		document.forms.head.refno.readOnly = true;
		imRows(doc, head).forEach(function (r) { addLine(imAttrs(r)); });
	}
}
</script>
</body></html>
