-- ERP APS plan lines: an order's quantity on a resource type, ranked by the APS on the day plandt (NULL: not ranked
-- yet), due on duedt. Read by aimpscapacityinfo_sp.
CREATE TABLE apsplan (
    planno nvarchar(30) NOT NULL,
    apstype nvarchar(30) NULL,
    planqty float NULL,
    plandt datetime NULL,
    duedt datetime NULL
)
