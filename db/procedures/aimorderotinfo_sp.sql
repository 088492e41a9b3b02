-- Order on-time delivery: the customer-order lines of the header's customer, part, batch and due-date ranges (an empty
-- bound is open), with the ordered, shipped and open quantities and the last shipping date (full refresh of aimorderotinfoi).
CREATE PROCEDURE aimorderotinfo_sp
	@refno varchar(20)
AS
BEGIN
	DECLARE @fcustno nvarchar(30), @tcustno nvarchar(30), @fpartno nvarchar(30), @tpartno nvarchar(30)
	DECLARE @fbatno nvarchar(30), @tbatno nvarchar(30), @fduedt datetime, @tduedt datetime
	SELECT @fcustno=isnull(fcustno,''), @tcustno=isnull(tcustno,''), @fpartno=isnull(fpartno,''), @tpartno=isnull(tpartno,''),
		@fbatno=isnull(fbatno,''), @tbatno=isnull(tbatno,''), @fduedt=fduedt, @tduedt=tduedt
	FROM aimorderotinfoh WHERE refno=@refno
	IF @tduedt IS NOT NULL SET @tduedt=dateadd(day, 1, @tduedt)

	DELETE aimorderotinfoi WHERE refno=@refno

	INSERT INTO aimorderotinfoi (refno, custno, custname, partno, partdesc, sizes, duedate, qty, nosendqty, sendqty, otdate, createdt)
	SELECT @refno, h.custno, c.shortname, i.partno, p.partdesc, p.sizes, i.duedt, isnull(i.qty, 0),
		CASE WHEN isnull(i.qty, 0) - isnull(s.sendqty, 0) > 0 THEN isnull(i.qty, 0) - isnull(s.sendqty, 0) ELSE 0 END,
		isnull(s.sendqty, 0), s.otdate, getdate()
	FROM asaordi i
	INNER JOIN asaordh h ON i.odno=h.odno
	LEFT OUTER JOIN aaccust c ON h.custno=c.custno
	LEFT OUTER JOIN abaproddocu p ON i.partno=p.partno
	LEFT OUTER JOIN (SELECT b.odno, b.partno, isnull(b.batno, '') AS batno, sum(b.qty) AS sendqty, max(a.senddate) AS otdate
		FROM asaotnotei b INNER JOIN asaotnoteh a ON a.otnoteno=b.otnoteno
		GROUP BY b.odno, b.partno, isnull(b.batno, '')) s ON s.odno=i.odno AND s.partno=i.partno AND s.batno=isnull(i.batno, '')
	WHERE (@fcustno='' OR h.custno>=@fcustno) AND (@tcustno='' OR h.custno<=@tcustno)
		AND (@fpartno='' OR i.partno>=@fpartno) AND (@tpartno='' OR i.partno<=@tpartno)
		AND (@fbatno='' OR i.batno>=@fbatno) AND (@tbatno='' OR i.batno<=@tbatno)
		AND (@fduedt IS NULL OR i.duedt>=@fduedt) AND (@tduedt IS NULL OR i.duedt<@tduedt)
END
