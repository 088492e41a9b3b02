// Shared script of the IM views: the rowset XML round trip (a form filled from a Getitem row, the edited rows posted
// to a save page as <xml><rs:data><z:row editmode=".." ...>lines</z:row></rs:data></xml>) and the dashboards' reload.
var RS = "urn:schemas-microsoft-com:rowset", Z = "#RowsetSchema";

function imXml(text) { return new DOMParser().parseFromString(text, "text/xml"); }

// The z:row elements under rs:data, or under a given row (its lines).
function imRows(doc, parent) {
	var p = parent || doc.getElementsByTagNameNS(RS, "data")[0];
	return p ? Array.prototype.filter.call(p.childNodes, function (n) { return n.namespaceURI == Z && n.localName == "row"; }) : [];
}

function imAttrs(row) {
	var o = {};
	if (row) for (var i = 0; i < row.attributes.length; i++) o[row.attributes[i].name] = row.attributes[i].value;
	return o;
}

function imGet(url) {
	return fetch(url, { credentials: "same-origin" }).then(function (r) { return r.text(); });
}

function imPost(url, body) {
	return fetch(url, { method: "POST", credentials: "same-origin", headers: { "Content-Type": "text/xml" }, body: body })
		.then(function (r) { return r.text(); });
}

// Dates come as 2024-05-01T00:00:00+08:00: the views show the day.
function imValue(v) { return /^\d{4}-\d\d-\d\dT/.test(v) ? v.substr(0, 10) : v; }

// Fills the named fields of a form from a row's attributes (check boxes from true/1).
function imFill(form, attrs) {
	Array.prototype.forEach.call(form.elements, function (el) {
		if (!el.name || !(el.name in attrs)) return;
		var v = imValue(attrs[el.name]);
		if (el.type == "checkbox") el.checked = (v == "true" || v == "1");
		else if (el.type == "radio") el.checked = (el.value == v);
		else el.value = v;
	});
}

// The named fields of a form as attributes (check boxes as 1/0).
function imValues(form) {
	var o = {};
	Array.prototype.forEach.call(form.elements, function (el) {
		if (!el.name || (el.type == "radio" && !el.checked)) return;
		o[el.name] = el.type == "checkbox" ? (el.checked ? "1" : "0") : el.value;
	});
	return o;
}

function imEscape(v) {
	return String(v == null ? "" : v).replace(/&/g, "&amp;").replace(/"/g, "&quot;").replace(/</g, "&lt;").replace(/>/g, "&gt;");
}

function imRowXml(attrs, lines) {
	var s = "<z:row";
	for (var k in attrs) s += " " + k + "=\"" + imEscape(attrs[k]) + "\"";
	if (!lines || !lines.length) return s + "/>";
	return s + ">" + lines.map(function (l) { return imRowXml(l); }).join("") + "</z:row>";
}

// The document a save page reads: the header row with its lines as child rows.
function imDoc(header, lines) {
	return "<xml xmlns:rs=\"" + RS + "\" xmlns:z=\"" + Z + "\"><rs:data>" + imRowXml(header, lines) + "</rs:data></xml>";
}

// Shows a save page's answer (ok:<key>, a number or the error text) in #answer; true when it is ok.
function imAnswer(text) {
	var el = document.getElementById("answer");
	if (el) el.textContent = text;
	return /^ok/.test(text);
}

// Draws rows as a table: cols = [[attribute, caption], ...]; rowClass(attrs) gives a row's class (its colour).
function imTable(el, rows, cols, rowClass, onclick) {
	var h = "<table class=\"grid\"><tr>" + cols.map(function (c) { return "<th>" + imEscape(c[1]) + "</th>"; }).join("") + "</tr>";
	rows.forEach(function (r, i) {
		var a = r.attributes ? imAttrs(r) : r;
		h += "<tr data-i=\"" + i + "\" class=\"" + (rowClass ? rowClass(a) : "") + "\">" +
			cols.map(function (c) { return "<td>" + imEscape(imValue(a[c[0]])) + "</td>"; }).join("") + "</tr>";
	});
	el.innerHTML = h + "</table>";
	if (onclick) Array.prototype.forEach.call(el.querySelectorAll("tr[data-i]"), function (tr) {
		tr.onclick = function () { onclick(rows[tr.getAttribute("data-i")]); };
	});
}

// The colour a style code means, where its switch is on: 1 green, 2 yellow, 3 blue, 4 red.
function imStyle(style, switches) {
	var names = ["", "green", "yellow", "blue", "red"], n = names[Number(style)] || "";
	return n && (!switches || /^(true|1)$/i.test(switches["is" + n])) ? n : "";
}

// A dashboard: loads its RptItem XML now and every pagetime seconds, and hands it to draw(doc, text).
function imReport(url, pagetime, draw) {
	function load() {
		imGet(typeof url == "function" ? url() : url).then(function (text) {
			draw(/^\s*</.test(text) ? imXml(text) : null, text);
		});
	}
	load();
	if (Number(pagetime) > 0) setInterval(load, Number(pagetime) * 1000);
	return load;
}

// A dialog hands its values to the page that opened it (that page's dialogBack(values)) and closes.
function imBack(values) {
	if (window.opener && window.opener.dialogBack) window.opener.dialogBack(values);
	window.close();
}

// The pictures of a TPS answer (rows partno, url: a *RptItem?style=1 page) by part number.
function imPicMap(text) {
	var m = {};
	if (/^\s*</.test(text)) imRows(imXml(text)).forEach(function (r) { var a = imAttrs(r); (m[a.partno] = m[a.partno] || []).push(a.url); });
	return m;
}

// Fills the last cell of each row imTable drew with up to n pictures of its part (pics from imPicMap, key(row) the part).
function imPicCells(el, rows, pics, n, key) {
	Array.prototype.forEach.call(el.querySelectorAll("tr[data-i]"), function (tr) {
		tr.lastChild.innerHTML = (pics[key(rows[tr.getAttribute("data-i")])] || []).slice(0, n)
			.map(function (u) { return "<img src=\"" + imEscape(u) + "\" height=\"48\">"; }).join("");
	});
}

// A <graph> (categories/category@name, dataset@seriesName@color with set@value, caption, yaxismin/maxvalue) as an SVG line chart.
function imChart(g) {
	var w = 360, h = 180, pal = ["36c", "939", "c60", "699", "960"], list = function (tag, el) { return Array.prototype.slice.call((el || g).getElementsByTagName(tag)); };
	var cats = list("category").map(function (c) { return c.getAttribute("name"); }), sets = list("dataset").map(function (d) {
		return { name: d.getAttribute("seriesName"), color: d.getAttribute("color"), v: list("set", d).map(function (s) { return Number(s.getAttribute("value")); }) };
	});
	var all = [].concat.apply([g.getAttribute("yaxisminvalue"), g.getAttribute("yaxismaxvalue")].filter(function (v) { return v; }).map(Number),
		sets.map(function (s) { return s.v; })).filter(isFinite);
	var lo = Math.min.apply(null, all), hi = Math.max.apply(null, all), n = Math.max(cats.length - 1, 1);
	if (!(hi > lo)) { lo = (lo || 0) - 1; hi = lo + 2; }
	function x(i) { return 40 + i * (w - 70) / n; }
	function y(v) { return h - 34 - (v - lo) * (h - 56) / (hi - lo); }
	var s = "<svg font-size='10' width='" + w + "' height='" + h + "'><text x='4' y='12'>" + imEscape(g.getAttribute("caption")) + "</text>"
		+ "<text x='2' y='" + y(hi) + "'>" + hi + "</text><text x='2' y='" + y(lo) + "'>" + lo + "</text>";
	cats.forEach(function (c, i) { s += "<text text-anchor='middle' x='" + x(i) + "' y='" + (h - 20) + "'>" + imEscape(c) + "</text>"; });
	sets.forEach(function (d, k) {
		var c = "#" + (d.color || pal[k % pal.length]);
		s += "<polyline fill='none' stroke='" + c + "' points='" + d.v.map(function (v, i) { return x(i) + "," + y(v); }).join(" ") + "'/>"
			+ d.v.map(function (v, i) { return "<circle r='2' fill='" + c + "' cx='" + x(i) + "' cy='" + y(v) + "'/>"; }).join("")
			+ "<text x='" + (4 + k * 70) + "' y='" + (h - 4) + "' fill='" + c + "'>" + imEscape(d.name) + "</text>";
	});
	return s + "</svg>";
}

// Chart panels: each row (title(attrs) as its heading) with the graphs of its item rows.
function imCharts(el, rows, title) {
	el.innerHTML = rows.map(function (r) {
		return "<div class='panel'><h4>" + imEscape(title(imAttrs(r))) + "</h4>"
			+ imRows(null, r).map(function (i) { var g = i.getElementsByTagName("graph")[0]; return g ? imChart(g) : ""; }).join("") + "</div>";
	}).join("");
}

// The error text of a *RptItem answer (its XML declaration followed by text, e.g. error:...), else "".
function imError(text) {
	var m = /^\s*(<\?[^>]*\?>)?\s*([^<\s][\s\S]*)$/.exec(text);
	return m ? m[2] : "";
}

// The rows of a rotating dashboard's next page (state.page and state.pages are kept in state); all rows when size is 0.
function imPage(rows, size, state) {
	state.pages = size > 0 ? Math.ceil(rows.length / size) || 1 : 1;
	state.page = state.page == null ? 0 : (state.page + 1) % state.pages;
	return size > 0 ? rows.slice(state.page * size, (state.page + 1) * size) : rows;
}
