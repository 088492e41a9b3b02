-- Stock watch: the stock (aststock) of the header's vendor, part, material-type and ABC-class ranges (an empty bound is
-- open) that came in between fromdate and todate, per part, parent part and vendor. GetRpt deletes the rows first;
-- after an Excel import the rows are there already and are only numbered. sortno = one group number per part and
-- parent part (a dashboard line with its vendors) in the header's order (sortby 0: part, parent part; 1: parent part,
-- part), createdt = now.
CREATE PROCEDURE aststowatch_sp
	@refno nvarchar(20)
AS
BEGIN
	DECLARE @fvendno nvarchar(30), @tvendno nvarchar(30), @frompartno nvarchar(30), @topartno nvarchar(30)
	DECLARE @frommattp nvarchar(30), @tomattp nvarchar(30), @fromabc nvarchar(10), @toabc nvarchar(10), @fromdate datetime, @todate datetime, @sortby int
	SELECT @fvendno=isnull(fvendno,''), @tvendno=isnull(tvendno,''), @frompartno=isnull(frompartno,''), @topartno=isnull(topartno,''),
		@frommattp=isnull(frommattp,''), @tomattp=isnull(tomattp,''), @fromabc=isnull(fromabc,''), @toabc=isnull(toabc,''),
		@fromdate=fromdate, @todate=todate, @sortby=isnull(sortby,0)
	FROM aststowatch WHERE refno=@refno

	IF NOT EXISTS (SELECT refno FROM aststowatchi WHERE refno=@refno)
		INSERT INTO aststowatchi (refno, partno, partdesc, sizes, ppartno, vendno, vendname, finqty)
		SELECT @refno, s.partno, isnull(p.partdesc,''), isnull(p.sizes,''), isnull(s.ppartno,''), isnull(s.vendno,''), isnull(v.vendname,''), sum(s.qty)
		FROM aststock s
		LEFT OUTER JOIN abaproddocu p ON p.partno=s.partno
		LEFT OUTER JOIN aacvend v ON v.vendno=s.vendno
		WHERE (@fvendno='' OR s.vendno>=@fvendno) AND (@tvendno='' OR s.vendno<=@tvendno)
			AND (@frompartno='' OR s.partno>=@frompartno) AND (@topartno='' OR s.partno<=@topartno)
			AND (@frommattp='' OR p.mattp>=@frommattp) AND (@tomattp='' OR p.mattp<=@tomattp)
			AND (@fromabc='' OR p.abc>=@fromabc) AND (@toabc='' OR p.abc<=@toabc)
			AND (@fromdate IS NULL OR s.indate>=@fromdate) AND (@todate IS NULL OR s.indate<dateadd(day, 1, @todate))
		GROUP BY s.partno, isnull(p.partdesc,''), isnull(p.sizes,''), isnull(s.ppartno,''), isnull(s.vendno,''), isnull(v.vendname,'')

	CREATE TABLE #g (sortno int IDENTITY(1,1), partno nvarchar(30), ppartno nvarchar(30))
	INSERT INTO #g (partno, ppartno)
	SELECT partno, isnull(ppartno,'') FROM aststowatchi WHERE refno=@refno GROUP BY partno, isnull(ppartno,'')
	ORDER BY CASE WHEN @sortby=1 THEN isnull(ppartno,'') ELSE partno END, CASE WHEN @sortby=1 THEN partno ELSE isnull(ppartno,'') END

	UPDATE a SET sortno=g.sortno, createdt=getdate()
	FROM aststowatchi a INNER JOIN #g g ON g.partno=a.partno AND g.ppartno=isnull(a.ppartno,'')
	WHERE a.refno=@refno
END
