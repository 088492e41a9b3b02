-- Store readiness (VAimrepstoreinfo.GetMatList): the material plan of one listed row (@seqno = the row's seqno, the order
-- line's): each material with its required, received and still missing quantity.
CREATE PROCEDURE apdrepstoremat_sp
	@refno varchar(20),
	@seqno varchar(39)
AS
BEGIN
	SELECT i.pdno, i.batno, i.partno AS ppartno, m.partno, partdesc = isnull(p.partdesc, ''), sizes = isnull(p.sizes, ''), m.reqqty, m.recqty,
		lackqty = CASE WHEN m.reqqty - m.recqty > 0 THEN m.reqqty - m.recqty ELSE 0 END
	FROM apdrepstoreinfoi i
	INNER JOIN apdprodmat m ON m.pdseqno = '{' + convert(varchar(38), i.seqno) + '}'
	LEFT OUTER JOIN abaproddocu p ON p.partno = m.partno
	WHERE i.refno = @refno AND i.seqno = @seqno
	ORDER BY m.partno
END
