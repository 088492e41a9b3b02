-- Purchase incoming: the purchase-order lines of the header's vendor, part, batch and due-date ranges (an empty bound
-- is open) with their receipts (apigeth/apigeti), incoming inspections (apichkh/apichki) and store-ins (apiprodi):
-- quantity and last date of each stage. A stage's type: 1 done on time, 2 done late, 3 open and due within `days` days,
-- 4 open and overdue, 0 open and due later. pudate = the line's due date. Full refresh of aimpuindatainfoi.
CREATE PROCEDURE aimpuindatainfo_sp
	@refno nvarchar(20)
AS
BEGIN
	DECLARE @fvendno nvarchar(30), @tvendno nvarchar(30), @fpartno nvarchar(30), @tpartno nvarchar(30)
	DECLARE @fbatno nvarchar(30), @tbatno nvarchar(30), @fduedt datetime, @tduedt datetime, @days int
	SELECT @fvendno=isnull(fvendno,''), @tvendno=isnull(tvendno,''), @fpartno=isnull(fpartno,''), @tpartno=isnull(tpartno,''),
		@fbatno=isnull(fbatno,''), @tbatno=isnull(tbatno,''), @fduedt=fduedt, @tduedt=tduedt, @days=isnull(days,0)
	FROM aimpuindatainfoh WHERE refno=@refno

	DELETE aimpuindatainfoi WHERE refno=@refno

	INSERT INTO aimpuindatainfoi (refno, puno, partno, partdesc, sizes, pudate, puqty, batno, ingetdate, ingetqty, inchkdate, inchkqty,
		instodate, instoqty, shiptoname, createdt)
	SELECT @refno, i.puno, i.partno, isnull(p.partdesc,''), isnull(p.sizes,''), i.duedt, isnull(i.qty,0), isnull(i.batno,''),
		g.dodt, isnull(g.qty,0), c.dodt, isnull(c.qty,0), s.dodt, isnull(s.qty,0), isnull(v.vendname,''), getdate()
	FROM apuordi i
	INNER JOIN apuordh h ON h.puno=i.puno
	LEFT OUTER JOIN abaproddocu p ON p.partno=i.partno
	LEFT OUTER JOIN aacvend v ON v.vendno=h.shiptono
	LEFT OUTER JOIN (SELECT b.oseqno, sum(b.sendqty) AS qty, max(a.dodt) AS dodt FROM apigeti b INNER JOIN apigeth a ON a.pigetno=b.pigetno
		GROUP BY b.oseqno) g ON g.oseqno='{'+convert(varchar(36),i.seqno)+'}'
	LEFT OUTER JOIN (SELECT b.oseqno, sum(b.sendqty) AS qty, max(a.dodt) AS dodt FROM apichki b INNER JOIN apichkh a ON a.pichkno=b.pichkno
		GROUP BY b.oseqno) c ON c.oseqno='{'+convert(varchar(36),i.seqno)+'}'
	LEFT OUTER JOIN (SELECT oseqno, sum(sendqty) AS qty, max(dodt) AS dodt FROM apiprodi GROUP BY oseqno) s ON s.oseqno='{'+convert(varchar(36),i.seqno)+'}'
	WHERE (@fvendno='' OR h.vendno>=@fvendno) AND (@tvendno='' OR h.vendno<=@tvendno)
		AND (@fpartno='' OR i.partno>=@fpartno) AND (@tpartno='' OR i.partno<=@tpartno)
		AND (@fbatno='' OR i.batno>=@fbatno) AND (@tbatno='' OR i.batno<=@tbatno)
		AND (@fduedt IS NULL OR i.duedt>=@fduedt) AND (@tduedt IS NULL OR i.duedt<dateadd(day, 1, @tduedt))

	UPDATE aimpuindatainfoi SET
		ingettype=CASE WHEN ingetqty>=puqty-0.0001 THEN CASE WHEN datediff(day,pudate,ingetdate)<=0 THEN 1 ELSE 2 END
			WHEN datediff(day,pudate,getdate())>0 THEN 4 WHEN datediff(day,getdate(),pudate)<=@days THEN 3 ELSE 0 END,
		inchktype=CASE WHEN inchkqty>=puqty-0.0001 THEN CASE WHEN datediff(day,pudate,inchkdate)<=0 THEN 1 ELSE 2 END
			WHEN datediff(day,pudate,getdate())>0 THEN 4 WHEN datediff(day,getdate(),pudate)<=@days THEN 3 ELSE 0 END,
		instotype=CASE WHEN instoqty>=puqty-0.0001 THEN CASE WHEN datediff(day,pudate,instodate)<=0 THEN 1 ELSE 2 END
			WHEN datediff(day,pudate,getdate())>0 THEN 4 WHEN datediff(day,getdate(),pudate)<=@days THEN 3 ELSE 0 END
	WHERE refno=@refno
END
