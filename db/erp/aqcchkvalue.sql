-- ERP inspection measurements: the measured values (chksortno = sample 1..n) of one check item of an inspection bill line
-- (aqcchki billno, sortno) with the item's lower and upper limits. Read by aimcpkinfo_sp and aimpdabilityinfo_sp.
CREATE TABLE aqcchkvalue (
    billno nvarchar(30) NOT NULL,
    sortno int NULL,
    chkdesc nvarchar(100) NULL,
    dvalue float NULL,
    uvalue float NULL,
    chksortno int NULL,
    chkvalue float NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
