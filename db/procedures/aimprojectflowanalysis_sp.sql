-- Project flow: the four steps of one page's order lines (aimprojectflowinfoi sortno in the page), each as needed / done
-- quantity and style: purchase (purchase-order lines of the batch, apuordi / received apigeti), production (production
-- orders of the line, apdprodi oseqno / finqty), inspection (concluded inspection bills of the batch and part, aqcchk*)
-- and shipment (shipping-note lines of the order, batch and part, asaotnotei); inspection and shipment need the ordered qty.
-- style: 0 nothing needed, 1 done, 2 not started, 3 started, 4 not done and the line is past due; a colour whose switch
-- (isgreen, isblue, isyellow, isred) is off is stored as 0. createdt = now.
CREATE PROCEDURE aimprojectflowanalysis_sp @refno nvarchar(20), @pageno int, @pagesize int
AS
BEGIN
	DECLARE @g int, @b int, @y int, @r int, @today datetime
	SELECT @g=isnull(isgreen,0), @b=isnull(isblue,0), @y=isnull(isyellow,0), @r=isnull(isred,0) FROM aimprojectflowinfoh WHERE refno=@refno
	SET @today=convert(varchar(10),getdate(),121)

	UPDATE aimprojectflowinfoi SET
		puqty=isnull((SELECT sum(u.qty) FROM apuordi u WHERE u.batno=aimprojectflowinfoi.batno),0),
		purecqty=isnull((SELECT sum(g.sendqty) FROM apuordi u INNER JOIN apigeti g ON g.oseqno='{'+convert(varchar(38),u.seqno)+'}'
			WHERE u.batno=aimprojectflowinfoi.batno),0),
		pdqty=isnull((SELECT sum(p.pdqty) FROM apdprodi p WHERE p.oseqno=aimprojectflowinfoi.oseqno AND p.partno=aimprojectflowinfoi.partno),0),
		finqty=isnull((SELECT sum(p.finqty) FROM apdprodi p WHERE p.oseqno=aimprojectflowinfoi.oseqno AND p.partno=aimprojectflowinfoi.partno),0),
		chkqty=isnull((SELECT sum(i.qty) FROM aqcchkh h INNER JOIN aqcchki i ON i.billno=h.billno
			WHERE h.batno=aimprojectflowinfoi.batno AND i.partno=aimprojectflowinfoi.partno AND h.dook=1),0),
		otqty=isnull((SELECT sum(o.qty) FROM asaotnotei o WHERE o.odno=aimprojectflowinfoi.odno AND o.partno=aimprojectflowinfoi.partno
			AND isnull(o.batno,'')=aimprojectflowinfoi.batno),0)
	WHERE refno=@refno AND sortno>@pageno*@pagesize AND sortno<=(@pageno+1)*@pagesize

	UPDATE aimprojectflowinfoi SET createdt=getdate(),
		pustyle=CASE WHEN puqty<=0 THEN 0 WHEN purecqty>=puqty THEN 1 WHEN duedt<@today THEN 4 WHEN purecqty>0 THEN 3 ELSE 2 END,
		pdstyle=CASE WHEN pdqty<=0 THEN 0 WHEN finqty>=pdqty THEN 1 WHEN duedt<@today THEN 4 WHEN finqty>0 THEN 3 ELSE 2 END,
		chkstyle=CASE WHEN chkqty>=qty THEN 1 WHEN duedt<@today THEN 4 WHEN chkqty>0 THEN 3 ELSE 2 END,
		otstyle=CASE WHEN otqty>=qty THEN 1 WHEN duedt<@today THEN 4 WHEN otqty>0 THEN 3 ELSE 2 END
	WHERE refno=@refno AND sortno>@pageno*@pagesize AND sortno<=(@pageno+1)*@pagesize

	UPDATE aimprojectflowinfoi SET
		pustyle=CASE WHEN pustyle=1 AND @g=1 OR pustyle=2 AND @b=1 OR pustyle=3 AND @y=1 OR pustyle=4 AND @r=1 THEN pustyle ELSE 0 END,
		pdstyle=CASE WHEN pdstyle=1 AND @g=1 OR pdstyle=2 AND @b=1 OR pdstyle=3 AND @y=1 OR pdstyle=4 AND @r=1 THEN pdstyle ELSE 0 END,
		chkstyle=CASE WHEN chkstyle=1 AND @g=1 OR chkstyle=2 AND @b=1 OR chkstyle=3 AND @y=1 OR chkstyle=4 AND @r=1 THEN chkstyle ELSE 0 END,
		otstyle=CASE WHEN otstyle=1 AND @g=1 OR otstyle=2 AND @b=1 OR otstyle=3 AND @y=1 OR otstyle=4 AND @r=1 THEN otstyle ELSE 0 END
	WHERE refno=@refno AND sortno>@pageno*@pagesize AND sortno<=(@pageno+1)*@pagesize
END
