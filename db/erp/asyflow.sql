-- ERP approval flows: the steps (dotype, in sortno order) the documents of a function go through; a function without
-- steps needs no approval. Read by AsyAlert.GetNextFlow and DataTools.IsNoByFlow.
CREATE TABLE asyflow (
    funcno nvarchar(50) NOT NULL,
    sortno int NOT NULL,
    dotype nvarchar(20) NOT NULL
)
