<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimProcessInfoRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("processinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("processinfo")%>: <%=Server.HtmlEncode(refno)%></h3>
<form id="range" onsubmit="return false">
<%=Tag("oddate")%> <input name="fromdate" type="date" value="<%=fromdate%>"> - <input name="todate" type="date" value="<%=todate%>">
<%=Tag("duedt")%> <input name="fromduedt" type="date" value="<%=fromduedt%>"> - <input name="toduedt" type="date" value="<%=toduedt%>">
<button type="button" id="refresh" onclick="regen = 0; load()"><%=Tag("refresh")%></button>
<button type="button" id="prev" onclick="go(-1)">&lt;</button> <span id="page"></span> <button type="button" id="next" onclick="go(1)">&gt;</button>
</form>
<div id="answer"></div>
<div id="rpt"></div>
<div id="sub"></div>
<script>
var refno = "<%=HttpUtility.JavaScriptStringEncode(refno)%>", user = "<%=HttpUtility.JavaScriptStringEncode((string)Session["USERNO"])%>";
var times = Number("<%=timess%>") || 0, pagetime = Number("<%=pagetime%>") || 0, pagesize = Number("<%=pagesize%>") || 10, ranks = Number("<%=ranks%>") || 5, cwidth = Number("<%=cwidth%>") || 120;
var on = { iscustname: "<%=iscustname%>", isodref: "<%=isodref%>", ifshowppartno: "<%=ifshowppartno%>", ifshowpdqty: "<%=ifshowpdqty%>", ifshownoqty: "<%=ifshownoqty%>" };
for (var k in on) on[k] = /^(true|1)$/i.test(on[k]);
// style 1 done, 2 started, 3 not started, 4 overdue, drawn where its switch is on
var colours = ["", "green", "yellow", "blue", "red"], switches = ["", "<%=isgreen%>", "<%=isyellow%>", "<%=isblue%>", "<%=isred%>"];
function cls(style) { return /^(true|1)$/i.test(switches[Number(style)] || "") ? colours[Number(style)] : ""; }
var form = document.forms.range, pageno = 0, pages = 1, regen = 0, load;
Array.prototype.forEach.call(form.querySelectorAll("[type=date]"), function (el) { if (el.value < "1901") el.value = ""; });
function day(n) { var d = new Date(Date.now() + n * 864e5); return d.toISOString().substr(0, 10); }
if (Number("<%=histday%>") > 0) form.fromduedt.value = day(-Number("<%=histday%>"));
if (Number("<%=days%>") > 0) form.toduedt.value = day(Number("<%=days%>"));
var cols = [["custno", "<%=Tag("custno")%>"]].concat(on.iscustname ? [["custname", "<%=Tag("custname")%>"]] : [], [["odno", "<%=Tag("odno")%>"]],
	on.isodref ? [["odref", "<%=Tag("odref")%>"]] : [], [["batno", "<%=Tag("batno")%>"], ["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"], ["ordqty", "<%=Tag("ordqty")%>"], ["duedt", "<%=Tag("duedt")%>"]]);
// the order list is made again (analysistype 0) at the start, on refresh and every `times` minutes; the page's steps by GetRpt
function url() {
	var f = imValues(form), a = !regen || times > 0 && Date.now() - regen >= times * 60000 ? 0 : 1, q = "aimProcessRptItem.aspx?refno=" + encodeURIComponent(refno);
	if (!a) { regen = Date.now(); pageno = 0; }
	["fromdate", "todate", "fromduedt", "toduedt"].forEach(function (n) { q += "&" + n + "=" + f[n]; });
	return q + "&sortby=<%=sortby%>&isoutdata=<%=isoutdata%>&pageno=" + pageno + "&pagesize=" + pagesize + "&analysistype=" + a;
}
function step(a, n) {
	return imEscape((on.ifshowppartno && a["ppartno_" + n] ? a["ppartno_" + n] + " > " : "") + a["cpartno_" + n]) + "<br>" + imEscape(a["cpartdesc_" + n]) + "<br>" + imEscape(a["duedt_" + n]) + " " + a["qty_" + n]
		+ (on.ifshowpdqty ? " / " + a["pdqty_" + n] : "") + (on.ifshownoqty ? " (" + a["nosendqty_" + n] + ")" : "");
}
function draw(doc, text) {
	var info = doc && doc.getElementsByTagName("pageinfo")[0], rows = info && imRows(doc), h = "<table class='grid'><tr>";
	if (!info) { imAnswer(text.replace(/^<\?xml[^>]*>/, "")); return; }
	pageno = Number(info.getAttribute("pageno")); pages = Math.max(1, Math.ceil(Number(info.getAttribute("recordcount")) / pagesize));
	document.getElementById("page").textContent = (pageno + 1) + " / " + pages;
	cols.forEach(function (c) { h += "<th>" + c[1] + "</th>"; });
	for (var n = 1; n <= ranks; n++) h += "<th style='width:" + cwidth + "px'>" + n + "</th>";
	rows.forEach(function (r, i) {
		var a = imAttrs(r);
		h += "<tr data-i='" + i + "'>" + cols.map(function (c) { return "<td>" + imEscape(imValue(a[c[0]] || "")) + "</td>"; }).join("");
		for (var n = 1; n <= ranks; n++) h += a["cpartno_" + n] == null ? "<td></td>" : "<td class='" + cls(a["style_" + n]) + "'>" + step(a, n) + "</td>";
	});
	document.getElementById("rpt").innerHTML = h + "</table>";
	Array.prototype.forEach.call(document.querySelectorAll("#rpt tr[data-i]"), function (tr) { tr.onclick = function () { sub(imAttrs(rows[tr.getAttribute("data-i")])); }; });
}
// one order's steps level by level (GetbRptSub)
function sub(o) {
	imGet("aimProcessRptItem.aspx?sub=1&refno=" + encodeURIComponent(refno) + "&seqno=" + o.seqno).then(function (text) {
		var r = /^\s*</.test(text) ? imRows(imXml(text))[0] : null, a = imAttrs(r), steps = [];
		for (var n = 1; n <= Number(a.numorder || 0); n++) steps.push({ curlevel: a["curlevel_" + n], ppartno: a["ppartno_" + n], cpartno: a["cpartno_" + n], cpartdesc: a["cpartdesc_" + n],
			duedt: a["duedt_" + n], qty: a["qty_" + n], pdqty: a["pdqty_" + n], nosendqty: a["nosendqty_" + n], style: a["style_" + n] });
		document.getElementById("sub").innerHTML = "<h4>" + imEscape(o.odno + " " + o.partno) + "</h4><div></div>";
		imTable(document.getElementById("sub").lastChild, steps, [["curlevel", "<%=Tag("curlevel")%>"], ["ppartno", "<%=Tag("parentpart")%>"], ["cpartno", "<%=Tag("partno")%>"],
			["cpartdesc", "<%=Tag("partdesc")%>"], ["duedt", "<%=Tag("duedt")%>"], ["qty", "<%=Tag("qty")%>"], ["pdqty", "<%=Tag("producedqty")%>"], ["nosendqty", "<%=Tag("pdbalance")%>"]], function (s) { return cls(s.style); });
	});
}
function go(d) { pageno = (pageno + d + pages) % pages; load(); }
imGet("aimProcessCheckUse.aspx?refno=" + encodeURIComponent(refno) + "&userno=" + encodeURIComponent(user)).then(function (text) {
	if (text.trim() != "one") { imAnswer("<%=Tag("noright")%>"); return; }
	load = imReport(url, 0, draw);
	if (pagetime > 0) setInterval(function () { go(1); }, pagetime * 1000);
});
</script>
</body></html>
