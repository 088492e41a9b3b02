-- CPK (VAimCPKinfo.GetRpt): the measured values (aqcchkvalue) of the inspection bills of the configuration's vendor and part
-- ranges into aimcpkinfoi, one series per bill and check item (oseqno = billno/line/item). selectmode 0: bills inspected
-- fchkdate..tchkdate (an empty bound or a 1900 date leaves its side open); otherwise the numsheets latest bills of each part.
-- chkmode: 0 every bill, 1 incoming (IQC), 2 in-process (INPQC, OUTPQC), 3 outgoing (OQC). Full refresh, createdt = now.
CREATE PROCEDURE aimcpkinfo_sp @refno nvarchar(20)
AS
BEGIN
	DECLARE @fvend nvarchar(30), @tvend nvarchar(30), @fpart nvarchar(30), @tpart nvarchar(30), @fdate datetime, @tdate datetime,
		@selectmode int, @chkmode int, @numsheets int
	SELECT @fvend=isnull(fvendno,''), @tvend=isnull(tvendno,''), @fpart=isnull(fpartno,''), @tpart=isnull(tpartno,''),
		@fdate=isnull(fchkdate,'1900-01-01'), @tdate=isnull(tchkdate,'1900-01-01'), @selectmode=isnull(selectmode,0),
		@chkmode=isnull(chkmode,0), @numsheets=isnull(numsheets,0)
	FROM aimcpkinfoh WHERE refno=@refno
	IF @tdate<'1900-01-02' SET @tdate='9999-01-01' ELSE SET @tdate=dateadd(day,1,@tdate)
	IF @selectmode<>0 SELECT @fdate='1900-01-01', @tdate='9999-01-01'

	CREATE TABLE #v (billno nvarchar(30), sortno int, chkdate datetime, partno nvarchar(30), ppartno nvarchar(30), batno nvarchar(30),
		chkdesc nvarchar(100), dvalue float, uvalue float, chksortno int, chkvalue float, lasteditdt datetime)
	INSERT INTO #v (billno,sortno,chkdate,partno,ppartno,batno,chkdesc,dvalue,uvalue,chksortno,chkvalue,lasteditdt)
	SELECT h.billno,i.sortno,convert(varchar(10),h.chkdate,121),i.partno,isnull(i.ppartno,''),isnull(h.batno,''),isnull(v.chkdesc,''),
		v.dvalue,v.uvalue,v.chksortno,v.chkvalue,v.lasteditdt
	FROM aqcchkh h INNER JOIN aqcchki i ON i.billno=h.billno INNER JOIN aqcchkvalue v ON v.billno=i.billno AND v.sortno=i.sortno
	WHERE (@fvend='' OR h.vendno>=@fvend) AND (@tvend='' OR h.vendno<=@tvend)
		AND (@fpart='' OR i.partno>=@fpart) AND (@tpart='' OR i.partno<=@tpart)
		AND h.chkdate>=@fdate AND h.chkdate<@tdate
		AND (@chkmode=0 OR @chkmode=1 AND h.billnotype='IQC' OR @chkmode=2 AND h.billnotype IN ('INPQC','OUTPQC')
			OR @chkmode=3 AND h.billnotype='OQC')
	IF @selectmode<>0
		DELETE #v WHERE (SELECT count(DISTINCT b.billno) FROM #v b WHERE b.partno=#v.partno
			AND (b.chkdate>#v.chkdate OR b.chkdate=#v.chkdate AND b.billno>#v.billno))>=@numsheets

	DELETE aimcpkinfoi WHERE refno=@refno
	INSERT INTO aimcpkinfoi (refno,chkdate,partno,partdesc,ppartno,ppartdesc,sizes,chkdesc,dvalue,uvalue,chksortno,chkvalue,oseqno,batno,lasteditdt,createdt)
	SELECT @refno,v.chkdate,v.partno,isnull(p.partdesc,''),v.ppartno,isnull(q.partdesc,''),isnull(p.sizes,''),v.chkdesc,v.dvalue,v.uvalue,
		v.chksortno,v.chkvalue,v.billno+'/'+convert(varchar(10),v.sortno)+'/'+v.chkdesc,v.batno,v.lasteditdt,getdate()
	FROM #v v LEFT OUTER JOIN abaproddocu p ON p.partno=v.partno LEFT OUTER JOIN abaproddocu q ON q.partno=v.ppartno
	DROP TABLE #v
END
