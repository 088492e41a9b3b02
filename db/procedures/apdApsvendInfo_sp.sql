-- Supplier arrival details (VAimpsvendInfo.GetRpt): one row per vendor (fvendno..tvendno, '' = open) and day dodt of
-- fdodt..tdodt. apsqty / allocationqty = the APS supply plan planned that day and due to arrive within fduedt..tduedt;
-- sendqty = the receipts, backqty = the returns, badamount = the inspections' bad quantity at the purchase price, all of
-- that day on the vendor's purchase-order lines; sendrate = sendqty / apsqty %; style 1 when allocationqty > apsqty.
-- sum.. / ave.. = the vendor's totals and day averages over the report period fromdate..todate.
-- Full refresh of apdApsvendInfoi, createdt = now.
CREATE PROCEDURE apdApsvendInfo_sp
	@refno varchar(20)
AS
BEGIN
	DECLARE @fromdate varchar(10), @todate varchar(10), @fduedt datetime, @tduedt datetime, @fdodt datetime, @tdodt datetime,
		@fvendno nvarchar(30), @tvendno nvarchar(30)
	SELECT @fromdate = convert(varchar(10), fromdate, 121), @todate = convert(varchar(10), todate, 121), @fduedt = fduedt, @tduedt = dateadd(d, 1, tduedt),
		@fdodt = fdodt, @tdodt = dateadd(d, 1, tdodt), @fvendno = isnull(fvendno, ''), @tvendno = isnull(tvendno, '')
	FROM apdApsvendInfoh WHERE refno = @refno

	DELETE apdApsvendInfoi WHERE refno = @refno

	INSERT INTO apdApsvendInfoi (refno, vendno, vendname, dodt, apsqty, allocationqty, sendqty, backqty, badamount, createdt)
	SELECT @refno, upper(t.vendno), isnull(max(v.vendname), ''), t.dodt, sum(t.apsqty), sum(t.allocationqty), sum(t.sendqty), sum(t.backqty), sum(t.badamount), getdate()
	FROM (
		SELECT vendno, convert(varchar(10), dodt, 121) AS dodt, isnull(apsqty, 0) AS apsqty, isnull(allocationqty, 0) AS allocationqty,
			convert(float, 0) AS sendqty, convert(float, 0) AS backqty, convert(float, 0) AS badamount
		FROM apsvendplan WHERE dodt >= @fdodt AND dodt < @tdodt AND duedt >= @fduedt AND duedt < @tduedt
		UNION ALL
		SELECT h.vendno, convert(varchar(10), g.dodt, 121), 0, 0, isnull(i.sendqty, 0), 0, 0
		FROM apigeti i INNER JOIN apigeth g ON g.pigetno = i.pigetno
		INNER JOIN apuordi p ON i.oseqno = '{' + convert(varchar(36), p.seqno) + '}' INNER JOIN apuordh h ON h.puno = p.puno
		WHERE g.dodt >= @fdodt AND g.dodt < @tdodt
		UNION ALL
		SELECT h.vendno, convert(varchar(10), b.dodt, 121), 0, 0, 0, isnull(b.sendqty, 0), 0
		FROM apibacki b INNER JOIN apuordi p ON b.oseqno = '{' + convert(varchar(36), p.seqno) + '}' INNER JOIN apuordh h ON h.puno = p.puno
		WHERE b.dodt >= @fdodt AND b.dodt < @tdodt
		UNION ALL
		SELECT h.vendno, convert(varchar(10), c.dodt, 121), 0, 0, 0, 0, isnull(i.badqty, 0) * isnull(p.price, 0)
		FROM apichki i INNER JOIN apichkh c ON c.pichkno = i.pichkno
		INNER JOIN apuordi p ON i.oseqno = '{' + convert(varchar(36), p.seqno) + '}' INNER JOIN apuordh h ON h.puno = p.puno
		WHERE c.dodt >= @fdodt AND c.dodt < @tdodt
	) t LEFT OUTER JOIN aacvend v ON v.vendno = t.vendno
	WHERE (@fvendno = '' OR t.vendno >= @fvendno) AND (@tvendno = '' OR t.vendno <= @tvendno)
	GROUP BY upper(t.vendno), t.dodt

	UPDATE apdApsvendInfoi SET sendrate = CASE WHEN apsqty > 0 THEN sendqty * 100 / apsqty ELSE 0 END,
		style = CASE WHEN allocationqty > apsqty THEN 1 ELSE 0 END
	WHERE refno = @refno

	UPDATE a SET sumapsqty = isnull(s.apsqty, 0), sumallocationqty = isnull(s.allocationqty, 0), sumsendqty = isnull(s.sendqty, 0),
		sumbackqty = isnull(s.backqty, 0), sumsendrate = isnull(s.sendrate, 0), sumbadamount = isnull(s.badamount, 0),
		aveapsqty = isnull(s.aveapsqty, 0), aveallocationqty = isnull(s.aveallocationqty, 0), avesendqty = isnull(s.avesendqty, 0),
		avebackqty = isnull(s.avebackqty, 0), avesendrate = isnull(s.avesendrate, 0), avebadamount = isnull(s.avebadamount, 0)
	FROM apdApsvendInfoi a LEFT OUTER JOIN (
		SELECT vendno, sum(apsqty) AS apsqty, sum(allocationqty) AS allocationqty, sum(sendqty) AS sendqty, sum(backqty) AS backqty,
			CASE WHEN sum(apsqty) > 0 THEN sum(sendqty) * 100 / sum(apsqty) ELSE 0 END AS sendrate, sum(badamount) AS badamount,
			avg(apsqty) AS aveapsqty, avg(allocationqty) AS aveallocationqty, avg(sendqty) AS avesendqty, avg(backqty) AS avebackqty,
			avg(sendrate) AS avesendrate, avg(badamount) AS avebadamount
		FROM apdApsvendInfoi WHERE refno = @refno AND dodt >= @fromdate AND dodt <= @todate GROUP BY vendno
	) s ON s.vendno = a.vendno
	WHERE a.refno = @refno
END
