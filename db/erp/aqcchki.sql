-- ERP quality inspection bills (lines): the inspected part (ppartno = the finished part it goes into) and quantity.
CREATE TABLE aqcchki (
    billno nvarchar(30) NOT NULL,
    sortno int NULL,
    partno nvarchar(30) NULL,
    ppartno nvarchar(30) NULL,
    qty float NULL
)
