<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimposlayoutlist" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="com.midarex.elvavan.DataAccessLayer" %>
<% string layoutno = Request.QueryString["layoutno"] ?? ""; %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("poslayout")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("poslayout")%></h3>
<p><a href="aimposlayoutlist.aspx"><%=Tag("new")%></a> <button type="button" onclick="window.open('aimposlayoutsearch.aspx?layoutno=' + encodeURIComponent(layoutno), 'search', 'width=420,height=260')"><%=Tag("search")%></button></p>
<table class="grid">
<tr><th><%=Tag("layoutno")%></th><th><%=Tag("layoutdesc")%></th><th><%=Tag("cellrow")%></th><th><%=Tag("cellcolumn")%></th><th><%=Tag("remark")%></th><th></th></tr>
<% foreach (DataRow r in SqlHelper.ExecuteDataset((string)Session["DBStr"], CommandType.Text, "select layoutno,layoutdesc,cellrow,cellcolumn,remark from aimposlayouth order by layoutno").Tables[0].Rows) { %>
<tr><td><%=Server.HtmlEncode(r["layoutno"].ToString())%></td><td><%=Server.HtmlEncode(r["layoutdesc"].ToString())%></td><td><%=r["cellrow"]%></td><td><%=r["cellcolumn"]%></td>
<td><%=Server.HtmlEncode(r["remark"].ToString())%></td><td><a href="aimposlayoutlist.aspx?layoutno=<%=Server.UrlEncode(r["layoutno"].ToString())%>"><%=Tag("edit")%></a></td></tr>
<% } %>
</table>
<form id="head" onsubmit="return false">
<label><%=Tag("layoutno")%></label><input name="layoutno"><br>
<label><%=Tag("layoutdesc")%></label><input name="layoutdesc"><br>
<label><%=Tag("cellrow")%> x <%=Tag("cellcolumn")%></label><input name="cellrow" size="3" onchange="draw()"> x <input name="cellcolumn" size="3" onchange="draw()"><br>
<label><%=Tag("remark")%></label><input name="remark" size="60"><br>
</form>
<table class="grid" id="cells"></table>
<p><button type="button" id="save" onclick="save(mode)"><%=Tag("save")%></button>
<button type="button" id="delete" onclick="if (confirm('?')) save('3')"><%=Tag("delete")%></button></p>
<div id="answer"></div>
<script>
// The grid of a layout: row i (from 1) and column j (from 0) is the cell "j,i", a position range and its description.
var user = "<%=Session["USERNO"]%>", layoutno = "<%=HttpUtility.JavaScriptStringEncode(layoutno)%>", mode = "1", cells = {}, found = {};
var names = { fposid: "<%=Tag("fposid")%>", tposid: "<%=Tag("tposid")%>", posdesc: "<%=Tag("posdesc")%>" };
function keep() {
	Array.prototype.forEach.call(document.querySelectorAll("#cells input"), function (el) { (cells[el.dataset.i] = cells[el.dataset.i] || {})[el.name] = el.value; });
}
function draw() {
	keep();
	var f = document.forms.head, h = "";
	for (var i = 1; i <= Number(f.cellrow.value); i++) {
		h += "<tr>";
		for (var j = 0; j < Number(f.cellcolumn.value); j++) {
			var k = j + "," + i, c = cells[k] || {};
			h += "<td class='" + (found.posdesc != null && hit(c) ? "yellow" : "") + "'>" + k + "<br>" + Object.keys(names).map(function (n) {
				return "<input size='8' data-i='" + k + "' name='" + n + "' title='" + names[n] + "' placeholder='" + names[n] + "' value=\"" + imEscape(c[n]) + "\">";
			}).join("<br>") + "</td>";
		}
		h += "</tr>";
	}
	document.getElementById("cells").innerHTML = h;
}
// A cell the search dialog asked for: its range meets the range asked, its description holds the one asked.
function hit(c) {
	return (!found.fposid || (c.tposid || "") >= found.fposid) && (!found.tposid || (c.fposid || "") <= found.tposid) && (c.posdesc || "").indexOf(found.posdesc) >= 0 && !!(c.fposid || c.posdesc);
}
function dialogBack(v) {
	if (v.layoutno != layoutno) location.href = "aimposlayoutlist.aspx?layoutno=" + encodeURIComponent(v.layoutno) + "&find=" + encodeURIComponent(JSON.stringify(v));
	else { found = v; draw(); }
}
function save(editmode) {
	keep();
	var h = imValues(document.forms.head), lines = [];
	h.editmode = editmode; h.createby = user; h.lasteditby = user;
	for (var i = 1; i <= Number(h.cellrow); i++) {
		var l = { sortno: i, createby: user, lasteditby: user };
		for (var j = 0; j < Number(h.cellcolumn); j++) {
			var c = cells[j + "," + i] || {};
			for (var n in names) l[n + "_" + j] = c[n] || "";
			l["posindex_" + j] = j + "," + i;
		}
		lines.push(l);
	}
	imPost("aimposlayoutsave.aspx", imDoc(h, lines)).then(function (text) {
		if (imAnswer(text)) location.href = "aimposlayoutlist.aspx" + (editmode == "3" ? "" : "?layoutno=" + encodeURIComponent(h.layoutno));
	});
}
if (layoutno) {
	var doc = imXml("<%=HttpUtility.JavaScriptStringEncode(layoutno == "" ? "" : renrato.Components.IM.VAimposlayout.Getitem(layoutno, (string)Session["DBStr"]))%>"), head = imRows(doc)[0];
	if (head) {
		mode = "2";
		imFill(document.forms.head, imAttrs(head));
		document.forms.head.layoutno.readOnly = true;
		imRows(doc, head).forEach(function (r) {
			var a = imAttrs(r);
			for (var j = 0; "posindex_" + j in a; j++) cells[a["posindex_" + j]] = { fposid: a["fposid_" + j], tposid: a["tposid_" + j], posdesc: a["posdesc_" + j] };
		});
		found = JSON.parse(new URLSearchParams(location.search).get("find") || "{}");
	} else document.forms.head.layoutno.value = layoutno;
}
draw();
</script>
</body></html>
