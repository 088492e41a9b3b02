-- Instant order-status board: numbers the board's rows 1..n (sortno) in the order @sortby names:
-- 0 due date, 1 customer, 2 part, 3 order number (then due date, order, part).
CREATE PROCEDURE aimprodsalesort_sp
	@refno varchar(20),
	@sortby smallint
AS
BEGIN
	UPDATE a SET sortno=b.rn
	FROM apdforthwithmesssagei a
	INNER JOIN (SELECT seqno, row_number() OVER (ORDER BY CASE @sortby WHEN 1 THEN custno WHEN 2 THEN partno WHEN 3 THEN odno ELSE '' END,
		duedt, odno, partno, batno, seqno) AS rn FROM apdforthwithmesssagei WHERE refno=@refno) b ON a.seqno=b.seqno
	WHERE a.refno=@refno
END
