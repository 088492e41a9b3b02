-- ERP document numbering: the last number given for a key (document kind, e.g. CUSHION) on a day (yyyyMMdd).
-- Written by VasySeqNo.NextSeqno.
CREATE TABLE asyseqno (
    seqkey nvarchar(30) NOT NULL,
    seqdate varchar(8) NOT NULL,
    lastno int NOT NULL,
    PRIMARY KEY (seqkey, seqdate)
)
