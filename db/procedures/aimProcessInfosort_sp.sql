-- Production progress: numbers the order lines of apdProcessInfoi @sortno+1.. in the sortby order
-- (0 due date, 1 customer, 2 order, 3 part).
CREATE PROCEDURE aimProcessInfosort_sp @refno varchar(20), @sortby smallint, @sortno int = 0
AS
BEGIN
	UPDATE a SET sortno=@sortno+b.n
	FROM apdProcessInfoi a INNER JOIN (SELECT seqno, row_number() OVER (ORDER BY
			CASE @sortby WHEN 1 THEN custno WHEN 2 THEN odno WHEN 3 THEN partno ELSE convert(varchar(10),duedt,121) END,
			duedt, odno, partno, seqno) AS n
		FROM apdProcessInfoi WHERE refno=@refno) b ON a.seqno=b.seqno
	WHERE a.refno=@refno
END
