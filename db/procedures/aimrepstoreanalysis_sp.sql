-- Store readiness: the rows of one page (sortno in (@pageno*@pagesize, (@pageno+1)*@pagesize]) get the material flags of
-- their order line's plan (ispremat all received / isnogetmat some still to receive / isnomat no plan / isbeyondmat more
-- received than required), the part's drawing and picture, and createdt = now.
CREATE PROCEDURE aimrepstoreanalysis_sp
	@refno varchar(20),
	@pageno int,
	@pagesize int
AS
BEGIN
	UPDATE apdrepstoreinfoi SET
		ispremat = CASE WHEN EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = '{' + convert(varchar(38), apdrepstoreinfoi.seqno) + '}')
			AND NOT EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = '{' + convert(varchar(38), apdrepstoreinfoi.seqno) + '}' AND reqqty - recqty > 0.0001) THEN 1 ELSE 0 END,
		isnogetmat = CASE WHEN EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = '{' + convert(varchar(38), apdrepstoreinfoi.seqno) + '}' AND reqqty - recqty > 0.0001) THEN 1 ELSE 0 END,
		isnomat = CASE WHEN EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = '{' + convert(varchar(38), apdrepstoreinfoi.seqno) + '}') THEN 0 ELSE 1 END,
		isbeyondmat = CASE WHEN EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = '{' + convert(varchar(38), apdrepstoreinfoi.seqno) + '}' AND recqty - reqqty > 0.0001) THEN 1 ELSE 0 END,
		pdfilename = isnull((SELECT pdfilename FROM abaproddocu WHERE partno = apdrepstoreinfoi.partno), ''),
		pdpicname = isnull((SELECT pdpicname FROM abaproddocu WHERE partno = apdrepstoreinfoi.partno), ''),
		createdt = getdate()
	WHERE refno = @refno AND sortno > @pageno * @pagesize AND sortno <= (@pageno + 1) * @pagesize

	UPDATE apdrepstoreinfoi SET ispdfile = CASE WHEN pdfilename <> '' THEN 1 ELSE 0 END, ispdpic = CASE WHEN pdpicname <> '' THEN 1 ELSE 0 END
	WHERE refno = @refno AND sortno > @pageno * @pagesize AND sortno <= (@pageno + 1) * @pagesize
END
