-- Store readiness (VAimrepstoreinfo.GetRpt): one row per unfinished line of the approved production/outsourcing orders of
-- the vendor range, due from fdatedays days before to tdatedays days after today (no window when both are 0);
-- planmater = 1 keeps the lines with a material plan (apdprodmat), isgetmat = 1 only those whose materials are all
-- received. seqno is the order line's. Rows are numbered in the sortby order and left with createdt 1900-01-01:
-- aimrepstoreanalysis_sp fills a page when it is shown.
CREATE PROCEDURE aimrepstoreInfo_sp
	@refno varchar(20)
AS
BEGIN
	DECLARE @fvendno nvarchar(30), @tvendno nvarchar(30), @fdays int, @tdays int, @planmater bit, @isgetmat bit, @sortby int
	SELECT @fvendno = isnull(fvendno, ''), @tvendno = isnull(tvendno, ''), @fdays = isnull(fdatedays, 0), @tdays = isnull(tdatedays, 0),
		@planmater = isnull(planmater, 0), @isgetmat = isnull(isgetmat, 0), @sortby = isnull(sortby, 0)
	FROM apdrepstoreinfoh WHERE refno = @refno

	DELETE apdrepstoreinfoi WHERE refno = @refno

	INSERT INTO apdrepstoreinfoi (refno, seqno, sortno, vendno, pdno, sdate, duedt, batno, odno, partno, partdesc, ppartno, compid, createdt)
	SELECT @refno, i.seqno, 0, h.vendno, h.pdno, h.dodt, i.duedt, isnull(i.batno, ''), isnull(i.orefno, ''), i.partno, isnull(i.partdesc, ''),
		isnull(i.ppartno, ''), 'Y', '1900-01-01'
	FROM apdprodh h
	INNER JOIN apdprodi i ON i.pdno = h.pdno
	WHERE h.dook = 1 AND isnull(i.finished, 0) = 0
		AND (@fvendno = '' OR h.vendno >= @fvendno) AND (@tvendno = '' OR h.vendno <= @tvendno)
		AND (@fdays = 0 AND @tdays = 0 OR datediff(day, getdate(), i.duedt) BETWEEN -@fdays AND @tdays)
		AND (@planmater = 0 AND @isgetmat = 0 OR EXISTS (SELECT 1 FROM apdprodmat m WHERE m.pdseqno = '{' + convert(varchar(38), i.seqno) + '}'))
		AND (@isgetmat = 0 OR NOT EXISTS (SELECT 1 FROM apdprodmat m WHERE m.pdseqno = '{' + convert(varchar(38), i.seqno) + '}' AND m.reqqty - m.recqty > 0.0001))

	EXEC aimrepstoresort_sp @refno, @sortby, 0
END
