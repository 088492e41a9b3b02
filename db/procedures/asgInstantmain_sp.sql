-- Instant materials board (VAsgInstant). The rows of a configuration are the quantities of its season parts (the finished
-- parts: production-order, sales-order and stock parent parts; a purchase line's through its batch) in eight sections
-- (Instant): 1 materials required by the production orders, 2 purchased, 3 in stock, 4 received, 5 inspected (passed),
-- 6 returned, 7 sold (sales orders, contract range fctno7..tctno7), 8 still to make in the production orders.
-- Each section takes the documents of its part (material) range, season-part range, vendor and dates fdate..tdate; an empty
-- bound (NULL, '' or 1900-01-01) is open; a lock date keeps the section at that date instead of tdate. Section 3 also takes
-- the store range and store type. With iftranvend the rows are per vendor, otherwise per season part only.
-- @ifrun '': full refresh (createdt = now); rows held by a cushion document (iflock = 1) stay as they are.
-- @ifrun 'yes' (the caller's NVarChar(2) parameter sends 'ye'): the rows with the header's colour switches and their style:
-- 2 yellow held by a cushion document, 4 red materials required beyond the season part's stock, 3 blue held at the
-- section's lock date, 1 green.
CREATE PROCEDURE asgInstantmain_sp
	@refno1 nvarchar(20),
	@ifrun nvarchar(2)
AS
BEGIN
	IF isnull(@ifrun, '') <> ''
	BEGIN
		SELECT a.seqno, a.Instant, a.seapartno, a.seapartdesc, a.vendno, a.vendname, a.dodt, a.lockdate, a.weight3, a.unitdesc,
			a.curdesc, a.iflock, a.remark, a.createdt, h.isgreen, h.isblue, h.isyellow, h.isred,
			CASE WHEN a.iflock = 1 THEN 2
				WHEN a.Instant = '1' AND a.weight3 > isnull((SELECT sum(s.weight3) FROM asgInstantmaini s
					WHERE s.refno = a.refno AND s.Instant = '3' AND s.seapartno = a.seapartno), 0) THEN 4
				WHEN a.lockdate IS NOT NULL THEN 3 ELSE 1 END AS style
		FROM asgInstantmaini a INNER JOIN asgInstanth h ON h.refno = a.refno
		WHERE a.refno = @refno1
		ORDER BY a.Instant, a.seapartno, a.vendno
		RETURN
	END

	DECLARE @fstoreno nvarchar(30), @tstoreno nvarchar(30), @storetype nvarchar(20), @fctno nvarchar(30), @tctno nvarchar(30), @byvend bit
	SELECT @fstoreno = isnull(fstoreno3, ''), @tstoreno = isnull(tstoreno3, ''), @storetype = isnull(storetype, ''),
		@fctno = isnull(fctno7, ''), @tctno = isnull(tctno7, ''), @byvend = isnull(iftranvend, 0)
	FROM asgInstanth WHERE refno = @refno1

	-- the sections' ranges
	CREATE TABLE #s (n int, fp nvarchar(30), tp nvarchar(30), fs nvarchar(30), ts nvarchar(30), fd datetime, td datetime, ld datetime, vn nvarchar(30))
	INSERT INTO #s SELECT 1, fpartno1, tpartno1, fseapartno1, tseapartno1, fdate1, tdate1, lockdate1, vendno1 FROM asgInstanth WHERE refno = @refno1
	INSERT INTO #s SELECT 2, fpartno2, tpartno2, fseapartno2, tseapartno2, fdate2, tdate2, lockdate2, vendno2 FROM asgInstanth WHERE refno = @refno1
	INSERT INTO #s SELECT 3, fpartno3, tpartno3, fseapartno3, tseapartno3, fdate3, tdate3, lockdate3, vendno3 FROM asgInstanth WHERE refno = @refno1
	INSERT INTO #s SELECT 4, fpartno4, tpartno4, fseapartno4, tseapartno4, fdate4, tdate4, lockdate4, vendno4 FROM asgInstanth WHERE refno = @refno1
	INSERT INTO #s SELECT 5, fpartno5, tpartno5, fseapartno5, tseapartno5, fdate5, tdate5, lockdate5, vendno5 FROM asgInstanth WHERE refno = @refno1
	INSERT INTO #s SELECT 6, fpartno6, tpartno6, fseapartno6, tseapartno6, fdate6, tdate6, lockdate6, vendno6 FROM asgInstanth WHERE refno = @refno1
	INSERT INTO #s SELECT 7, '', '', fseapartno7, tseapartno7, fdate7, tdate7, lockdate7, '' FROM asgInstanth WHERE refno = @refno1
	INSERT INTO #s SELECT 8, '', '', fseapartno8, tseapartno8, fdate8, tdate8, lockdate8, vendno8 FROM asgInstanth WHERE refno = @refno1
	UPDATE #s SET fp = isnull(fp, ''), tp = isnull(tp, ''), fs = isnull(fs, ''), ts = isnull(ts, ''), vn = isnull(vn, ''),
		fd = isnull(fd, '1900-01-01'), ld = CASE WHEN year(ld) > 1900 THEN ld END
	UPDATE #s SET td = CASE WHEN ld IS NOT NULL THEN ld ELSE isnull(td, '1900-01-01') END

	-- the documents: section, season part, part, vendor, date, quantity (purchase lines find their season part later)
	CREATE TABLE #d (n int, seapartno nvarchar(30), partno nvarchar(30), batno nvarchar(30), vendno nvarchar(30), dodt datetime, qty float)
	INSERT INTO #d SELECT 1, i.partno, m.partno, '', h.vendno, h.dodt, m.reqqty
	FROM apdprodh h INNER JOIN apdprodi i ON i.pdno = h.pdno INNER JOIN apdprodmat m ON m.pdseqno = '{' + convert(varchar(36), i.seqno) + '}'
	INSERT INTO #d SELECT 2, '', p.partno, p.batno, h.vendno, h.dodt, p.qty
	FROM apuordh h INNER JOIN apuordi p ON p.puno = h.puno
	INSERT INTO #d SELECT 3, s.ppartno, s.partno, '', s.vendno, s.indate, s.qty
	FROM aststock s
	WHERE (@fstoreno = '' OR s.storeno >= @fstoreno) AND (@tstoreno = '' OR s.storeno <= @tstoreno) AND (@storetype = '' OR s.storetpno = @storetype)
	INSERT INTO #d SELECT 4, '', p.partno, p.batno, h.vendno, gh.dodt, g.sendqty
	FROM apigeth gh INNER JOIN apigeti g ON g.pigetno = gh.pigetno
	INNER JOIN apuordi p ON g.oseqno = '{' + convert(varchar(36), p.seqno) + '}' INNER JOIN apuordh h ON h.puno = p.puno
	INSERT INTO #d SELECT 5, '', p.partno, p.batno, h.vendno, ch.dodt, c.sendqty - isnull(c.badqty, 0)
	FROM apichkh ch INNER JOIN apichki c ON c.pichkno = ch.pichkno
	INNER JOIN apuordi p ON c.oseqno = '{' + convert(varchar(36), p.seqno) + '}' INNER JOIN apuordh h ON h.puno = p.puno
	INSERT INTO #d SELECT 6, '', p.partno, p.batno, h.vendno, b.dodt, b.sendqty
	FROM apibacki b INNER JOIN apuordi p ON b.oseqno = '{' + convert(varchar(36), p.seqno) + '}' INNER JOIN apuordh h ON h.puno = p.puno
	INSERT INTO #d SELECT 7, o.partno, o.partno, '', '', oh.oddate, o.qty
	FROM asaordh oh INNER JOIN asaordi o ON o.odno = oh.odno
	WHERE (@fctno = '' OR oh.odno >= @fctno) AND (@tctno = '' OR oh.odno <= @tctno)
	INSERT INTO #d SELECT 8, i.partno, i.partno, '', h.vendno, h.dodt, isnull(i.pdqty, 0) - isnull(i.finqty, 0)
	FROM apdprodh h INNER JOIN apdprodi i ON i.pdno = h.pdno
	WHERE isnull(i.finished, 0) = 0
	UPDATE d SET seapartno = i.partno FROM #d d INNER JOIN apdprodi i ON i.batno = d.batno WHERE d.batno <> ''
	UPDATE #d SET seapartno = isnull(seapartno, ''), vendno = isnull(vendno, '')
	DELETE d FROM #d d INNER JOIN #s s ON s.n = d.n WHERE s.vn <> '' AND d.vendno <> s.vn
	IF @byvend = 0
		UPDATE #d SET vendno = ''

	DELETE asgInstantmaini WHERE refno = @refno1 AND isnull(iflock, 0) = 0
	UPDATE asgInstantmaini SET createdt = getdate() WHERE refno = @refno1

	INSERT INTO asgInstantmaini (refno, Instant, seapartno, seapartdesc, vendno, vendname, dodt, lockdate, weight3, unitdesc, iflock, createdt)
	SELECT @refno1, convert(varchar(2), d.n), d.seapartno, isnull(max(sp.partdesc), ''), d.vendno, isnull(max(v.vendname), ''), max(d.dodt),
		s.ld, sum(d.qty), isnull(max(u.unitdesc), ''), 0, getdate()
	FROM #d d INNER JOIN #s s ON s.n = d.n
	LEFT OUTER JOIN abaproddocu sp ON sp.partno = d.seapartno
	LEFT OUTER JOIN abaproddocu m ON m.partno = d.partno
	LEFT OUTER JOIN abaunit u ON u.unitno = m.unit
	LEFT OUTER JOIN aacvend v ON v.vendno = d.vendno
	WHERE (s.fp = '' OR d.partno >= s.fp) AND (s.tp = '' OR d.partno <= s.tp)
		AND (s.fs = '' OR d.seapartno >= s.fs) AND (s.ts = '' OR d.seapartno <= s.ts)
		AND (year(s.fd) <= 1900 OR datediff(day, s.fd, d.dodt) >= 0)
		AND (year(s.td) <= 1900 OR datediff(day, s.td, d.dodt) <= 0)
		AND NOT EXISTS (SELECT k.refno FROM asgInstantmaini k WHERE k.refno = @refno1 AND k.Instant = convert(varchar(2), d.n)
			AND k.seapartno = d.seapartno AND k.vendno = d.vendno)
	GROUP BY d.n, d.seapartno, d.vendno, s.ld
	HAVING sum(d.qty) <> 0
END
