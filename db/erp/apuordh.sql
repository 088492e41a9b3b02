-- ERP purchase orders (header): the vendor, the order date and the ship-to vendor. Read by aimprodsalesanalysis_sp,
-- aimpuindatainfo_sp and aimvendinpuinfo_sp.
CREATE TABLE apuordh (
    puno nvarchar(30) NOT NULL PRIMARY KEY,
    vendno nvarchar(30) NULL,
    dodt datetime NULL,
    shiptono nvarchar(30) NULL
)
