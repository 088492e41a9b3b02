-- ERP APS supply plan: the quantity a vendor is to deliver, planned (sent to the vendor) on dodt and due to
-- arrive on duedt, and the quantity of the vendor's deliveries the APS allocated to it.
-- Read by apdApsvendInfo_sp, apdvendApsInfo_sp and their twins.
CREATE TABLE apsvendplan (
    planno nvarchar(30) NOT NULL,
    vendno nvarchar(30) NULL,
    dodt datetime NULL,
    duedt datetime NULL,
    apsqty float NULL,
    allocationqty float NULL
)
