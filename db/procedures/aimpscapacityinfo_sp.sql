-- APS capacity load (VAimcapacityinfo.GetRpt): one row per APS resource type (the configuration's apstype, '' = all) and
-- day of the months fmonth..tmonth, counted from the month @year ('yyyy-M', 1 = that month). standardaps = the type's
-- standard quantity a day, scheduledaps = the plan quantity the APS ranked on that day, notrankedaps = the quantity due
-- that day and not ranked yet; loadcapacity = scheduled / standard %, loadorders = scheduled + not ranked / standard %.
-- Full refresh of aimpscapacityi, createdt = now.
CREATE PROCEDURE aimpscapacityinfo_sp
	@refno nvarchar(20),
	@year nvarchar(7)
AS
BEGIN
	DECLARE @apstype nvarchar(30), @d datetime, @tdt datetime
	SELECT @apstype = isnull(apstype, ''), @d = dateadd(m, isnull(fmonth, 1) - 1, @year + '-1'), @tdt = dateadd(m, isnull(tmonth, 1), @year + '-1')
	FROM aimpscapacityh WHERE refno = @refno

	DELETE aimpscapacityi WHERE refno = @refno

	WHILE @d < @tdt
	BEGIN
		INSERT INTO aimpscapacityi (refno, apstype, apsdesc, duedt, standardaps, scheduledaps, notrankedaps, createdt)
		SELECT @refno, r.apstype, isnull(r.apsdesc, ''), @d, isnull(r.stdqty, 0),
			isnull((SELECT sum(p.planqty) FROM apsplan p WHERE p.apstype = r.apstype AND p.plandt >= @d AND p.plandt < dateadd(d, 1, @d)), 0),
			isnull((SELECT sum(p.planqty) FROM apsplan p WHERE p.apstype = r.apstype AND p.plandt IS NULL AND p.duedt >= @d AND p.duedt < dateadd(d, 1, @d)), 0),
			getdate()
		FROM apsrestype r
		WHERE @apstype = '' OR r.apstype = @apstype
		SET @d = dateadd(d, 1, @d)
	END

	UPDATE aimpscapacityi SET
		loadcapacity = CASE WHEN standardaps > 0 THEN scheduledaps * 100 / standardaps ELSE 0 END,
		loadorders = CASE WHEN standardaps > 0 THEN (scheduledaps + notrankedaps) * 100 / standardaps ELSE 0 END
	WHERE refno = @refno
END
