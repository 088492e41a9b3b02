-- Instant order-status board: for the rows of one page (sortno in (@pageno*@pagesize, (@pageno+1)*@pagesize]) the plan
-- (first production order of the part and batch, its planned quantity), the status of each stage and its details
-- (apdforthwithmesssagei0..i9, oseqno = '{'+seqno+'}'; i3 the purchase receipts), then createdt = getdate(). A stage
-- compares a required quantity with the quantity done: 0 nothing required, 1 done, 2 partly done, 3 not started and not
-- yet due, 4 not done and overdue. Stages: stock on hand / open order quantity, batch planned / ordered, produced / planned,
-- purchase received / bought, incoming QC passed / bought, materials picked / required, in-process QC passed / planned,
-- outgoing QC passed / ordered, shipped / ordered; an unfinished one of these is 0 once the order is shipped. Last the
-- payment: gathered / receivable (aacgatheri), overdue past the date of a receivable still open.
-- Rows from Excel (isoutdata) keep their statuses: only createdt is stamped.
CREATE PROCEDURE aimprodsalesanalysis_sp
	@refno varchar(20),
	@pageno int,
	@pagesize int
AS
BEGIN
	DECLARE @f int, @t int, @isoutdata bit, @isordoutqty bit
	SET @f=@pageno*@pagesize
	SET @t=(@pageno+1)*@pagesize
	SELECT @isoutdata=isnull(isoutdata,0), @isordoutqty=isnull(isordoutqty,0) FROM apdforthwithmesssageh WHERE refno=@refno
	IF @isoutdata=1
	BEGIN
		UPDATE apdforthwithmesssagei SET createdt=getdate() WHERE refno=@refno AND sortno>@f AND sortno<=@t
		RETURN
	END

	CREATE TABLE #q (seqno uniqueidentifier, oseqno varchar(40), odno nvarchar(30), partno nvarchar(30), batno nvarchar(30), duedt datetime,
		ordqty float, sendqty float, stockqty float, onpuqty float, onpdqty float, ordoutqty float, planno nvarchar(30), planqty float,
		finqty float, puqty float, getqty float, iqcqty float, reqqty float, recqty float, pqcqty float, oqcqty float,
		requm float, finum float, recdate datetime)
	INSERT INTO #q (seqno, oseqno, odno, partno, batno, duedt, ordqty)
	SELECT seqno, '{'+convert(varchar(36), seqno)+'}', odno, partno, isnull(batno, ''), duedt, isnull(ordqty, 0)
	FROM apdforthwithmesssagei WHERE refno=@refno AND sortno>@f AND sortno<=@t

	UPDATE q SET
		sendqty=isnull((SELECT sum(b.qty) FROM asaotnotei b WHERE b.odno=q.odno AND b.partno=q.partno AND isnull(b.batno, '')=q.batno), 0),
		stockqty=isnull((SELECT sum(s.qty) FROM aststock s WHERE s.partno=q.partno), 0),
		onpuqty=isnull((SELECT sum(u.qty) FROM apuordi u WHERE u.partno=q.partno), 0)
			-isnull((SELECT sum(g.sendqty) FROM apigeti g INNER JOIN apuordi u ON g.oseqno='{'+convert(varchar(36), u.seqno)+'}' WHERE u.partno=q.partno), 0),
		onpdqty=isnull((SELECT sum(isnull(p.pdqty, 0)-isnull(p.finqty, 0)) FROM apdprodi p WHERE p.partno=q.partno), 0),
		ordoutqty=isnull((SELECT sum(o.qty) FROM asaordi o WHERE o.partno=q.partno), 0)
			-isnull((SELECT sum(b.qty) FROM asaotnotei b WHERE b.partno=q.partno), 0),
		planno=isnull((SELECT min(p.pdno) FROM apdprodi p WHERE p.partno=q.partno AND p.batno=q.batno), ''),
		planqty=isnull((SELECT sum(p.pdqty) FROM apdprodi p WHERE p.partno=q.partno AND p.batno=q.batno), 0),
		finqty=isnull((SELECT sum(p.finqty) FROM apdprodi p WHERE p.partno=q.partno AND p.batno=q.batno), 0),
		puqty=isnull((SELECT sum(u.qty) FROM apuordi u WHERE u.batno=q.batno), 0),
		getqty=isnull((SELECT sum(g.sendqty) FROM apigeti g INNER JOIN apuordi u ON g.oseqno='{'+convert(varchar(36), u.seqno)+'}' WHERE u.batno=q.batno), 0),
		iqcqty=isnull((SELECT sum(c.qty) FROM aqcchki c INNER JOIN aqcchkh h ON c.billno=h.billno WHERE h.billnotype='IQC' AND h.dook=1 AND h.batno=q.batno), 0),
		reqqty=isnull((SELECT sum(m.reqqty) FROM apdprodmat m INNER JOIN apdprodi p ON m.pdseqno='{'+convert(varchar(36), p.seqno)+'}' WHERE p.batno=q.batno), 0),
		recqty=isnull((SELECT sum(m.recqty) FROM apdprodmat m INNER JOIN apdprodi p ON m.pdseqno='{'+convert(varchar(36), p.seqno)+'}' WHERE p.batno=q.batno), 0),
		pqcqty=isnull((SELECT sum(c.qty) FROM aqcchki c INNER JOIN aqcchkh h ON c.billno=h.billno WHERE h.billnotype IN ('INPQC', 'OUTPQC') AND h.dook=1 AND h.batno=q.batno), 0),
		oqcqty=isnull((SELECT sum(c.qty) FROM aqcchki c INNER JOIN aqcchkh h ON c.billno=h.billno WHERE h.billnotype='OQC' AND h.dook=1 AND h.odno=q.odno AND c.partno=q.partno), 0),
		requm=isnull((SELECT sum(r.requm) FROM aacgatheri r WHERE r.odno=q.odno AND r.partno=q.partno), 0),
		finum=isnull((SELECT sum(r.finum) FROM aacgatheri r WHERE r.odno=q.odno AND r.partno=q.partno), 0),
		recdate=(SELECT min(r.recdate) FROM aacgatheri r WHERE r.odno=q.odno AND r.partno=q.partno AND isnull(r.finum, 0)<isnull(r.requm, 0)-0.0001)
	FROM #q q

	UPDATE a SET planno=q.planno, planqty=q.planqty,
		sttype=CASE WHEN q.ordqty-q.sendqty<=0.0001 THEN 0 WHEN q.stockqty>=q.ordqty-q.sendqty-0.0001 THEN 1 WHEN q.sendqty>=q.ordqty-0.0001 THEN 0 WHEN datediff(day, q.duedt, getdate())>0 THEN 4 WHEN q.stockqty>0.0001 THEN 2 ELSE 3 END,
		battype=CASE WHEN q.ordqty<=0.0001 THEN 0 WHEN q.planqty>=q.ordqty-0.0001 THEN 1 WHEN q.sendqty>=q.ordqty-0.0001 THEN 0 WHEN datediff(day, q.duedt, getdate())>0 THEN 4 WHEN q.planqty>0.0001 THEN 2 ELSE 3 END,
		pdtype=CASE WHEN q.planqty<=0.0001 THEN 0 WHEN q.finqty>=q.planqty-0.0001 THEN 1 WHEN q.sendqty>=q.ordqty-0.0001 THEN 0 WHEN datediff(day, q.duedt, getdate())>0 THEN 4 WHEN q.finqty>0.0001 THEN 2 ELSE 3 END,
		putype=CASE WHEN q.puqty<=0.0001 THEN 0 WHEN q.getqty>=q.puqty-0.0001 THEN 1 WHEN q.sendqty>=q.ordqty-0.0001 THEN 0 WHEN datediff(day, q.duedt, getdate())>0 THEN 4 WHEN q.getqty>0.0001 THEN 2 ELSE 3 END,
		iqctype=CASE WHEN q.puqty<=0.0001 THEN 0 WHEN q.iqcqty>=q.puqty-0.0001 THEN 1 WHEN q.sendqty>=q.ordqty-0.0001 THEN 0 WHEN datediff(day, q.duedt, getdate())>0 THEN 4 WHEN q.iqcqty>0.0001 THEN 2 ELSE 3 END,
		gttype=CASE WHEN q.reqqty<=0.0001 THEN 0 WHEN q.recqty>=q.reqqty-0.0001 THEN 1 WHEN q.sendqty>=q.ordqty-0.0001 THEN 0 WHEN datediff(day, q.duedt, getdate())>0 THEN 4 WHEN q.recqty>0.0001 THEN 2 ELSE 3 END,
		pqctype=CASE WHEN q.planqty<=0.0001 THEN 0 WHEN q.pqcqty>=q.planqty-0.0001 THEN 1 WHEN q.sendqty>=q.ordqty-0.0001 THEN 0 WHEN datediff(day, q.duedt, getdate())>0 THEN 4 WHEN q.pqcqty>0.0001 THEN 2 ELSE 3 END,
		oqctype=CASE WHEN q.ordqty<=0.0001 THEN 0 WHEN q.oqcqty>=q.ordqty-0.0001 THEN 1 WHEN q.sendqty>=q.ordqty-0.0001 THEN 0 WHEN datediff(day, q.duedt, getdate())>0 THEN 4 WHEN q.oqcqty>0.0001 THEN 2 ELSE 3 END,
		ottype=CASE WHEN q.ordqty<=0.0001 THEN 0 WHEN q.sendqty>=q.ordqty-0.0001 THEN 1 WHEN q.sendqty>=q.ordqty-0.0001 THEN 0 WHEN datediff(day, q.duedt, getdate())>0 THEN 4 WHEN q.sendqty>0.0001 THEN 2 ELSE 3 END,
		gptype=CASE WHEN q.requm<=0.0001 THEN 0 WHEN q.finum>=q.requm-0.0001 THEN 1 WHEN datediff(day, q.recdate, getdate())>0 THEN 4 WHEN q.finum>0.0001 THEN 2 ELSE 3 END,
		createdt=getdate()
	FROM apdforthwithmesssagei a INNER JOIN #q q ON a.seqno=q.seqno
	WHERE a.refno=@refno

	-- the stage details of the page's rows
	DELETE x FROM apdforthwithmesssagei0 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno
	DELETE x FROM apdforthwithmesssagei1 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno
	DELETE x FROM apdforthwithmesssagei2 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno
	DELETE x FROM apdforthwithmesssagei3 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno
	DELETE x FROM apdforthwithmesssagei4 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno
	DELETE x FROM apdforthwithmesssagei5 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno
	DELETE x FROM apdforthwithmesssagei6 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno
	DELETE x FROM apdforthwithmesssagei7 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno
	DELETE x FROM apdforthwithmesssagei8 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno
	DELETE x FROM apdforthwithmesssagei9 x INNER JOIN #q q ON x.oseqno=q.oseqno WHERE x.refno=@refno

	INSERT INTO apdforthwithmesssagei0 (refno, oseqno, batno, partno, partdesc, sizes, goodqty, onpuqty, onpdqty, ordoutqty, enetqty)
	SELECT @refno, q.oseqno, q.batno, q.partno, p.partdesc, p.sizes, q.stockqty, q.onpuqty, q.onpdqty, q.ordoutqty,
		q.stockqty+q.onpuqty+q.onpdqty-CASE WHEN @isordoutqty=1 THEN q.ordoutqty ELSE 0 END
	FROM #q q LEFT OUTER JOIN abaproddocu p ON q.partno=p.partno
	INSERT INTO apdforthwithmesssagei1 (refno, oseqno, batno, vendno, vendname, partno, partdesc, qty, pidate, oddate, nosendqty)
	SELECT @refno, q.oseqno, u.batno, h.vendno, v.vendname, u.partno, p.partdesc, u.qty, u.duedt, h.dodt,
		isnull(u.qty, 0)-isnull((SELECT sum(g.sendqty) FROM apigeti g WHERE g.oseqno='{'+convert(varchar(36), u.seqno)+'}'), 0)
	FROM #q q INNER JOIN apuordi u ON u.batno=q.batno INNER JOIN apuordh h ON u.puno=h.puno
	LEFT OUTER JOIN aacvend v ON h.vendno=v.vendno LEFT OUTER JOIN abaproddocu p ON u.partno=p.partno
	INSERT INTO apdforthwithmesssagei2 (refno, oseqno, batno, vendno, vendname, partno, partdesc, ppartno, ppartdesc, qty, pidate, pddate, nosendqty)
	SELECT @refno, q.oseqno, i.batno, h.vendno, v.vendname, i.partno, i.partdesc, i.ppartno, pp.partdesc, i.pdqty, i.duedt, h.dodt,
		isnull(i.pdqty, 0)-isnull(i.finqty, 0)
	FROM #q q INNER JOIN apdprodi i ON i.batno=q.batno INNER JOIN apdprodh h ON i.pdno=h.pdno
	LEFT OUTER JOIN aacvend v ON h.vendno=v.vendno LEFT OUTER JOIN abaproddocu pp ON i.ppartno=pp.partno
	INSERT INTO apdforthwithmesssagei3 (refno, oseqno, partno, partdesc, sizes, qty, vendno, vendname, batno, nosendqty, indate, pudate)
	SELECT @refno, q.oseqno, u.partno, p.partdesc, p.sizes, g.sendqty, h.vendno, v.vendname, u.batno,
		isnull(u.qty, 0)-isnull((SELECT sum(x.sendqty) FROM apigeti x WHERE x.oseqno=g.oseqno), 0), gh.dodt, u.duedt
	FROM #q q INNER JOIN apuordi u ON u.batno=q.batno INNER JOIN apuordh h ON u.puno=h.puno
	INNER JOIN apigeti g ON g.oseqno='{'+convert(varchar(36), u.seqno)+'}' LEFT OUTER JOIN apigeth gh ON g.pigetno=gh.pigetno
	LEFT OUTER JOIN aacvend v ON h.vendno=v.vendno LEFT OUTER JOIN abaproddocu p ON u.partno=p.partno
	INSERT INTO apdforthwithmesssagei4 (refno, oseqno, batno, vendno, vendname, partno, partdesc, sizes, inqty, bkqty)
	SELECT @refno, q.oseqno, h.batno, h.vendno, v.vendname, c.partno, p.partdesc, p.sizes, c.qty, 0
	FROM #q q INNER JOIN aqcchkh h ON h.batno=q.batno AND h.billnotype='IQC' AND h.dook=1 INNER JOIN aqcchki c ON c.billno=h.billno
	LEFT OUTER JOIN aacvend v ON h.vendno=v.vendno LEFT OUTER JOIN abaproddocu p ON c.partno=p.partno
	INSERT INTO apdforthwithmesssagei5 (refno, oseqno, batno, vendno, vendname, partno, partdesc, sizes, reqqty, recqty)
	SELECT @refno, q.oseqno, i.batno, h.vendno, v.vendname, m.partno, p.partdesc, p.sizes, m.reqqty, m.recqty
	FROM #q q INNER JOIN apdprodi i ON i.batno=q.batno INNER JOIN apdprodh h ON i.pdno=h.pdno
	INNER JOIN apdprodmat m ON m.pdseqno='{'+convert(varchar(36), i.seqno)+'}'
	LEFT OUTER JOIN aacvend v ON h.vendno=v.vendno LEFT OUTER JOIN abaproddocu p ON m.partno=p.partno
	INSERT INTO apdforthwithmesssagei6 (refno, oseqno, batno, vendno, vendname, partno, partdesc, ppartno, ppartdesc, piqty, pibkqty)
	SELECT @refno, q.oseqno, h.batno, h.vendno, v.vendname, c.partno, p.partdesc, c.ppartno, pp.partdesc, c.qty, 0
	FROM #q q INNER JOIN aqcchkh h ON h.batno=q.batno AND h.billnotype IN ('INPQC', 'OUTPQC') AND h.dook=1 INNER JOIN aqcchki c ON c.billno=h.billno
	LEFT OUTER JOIN aacvend v ON h.vendno=v.vendno LEFT OUTER JOIN abaproddocu p ON c.partno=p.partno LEFT OUTER JOIN abaproddocu pp ON c.ppartno=pp.partno
	INSERT INTO apdforthwithmesssagei7 (refno, oseqno, batno, custno, custnoname, partno, partdesc, sizes, badqty, qty)
	SELECT @refno, q.oseqno, h.batno, h.custno, k.shortname, c.partno, p.partdesc, p.sizes, 0, c.qty
	FROM #q q INNER JOIN aqcchkh h ON h.odno=q.odno AND h.billnotype='OQC' AND h.dook=1 INNER JOIN aqcchki c ON c.billno=h.billno AND c.partno=q.partno
	LEFT OUTER JOIN aaccust k ON h.custno=k.custno LEFT OUTER JOIN abaproddocu p ON c.partno=p.partno
	INSERT INTO apdforthwithmesssagei8 (refno, oseqno, custno, custnoname, batno, partno, partdesc, sizes, qty, otdate, odduedt, nosendqty, odno)
	SELECT @refno, q.oseqno, h.custno, k.shortname, b.batno, b.partno, p.partdesc, p.sizes, b.qty, h.senddate, q.duedt, q.ordqty-q.sendqty, b.odno
	FROM #q q INNER JOIN asaotnotei b ON b.odno=q.odno AND b.partno=q.partno AND isnull(b.batno, '')=q.batno INNER JOIN asaotnoteh h ON b.otnoteno=h.otnoteno
	LEFT OUTER JOIN aaccust k ON h.custno=k.custno LEFT OUTER JOIN abaproddocu p ON b.partno=p.partno
	INSERT INTO apdforthwithmesssagei9 (refno, oseqno, odno, partno, requm, finum, recdate, gatherdate)
	SELECT @refno, q.oseqno, r.odno, r.partno, r.requm, r.finum, r.recdate, r.gatherdate
	FROM #q q INNER JOIN aacgatheri r ON r.odno=q.odno AND r.partno=q.partno
	DROP TABLE #q
END
