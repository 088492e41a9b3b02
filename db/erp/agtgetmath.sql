-- ERP material requisition documents (header), as far as FlowPage reads them: the document number and whether it is
-- approved (dook = 1: the document is shown read-only). Named by the page aimrepgtgetmatedit.
CREATE TABLE agtgetmath (
    getmatno nvarchar(20) NOT NULL PRIMARY KEY,
    dook bit NULL DEFAULT 0
)
