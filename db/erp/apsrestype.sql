-- ERP APS resource types (lines, machine groups): the standard quantity a resource type makes in a day.
-- Read by aimpscapacityinfo_sp.
CREATE TABLE apsrestype (
    apstype nvarchar(30) NOT NULL PRIMARY KEY,
    apsdesc nvarchar(100) NULL,
    stdqty float NULL
)
