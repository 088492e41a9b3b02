-- Production progress: the route steps of one page's orders (apdProcessInfoi sortno in the page) into apdProcessInfoii.
-- A step is a production/outsourcing order line (apdprodi) of the order line (oseqno = '{'+order line seqno+'}').
-- curlevel: 1 makes the ordered part, n+1 goes into a part of level n (ppartno); steps run deepest level first.
-- pdqty: stocked (finqty) + handed in (apiprodi) or received and not yet inspected or stocked (apigeti).
-- style: 1 done, 4 overdue, 2 started (produced or material received, apdprodmat), 3 not started.
-- dook: the step is in the routetype1..routetype2 range and, when levs > 0, at most levs levels deep.
-- Steps imported from Excel (isoutdata) are left as they are.
CREATE PROCEDURE aimProcessanalysis_sp @refno varchar(20), @pageno int, @pagesize int
AS
BEGIN
	IF EXISTS(SELECT refno FROM apdProcessInfoh WHERE refno=@refno AND isoutdata=1) RETURN
	DECLARE @levs int, @rt1 nvarchar(10), @rt2 nvarchar(10), @lev int, @today datetime
	SELECT @levs=isnull(levs,0), @rt1=isnull(routetype1,''), @rt2=isnull(routetype2,'') FROM apdProcessInfoh WHERE refno=@refno
	SET @today=convert(varchar(10),getdate(),121)

	CREATE TABLE #s (oseqno varchar(40), pdseqno varchar(40), opartno nvarchar(30), ppartno nvarchar(30), cpartno nvarchar(30),
		cpartdesc nvarchar(100), routetype nvarchar(10), duedt datetime, qty float, pdqty float, curlevel int, started int,
		pdno nvarchar(30), pdsortno int)
	INSERT INTO #s (oseqno,pdseqno,opartno,ppartno,cpartno,cpartdesc,routetype,duedt,qty,pdqty,curlevel,started,pdno,pdsortno)
	SELECT '{'+convert(varchar(39),a.seqno)+'}','{'+convert(varchar(38),b.seqno)+'}',a.partno,b.ppartno,b.partno,b.partdesc,b.routetype,
		isnull(b.duedt,isnull(c.duedt,isnull(a.duedt,@today))),isnull(b.pdqty,0),isnull(b.finqty,0),0,0,b.pdno,b.sortno
	FROM apdProcessInfoi a INNER JOIN apdprodi b ON b.oseqno='{'+convert(varchar(38),a.seqno)+'}'
		INNER JOIN apdprodh c ON b.pdno=c.pdno
	WHERE a.refno=@refno AND a.sortno>@pageno*@pagesize AND a.sortno<=(@pageno+1)*@pagesize

	UPDATE #s SET pdqty=pdqty+isnull((SELECT sum(sendqty) FROM apiprodi WHERE oseqno=#s.pdseqno),0)
		+isnull((SELECT sum(g.sendqty) FROM apigeti g INNER JOIN apigeth h ON g.pigetno=h.pigetno
			WHERE g.oseqno=#s.pdseqno AND h.tpichkno='' AND h.tpdno=''),0)
	UPDATE #s SET started=1 WHERE pdqty>0 OR EXISTS(SELECT pdseqno FROM apdprodmat WHERE pdseqno=#s.pdseqno AND recqty>0)

	UPDATE #s SET curlevel=1 WHERE cpartno=opartno
	SET @lev=1
	WHILE @lev<20 AND EXISTS(SELECT oseqno FROM #s WHERE curlevel=@lev)
	BEGIN
		UPDATE #s SET curlevel=@lev+1
		WHERE curlevel=0 AND EXISTS(SELECT p.oseqno FROM #s p WHERE p.curlevel=@lev AND p.oseqno=#s.oseqno AND p.cpartno=#s.ppartno)
		SET @lev=@lev+1
	END

	DELETE apdProcessInfoii WHERE refno=@refno AND oseqno IN (SELECT '{'+convert(varchar(39),seqno)+'}' FROM apdProcessInfoi
		WHERE refno=@refno AND sortno>@pageno*@pagesize AND sortno<=(@pageno+1)*@pagesize)
	INSERT INTO apdProcessInfoii (refno,oseqno,sortno,curlevel,ppartno,cpartno,cpartdesc,routetype,duedt,qty,pdqty,style,dook,createdt)
	SELECT @refno,oseqno,row_number() OVER (PARTITION BY oseqno ORDER BY curlevel DESC,duedt,pdno,pdsortno),curlevel,ppartno,cpartno,
		cpartdesc,routetype,duedt,qty,pdqty,
		CASE WHEN pdqty>=qty-0.0001 THEN 1 WHEN duedt<@today THEN 4 WHEN started=1 THEN 2 ELSE 3 END,
		CASE WHEN (@rt1='' OR routetype>=@rt1) AND (@rt2='' OR routetype<=@rt2) AND (@levs<=0 OR curlevel<=@levs) THEN 1 ELSE 0 END,
		getdate()
	FROM #s
	UPDATE apdProcessInfoi SET createdt=getdate()
	WHERE refno=@refno AND sortno>@pageno*@pagesize AND sortno<=(@pageno+1)*@pagesize
	DROP TABLE #s
END
