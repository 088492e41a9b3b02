-- Quality board (VAimqualityinfo.GetRpt): the open inspection bills (IQC, OQC, INPQC, OUTPQC) of the vendor range of the
-- configuration; vendno is the customer for OQC bills. Full refresh of aimqualityinfoi, createdt = now.
CREATE PROCEDURE aimqualityinfo_sp
	@refno nvarchar(20)
AS
BEGIN
	DECLARE @fvendno nvarchar(30), @tvendno nvarchar(30)
	SELECT @fvendno = isnull(fvendno, ''), @tvendno = isnull(tvendno, '') FROM aimqualityinfoh WHERE refno = @refno

	DELETE aimqualityinfoi WHERE refno = @refno

	INSERT INTO aimqualityinfoi (refno, vendno, billno, billnotype, batno, odno, partno, partdesc, ppartno, qty, comment, note, remark, createdt)
	SELECT @refno, CASE WHEN h.billnotype = 'OQC' THEN h.custno ELSE h.vendno END, h.billno, h.billnotype, isnull(h.batno, ''), isnull(h.odno, ''),
		i.partno, isnull(p.partdesc, ''), isnull(i.ppartno, ''), i.qty, isnull(h.comment, ''), isnull(h.note, ''), isnull(h.remark, ''), getdate()
	FROM aqcchkh h
	INNER JOIN aqcchki i ON i.billno = h.billno
	LEFT OUTER JOIN abaproddocu p ON p.partno = i.partno
	WHERE h.billnotype IN ('IQC', 'OQC', 'INPQC', 'OUTPQC') AND isnull(h.dook, 0) = 0
		AND (@fvendno = '' OR CASE WHEN h.billnotype = 'OQC' THEN h.custno ELSE h.vendno END >= @fvendno)
		AND (@tvendno = '' OR CASE WHEN h.billnotype = 'OQC' THEN h.custno ELSE h.vendno END <= @tvendno)
END
