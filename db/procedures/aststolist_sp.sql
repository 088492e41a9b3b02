-- Stock watch drill-down (VAimstowatch.Getthinlist): the stock lots of a part, of one vendor (@field = the vendor
-- number of the dashboard cell; empty: all vendors), with store, parent part and the day they came in.
CREATE PROCEDURE aststolist_sp
	@partno nvarchar(30),
	@field nvarchar(30)
AS
BEGIN
	SELECT s.partno, isnull(p.partdesc,'') AS partdesc, isnull(p.sizes,'') AS sizes, isnull(s.ppartno,'') AS ppartno, isnull(s.vendno,'') AS vendno,
		isnull(v.vendname,'') AS vendname, s.storetpno, isnull(t.storetpdesc,'') AS storetpdesc, convert(varchar(10), s.indate, 121) AS indate, s.qty
	FROM aststock s
	LEFT OUTER JOIN abaproddocu p ON p.partno=s.partno
	LEFT OUTER JOIN aacvend v ON v.vendno=s.vendno
	LEFT OUTER JOIN aststoretype t ON t.storetpno=s.storetpno
	WHERE s.partno=@partno AND (isnull(@field,'')='' OR s.vendno=@field)
	ORDER BY s.vendno, s.indate
END
