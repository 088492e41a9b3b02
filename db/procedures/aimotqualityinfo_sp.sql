-- Shipment quality (VAimotqualityinfo.GetRpt): the open outgoing inspection bills (OQC) of the customer range of the
-- configuration, with the part, its unit and the attachments of bill and part. Full refresh of aimotqualityinfoi, createdt = now.
CREATE PROCEDURE aimotqualityinfo_sp
	@refno varchar(20)
AS
BEGIN
	DECLARE @fcustno nvarchar(30), @tcustno nvarchar(30)
	SELECT @fcustno = isnull(fcustno, ''), @tcustno = isnull(tcustno, '') FROM aimotqualityinfoh WHERE refno = @refno

	DELETE aimotqualityinfoi WHERE refno = @refno

	INSERT INTO aimotqualityinfoi (refno, custno, custname, billno, billnotype, batno, odno, partno, partdesc, sizes, qty, unitdesc, comment, note, remark,
		bafilename, odfilename, pdfilename, pdpicname, isbapic, isodpic, ispdfile, ispdpic, createdt)
	SELECT @refno, h.custno, isnull(c.shortname, ''), h.billno, h.billnotype, isnull(h.batno, ''), isnull(h.odno, ''), i.partno, isnull(p.partdesc, ''),
		isnull(p.sizes, ''), i.qty, isnull(u.unitdesc, ''), isnull(h.comment, ''), isnull(h.note, ''), isnull(h.remark, ''),
		isnull(h.bafilename, ''), isnull(h.odfilename, ''), isnull(p.pdfilename, ''), isnull(p.pdpicname, ''),
		CASE WHEN isnull(h.bafilename, '') <> '' THEN 1 ELSE 0 END, CASE WHEN isnull(h.odfilename, '') <> '' THEN 1 ELSE 0 END,
		CASE WHEN isnull(p.pdfilename, '') <> '' THEN 1 ELSE 0 END, CASE WHEN isnull(p.pdpicname, '') <> '' THEN 1 ELSE 0 END, getdate()
	FROM aqcchkh h
	INNER JOIN aqcchki i ON i.billno = h.billno
	LEFT OUTER JOIN aaccust c ON c.custno = h.custno
	LEFT OUTER JOIN abaproddocu p ON p.partno = i.partno
	LEFT OUTER JOIN abaunit u ON u.unitno = p.unit
	WHERE h.billnotype = 'OQC' AND isnull(h.dook, 0) = 0
		AND (@fcustno = '' OR h.custno >= @fcustno) AND (@tcustno = '' OR h.custno <= @tcustno)
END
