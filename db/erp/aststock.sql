-- ERP stock on hand: the quantity of a part in a store (storeno, of type storetpno; a lot: its vendor, the parent part it is kept for, the day it
-- came in). Read by aimprodsalesanalysis_sp, aststowatch_sp, aststolist_sp and asgInstantmain_sp.
CREATE TABLE aststock (
    storetpno nvarchar(20) NOT NULL,
    storeno nvarchar(20) NULL,
    partno nvarchar(30) NOT NULL,
    qty float NULL,
    vendno nvarchar(30) NULL,
    ppartno nvarchar(30) NULL,
    indate datetime NULL
)
