-- ERP customer (sales) orders (lines): the part, its batch, the ordered quantity and the due date.
-- Shipped quantities are the shipping-note lines (asaotnotei) of the same order, part and batch.
CREATE TABLE asaordi (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    odno nvarchar(30) NOT NULL,
    sortno int NULL,
    partno nvarchar(30) NULL,
    batno nvarchar(30) NULL,
    qty float NULL,
    duedt datetime NULL
)
