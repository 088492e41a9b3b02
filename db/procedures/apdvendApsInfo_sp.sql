-- Vendor versus supply plan (VAimvendapsInfo.GetRpt): one row per vendor (fvendno..tvendno, '' = open) and day dodt of
-- fromdate..todate (@fromdate / @todate when the caller passes them: daily mode). apsqty = the APS supply plan planned
-- that day; sendqty = the receipts, backqty = the returns, badrate = the inspections' bad quantity / inspected quantity %,
-- badamount = the bad quantity at the purchase price, all of that day on the vendor's purchase-order lines;
-- sendrate = sendqty / apsqty %. sum.. = the vendor's totals (rates of the totals), ave.. = its day averages.
-- Full refresh of apdvendApsInfoi, createdt = now.
CREATE PROCEDURE apdvendApsInfo_sp
	@refno nvarchar(20),
	@fromdate nvarchar(10) = NULL,
	@todate nvarchar(10) = NULL
AS
BEGIN
	DECLARE @fdt datetime, @tdt datetime, @fvendno nvarchar(30), @tvendno nvarchar(30)
	SELECT @fdt = fromdate, @tdt = todate, @fvendno = isnull(fvendno, ''), @tvendno = isnull(tvendno, '') FROM apdvendApsInfoh WHERE refno = @refno
	IF @fromdate IS NOT NULL SET @fdt = @fromdate
	IF @todate IS NOT NULL SET @tdt = @todate
	SET @tdt = dateadd(d, 1, @tdt)

	CREATE TABLE #t (vendno nvarchar(30), dodt varchar(10), apsqty float, sendqty float, backqty float, chkqty float, badqty float, badamount float)
	INSERT INTO #t (vendno, dodt, apsqty, sendqty, backqty, chkqty, badqty, badamount)
	SELECT upper(t.vendno), t.dodt, t.apsqty, t.sendqty, t.backqty, t.chkqty, t.badqty, t.badamount
	FROM (
		SELECT vendno, convert(varchar(10), dodt, 121) AS dodt, isnull(apsqty, 0) AS apsqty, convert(float, 0) AS sendqty,
			convert(float, 0) AS backqty, convert(float, 0) AS chkqty, convert(float, 0) AS badqty, convert(float, 0) AS badamount
		FROM apsvendplan WHERE dodt >= @fdt AND dodt < @tdt
		UNION ALL
		SELECT h.vendno, convert(varchar(10), g.dodt, 121), 0, isnull(i.sendqty, 0), 0, 0, 0, 0
		FROM apigeti i INNER JOIN apigeth g ON g.pigetno = i.pigetno
		INNER JOIN apuordi p ON i.oseqno = '{' + convert(varchar(36), p.seqno) + '}' INNER JOIN apuordh h ON h.puno = p.puno
		WHERE g.dodt >= @fdt AND g.dodt < @tdt
		UNION ALL
		SELECT h.vendno, convert(varchar(10), b.dodt, 121), 0, 0, isnull(b.sendqty, 0), 0, 0, 0
		FROM apibacki b INNER JOIN apuordi p ON b.oseqno = '{' + convert(varchar(36), p.seqno) + '}' INNER JOIN apuordh h ON h.puno = p.puno
		WHERE b.dodt >= @fdt AND b.dodt < @tdt
		UNION ALL
		SELECT h.vendno, convert(varchar(10), c.dodt, 121), 0, 0, 0, isnull(i.sendqty, 0), isnull(i.badqty, 0), isnull(i.badqty, 0) * isnull(p.price, 0)
		FROM apichki i INNER JOIN apichkh c ON c.pichkno = i.pichkno
		INNER JOIN apuordi p ON i.oseqno = '{' + convert(varchar(36), p.seqno) + '}' INNER JOIN apuordh h ON h.puno = p.puno
		WHERE c.dodt >= @fdt AND c.dodt < @tdt
	) t
	WHERE (@fvendno = '' OR t.vendno >= @fvendno) AND (@tvendno = '' OR t.vendno <= @tvendno)

	DELETE apdvendApsInfoi WHERE refno = @refno

	INSERT INTO apdvendApsInfoi (refno, vendno, vendname, dodt, apsqty, sendqty, backqty, sendrate, badrate, badamount, createdt)
	SELECT @refno, t.vendno, isnull(max(v.vendname), ''), t.dodt, sum(t.apsqty), sum(t.sendqty), sum(t.backqty),
		CASE WHEN sum(t.apsqty) > 0 THEN sum(t.sendqty) * 100 / sum(t.apsqty) ELSE 0 END,
		CASE WHEN sum(t.chkqty) > 0 THEN sum(t.badqty) * 100 / sum(t.chkqty) ELSE 0 END, sum(t.badamount), getdate()
	FROM #t t LEFT OUTER JOIN aacvend v ON v.vendno = t.vendno
	GROUP BY t.vendno, t.dodt

	UPDATE a SET sumapsqty = s.apsqty, sumsendqty = s.sendqty, sumbackqty = s.backqty, sumsendrate = s.sendrate, sumbadrate = s.badrate, sumbadamount = s.badamount
	FROM apdvendApsInfoi a INNER JOIN (
		SELECT vendno, sum(apsqty) AS apsqty, sum(sendqty) AS sendqty, sum(backqty) AS backqty, sum(badamount) AS badamount,
			CASE WHEN sum(apsqty) > 0 THEN sum(sendqty) * 100 / sum(apsqty) ELSE 0 END AS sendrate,
			CASE WHEN sum(chkqty) > 0 THEN sum(badqty) * 100 / sum(chkqty) ELSE 0 END AS badrate
		FROM #t GROUP BY vendno
	) s ON s.vendno = a.vendno
	WHERE a.refno = @refno

	UPDATE a SET aveapsqty = s.apsqty, avesendqty = s.sendqty, avebackqty = s.backqty, avesendrate = s.sendrate, avebadrate = s.badrate, avebadamount = s.badamount
	FROM apdvendApsInfoi a INNER JOIN (
		SELECT vendno, avg(apsqty) AS apsqty, avg(sendqty) AS sendqty, avg(backqty) AS backqty, avg(sendrate) AS sendrate, avg(badrate) AS badrate, avg(badamount) AS badamount
		FROM apdvendApsInfoi WHERE refno = @refno GROUP BY vendno
	) s ON s.vendno = a.vendno
	WHERE a.refno = @refno

	DROP TABLE #t
END
