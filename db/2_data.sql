-- The rows the program needs to start: the company settings row and the user supervisor.
-- asycompany.sub4 is the address of the TPS service (its replacement on this machine), sub6 the database name.
-- asyuser.password holds the Base64 of the UTF-8 text of the password (ConvertXml.DeCode reverses it).
INSERT INTO asycompany (compid, sub4, sub6) VALUES (N'01', N'127.0.0.1:8091', N'imdb')

INSERT INTO asyuser (userno, lname, password) VALUES (N'supervisor', N'supervisor', N'c3VwZXJ2aXNvcg==')
GO
