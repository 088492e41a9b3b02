-- Store readiness: numbers the listed rows (compid 'Y'; rows imported from Excel have none) 1..n after @sortno in the
-- @sortby order: 0 vendor, 1 due date, 2 order, 3 parent part, 4 batch (then due date, vendor, order); the others get 0.
CREATE PROCEDURE aimrepstoresort_sp
	@refno varchar(20),
	@sortby tinyint,
	@sortno int = 0
AS
BEGIN
	UPDATE apdrepstoreinfoi SET sortno = 0 WHERE refno = @refno AND isnull(compid, 'Y') <> 'Y'

	UPDATE apdrepstoreinfoi SET sortno = @sortno + t.n
	FROM (SELECT seqno, n = row_number() OVER (ORDER BY CASE @sortby WHEN 0 THEN vendno WHEN 2 THEN pdno WHEN 3 THEN ppartno WHEN 4 THEN batno ELSE '' END,
			duedt, vendno, pdno, partno) FROM apdrepstoreinfoi WHERE refno = @refno AND isnull(compid, 'Y') = 'Y') t
	WHERE apdrepstoreinfoi.refno = @refno AND apdrepstoreinfoi.seqno = t.seqno
END
