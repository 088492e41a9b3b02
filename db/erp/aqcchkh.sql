-- ERP quality inspection bills (header): incoming (IQC, vendor), in-process (INPQC) and outsourced-process (OUTPQC)
-- inspections of a vendor, outgoing inspections (OQC) of a customer's shipment. dook = inspection concluded.
-- Read by aimqualityinfo_sp and aimotqualityinfo_sp; chkdate (the inspection date) by aimcpkinfo_sp and aimpdabilityinfo_sp.
CREATE TABLE aqcchkh (
    billno nvarchar(30) NOT NULL PRIMARY KEY,
    billnotype nvarchar(10) NULL,
    vendno nvarchar(30) NULL,
    custno nvarchar(30) NULL,
    batno nvarchar(30) NULL,
    odno nvarchar(30) NULL,
    dook bit NULL DEFAULT 0,
    chkdate datetime NULL,
    comment nvarchar(255) NULL,
    note nvarchar(255) NULL,
    remark nvarchar(255) NULL,
    bafilename nvarchar(255) NULL,
    odfilename nvarchar(255) NULL
)
