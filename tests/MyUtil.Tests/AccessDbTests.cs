/*
 * Tests CUtilAccessDB, UtilThisApp, SimDbData and ModulesBitArray against SQLite files made from
 * the schema, reached through the OleDb classes. Each test gets a folder from TestDb.MakeDir with
 * a Main database of three products (IDs 1 to 3) and three orders, two of them for DistID 7, and
 * an open connection m_pDB to it. The constructor also points UtilThisApp's static settings at
 * that folder in local mode, and Dispose resets them, because statics are shared by every test.
 * Run and Scalar wrap DoCommandsGeneral_local and leave results, rows, titles and error text in
 * fields for the assertions.
 */
extern alias sysdata;
using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using MyUtilSpace;
using sysdata::System.Data;
using Xunit;

namespace MyUtil.Tests
{
	// CUtilAccessDB on database files made from db/schema.sql, through the Jet stand-in.
	public class AccessDbTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own MakeDir call.
		/// </summary>
		private string m_strDir = TestDb.MakeDir();
		private OleDbConnection m_pDB = null;
		/// <summary>
		/// Outputs of the last Run: one result per command, rows and titles per value query, the
		/// error text and the rows affected.
		/// </summary>
		private object[] m_arrRes = null;
		private ArrayList[] m_arrArrVals = null;
		private object[] m_arrTitles = null;
		private string m_strError = "";
		private long m_nRowsAffected = 0;

		public AccessDbTests()
		{
			// Products get IDs 1, 2 and 3 in insert order; Designer and Reports have PType 1, and
			// Reports has ModuleNumber 5, which later tests rely on.
			TestDb.Create(m_strDir, "Main",
				"INSERT INTO ProductTable (ProductName, ProductVersion, PType, ModuleNumber) VALUES ('Designer', '21.3.1', 1, 1), ('Reports', '21.3.1', 1, 5), ('ABC', '21.3.1', 2, 0)",
				"INSERT INTO OrderTable VALUES ('INV0099', 7, '2026-01-05'), ('INV0100', 7, '2026-02-01'), ('INV0101', 9, '2026-01-01')");
			Assert.True(CUtilAccessDB.OpenAccessDatabase(ref m_pDB, m_strDir, "Main", ""));
			// UtilThisApp works in local mode on Main in this folder; its connection starts null,
			// and Dispose closes any connection a test left in it.
			UtilThisApp.m_pDB = null;
			UtilThisApp.m_bServerDB = false;
			UtilThisApp.m_strAppDir = m_strDir;
			MyAppData.MyConstants.m_strDbName = "Main";
			MyAppData.MyConstants.m_strDbPassword = "";
		}

		public void Dispose()
		{
			// The statics outlive this instance, so they are reset here to MainDb1 and server
			// mode.
			m_pDB.Close();
			if (UtilThisApp.m_pDB != null)
			{
				UtilThisApp.m_pDB.Close();
				UtilThisApp.m_pDB = null;
			}
			MyAppData.MyConstants.m_strDbName = "MainDb1";
			UtilThisApp.m_bServerDB = true;
		}

		/// <summary>
		/// With no value queries, null is passed rather than an empty array; the error text is
		/// cleared first, so an assertion sees only this run's message.
		/// </summary>
		private bool Run(string[] arrSql, int[] arrType, params string[] arrVals)
		{
			int nErrorCode = 0;
			m_strError = "";
			return CUtilAccessDB.DoCommandsGeneral_local(ref m_pDB, ref nErrorCode, ref m_strError, arrSql, arrType, ref m_arrRes, ref m_nRowsAffected, arrVals.Length == 0 ? null : arrVals, ref m_arrArrVals, ref m_arrTitles);
		}

		/// <summary>
		/// One type-1 command, whose single value is returned; the test fails if the run fails.
		/// </summary>
		private object Scalar(string strSql)
		{
			Assert.True(Run(new string[] { strSql }, new int[] { 1 }));
			return m_arrRes[0];
		}

		[Fact]
		public void OpenAccessDatabase_MissingFile_SaysWhyAndFails()
		{
			OleDbConnection pDB = null;
			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				// A missing file makes OpenAccessDatabase fail with exactly one message box naming
				// the file, and the connection stays null.
				Assert.False(CUtilAccessDB.OpenAccessDatabase(ref pDB, m_strDir, "Missing.mdb", ""));
				Assert.Single(closer.m_arrTexts);
				Assert.Contains("Missing.mdb", closer.m_arrTexts[0]);
			}
			Assert.Null(pDB);
		}

		[Fact]
		public void Commands_RowsScalarsAndValueQueries()
		{
			// The UPDATE (type 0) gives 2, the rows it changed; the count (type 1) gives 2; the
			// type-101 query with no row gives an empty string. In the value query {1} becomes
			// result 1, the count 2, so 2 = 2 holds and products 1 and 2 come back; the empty
			// second value query gives an empty row list.
			Assert.True(Run(new string[] { "UPDATE ProductTable SET PType = 3 WHERE PType = 1", "SELECT count(*) FROM ProductTable WHERE PType = 3", "SELECT ProductName FROM ProductTable WHERE ProductID = 99" },
				new int[] { 0, 1, 101 },
				"SELECT ProductID, ProductName FROM ProductTable WHERE PType = 3 AND {1} = 2 ORDER BY ProductID", ""));
			Assert.Equal(new object[] { 2, 2, "" }, m_arrRes);
			Assert.Equal(2, m_nRowsAffected);
			Assert.Equal(new string[] { "ProductID", "ProductName" }, (string[])m_arrTitles[0]);
			Assert.Equal(new object[] { 2, "Reports" }, (object[])m_arrArrVals[0][1]);
			Assert.Empty(m_arrArrVals[1]);
		}

		[Fact]
		public void Commands_SkipOnZeroOrNonZero()
		{
			string strCount = "SELECT count(*) FROM ProductTable WHERE PType = ";
			string strNone = "SELECT NAME FROM UTIL WHERE NAME = 'none'";
			// Of inserts A to G only G runs: A follows a zero count (type 2), B a count of 2 (type
			// 3), C and D a zero count (type 22), E and F a count of 2 (type 32).
			Assert.True(Run(new string[] { strCount + "9", Insert("A"), strCount + "1", Insert("B"), strCount + "5", Insert("C"), Insert("D"), strCount + "1", Insert("E"), Insert("F"), Insert("G") },
				new int[] { 2, 0, 3, 0, 22, 0, 0, 32, 0, 0, 0 }));
			// H, I, J and K are each skipped by the command before them, while L runs after a
			// count of 2 with type 2; the type-1021 query with no rows leaves the text 0 as result
			// 0.
			Assert.True(Run(new string[] { strNone, Insert("H"), strNone, "{2}", Insert("I"), "{0}", Insert("J"), "SELECT NAME FROM UTIL", Insert("K"), strCount + "1", Insert("L") },
				new int[] { 1021, 0, 101, 5011, 0, 5021, 0, 1031, 0, 2, 0 }));
			Assert.Equal("0", m_arrRes[0]);
			// Type 1000 joins the first column of the rows with commas, so G,L shows which inserts
			// survived both runs.
			Assert.True(Run(new string[] { "SELECT NAME FROM UTIL WHERE VALUE = 0 ORDER BY NAME" }, new int[] { 1000 }));
			Assert.Equal("G,L", m_arrRes[0]);
		}

		private static string Insert(string strName)
		{
			return "INSERT INTO UTIL VALUES ('" + strName + "', 0)";
		}

		[Fact]
		public void Commands_FirstColumnsJoined_AndSubCommandsForEachRow()
		{
			// Type 2002 gives the row count 2 and runs the next two commands once per row, with
			// {0} and {1} as that row's columns: rows (1, 1) and (2, 5) insert M1 and M2 and raise
			// SSNCOUNTER by 1 and then 5, from 1 to 7.
			Assert.True(Run(new string[] { "SELECT ProductName FROM ProductTable ORDER BY ProductID",
				"SELECT ProductID, ModuleNumber FROM ProductTable WHERE PType = 1", "INSERT INTO UTIL VALUES ('M{0}', {1})", "UPDATE UTIL SET VALUE = VALUE + {1} WHERE NAME = 'SSNCOUNTER'",
				"SELECT VALUE FROM UTIL WHERE NAME = 'SSNCOUNTER'" },
				new int[] { 1000, 2002, 0, 0, 1 }));
			Assert.Equal("Designer,Reports,ABC", m_arrRes[0]);
			Assert.Equal(2, m_arrRes[1]);
			// 4, as a long, matches the four rows the per-row commands changed.
			Assert.Equal(4L, m_arrRes[2]);
			Assert.Equal(7, m_arrRes[4]);
			Assert.Equal(5, Scalar("SELECT VALUE FROM UTIL WHERE NAME = 'M2'"));
		}

		[Fact]
		public void Commands_QuotedTextOfEarlierResultsAndRows_GoesAsItIs()
		{
			// Bob's keeps its apostrophe when put into quoted text from result 1 and from row
			// column 1: the value query finds the first insert with value 3, and the second is
			// stored as Row Bob's with value 1.
			Assert.True(Run(new string[] { "UPDATE ProductTable SET ProductName = 'Bob''s' WHERE ProductID = 1", "SELECT ProductName FROM ProductTable WHERE ProductID = 1",
				"INSERT INTO UTIL VALUES ('{1}', 3)", "SELECT ProductID, ProductName FROM ProductTable WHERE ProductID = 1", "INSERT INTO UTIL VALUES ('Row {1}', {0})" },
				new int[] { 0, 1, 0, 2001, 0 }, "SELECT VALUE FROM UTIL WHERE NAME = \"{1}\""));
			Assert.Equal(new object[] { 3 }, (object[])m_arrArrVals[0][0]);
			Assert.Equal(1, Scalar("SELECT VALUE FROM UTIL WHERE NAME = 'Row Bob''s'"));
		}

		[Fact]
		public void Command3001_NewSSNFromTheCounter()
		{
			decimal nSN = 0x00001048;
			// Each 3001 command gives an SSN for the serial number from SSNCOUNTER: the first uses
			// 1, the second 2, and the counter is left at 3.
			Assert.True(Run(new string[] { nSN.ToString(), nSN.ToString() }, new int[] { 3001, 3001 }));
			SerialNumberUtils su = new SerialNumberUtils();
			Assert.Equal(su.GenerateNewSSN(nSN, 1), m_arrRes[0]);
			Assert.Equal(su.GenerateNewSSN(nSN, 2), m_arrRes[1]);
			Assert.True(su.IsValidSSN((decimal)m_arrRes[1], nSN));
			Assert.Equal(3, Scalar("SELECT VALUE FROM UTIL WHERE NAME = 'SSNCOUNTER'"));
		}

		[Fact]
		public void Command3003_ChecksThePassword()
		{
			decimal nSSN = new SerialNumberUtils().GenerateNewSSN(0x00001048, 1);
			Assert.True(Run(new string[] { string.Format("INSERT INTO ssn VALUES ({0}, {1}, 'pw')", 0x00001048, nSSN) }, new int[] { 0 }));
			string strPass = CoderDecoderClass.CodeString(CodeType.Type1, "pw");
			// A 3002 command carries the coded password and a 3003 command the SSN whose ssn row
			// holds it; a match gives 3004 as result 1. A wrong password fails with #5567, an SSN
			// with no row with #5568, and 3003 with no 3002 before it with #5569.
			Assert.True(Run(new string[] { strPass, nSSN.ToString() }, new int[] { 3002, 3003 }));
			Assert.Equal(3004, m_arrRes[1]);
			Assert.False(Run(new string[] { CoderDecoderClass.CodeString(CodeType.Type1, "bad"), nSSN.ToString() }, new int[] { 3002, 3003 }));
			Assert.Equal("Invalid password. Error #5567", m_strError);
			Assert.False(Run(new string[] { strPass, "1" }, new int[] { 3002, 3003 }));
			Assert.Equal("Invalid password. Error #5568", m_strError);
			Assert.False(Run(new string[] { nSSN.ToString() }, new int[] { 3003 }));
			Assert.Equal("Invalid password. Error #5569", m_strError);
		}

		[Fact]
		public void Command3011_NextInvoiceNumber()
		{
			// DistID 7 gets INV0102, one past INV0101, though that invoice is DistID 9's; DistID
			// 8, with no orders, gets an empty string.
			Assert.True(Run(new string[] { "7", "8" }, new int[] { 3011, 3011 }));
			Assert.Equal("INV0102", m_arrRes[0]);
			Assert.Equal("", m_arrRes[1]);
			// With B-12, B-9 and C-7 for DistID 8, the next number is B-13.
			Assert.True(Run(new string[] { "INSERT INTO OrderTable VALUES ('B-12', 8, '2026-01-01'), ('B-9', 8, '2026-01-02'), ('C-7', 8, '2026-01-03')", "8" }, new int[] { 0, 3011 }));
			Assert.Equal("B-13", m_arrRes[1]);
			string strPrefix = null, strNum = null;
			// Prefix and zero padding are kept: INV0010 gives INV0011, with the digits 0011
			// returned separately.
			Assert.Equal("INV0011", CUtilAccessDB.GetNextInvoiceNo("INV0010", ref strPrefix, ref strNum));
			Assert.Equal("0011", strNum);
		}

		[Fact]
		public void Commands4000_StopWithTheMessage_AndRollBack()
		{
			string strInsert = "INSERT INTO UTIL VALUES ('X', 5)";
			// Type 4000 stops the run with its text as the error, {0} replaced by result 0, the
			// one inserted row; 4001 uses its query's value as the error; a failing command's
			// error names the missing table. Each run is rolled back, so no X row is left.
			Assert.False(Run(new string[] { strInsert, "Stopped after {0} row" }, new int[] { 0, 4000 }));
			Assert.Equal("Stopped after 1 row", m_strError);
			Assert.False(Run(new string[] { strInsert, "SELECT 'Name ' || NAME FROM UTIL WHERE NAME = 'X'" }, new int[] { 0, 4001 }));
			Assert.Equal("Name X", m_strError);
			Assert.False(Run(new string[] { strInsert, "INSERT INTO NoTable VALUES (1)" }, new int[] { 0, 0 }));
			Assert.Contains("NoTable", m_strError);
			Assert.Equal(0, Scalar("SELECT count(*) FROM UTIL WHERE NAME = 'X'"));
		}

		[Fact]
		public void Commands_Local2()
		{
			int nErrorCode = 0;
			// The instance method runs a plain command list: the DELETE gives 2 and one order is
			// left; a null connection fails with Database is Closed.
			Assert.True(new CUtilAccessDB().DoCommandsGeneral_local2(ref m_pDB, ref nErrorCode, ref m_strError,
				new string[] { "DELETE FROM OrderTable WHERE DistID = 7", "SELECT count(*) FROM OrderTable" }, new int[] { 0, 1 }, ref m_arrRes, ref m_nRowsAffected));
			Assert.Equal(new object[] { 2, 1 }, m_arrRes);
			OleDbConnection pClosed = null;
			Assert.False(new CUtilAccessDB().DoCommandsGeneral_local2(ref pClosed, ref nErrorCode, ref m_strError, null, null, ref m_arrRes, ref m_nRowsAffected));
			Assert.Equal("Database is Closed.", m_strError);
		}

		[Fact]
		public void SynchronizeDBTable_AddsThenUpdates()
		{
			ArrayList rows = new ArrayList(new object[] { new object[] { 10, "Cloud's" }, new object[] { 1, "Designer \"2\"'s" } });
			ArrayList arrReturn = null;
			int nRows = 0;
			// Row 10 is new and is inserted; row 1 exists and is updated through the
			// table-qualified SET column. arrReturn holds one value per row in order: 10 from the
			// max-ID query for the inserted row and updated from the last query for the updated
			// one. Double quotes and apostrophes in the names arrive intact.
			Assert.True(CUtilAccessDB.SynchronizeDBTable(ref m_pDB, "ProductTable",
				"INSERT INTO ProductTable (ProductID, ProductName) VALUES ({0}, '{1}')", "UPDATE ProductTable SET [ProductTable].[ProductName] = '{1}' WHERE ProductID = {0}",
				"SELECT ProductID FROM ProductTable WHERE ProductID = {0}", "SELECT max(ProductID) FROM ProductTable", "SELECT 'updated'",
				ref rows, ref arrReturn, false, ref nRows));
			Assert.Equal(2, nRows);
			Assert.Equal(new object[] { 10, "updated" }, arrReturn.ToArray());
			Assert.Equal("Designer \"2\"'s", Scalar("SELECT ProductName FROM ProductTable WHERE ProductID = 1"));
			Assert.Equal("Cloud's", Scalar("SELECT ProductName FROM ProductTable WHERE ProductID = 10"));
		}

		private OleDbDataReader ReadProducts()
		{
			OleDbCommand command = new OleDbCommand("SELECT ProductID, ProductName, PType FROM ProductTable ORDER BY ProductID");
			command.Connection = m_pDB;
			// KeyInfo is requested, but the OleDb command here drops it before SQLite runs the
			// query.
			return command.ExecuteReader(CommandBehavior.KeyInfo);
		}

		[Fact]
		public void SerializeDB_ThenDeSerialize_AndAsText()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter b = new BinaryWriter(ms);
			OleDbDataReader rd = ReadProducts();
			// The binary form round-trips: three rows with their titles, with IDs and PType back
			// as int.
			Assert.True(CUtilAccessDB.SerializeDB(rd, ref ms, ref b));
			rd.Close();
			ms.Position = 0;
			BinaryReader br = new BinaryReader(ms);
			ArrayList rows = null;
			long nCols = 0, nRows = 0;
			string[] arrTypes = null, arrTitles = null;
			Assert.True(CUtilAccessDB.DeSerializeDB(ref br, ref rows, ref nCols, ref nRows, ref arrTypes, ref arrTitles));
			Assert.Equal(3, nRows);
			Assert.Equal(new string[] { "ProductID", "ProductName", "PType" }, arrTitles);
			Assert.Equal(new object[] { 2, "Reports", 1 }, (object[])rows[1]);

			long nRowCount = 0, nColCount = 0;
			string strCols = null, strData = null;
			rd = ReadProducts();
			// The text form lists each column as name;type; and then every cell followed by ;, row
			// after row.
			Assert.True(CUtilAccessDB.SerializeDB_Text(rd, ref nRowCount, ref nColCount, ref strCols, ref strData));
			rd.Close();
			Assert.Equal("ProductID;INTEGER;ProductName;TEXT;PType;INTEGER;", strCols);
			Assert.Equal("1;Designer;1;2;Reports;1;3;ABC;2;", strData);
		}

		[Fact]
		public void SyncTable_SerializeTransferDeserialize_IntoASecondDatabase()
		{
			MemoryStream ms = new MemoryStream();
			// The PType 1 rows, Designer and Reports, are serialized together with the SQL that
			// applies them on the receiving side.
			Assert.True(CUtilAccessDB.SyncTable_Serialize(ref ms, "ProductTable",
				"INSERT INTO ProductTable (ProductID, ProductName, PType) VALUES ({0}, '{1}', {2})", "UPDATE ProductTable SET ProductName = '{1}' WHERE ProductID = {0}",
				"SELECT ProductID FROM ProductTable WHERE ProductID = {0}", "SELECT ProductName FROM ProductTable WHERE ProductID = {0}", "",
				"SELECT ProductID, ProductName, PType FROM ProductTable WHERE PType = 1"));
			byte[] arrSent = ms.ToArray();
			byte[] arrCoded = null, arrDecoded = null;
			// The coded buffer is twice the plain length and decodes back to it byte for byte.
			Assert.True(CUtilAccessDB.Code_TransferBuffer(ref arrSent, ref arrCoded));
			Assert.Equal(arrSent.Length * 2, arrCoded.Length);
			Assert.True(CUtilAccessDB.Decode_TransferBuffer(ref arrCoded, ref arrDecoded));
			Assert.Equal(arrSent, arrDecoded);

			TestDb.Create(m_strDir, "Second");
			OleDbConnection pDB2 = null;
			Assert.True(CUtilAccessDB.OpenAccessDatabase(ref pDB2, m_strDir, "Second", ""));
			MemoryStream msIn = new MemoryStream(arrDecoded);
			MemoryStream msReturn = new MemoryStream();
			int nRows = 0;
			// Applying the rows to Second gives nRows 2; the return stream holds the count as an
			// Int32, then the ProductName query's value for each row as a string read with Unicode
			// encoding.
			Assert.True(CUtilAccessDB.SyncTable_Deserialize(ref pDB2, ref msIn, ref msReturn, ref nRows));
			pDB2.Close();
			Assert.Equal(2, nRows);
			msReturn.Position = 0;
			BinaryReader br = new BinaryReader(msReturn, System.Text.Encoding.Unicode);
			Assert.Equal(2, br.ReadInt32());
			Assert.Equal("Designer", br.ReadString());
			Assert.Equal("Reports", br.ReadString());
		}

		[Fact]
		public void SimDbData_FromALocalReader_Sorted()
		{
			OleDbDataReader rd = null;
			Assert.True(UtilThisApp.GetRecords_local("SELECT ProductID, ProductName FROM ProductTable", ref rd));
			SimDbData data = new SimDbData();
			Assert.True(data.Initialize(rd, 3));
			rd.Close();
			// Sort(1, true) orders by name from Reports down to ABC, so row 0 is Reports and row 2
			// holds ID 3; a cell past the last row gives null, and one past the last column an
			// empty string.
			data.Sort(1, true);
			Assert.Equal(3, data.GetRows());
			Assert.Equal(2, data.GetCols());
			Assert.Equal("ProductName", data.GetTitle(1));
			Assert.Equal("Reports", data.GetCellData(0, 1));
			Assert.Equal("3", data.GetCellData_String(2, 0));
			Assert.Null(data.GetCellData(3, 0));
			Assert.Equal("", data.GetCellData_String(0, 2));
			Assert.True(UtilThisApp.GetRecords_local("SELECT ProductID, ProductName FROM ProductTable", ref rd));
			// A second Initialize with 10 still gives the three rows; Sort(0, true) orders IDs 3,
			// 2, 1, so row 2 is Designer.
			Assert.True(data.Initialize(rd, 10));
			rd.Close();
			data.Sort(0, true);
			Assert.Equal(3, data.GetRows());
			Assert.Equal("Designer", data.GetCellData(2, 1));

			Assert.True(UtilThisApp.GetRecords_local("SELECT ProductID FROM ProductTable WHERE ProductID = 0", ref rd));
			// No rows makes Initialize fail; bad SQL makes GetRecords_local fail and show a box
			// naming the table.
			Assert.False(data.Initialize(rd, 1));
			rd.Close();
			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				Assert.False(UtilThisApp.GetRecords_local("SELECT x FROM NoTable", ref rd));
				Assert.Contains("NoTable", closer.m_arrTexts[0]);
			}
		}

		[Fact]
		public void UtilThisApp_LocalMode()
		{
			ArrayList rows = null;
			StringToIntDictionary names = new StringToIntDictionary();
			Assert.True(UtilThisApp.GetRecords("SELECT ProductID, ProductName FROM ProductTable ORDER BY ProductID", ref rows, names));
			Assert.Equal(3, rows.Count);
			object[] row = (object[])rows[1];
			// Field names are matched regardless of case, and a missing name gives null.
			Assert.Equal("Reports", UtilThisApp.GetField_str(ref row, ref names, "productname"));
			Assert.Equal(2, UtilThisApp.GetField_int(ref row, ref names, "PRODUCTID"));
			Assert.Null(UtilThisApp.GetField(ref row, ref names, "Missing"));

			object value = null;
			Assert.True(UtilThisApp.GetValueDb("SELECT ProductName FROM ProductTable WHERE ModuleNumber = 5", ref value));
			Assert.Equal("Reports", value);
			int nRows = 0;
			// RunCommand gives the 2 changed rows, DoInsertCommand the new ID 4 from its second
			// query, and GetNextInvoiceNo for DistID 7 gives INV0101.
			Assert.True(UtilThisApp.RunCommand("UPDATE ProductTable SET PType = 4 WHERE PType = 1", ref nRows));
			Assert.Equal(2, nRows);
			int nID = 0;
			Assert.True(UtilThisApp.DoInsertCommand(null, "INSERT INTO ProductTable (ProductName) VALUES ('Cloud')", "SELECT max(ProductID) FROM ProductTable", ref nID));
			Assert.Equal(4, nID);
			string strInvoice = null;
			Assert.True(UtilThisApp.GetNextInvoiceNo(7, ref strInvoice));
			Assert.Equal("INV0101", strInvoice);

			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				Assert.False(UtilThisApp.GetValueDb("SELECT x FROM NoTable", ref value));
				Assert.Contains("NoTable", closer.m_arrTexts[0]);
			}
		}

		[Fact]
		public void UtilThisApp_DoCommandsGeneral_OtherLocalDatabase_AndFieldsOfAReader()
		{
			TestDb.Create(m_strDir, "Other", "INSERT INTO UTIL VALUES ('Other', 42)");
			int nErrorCode = 0;
			string[] arrVals = new string[] { "SELECT NAME, VALUE FROM UTIL WHERE VALUE = 42" };
			// With these arguments the value query runs on the Other database in the same folder,
			// as its row with 42 shows.
			Assert.True(UtilThisApp.DoCommandsGeneral(false, false, false, "Other", "", ref nErrorCode, ref m_strError, null, null, ref m_arrRes, ref m_nRowsAffected, arrVals, ref m_arrArrVals, ref m_arrTitles));
			Assert.Equal(new object[] { "Other", 42 }, (object[])m_arrArrVals[0][0]);
			// The slot is cleared first, so the assertion shows LoadModulesNames filled it from
			// ModuleNumber 5 in Main.
			ModulesBitArray.m_ModuleNames[5] = null;
			Assert.True(ModulesBitArray.LoadModulesNames(false, "Main", ""));
			Assert.Equal("Reports", ModulesBitArray.m_ModuleNames[5]);

			OleDbDataReader rd = null;
			Assert.True(UtilThisApp.GetRecords_local("SELECT ProductName, PType, NULL AS Empty FROM ProductTable WHERE ProductID = 1", ref rd));
			Assert.True(rd.Read());
			// GetFieldAt gives text, and an empty string for NULL; GetFieldAt_Num gives 0 for a
			// text field.
			Assert.Equal("Designer", UtilThisApp.GetFieldAt(rd, "ProductName"));
			Assert.Equal(1, UtilThisApp.GetFieldAt_Num(rd, "PType"));
			Assert.Equal(0, UtilThisApp.GetFieldAt_Num(rd, "ProductName"));
			Assert.Equal("", UtilThisApp.GetFieldAt(rd, "Empty"));
			rd.Close();
		}
	}
}
