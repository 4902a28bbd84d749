-- The tables that MyUtil's own SQL queries, in their plainest form.
-- ModulesBitArray.LoadModulesNames
CREATE TABLE ProductTable (ProductID INTEGER PRIMARY KEY AUTOINCREMENT, ProductName TEXT, ProductVersion TEXT, PType INTEGER, ModuleNumber INTEGER);
-- UtilThisApp.GetNextInvoiceNo, command type 3011 (CUtilAccessDB.RunInnerLoop)
CREATE TABLE OrderTable (InvoiceNo TEXT, DistID INTEGER, OrderDate DATETIME);
-- command type 3001: the counter of the next SSN
CREATE TABLE UTIL (NAME TEXT PRIMARY KEY, VALUE INTEGER);
INSERT INTO UTIL (NAME, VALUE) VALUES ('SSNCOUNTER', 1);
-- command type 3003: the password of an SSN
CREATE TABLE ssn (sn INTEGER, ssn INTEGER, pass TEXT);
