-- ERP shipping notes (header): the customer, the send date, the approval flow state and its date, attachments.
-- Read by aimotpartinfo_sp.
CREATE TABLE asaotnoteh (
    otnoteno nvarchar(30) NOT NULL PRIMARY KEY,
    custno nvarchar(30) NULL,
    senddate datetime NULL,
    flowstate nvarchar(50) NULL,
    flowdate datetime NULL,
    comment nvarchar(255) NULL,
    note nvarchar(255) NULL,
    remark nvarchar(255) NULL,
    bafilename nvarchar(255) NULL,
    odfilename nvarchar(255) NULL
)
