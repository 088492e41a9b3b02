-- Due-date schedule: the steps of one page's lines (aimprojectscheinfoi sortno in the page) into aimprojectscheinfoii
-- (oseqno = '{'+line seqno+'}'): the line's own production order (curlevel 0) and, up to levs levels deep (0: all), the
-- production orders of the same batch making its parts (ppartno = the part of the level above); steps run deepest level
-- first, then by due date. qty = finished of pdqty. style: 1 done, 4 overdue, 2 started, 3 not started; isprodtype 0 for a
-- transfer step (routetype '$'); dook = the order is confirmed. createdt = now.
CREATE PROCEDURE aimprojectscheanalysis_sp @refno varchar(20), @pageno int, @pagesize int
AS
BEGIN
	DECLARE @levs int, @lev int, @today datetime
	SELECT @levs=isnull(levs,0) FROM aimprojectscheinfoh WHERE refno=@refno
	IF @levs<=0 SET @levs=20
	SET @today=convert(varchar(10),getdate(),121)

	CREATE TABLE #s (oseqno varchar(40), pdseqno varchar(40), batno nvarchar(30), curlevel int, ppartno nvarchar(30), cpartno nvarchar(30),
		cpartdesc nvarchar(100), duedt datetime, qty float, pdqty float, routetype nvarchar(10), dook int, pdno nvarchar(30))
	INSERT INTO #s (oseqno,pdseqno,batno,curlevel,ppartno,cpartno,cpartdesc,duedt,qty,pdqty,routetype,dook,pdno)
	SELECT '{'+convert(varchar(39),i.seqno)+'}','{'+convert(varchar(39),b.seqno)+'}',isnull(b.batno,''),0,isnull(b.ppartno,''),b.partno,
		isnull(b.partdesc,''),isnull(b.duedt,@today),isnull(b.finqty,0),isnull(b.pdqty,0),isnull(b.routetype,''),isnull(a.dook,0),b.pdno
	FROM aimprojectscheinfoi i INNER JOIN apdprodi b ON b.seqno=i.seqno INNER JOIN apdprodh a ON a.pdno=b.pdno
	WHERE i.refno=@refno AND i.sortno>@pageno*@pagesize AND i.sortno<=(@pageno+1)*@pagesize
	SET @lev=0
	WHILE @lev<@levs AND EXISTS(SELECT oseqno FROM #s WHERE curlevel=@lev)
	BEGIN
		INSERT INTO #s (oseqno,pdseqno,batno,curlevel,ppartno,cpartno,cpartdesc,duedt,qty,pdqty,routetype,dook,pdno)
		SELECT s.oseqno,'{'+convert(varchar(39),b.seqno)+'}',s.batno,@lev+1,s.cpartno,b.partno,isnull(b.partdesc,''),isnull(b.duedt,s.duedt),
			isnull(b.finqty,0),isnull(b.pdqty,0),isnull(b.routetype,''),isnull(a.dook,0),b.pdno
		FROM #s s INNER JOIN apdprodi b ON b.batno=s.batno AND b.ppartno=s.cpartno INNER JOIN apdprodh a ON a.pdno=b.pdno
		WHERE s.curlevel=@lev AND s.batno<>''
			AND NOT EXISTS(SELECT t.pdseqno FROM #s t WHERE t.oseqno=s.oseqno AND t.pdseqno='{'+convert(varchar(39),b.seqno)+'}')
		SET @lev=@lev+1
	END

	DELETE aimprojectscheinfoii WHERE refno=@refno AND oseqno IN (SELECT '{'+convert(varchar(39),seqno)+'}' FROM aimprojectscheinfoi
		WHERE refno=@refno AND sortno>@pageno*@pagesize AND sortno<=(@pageno+1)*@pagesize)
	INSERT INTO aimprojectscheinfoii (refno,oseqno,sortno,curlevel,ppartno,cpartno,cpartdesc,duedt,qty,pdqty,style,isprodtype,dook,createdt)
	SELECT @refno,oseqno,row_number() OVER (PARTITION BY oseqno ORDER BY curlevel DESC,duedt,pdno,cpartno),curlevel,ppartno,cpartno,cpartdesc,
		duedt,qty,pdqty,CASE WHEN qty>=pdqty THEN 1 WHEN duedt<@today THEN 4 WHEN qty>0 THEN 2 ELSE 3 END,
		CASE WHEN routetype='$' THEN 0 ELSE 1 END,dook,getdate()
	FROM #s
	UPDATE aimprojectscheinfoi SET createdt=getdate()
	WHERE refno=@refno AND sortno>@pageno*@pagesize AND sortno<=(@pageno+1)*@pagesize
	DROP TABLE #s
END
