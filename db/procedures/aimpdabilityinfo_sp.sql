-- Process ability (VAimpdabilityinfo.GetRpt): per part, parent part, check item and inspection date the limits and the mean
-- (avevalue) of the measured values (aqcchkvalue) into aimpdabilityinfoi. Bills are chosen as aimcpkinfo_sp chooses them
-- (vendor and part ranges, chkmode, selectmode 0 dates fchkdate..tchkdate or else the numsheets latest bills of each
-- part); isremovelusl leaves values outside the item's limits out of the mean. Full refresh, createdt = now.
CREATE PROCEDURE aimpdabilityinfo_sp @refno nvarchar(20)
AS
BEGIN
	DECLARE @fvend nvarchar(30), @tvend nvarchar(30), @fpart nvarchar(30), @tpart nvarchar(30), @fdate datetime, @tdate datetime,
		@selectmode int, @chkmode int, @numsheets int, @removelusl int
	SELECT @fvend=isnull(fvendno,''), @tvend=isnull(tvendno,''), @fpart=isnull(fpartno,''), @tpart=isnull(tpartno,''),
		@fdate=isnull(fchkdate,'1900-01-01'), @tdate=isnull(tchkdate,'1900-01-01'), @selectmode=isnull(selectmode,0),
		@chkmode=isnull(chkmode,0), @numsheets=isnull(numsheets,0), @removelusl=isnull(isremovelusl,0)
	FROM aimpdabilityinfoh WHERE refno=@refno
	IF @tdate<'1900-01-02' SET @tdate='9999-01-01' ELSE SET @tdate=dateadd(day,1,@tdate)
	IF @selectmode<>0 SELECT @fdate='1900-01-01', @tdate='9999-01-01'

	CREATE TABLE #v (billno nvarchar(30), chkdate datetime, partno nvarchar(30), ppartno nvarchar(30), chkdesc nvarchar(100),
		dvalue float, uvalue float, chkvalue float)
	INSERT INTO #v (billno,chkdate,partno,ppartno,chkdesc,dvalue,uvalue,chkvalue)
	SELECT h.billno,convert(varchar(10),h.chkdate,121),i.partno,isnull(i.ppartno,''),isnull(v.chkdesc,''),v.dvalue,v.uvalue,v.chkvalue
	FROM aqcchkh h INNER JOIN aqcchki i ON i.billno=h.billno INNER JOIN aqcchkvalue v ON v.billno=i.billno AND v.sortno=i.sortno
	WHERE (@fvend='' OR h.vendno>=@fvend) AND (@tvend='' OR h.vendno<=@tvend)
		AND (@fpart='' OR i.partno>=@fpart) AND (@tpart='' OR i.partno<=@tpart)
		AND h.chkdate>=@fdate AND h.chkdate<@tdate
		AND (@chkmode=0 OR @chkmode=1 AND h.billnotype='IQC' OR @chkmode=2 AND h.billnotype IN ('INPQC','OUTPQC')
			OR @chkmode=3 AND h.billnotype='OQC')
	IF @selectmode<>0
		DELETE #v WHERE (SELECT count(DISTINCT b.billno) FROM #v b WHERE b.partno=#v.partno
			AND (b.chkdate>#v.chkdate OR b.chkdate=#v.chkdate AND b.billno>#v.billno))>=@numsheets
	IF @removelusl<>0
		DELETE #v WHERE chkvalue<dvalue OR chkvalue>uvalue

	DELETE aimpdabilityinfoi WHERE refno=@refno
	INSERT INTO aimpdabilityinfoi (refno,chkdate,partno,partdesc,ppartno,ppartdesc,sizes,chkdesc,dvalue,uvalue,avevalue,createdt)
	SELECT @refno,v.chkdate,v.partno,isnull(max(p.partdesc),''),v.ppartno,isnull(max(q.partdesc),''),isnull(max(p.sizes),''),v.chkdesc,
		min(v.dvalue),max(v.uvalue),avg(v.chkvalue),getdate()
	FROM #v v LEFT OUTER JOIN abaproddocu p ON p.partno=v.partno LEFT OUTER JOIN abaproddocu q ON q.partno=v.ppartno
	GROUP BY v.chkdate,v.partno,v.ppartno,v.chkdesc
	DROP TABLE #v
END
