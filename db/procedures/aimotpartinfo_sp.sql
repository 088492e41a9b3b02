-- Shipments by part (VAimotpartinfo.GetRpt): the shipping-note lines of the customer, part and batch ranges of the
-- configuration sent within its window fduedt..tduedt (set by GetRpt from histday/days). Full refresh of aimotpartinfoi,
-- createdt = now; after an Excel import (isoutdata) the imported rows are kept and only stamped.
CREATE PROCEDURE aimotpartinfo_sp
	@refno nvarchar(20)
AS
BEGIN
	DECLARE @isoutdata bit, @fcustno nvarchar(30), @tcustno nvarchar(30), @fpartno nvarchar(30), @tpartno nvarchar(30),
		@fbatno nvarchar(30), @tbatno nvarchar(30), @fduedt datetime, @tduedt datetime
	SELECT @isoutdata = isnull(isoutdata, 0), @fcustno = isnull(fcustno, ''), @tcustno = isnull(tcustno, ''), @fpartno = isnull(fpartno, ''),
		@tpartno = isnull(tpartno, ''), @fbatno = isnull(fbatno, ''), @tbatno = isnull(tbatno, ''), @fduedt = fduedt, @tduedt = tduedt
	FROM aimotpartinfoh WHERE refno = @refno

	IF @isoutdata = 1
	BEGIN
		UPDATE aimotpartinfoi SET createdt = getdate() WHERE refno = @refno
		RETURN
	END

	DELETE aimotpartinfoi WHERE refno = @refno

	INSERT INTO aimotpartinfoi (refno, custno, custname, partno, partdesc, sizes, otnoteno, senddate, odno, batno, qty, unitdesc, flowstate, flowdate,
		comment, note, remark, goodqty, bafilename, odfilename, pdfilename, pdpicname, isbapic, isodpic, ispdfile, ispdpic, createdt)
	SELECT @refno, h.custno, isnull(c.shortname, ''), i.partno, isnull(p.partdesc, ''), isnull(p.sizes, ''), h.otnoteno, h.senddate, isnull(i.odno, ''),
		isnull(i.batno, ''), i.qty, isnull(u.unitdesc, ''), isnull(h.flowstate, ''), h.flowdate, isnull(h.comment, ''), isnull(h.note, ''),
		isnull(h.remark, ''), isnull(i.goodqty, 0), isnull(h.bafilename, ''), isnull(h.odfilename, ''), isnull(p.pdfilename, ''), isnull(p.pdpicname, ''),
		CASE WHEN isnull(h.bafilename, '') <> '' THEN 1 ELSE 0 END, CASE WHEN isnull(h.odfilename, '') <> '' THEN 1 ELSE 0 END,
		CASE WHEN isnull(p.pdfilename, '') <> '' THEN 1 ELSE 0 END, CASE WHEN isnull(p.pdpicname, '') <> '' THEN 1 ELSE 0 END, getdate()
	FROM asaotnoteh h
	INNER JOIN asaotnotei i ON i.otnoteno = h.otnoteno
	LEFT OUTER JOIN aaccust c ON c.custno = h.custno
	LEFT OUTER JOIN abaproddocu p ON p.partno = i.partno
	LEFT OUTER JOIN abaunit u ON u.unitno = p.unit
	WHERE (@fcustno = '' OR h.custno >= @fcustno) AND (@tcustno = '' OR h.custno <= @tcustno)
		AND (@fpartno = '' OR i.partno >= @fpartno) AND (@tpartno = '' OR i.partno <= @tpartno)
		AND (@fbatno = '' OR i.batno >= @fbatno) AND (@tbatno = '' OR i.batno <= @tbatno)
		AND (@fduedt IS NULL OR h.senddate >= @fduedt) AND (@tduedt IS NULL OR h.senddate < dateadd(day, 1, @tduedt))
END
