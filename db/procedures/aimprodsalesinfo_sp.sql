-- Instant order-status board: one row per customer-order line of the header's customer, order-date, due-date, part and
-- batch ranges (an empty bound is open), numbered in the header's sortby order, with createdt in 1900 so that the first
-- view of each page runs aimprodsalesanalysis_sp for it.
CREATE PROCEDURE aimprodsalesinfo_sp
	@refno varchar(20)
AS
BEGIN
	DECLARE @fromcustno nvarchar(30), @tocustno nvarchar(30), @frompartno nvarchar(30), @topartno nvarchar(30)
	DECLARE @frombatno nvarchar(30), @tobatno nvarchar(30), @sortby smallint
	DECLARE @fromdate datetime, @todate datetime, @fromduedt datetime, @toduedt datetime
	SELECT @fromcustno=isnull(fromcustno,''), @tocustno=isnull(tocustno,''), @frompartno=isnull(frompartno,''), @topartno=isnull(topartno,''),
		@frombatno=isnull(frombatno,''), @tobatno=isnull(tobatno,''), @sortby=isnull(sortby,0),
		@fromdate=fromdate, @todate=todate, @fromduedt=fromduedt, @toduedt=toduedt
	FROM apdforthwithmesssageh WHERE refno=@refno
	IF @todate<'1901-01-01' SET @todate=NULL
	IF @todate IS NOT NULL SET @todate=dateadd(day, 1, @todate)
	IF @toduedt<'1901-01-01' SET @toduedt=NULL
	IF @toduedt IS NOT NULL SET @toduedt=dateadd(day, 1, @toduedt)

	DELETE apdforthwithmesssagei WHERE refno=@refno
	DELETE apdforthwithmesssagei0 WHERE refno=@refno
	DELETE apdforthwithmesssagei1 WHERE refno=@refno
	DELETE apdforthwithmesssagei2 WHERE refno=@refno
	DELETE apdforthwithmesssagei3 WHERE refno=@refno
	DELETE apdforthwithmesssagei4 WHERE refno=@refno
	DELETE apdforthwithmesssagei5 WHERE refno=@refno
	DELETE apdforthwithmesssagei6 WHERE refno=@refno
	DELETE apdforthwithmesssagei7 WHERE refno=@refno
	DELETE apdforthwithmesssagei8 WHERE refno=@refno
	DELETE apdforthwithmesssagei9 WHERE refno=@refno

	INSERT INTO apdforthwithmesssagei (refno, seqno, sortno, custno, custname, odno, planno, batno, partno, partdesc, ordqty, planqty, duedt,
		sttype, battype, pdtype, putype, iqctype, gttype, pqctype, oqctype, ottype, gptype, createdt)
	SELECT @refno, newid(), 0, h.custno, c.shortname, i.odno, '', i.batno, i.partno, p.partdesc, isnull(i.qty, 0), 0, i.duedt,
		0, 0, 0, 0, 0, 0, 0, 0, 0, 0, '1900-01-01'
	FROM asaordi i
	INNER JOIN asaordh h ON i.odno=h.odno
	LEFT OUTER JOIN aaccust c ON h.custno=c.custno
	LEFT OUTER JOIN abaproddocu p ON i.partno=p.partno
	WHERE (@fromcustno='' OR h.custno>=@fromcustno) AND (@tocustno='' OR h.custno<=@tocustno)
		AND (@frompartno='' OR i.partno>=@frompartno) AND (@topartno='' OR i.partno<=@topartno)
		AND (@frombatno='' OR i.batno>=@frombatno) AND (@tobatno='' OR i.batno<=@tobatno)
		AND (@fromdate IS NULL OR h.oddate>=@fromdate) AND (@todate IS NULL OR h.oddate<@todate)
		AND (@fromduedt IS NULL OR i.duedt>=@fromduedt) AND (@toduedt IS NULL OR i.duedt<@toduedt)

	EXEC aimprodsalesort_sp @refno, @sortby
END
