-- ERP customer (sales) orders (header): the customer, the order date and its reference.
-- Read by aimorderotinfo_sp, aimprodsalesinfo_sp and aimProcessInfo_sp.
CREATE TABLE asaordh (
    odno nvarchar(30) NOT NULL PRIMARY KEY,
    custno nvarchar(30) NULL,
    oddate datetime NULL,
    odref nvarchar(30) NULL
)
