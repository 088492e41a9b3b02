-- Shop-floor vendor progress: the rows of one page (sortno in (@pageno*@pagesize, (@pageno+1)*@pagesize]) get what the
-- vendor sent against the line (production receipts, receipts not yet inspected or stored, inspections not yet stored),
-- what came back, what is still to send, the material flags of the line's plan (all received / some still to receive /
-- no plan / more received than required), the part's drawing and picture, and createdt = now.
CREATE PROCEDURE aimscenevendanalysis_sp
	@refno varchar(20),
	@pageno int,
	@pagesize int
AS
BEGIN
	UPDATE apdscenevendInfoi SET
		sendqty = isnull((SELECT sum(sendqty) FROM apiprodi WHERE oseqno = apdscenevendInfoi.pdseqno), 0)
			+ isnull((SELECT sum(g.sendqty) FROM apigeti g INNER JOIN apigeth gh ON gh.pigetno = g.pigetno
				WHERE g.oseqno = apdscenevendInfoi.pdseqno AND isnull(gh.tpichkno, '') = '' AND isnull(gh.tpdno, '') = ''), 0)
			+ isnull((SELECT sum(c.sendqty) FROM apichki c INNER JOIN apichkh ch ON ch.pichkno = c.pichkno
				WHERE c.oseqno = apdscenevendInfoi.pdseqno AND isnull(ch.tpdno, '') = ''), 0),
		backqty = isnull((SELECT sum(sendqty) FROM apibacki WHERE oseqno = apdscenevendInfoi.pdseqno), 0),
		isgetmat = CASE WHEN EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = apdscenevendInfoi.pdseqno)
			AND NOT EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = apdscenevendInfoi.pdseqno AND reqqty - recqty > 0.0001) THEN 1 ELSE 0 END,
		isnogetmat = CASE WHEN EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = apdscenevendInfoi.pdseqno AND reqqty - recqty > 0.0001) THEN 1 ELSE 0 END,
		isnomat = CASE WHEN EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = apdscenevendInfoi.pdseqno) THEN 0 ELSE 1 END,
		isbeyondmat = CASE WHEN EXISTS (SELECT 1 FROM apdprodmat WHERE pdseqno = apdscenevendInfoi.pdseqno AND recqty - reqqty > 0.0001) THEN 1 ELSE 0 END,
		pdfilename = isnull((SELECT pdfilename FROM abaproddocu WHERE partno = apdscenevendInfoi.partno), ''),
		pdpicname = isnull((SELECT pdpicname FROM abaproddocu WHERE partno = apdscenevendInfoi.partno), ''),
		createdt = getdate()
	WHERE refno = @refno AND sortno > @pageno * @pagesize AND sortno <= (@pageno + 1) * @pagesize

	UPDATE apdscenevendInfoi SET nosendqty = CASE WHEN pdqty - sendqty + backqty > 0 THEN pdqty - sendqty + backqty ELSE 0 END,
		ispdfile = CASE WHEN pdfilename <> '' THEN 1 ELSE 0 END, ispdpic = CASE WHEN pdpicname <> '' THEN 1 ELSE 0 END
	WHERE refno = @refno AND sortno > @pageno * @pagesize AND sortno <= (@pageno + 1) * @pagesize
END
