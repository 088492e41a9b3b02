-- ERP purchase orders (lines): the part bought for a batch, the quantity and the due date. Receipts name the line
-- in apigeti.oseqno as '{'+seqno+'}'; price (a unit) values the bad quantity of
-- the inspections (apdApsvendInfo_sp, apdvendApsInfo_sp and their twins).
CREATE TABLE apuordi (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    puno nvarchar(30) NOT NULL,
    partno nvarchar(30) NULL,
    batno nvarchar(30) NULL,
    qty float NULL,
    duedt datetime NULL,
    price float NULL
)
