<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimprojectscheinfoRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("projectscheinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("projectscheinfo")%>: <%=Server.HtmlEncode(refno)%></h3>
<form id="range" onsubmit="return false">
<%=Tag("duerange")%> <input name="fduedt" type="date" value="<%=fduedt%>"> - <input name="tduedt" type="date" value="<%=tduedt%>">
<select name="analysistype"><option value="0"><%=Tag("reschedule")%></option><option value="1"><%=Tag("curschedule")%></option></select>
<button type="button" id="refresh" onclick="first = true; load()"><%=Tag("refresh")%></button>
<button type="button" onclick="go(-1)">&lt;</button> <span id="page"></span> <button type="button" onclick="go(1)">&gt;</button>
</form>
<div id="answer"></div>
<div id="rpt"></div>
<div id="sub"></div>
<script>
var refno = "<%=HttpUtility.JavaScriptStringEncode(refno)%>", pagetime = Number("<%=pagetime%>") || 0, pagesize = Number("<%=pagesize%>") || 10, cwidth = Number("<%=cwidth%>") || 120;
var on = { ifshowppartno: "<%=ifshowppartno%>", ifshowpdqty: "<%=ifshowpdqty%>", ifshownoqty: "<%=ifshownoqty%>", isdeptdesc: "<%=isdeptdesc%>" };
for (var k in on) on[k] = /^(true|1)$/i.test(on[k]);
// style 1 done, 2 started, 3 not started, 4 overdue (GetRpt leaves out the steps whose colour is switched off)
var colours = ["", "green", "yellow", "blue", "red"];
var form = document.forms.range, pageno = 0, pages = 1, first = true, load;
function day(n) { return new Date(Date.now() + n * 864e5).toISOString().substr(0, 10); }
if (form.fduedt.value < "1901") form.fduedt.value = day(-Number("<%=histday%>"));
if (form.tduedt.value < "1901") form.tduedt.value = day(Number("<%=days%>"));
var cols = [["sortno", "<%=Tag("sortno")%>"], ["pdno", "<%=Tag("pdno")%>"], ["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"], ["batno", "<%=Tag("batno")%>"],
	on.isdeptdesc ? ["deptdesc", "<%=Tag("deptdesc")%>"] : ["vendno", "<%=Tag("vendno")%>"], ["duedt", "<%=Tag("duedt")%>"]]
	.concat(on.ifshowpdqty ? [["pdqty", "<%=Tag("pdqty")%>"]] : [], on.ifshownoqty ? [["noqty", "<%=Tag("nosendqty")%>"]] : []);
// the schedule is made again (analysistype 0) when the dashboard opens or on refresh if so chosen; the rotation shows the current one
function url() {
	var a = first ? form.analysistype.value : "1";
	if (first) pageno = 0;
	first = false;
	return "aimprojectscheinfoRptitem.aspx?refno=" + encodeURIComponent(refno) + "&fduedt=" + form.fduedt.value + "&tduedt=" + form.tduedt.value
		+ "&sortby=<%=sortby%>&pageno=" + pageno + "&pagesize=" + pagesize + "&analysistype=" + a;
}
function step(a, n) {
	return imEscape((on.ifshowppartno && a["ppartno_" + n] ? a["ppartno_" + n] + " > " : "") + a["cpartno_" + n]) + "<br>" + imEscape(a["cpartdesc_" + n]) + "<br>" + imEscape(a["duedt_" + n]) + " " + a["qty_" + n]
		+ (on.ifshowpdqty ? " / " + a["pdqty_" + n] : "") + (on.ifshownoqty ? " (" + a["nosendqty_" + n] + ")" : "");
}
function stepRow(a) {
	for (var n = 1, h = ""; a["cpartno_" + n] != null; n++) h += "<td style='width:" + cwidth + "px' class='" + colours[Number(a["style_" + n])] + "'>" + step(a, n) + "</td>";
	return h;
}
function draw(doc, text) {
	var error = imError(text);
	imAnswer(error);
	if (error || !doc) return;
	var info = doc.getElementsByTagName("pageinfo")[0], rows = imRows(doc), h = "", n = 1;
	pageno = Number(info.getAttribute("pageno")); pages = Math.max(1, Math.ceil(Number(info.getAttribute("recordcount")) / pagesize));
	document.getElementById("page").textContent = (pageno + 1) + " / " + pages;
	rows.forEach(function (r, i) {
		var a = imAttrs(r), s = stepRow(a);
		n = Math.max(n, s.split("<td").length - 1);
		h += "<tr data-i='" + i + "'>" + cols.map(function (c) { return "<td>" + imEscape(imValue(a[c[0]] || "")) + "</td>"; }).join("") + s + "</tr>";
	});
	document.getElementById("rpt").innerHTML = "<table class='grid'><tr>" + cols.map(function (c) { return "<th>" + c[1] + "</th>"; }).join("")
		+ "<th colspan='" + n + "'><%=Tag("steps")%></th></tr>" + h + "</table>";
	Array.prototype.forEach.call(document.querySelectorAll("#rpt tr[data-i]"), function (tr) { tr.onclick = function () { sub(imAttrs(rows[tr.getAttribute("data-i")])); }; });
}
// the machine schedule of one line (GetbRptSub): all its steps
function sub(o) {
	imGet("aimprojectscheinfoRptitem.aspx?sub=1&refno=" + encodeURIComponent(refno) + "&seqno=" + o.seqno).then(function (text) {
		var r = /^\s*</.test(text) ? imRows(imXml(text))[0] : null;
		document.getElementById("sub").innerHTML = "<h4>" + imEscape(o.pdno + " " + o.partno) + "</h4><table class='grid'><tr>" + (r ? stepRow(imAttrs(r)) : "") + "</tr></table>";
	});
}
function go(d) { pageno = (pageno + d + pages) % pages; load(); }
load = imReport(url, 0, draw);
if (pagetime > 0) setInterval(function () { go(1); }, pagetime * 1000);
</script>
</body></html>
