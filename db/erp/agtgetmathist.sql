-- ERP material requisition documents moved to history (closed): FlowPage shows such a document read-only.
CREATE TABLE agtgetmathist (
    getmatno nvarchar(20) NOT NULL PRIMARY KEY
)
