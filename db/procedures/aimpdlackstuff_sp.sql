-- Material shortage (VAimlackstuff.GetRpt): the materials still to receive (reqqty - recqty > 0) of the unfinished lines of
-- the approved production orders due between fromdate and todate (no limit where a date is not set), materials in the
-- part range. style 4 (red) when the line is due within `days` days or overdue, else 3 (blue). Full refresh, createdt = now.
CREATE PROCEDURE aimpdlackstuff_sp
	@refno varchar(20)
AS
BEGIN
	DECLARE @fromdate datetime, @todate datetime, @frompartno nvarchar(30), @topartno nvarchar(30), @days int
	SELECT @fromdate = isnull(fromdate, '1900-01-01'), @todate = isnull(todate, '1900-01-01'), @frompartno = isnull(frompartno, ''),
		@topartno = isnull(topartno, ''), @days = isnull(days, 0)
	FROM apdpdlackstuffh WHERE refno = @refno

	DELETE apdpdlackstuffi WHERE refno = @refno

	INSERT INTO apdpdlackstuffi (refno, pdno, batno, vendno, duedt, ppartno, partno, partdesc, sizes, reqqty, recqty, lackqty, style, createdt)
	SELECT @refno, h.pdno, isnull(i.batno, ''), h.vendno, i.duedt, i.partno, m.partno, isnull(p.partdesc, ''), isnull(p.sizes, ''),
		m.reqqty, isnull(m.recqty, 0), m.reqqty - isnull(m.recqty, 0),
		CASE WHEN datediff(day, getdate(), i.duedt) <= @days THEN 4 ELSE 3 END, getdate()
	FROM apdprodh h
	INNER JOIN apdprodi i ON i.pdno = h.pdno
	INNER JOIN apdprodmat m ON m.pdseqno = '{' + convert(varchar(38), i.seqno) + '}'
	LEFT OUTER JOIN abaproddocu p ON p.partno = m.partno
	WHERE h.dook = 1 AND isnull(i.finished, 0) = 0 AND m.reqqty - isnull(m.recqty, 0) > 0.0001
		AND (year(@fromdate) <= 1900 OR datediff(day, @fromdate, i.duedt) >= 0)
		AND (year(@todate) <= 1900 OR datediff(day, @todate, i.duedt) <= 0)
		AND (@frompartno = '' OR m.partno >= @frompartno) AND (@topartno = '' OR m.partno <= @topartno)
END
