<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimscenevendInfoRpt" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8"><title><%=Tag("scenevendinfo")%></title><link rel="stylesheet" href="../../IncludeFile/im.css">
<style>#rpt td { min-width: <%=cwidth%>px; } #rpt tr[data-i] { cursor: pointer; }</style><script src="../../IncludeFile/im.js"></script></head>
<body>
<h3><%=Tag("scenevendinfo")%> <%=Server.HtmlEncode(refno)%></h3>
<p id="info"><%=Tag("fvendno")%> <%=Server.HtmlEncode(fvendno + " - " + tvendno)%> | <%=Tag("times")%> <%=timess%> | <%=Tag("pagetime")%> <%=pagetime%>
| <%=Tag("planmater")%> <%=planmater%> | <%=Tag("isoutdata")%> <%=isoutdata%> | <%=Tag("isrehost")%> <%=isrehost%> <%=Server.HtmlEncode(rehostno)%> | <%=isdms == "True" ? Server.HtmlEncode(dmsurl) : ""%> | <span id="page"></span></p>
<form id="find" onsubmit="find(); return false">
<select name="sortby" onchange="resort()"><option value="0"><%=Tag("sortvend")%></option><option value="1"><%=Tag("sortdue")%></option><option value="2"><%=Tag("sortorder")%></option><option value="3"><%=Tag("sortppart")%></option><option value="4"><%=Tag("sortbatch")%></option></select>
<%=Tag("fbatno")%> <input name="fbatno" size="8"> <input name="tbatno" size="8"> <%=Tag("oddaterange")%> <input name="fdate" type="date"> <input name="tdate" type="date">
<%=Tag("duedtrange")%> <input name="fduedt" type="date"> <input name="tduedt" type="date"> <%=Tag("ppartno")%> <input name="ppartno" size="8"> <button><%=Tag("search")%></button></form>
<div id="answer"></div><div id="rpt"></div>
<script>
var refno = "<%=HttpUtility.JavaScriptStringEncode(refno)%>", user = "<%=HttpUtility.JavaScriptStringEncode((string)Session["USERNO"])%>", outdata = /^true$/i.test("<%=isoutdata%>");
var size = Number("<%=pagesize%>") || 20, picno = Number("<%=picno%>") || 0, times = Number("<%=timess%>") || 0, page = -1, count = 0, regen = 0, rows = [];
var base = "aimscenevendRptItem.aspx?refno=" + encodeURIComponent(refno) + "&fvendno=<%=HttpUtility.UrlEncode(fvendno)%>&tvendno=<%=HttpUtility.UrlEncode(tvendno)%>&isoutdata=<%=isoutdata%>&userno=" + encodeURIComponent(user) + "&pagesize=" + size;
var form = document.forms.find, flags = { isgetmat: "<%=Tag("isgetmat")%>", isnogetmat: "<%=Tag("isnogetmat")%>", isnomat: "<%=Tag("isnomat")%>", isbeyondmat: "<%=Tag("isbeyondmat")%>" };
form.sortby.value = "<%=sortby%>";
function on(v) { return /^(true|1)$/i.test(v); }
var cols = [["vendno", "<%=Tag("vendno")%>"], ["vendname", "<%=Tag("vendname")%>"], ["pdno", "<%=Tag("pdno")%>"]].concat(on("<%=isord%>") ? [["odno", "<%=Tag("odno")%>"]] : [],
	[["batno", "<%=Tag("batno")%>"], ["partno", "<%=Tag("partno")%>"], ["partdesc", "<%=Tag("partdesc")%>"]],
	on("<%=isbom%>") ? [["ppartno", "<%=Tag("ppartno")%>"], ["ppartdesc", "<%=Tag("ppartdesc")%>"], ["psizes", "<%=Tag("psizes")%>"]] : [],
	[["sdate", "<%=Tag("sdate")%>"], ["duedt", "<%=Tag("duedt")%>"], ["pdqty", "<%=Tag("pdqty")%>"], ["sendqty", "<%=Tag("sendqty")%>"], ["backqty", "<%=Tag("backqty")%>"],
	["nosendqty", "<%=Tag("nosendqty")%>"], ["mat", "<%=Tag("materials")%>"], ["statemode", "<%=Tag("statemode")%>"], ["att", "<%=Tag("attachments")%>"]], picno > 0 ? [["", "<%=Tag("pictures")%>"]] : []);
// red: due and still to send; yellow: materials missing; green: started (state 1); blue: the step before started (2)
function colour(a) {
	return Number(a.nosendqty) > 0 && a.duedt && a.duedt.substr(0, 10) < new Date().toISOString().substr(0, 10) ? "red" : on(a.isnogetmat) ? "yellow" : a.statemode == "1" ? "green" : a.statemode == "2" ? "blue" : "";
}
function url(style, extra) { return base + "&style=" + style + "&sortby=" + form.sortby.value + "&pageno=" + Math.max(page, 0) + (extra || ""); }
function next() {
	page = count > 0 && page + 1 < Math.ceil(count / size) ? page + 1 : 0;
	var now = Date.now(), all = !regen || times > 0 && now - regen > times * 60000;
	if (all) regen = now;
	return url("", "&analysistype=" + (all ? "0" : "1"));
}
// the next page every pagetime seconds, regenerated every timess minutes (rows from Excel get their numbers from a re-sort)
function load() {
	var u = next();
	imGet(u).then(function (t) { return outdata && /analysistype=0/.test(u) && !imError(t) ? imGet(url(2)) : t; }).then(function (t) { draw(/^\s*</.test(t) ? imXml(t) : null, t); });
}
function draw(doc, text) {
	if (!doc || imError(text)) { imAnswer(imError(text) || text); return; }
	var info = doc.getElementsByTagName("pageinfo")[0];
	count = info ? Number(info.getAttribute("recordcount")) : 0;
	page = info ? Number(info.getAttribute("pageno")) : 0;
	rows = imRows(doc).map(imAttrs);
	rows.forEach(function (a) {
		a.mat = Object.keys(flags).filter(function (f) { return on(a[f]); }).map(function (f) { return flags[f]; }).join(", ");
		a.att = [["isbapic", "filename1"], ["isodpic", "odfilename"], ["ispdfile", "pdfilename"], ["ispdpic", "pdpicname"]].filter(function (f) { return on(a[f[0]]); }).map(function (f) { return a[f[1]]; }).join(", ");
	});
	imTable(document.getElementById("rpt"), rows, cols, colour, toggle);
	document.getElementById("page").textContent = (page + 1) + "/" + (Math.ceil(count / size) || 1) + " (" + count + ")";
	if (picno > 0) imGet(url(1)).then(function (t) { imPicCells(document.getElementById("rpt"), rows, imPicMap(t), picno, function (a) { return a.ppartno; }); });
}
// a click on a line switches its state (1 <-> 9)
function toggle(a) {
	if (a.pdseqno) imGet(url(4, "&pdseqno=" + encodeURIComponent(a.pdseqno) + "&statemode=" + a.statemode)).then(function () { page--; load(); });
}
function resort() { imGet(url(2)).then(function () { page--; load(); }); }
function find() {
	page = 0;
	imGet(url(3, ["fbatno", "tbatno", "fdate", "tdate", "fduedt", "tduedt", "ppartno"].map(function (f) { return "&" + f + "=" + encodeURIComponent(form[f].value); }).join(""))).then(function (t) { draw(/^\s*</.test(t) ? imXml(t) : null, t); });
}
load();
if (Number("<%=pagetime%>") > 0) setInterval(load, Number("<%=pagetime%>") * 1000);
</script>
</body></html>
