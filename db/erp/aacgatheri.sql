-- ERP receivables of customer-order lines: the amount to gather (requm) by its date (recdate), the amount gathered so far
-- (finum) and the day it was last gathered. Read by aimprodsalesanalysis_sp (the payment stage of the order-status board).
CREATE TABLE aacgatheri (
    odno nvarchar(30) NOT NULL,
    partno nvarchar(30) NULL,
    requm float NULL,
    finum float NULL,
    recdate datetime NULL,
    gatherdate datetime NULL
)
