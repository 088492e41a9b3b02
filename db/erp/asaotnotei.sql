-- ERP shipping notes (lines): the order and batch shipped, the part, the quantity sent and the quantity passed.
CREATE TABLE asaotnotei (
    otnoteno nvarchar(30) NOT NULL,
    sortno int NULL,
    odno nvarchar(30) NULL,
    batno nvarchar(30) NULL,
    partno nvarchar(30) NULL,
    qty float NULL,
    goodqty float NULL
)
