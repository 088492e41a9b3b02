-- Shop-floor vendor progress (VAimsceneInfo.GetRpt): one row per line of the approved production/outsourcing orders of
-- the vendor range, due from fdatedays days before to tdatedays days after today (no window when both are 0), unfinished
-- unless iscomple; planmater = 1 keeps the lines with a material plan (apdprodmat), isgetmat = 1 only those whose
-- materials are all received. statemode: the line's state (0 in apdprodi shows as 9). Rows are numbered in the sortby
-- order and left with createdt 1900-01-01: aimscenevendanalysis_sp fills a page when it is shown.
CREATE PROCEDURE aimscenevendInfo_sp
	@refno varchar(20)
AS
BEGIN
	DECLARE @fvendno nvarchar(30), @tvendno nvarchar(30), @fdays int, @tdays int, @iscomple bit, @planmater bit, @isgetmat bit, @sortby int
	SELECT @fvendno = isnull(fvendno, ''), @tvendno = isnull(tvendno, ''), @fdays = isnull(fdatedays, 0), @tdays = isnull(tdatedays, 0),
		@iscomple = isnull(iscomple, 0), @planmater = isnull(planmater, 0), @isgetmat = isnull(isgetmat, 0), @sortby = isnull(sortby, 0)
	FROM apdscenevendInfoh WHERE refno = @refno

	DELETE apdscenevendInfoi WHERE refno = @refno

	INSERT INTO apdscenevendInfoi (refno, seqno, sortno, vendno, pdno, pdseqno, sdate, duedt, batno, odno, partno, partdesc, ppartno, pdqty, statemode, compid, createdt)
	SELECT @refno, i.seqno, 0, h.vendno, h.pdno, '{' + convert(varchar(38), i.seqno) + '}', h.dodt, i.duedt, isnull(i.batno, ''), isnull(i.orefno, ''),
		i.partno, isnull(i.partdesc, ''), isnull(i.ppartno, ''), isnull(i.pdqty, 0),
		CASE WHEN isnull(i.statemode, 0) = 0 THEN 9 ELSE i.statemode END, 'Y', '1900-01-01'
	FROM apdprodh h
	INNER JOIN apdprodi i ON i.pdno = h.pdno
	WHERE h.dook = 1
		AND (@fvendno = '' OR h.vendno >= @fvendno) AND (@tvendno = '' OR h.vendno <= @tvendno)
		AND (@fdays = 0 AND @tdays = 0 OR datediff(day, getdate(), i.duedt) BETWEEN -@fdays AND @tdays)
		AND (@iscomple = 1 OR isnull(i.finished, 0) = 0)
		AND (@planmater = 0 AND @isgetmat = 0 OR EXISTS (SELECT 1 FROM apdprodmat m WHERE m.pdseqno = '{' + convert(varchar(38), i.seqno) + '}'))
		AND (@isgetmat = 0 OR NOT EXISTS (SELECT 1 FROM apdprodmat m WHERE m.pdseqno = '{' + convert(varchar(38), i.seqno) + '}' AND m.reqqty - m.recqty > 0.0001))

	EXEC aimscenevendsort_sp @refno, @sortby, 0
END
