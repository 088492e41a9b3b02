-- Project flow (VAimprojectflowinfo.GetRpt, analysistype 0): the customer-order lines due fduedt..tduedt of the part and
-- batch ranges into aimprojectflowinfoi, numbered in the header's sortby order (1 part, 2 batch, else due date). An empty
-- bound or a 1900 date leaves its side open. createdt 1900: the first page view runs aimprojectflowanalysis_sp.
CREATE PROCEDURE aimprojectflowinfo_sp @refno nvarchar(20)
AS
BEGIN
	DECLARE @fpart nvarchar(30), @tpart nvarchar(30), @fbat nvarchar(30), @tbat nvarchar(30), @fdue datetime, @tdue datetime, @sortby int
	SELECT @fpart=isnull(fpartno,''), @tpart=isnull(tpartno,''), @fbat=isnull(fbatno,''), @tbat=isnull(tbatno,''),
		@fdue=isnull(fduedt,'1900-01-01'), @tdue=isnull(tduedt,'1900-01-01'), @sortby=isnull(sortby,0)
	FROM aimprojectflowinfoh WHERE refno=@refno
	IF @tdue<'1900-01-02' SET @tdue='9999-01-01' ELSE SET @tdue=dateadd(day,1,@tdue)

	DELETE aimprojectflowinfoi WHERE refno=@refno
	INSERT INTO aimprojectflowinfoi (refno,sortno,oseqno,odno,custno,partno,partdesc,batno,duedt,qty,createdt)
	SELECT @refno,row_number() OVER (ORDER BY CASE @sortby WHEN 1 THEN b.partno WHEN 2 THEN b.batno ELSE '' END,b.duedt,b.odno,b.sortno),
		'{'+convert(varchar(38),b.seqno)+'}',a.odno,isnull(a.custno,''),b.partno,isnull(d.partdesc,''),isnull(b.batno,''),b.duedt,isnull(b.qty,0),
		'1900-01-01'
	FROM asaordh a INNER JOIN asaordi b ON a.odno=b.odno LEFT OUTER JOIN abaproddocu d ON d.partno=b.partno
	WHERE (@fpart='' OR b.partno>=@fpart) AND (@tpart='' OR b.partno<=@tpart)
		AND (@fbat='' OR b.batno>=@fbat) AND (@tbat='' OR b.batno<=@tbat)
		AND b.duedt>=@fdue AND b.duedt<@tdue
END
