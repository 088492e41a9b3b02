<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimremotehostedit" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("hostlist")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("hostlist")%></h3>
<form id="head" onsubmit="return false">
<label><%=Tag("hostno")%></label><input name="hostno"><br>
<label><%=Tag("hostdesc")%></label><input name="hostdesc"><br>
<label><%=Tag("hostip")%></label><input name="hostip"> <button type="button" onclick="findDb()"><%=Tag("finddb")%></button><br>
<label><%=Tag("loginuserno")%></label><input name="loginuserno"><br>
<label><%=Tag("loginpw")%></label><input name="loginpw" type="password"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
</form>
<table class="grid" id="lines"><tr><th><%=Tag("sortno")%></th><th><%=Tag("compno")%></th><th><%=Tag("compdesc")%></th><th><%=Tag("hostid")%></th><th><%=Tag("dbno")%></th><th><%=Tag("dbdesc")%></th><th></th></tr></table>
<button type="button" onclick="addLine({})"><%=Tag("addline")%></button>
<div id="found"></div>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button>
<a href="aimremotehostlist.aspx"><%=Tag("hostlist")%></a></p>
<div id="answer"></div>
<script>
var user = "<%=HttpUtility.JavaScriptStringEncode((string)Session["USERNO"])%>", hostno = "<%=HttpUtility.JavaScriptStringEncode(hostno)%>", mode = hostno ? "2" : "1", removed = [];
var fields = ["sortno", "compno", "compdesc", "hostid", "dbno", "dbdesc"];
function addLine(a) {
	var tr = document.getElementById("lines").insertRow(-1);
	tr.seqno = a.seqno || "";
	fields.forEach(function (f) { tr.insertCell(-1).innerHTML = "<input name='" + f + "' size='10' value=\"" + imEscape(a[f] || "") + "\"" + (tr.seqno ? " readonly" : "") + ">"; });
	tr.insertCell(-1).innerHTML = "<button type='button'>x</button>";
	tr.cells[fields.length].firstChild.onclick = function () { if (tr.seqno) removed.push(tr.seqno); tr.remove(); };
	if (!a.sortno) tr.cells[0].firstChild.value = document.getElementById("lines").rows.length - 1;
}
function load() {
	document.forms.head.hostno.readOnly = !!hostno;
	if (!hostno) return;
	imGet("aimremotehostitem.aspx?hostno=" + encodeURIComponent(hostno)).then(function (text) {
		var doc = imXml(text), head = imRows(doc)[0];
		if (!head) { mode = "1"; return; }
		imFill(document.forms.head, imAttrs(head));
		imRows(doc, head).forEach(function (r) { addLine(imAttrs(r)); });
	});
}
function save(editmode) {
	var h = imValues(document.forms.head), lines = [];
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	Array.prototype.slice.call(document.getElementById("lines").rows, 1).forEach(function (tr) {
		if (tr.seqno) return;
		var l = { editmode: "1", createby: user, lasteditby: user };
		fields.forEach(function (f, i) { l[f] = tr.cells[i].firstChild.value; });
		lines.push(l);
	});
	removed.forEach(function (s) { lines.push({ editmode: "3", seqno: s }); });
	imPost("aimremotehostsave.aspx", imDoc(h, lines)).then(function (text) {
		if (imAnswer(text)) location.href = editmode == "3" ? "aimremotehostlist.aspx" : "aimremotehostedit.aspx?hostno=" + encodeURIComponent(h.hostno);
	});
}
// The databases of the host, asked of its TPS service: a click on one adds it as a line.
function findDb() {
	imGet("aimremotehostitem.aspx?style=1&hostip=" + encodeURIComponent(document.forms.head.hostip.value)).then(function (text) {
		var doc = /^\s*</.test(text) ? imXml(text) : null, rows = doc ? imRows(doc) : [];
		if (!doc || !rows.length) { document.getElementById("found").textContent = text; return; }
		imTable(document.getElementById("found"), rows, fields.slice(1).map(function (f) { return [f, f]; }), null, function (r) { addLine(imAttrs(r)); });
	});
}
load();
</script>
</body></html>
