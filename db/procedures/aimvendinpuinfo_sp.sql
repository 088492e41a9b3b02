-- Vendor incoming on-time: the purchase-order lines of the header's vendor, part, batch and due-date ranges (an empty
-- bound is open) with the ordered, received (apigeth/apigeti) and open quantities and the last receipt day (indate).
-- GetRpt groups them per vendor, part and due day and gives the style. Full refresh of aimvendinpuinfoi.
CREATE PROCEDURE aimvendinpuinfo_sp
	@refno nvarchar(20)
AS
BEGIN
	DECLARE @fvendno nvarchar(30), @tvendno nvarchar(30), @fpartno nvarchar(30), @tpartno nvarchar(30)
	DECLARE @fbatno nvarchar(30), @tbatno nvarchar(30), @fduedt datetime, @tduedt datetime
	SELECT @fvendno=isnull(fvendno,''), @tvendno=isnull(tvendno,''), @fpartno=isnull(fpartno,''), @tpartno=isnull(tpartno,''),
		@fbatno=isnull(fbatno,''), @tbatno=isnull(tbatno,''), @fduedt=fduedt, @tduedt=tduedt
	FROM aimvendinpuinfoh WHERE refno=@refno

	DELETE aimvendinpuinfoi WHERE refno=@refno

	INSERT INTO aimvendinpuinfoi (refno, vendno, vendname, partno, partdesc, sizes, duedate, qty, nosendqty, sendqty, indate, createdt)
	SELECT @refno, h.vendno, isnull(v.vendname,''), i.partno, isnull(p.partdesc,''), isnull(p.sizes,''), convert(varchar(10), i.duedt, 121),
		isnull(i.qty,0), CASE WHEN isnull(i.qty,0)-isnull(g.qty,0)>0 THEN isnull(i.qty,0)-isnull(g.qty,0) ELSE 0 END, isnull(g.qty,0), g.dodt, getdate()
	FROM apuordi i
	INNER JOIN apuordh h ON h.puno=i.puno
	LEFT OUTER JOIN aacvend v ON v.vendno=h.vendno
	LEFT OUTER JOIN abaproddocu p ON p.partno=i.partno
	LEFT OUTER JOIN (SELECT b.oseqno, sum(b.sendqty) AS qty, max(a.dodt) AS dodt FROM apigeti b INNER JOIN apigeth a ON a.pigetno=b.pigetno
		GROUP BY b.oseqno) g ON g.oseqno='{'+convert(varchar(36),i.seqno)+'}'
	WHERE (@fvendno='' OR h.vendno>=@fvendno) AND (@tvendno='' OR h.vendno<=@tvendno)
		AND (@fpartno='' OR i.partno>=@fpartno) AND (@tpartno='' OR i.partno<=@tpartno)
		AND (@fbatno='' OR i.batno>=@fbatno) AND (@tbatno='' OR i.batno<=@tbatno)
		AND (@fduedt IS NULL OR i.duedt>=@fduedt) AND (@tduedt IS NULL OR i.duedt<dateadd(day, 1, @tduedt))
END
