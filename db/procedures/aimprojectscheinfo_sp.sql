-- Due-date schedule (VAimprojectscheinfo.GetRpt, analysistype 0 = schedule again): the confirmed production-order lines
-- due fduedt..tduedt of the part, batch, vendor (deptdesc = its short name) and routetype1..routetype2 ranges into
-- aimprojectscheinfoi (seqno = apdprodi.seqno), numbered in the header's sortby order (1 part, 2 batch, else due date).
-- An empty bound or a 1900 date leaves its side open. createdt 1900: the first page view runs aimprojectscheanalysis_sp.
CREATE PROCEDURE aimprojectscheinfo_sp @refno varchar(20)
AS
BEGIN
	DECLARE @fpart nvarchar(30), @tpart nvarchar(30), @fbat nvarchar(30), @tbat nvarchar(30), @fvend nvarchar(30), @tvend nvarchar(30),
		@rt1 nvarchar(10), @rt2 nvarchar(10), @fdue datetime, @tdue datetime, @sortby int
	SELECT @fpart=isnull(fpartno,''), @tpart=isnull(tpartno,''), @fbat=isnull(fbatno,''), @tbat=isnull(tbatno,''),
		@fvend=isnull(fvendno,''), @tvend=isnull(tvendno,''), @rt1=isnull(routetype1,''), @rt2=isnull(routetype2,''),
		@fdue=isnull(fduedt,'1900-01-01'), @tdue=isnull(tduedt,'1900-01-01'), @sortby=isnull(sortby,0)
	FROM aimprojectscheinfoh WHERE refno=@refno
	IF @tdue<'1900-01-02' SET @tdue='9999-01-01' ELSE SET @tdue=dateadd(day,1,@tdue)

	DELETE aimprojectscheinfoii WHERE refno=@refno
	DELETE aimprojectscheinfoi WHERE refno=@refno
	INSERT INTO aimprojectscheinfoi (refno,seqno,sortno,pdno,partno,partdesc,ppartno,batno,vendno,deptdesc,duedt,pdqty,noqty,createdt)
	SELECT @refno,b.seqno,row_number() OVER (ORDER BY CASE @sortby WHEN 1 THEN b.partno WHEN 2 THEN b.batno ELSE '' END,b.duedt,b.pdno,b.sortno),
		b.pdno,b.partno,isnull(b.partdesc,''),isnull(b.ppartno,''),isnull(b.batno,''),isnull(a.vendno,''),isnull(v.shortname,''),b.duedt,
		isnull(b.pdqty,0),isnull(b.pdqty,0)-isnull(b.finqty,0),'1900-01-01'
	FROM apdprodh a INNER JOIN apdprodi b ON a.pdno=b.pdno LEFT OUTER JOIN aacvend v ON v.vendno=a.vendno
	WHERE a.dook=1 AND (@fpart='' OR b.partno>=@fpart) AND (@tpart='' OR b.partno<=@tpart)
		AND (@fbat='' OR b.batno>=@fbat) AND (@tbat='' OR b.batno<=@tbat)
		AND (@fvend='' OR a.vendno>=@fvend) AND (@tvend='' OR a.vendno<=@tvend)
		AND (@rt1='' OR b.routetype>=@rt1) AND (@rt2='' OR b.routetype<=@rt2)
		AND b.duedt>=@fdue AND b.duedt<@tdue
END
