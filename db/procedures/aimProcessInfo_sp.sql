-- Production progress (VAimProcessInfo.GetRpt): the customer-order lines of the configuration's customer, order date,
-- due date, part, batch and vendor (of the order's production orders) ranges into apdProcessInfoi, numbered in the
-- header's sortby order. An empty bound or a 1900 date leaves its side open; isordoutqty keeps fully shipped lines.
-- createdt 1900: the first page view runs aimProcessanalysis_sp.
CREATE PROCEDURE aimProcessInfo_sp @refno varchar(20)
AS
BEGIN
	DECLARE @fcust nvarchar(30), @tcust nvarchar(30), @fpart nvarchar(30), @tpart nvarchar(30), @fbat nvarchar(30), @tbat nvarchar(30),
		@fvend nvarchar(30), @tvend nvarchar(30), @fdate datetime, @tdate datetime, @fdue datetime, @tdue datetime, @outqty int, @sortby smallint
	SELECT @fcust=isnull(fromcustno,''), @tcust=isnull(tocustno,''), @fpart=isnull(frompartno,''), @tpart=isnull(topartno,''),
		@fbat=isnull(frombatno,''), @tbat=isnull(tobatno,''), @fvend=isnull(fvendno,''), @tvend=isnull(tvendno,''),
		@fdate=isnull(fromdate,'1900-01-01'), @tdate=isnull(todate,'1900-01-01'), @fdue=isnull(fromduedt,'1900-01-01'), @tdue=isnull(toduedt,'1900-01-01'),
		@outqty=isnull(isordoutqty,0), @sortby=isnull(sortby,0)
	FROM apdProcessInfoh WHERE refno=@refno
	IF @tdate<'1900-01-02' SET @tdate='9999-01-01' ELSE SET @tdate=dateadd(day,1,@tdate)
	IF @tdue<'1900-01-02' SET @tdue='9999-01-01' ELSE SET @tdue=dateadd(day,1,@tdue)

	DELETE apdProcessInfoii WHERE refno=@refno
	DELETE apdProcessInfoi WHERE refno=@refno

	INSERT INTO apdProcessInfoi(refno,seqno,sortno,custno,custname,odno,odref,batno,partno,partdesc,sizes,ordqty,duedt,createdt)
	SELECT @refno,b.seqno,0,a.custno,c.shortname,a.odno,a.odref,b.batno,b.partno,d.partdesc,d.sizes,b.qty,b.duedt,'1900-01-01'
	FROM asaordh a INNER JOIN asaordi b ON a.odno=b.odno
		LEFT OUTER JOIN aaccust c ON a.custno=c.custno LEFT OUTER JOIN abaproddocu d ON b.partno=d.partno
	WHERE (@fcust='' OR a.custno>=@fcust) AND (@tcust='' OR a.custno<=@tcust)
		AND (@fpart='' OR b.partno>=@fpart) AND (@tpart='' OR b.partno<=@tpart)
		AND (@fbat='' OR b.batno>=@fbat) AND (@tbat='' OR b.batno<=@tbat)
		AND a.oddate>=@fdate AND a.oddate<@tdate AND b.duedt>=@fdue AND b.duedt<@tdue
		AND (@fvend='' AND @tvend='' OR EXISTS(SELECT e.pdno FROM apdprodi e INNER JOIN apdprodh f ON e.pdno=f.pdno
			WHERE e.oseqno='{'+convert(varchar(38),b.seqno)+'}' AND (@fvend='' OR f.vendno>=@fvend) AND (@tvend='' OR f.vendno<=@tvend)))
		AND (@outqty=1 OR b.qty-isnull((SELECT sum(g.qty) FROM asaotnotei g
			WHERE g.odno=b.odno AND g.partno=b.partno AND isnull(g.batno,'')=isnull(b.batno,'')),0)>0.0001)

	EXEC aimProcessInfosort_sp @refno, @sortby, 0
END
