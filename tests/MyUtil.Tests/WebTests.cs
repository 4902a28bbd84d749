/*
 * Runs UtilWeb and UtilThisApp against a stub server serving a fresh database in its own temporary
 * folder, checking query results, row counts, error texts and the message boxes shown on failure.
 * The constructor seeds the database, starts the server and points the static proxy and database
 * settings at it, and Dispose stops the server and resets part of that state. Because the settings
 * are static, each test relies on the constructor having run for its own instance.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using MyUtilSpace;
using PaServerStub;
using Xunit;

namespace MyUtil.Tests
{
	// UtilWeb and UtilThisApp's web mode, with the web service stand-in on a free loopback port,
	// reached through UtilWeb's own proxy settings.
	public class WebTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own folder, database and
		/// server.
		/// </summary>
		private string m_strDir = TestDb.MakeDir();
		private PaServer m_server;
		private int m_nErrorCode = 0;
		private string m_strError = "";
		private object[] m_arrRes = null;
		private ArrayList[] m_arrArrVals = null;
		private object[] m_arrTitles = null;
		private long m_nRowsAffected = 0;

		public WebTests()
		{
			// The three products get IDs 1 to 3 in insert order, which later asserts rely on: two
			// have PType 1, and both orders belong to DistID 7.
			TestDb.Create(m_strDir, "Main",
				"INSERT INTO ProductTable (ProductName, ProductVersion, PType, ModuleNumber) VALUES ('ABCGenerator', '21.3.1', 2, 0), ('Designer', '21.3.1', 1, 1), ('Reports', '21.3.1', 1, 5)",
				"INSERT INTO OrderTable VALUES ('INV0099', 7, '2026-01-05'), ('INV0100', 7, '2026-02-01')");
			m_server = new PaServer(m_strDir);
			// Port 0 lets the server pick a free port; the port it returns becomes the proxy port,
			// so calls reach the stub while their URLs stay unchanged.
			UtilWeb.m_nProxyPort = m_server.Start(0);
			UtilWeb.m_bUseProxy = true;
			UtilWeb.m_strProxyAddress = "127.0.0.1";
			// Sends UtilThisApp's database calls down the web path.
			UtilThisApp.m_bServerDB = true;
			MyAppData.MyConstants.m_strDbName = "Main";
			MyAppData.MyConstants.m_strDbPassword = "";
		}

		public void Dispose()
		{
			m_server.Stop();
			UtilWeb.m_bUseProxy = false;
			MyAppData.MyConstants.m_strDbName = "MainDb1";
		}

		[Fact]
		public void DoCommandsGeneral_Web_CommandsAndValueQueries()
		{
			// Types per command: 0 runs it and counts rows, 1 returns a value, 3001 turns the
			// number into an SSN with counter 1, and a NULL value comes back as an empty string.
			Assert.True(UtilWeb.DoCommandsGeneral_Web(true, ref m_nErrorCode, ref m_strError,
				new string[] { "UPDATE ProductTable SET PType = 3 WHERE PType = 1", "SELECT ProductName FROM ProductTable WHERE ModuleNumber = 5", "12345", "SELECT NULL" },
				new int[] { 0, 1, 3001, 1 }, ref m_arrRes, "Main", "", ref m_nRowsAffected,
				new string[] { "SELECT ProductID, ProductName FROM ProductTable WHERE PType = 3 ORDER BY ProductID", "SELECT * FROM UTIL WHERE NAME = '{1}'", "" },
				ref m_arrArrVals, ref m_arrTitles));
			Assert.Equal(new object[] { 2, "Reports", new SerialNumberUtils().GenerateNewSSN(12345, 1), "" }, m_arrRes);
			Assert.Equal(2, m_nRowsAffected);
			Assert.Equal(new string[] { "ProductID", "ProductName" }, (string[])m_arrTitles[0]);
			// Both Designer (2) and Reports (3) have PType 3 here, so the list queries see the
			// update that the command list made first.
			Assert.Equal(new object[] { 3, "Reports" }, (object[])m_arrArrVals[0][1]);
			// A query with no matching rows and an empty query string both give empty lists.
			Assert.Empty(m_arrArrVals[1]);
			Assert.Empty(m_arrArrVals[2]);

			Assert.False(UtilWeb.DoCommandsGeneral_Web(false, ref m_nErrorCode, ref m_strError, new string[] { "DELETE FROM NoTable" }, new int[] { 0 }, ref m_arrRes, "Main", "", ref m_nRowsAffected, null, ref m_arrArrVals, ref m_arrTitles));
			Assert.Contains("NoTable", m_strError);
			Assert.False(UtilWeb.DoCommandsGeneral_Web(false, ref m_nErrorCode, ref m_strError, null, null, ref m_arrRes, "Other", "", ref m_nRowsAffected, new string[] { "SELECT 1" }, ref m_arrArrVals, ref m_arrTitles));
			// An unknown database name fails with this exact text, while the valid name with .mdb
			// appended is accepted.
			Assert.Equal("No such database: Other", m_strError);
			Assert.True(UtilWeb.DoCommandsGeneral_Web(false, ref m_nErrorCode, ref m_strError, null, null, ref m_arrRes, "Main.mdb", "", ref m_nRowsAffected, new string[] { "SELECT 1" }, ref m_arrArrVals, ref m_arrTitles));
		}

		[Fact]
		public void GetDataList_Rows()
		{
			ArrayList rows = null;
			long nCols = 0, nRows = 0;
			string[] arrTypes = null, arrTitles = null;
			Assert.True(UtilWeb.GetDataList("SELECT ProductName, ModuleNumber FROM ProductTable ORDER BY ModuleNumber DESC", "Main", "", ref rows, ref nCols, ref nRows, ref arrTypes, ref arrTitles));
			Assert.Equal(3, nRows);
			Assert.Equal(new string[] { "ProductName", "ModuleNumber" }, arrTitles);
			// Descending order puts Reports, module 5, first among the three products.
			Assert.Equal(new object[] { "Reports", 5 }, (object[])rows[0]);
			Assert.True(UtilWeb.GetDataList2("SELECT InvoiceNo FROM OrderTable", "Main", "", ref rows));
			Assert.Equal(2, rows.Count);

			// GetDataList2 reports its failure in a message box as well as in its return value.
			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				Assert.False(UtilWeb.GetDataList2("SELECT x FROM NoTable", "Main", "", ref rows));
				Assert.Contains("NoTable", closer.m_arrTexts[0]);
			}
		}

		[Fact]
		public void DoCommands_AndValues()
		{
			int nRows = 0;
			Assert.True(UtilWeb.DoCommands(new string[] { "DELETE FROM OrderTable WHERE DistID = 7" }, "Main", "", ref nRows));
			// Both seeded orders have DistID 7, so two rows go.
			Assert.Equal(2, nRows);
			string[] arrVals = null;
			Assert.True(UtilWeb.DoCommandsVal(new string[] { "INSERT INTO UTIL VALUES ('A', 5)", "INSERT INTO UTIL VALUES ('B', 6)" }, "Main", "", ref nRows,
				new string[] { "SELECT sum(VALUE) FROM UTIL", "SELECT NAME FROM UTIL WHERE VALUE = 6" }, ref arrVals));
			Assert.Equal(2, nRows);
			// Values come back as strings, one per value query, while nRows counts the rows the
			// commands changed.
			Assert.Equal(new string[] { "12", "B" }, arrVals);

			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				Assert.False(UtilWeb.DoCommands(new string[] { "INSERT INTO UTIL VALUES ('C', 1)", "DELETE FROM NoTable" }, "Main", "", ref nRows));
				Assert.Contains("NoTable", closer.m_arrTexts[0]);
			}
			// The 'C' row is absent after the failed batch, so the insert before the failing
			// delete was not kept.
			Assert.True(UtilWeb.DoCommandsVal(null, "Main", "", ref nRows, new string[] { "SELECT count(*) FROM UTIL WHERE NAME = 'C'" }, ref arrVals));
			Assert.Equal("0", arrVals[0]);
		}

		[Fact]
		public void SyncTable_OfATableThatSyncTableSerializeWrote()
		{
			// A second folder acts as the client's local copy: ID 2 matches a server row, ID 9 is
			// new.
			string strLocalDir = TestDb.MakeDir();
			TestDb.Create(strLocalDir, "Main", "INSERT INTO ProductTable (ProductID, ProductName) VALUES (2, 'Designer 2'), (9, 'Cloud')");
			UtilThisApp.m_pDB = null;
			UtilThisApp.m_strAppDir = strLocalDir;
			MemoryStream ms = new MemoryStream();
			Assert.True(CUtilAccessDB.SyncTable_Serialize(ref ms, "ProductTable",
				"INSERT INTO ProductTable (ProductID, ProductName) VALUES ({0}, '{1}')", "UPDATE ProductTable SET ProductName = '{1}' WHERE ProductID = {0}",
				"SELECT ProductID FROM ProductTable WHERE ProductID = {0}", "SELECT 'added {0}'", "SELECT 'updated {0}'",
				"SELECT ProductID, ProductName FROM ProductTable ORDER BY ProductID"));
			// SyncTable_Serialize leaves a connection in m_pDB, which is closed and cleared here.
			UtilThisApp.m_pDB.Close();
			UtilThisApp.m_pDB = null;

			byte[] arrSend = ms.ToArray();
			byte[] arrReceived = null;
			Assert.True(UtilWeb.SyncTable(ref arrSend, true, ref arrReceived, true));
			BinaryReader br = new BinaryReader(new MemoryStream(arrReceived), System.Text.Encoding.Unicode);
			// The reply holds a count and then one message per sent row, chosen by the existence
			// check: ID 2 exists so it gives its update message, ID 9 is new so it gives its
			// insert message.
			Assert.Equal(2, br.ReadInt32());
			Assert.Equal("updated 2", br.ReadString());
			Assert.Equal("added 9", br.ReadString());
			ArrayList rows = null;
			// The server table now holds the local names for both IDs.
			Assert.True(UtilWeb.GetDataList2("SELECT ProductName FROM ProductTable WHERE ProductID IN (2, 9) ORDER BY ProductID", "Main", "", ref rows));
			Assert.Equal("Designer 2", ((object[])rows[0])[0]);
			Assert.Equal("Cloud", ((object[])rows[1])[0]);

			// Sending the same bytes again, ID 9 now exists on the server, so both rows report an
			// update.
			Assert.True(UtilWeb.SyncTable(ref arrSend, false, ref arrReceived, false));
			br = new BinaryReader(new MemoryStream(arrReceived), System.Text.Encoding.Unicode);
			Assert.Equal(2, br.ReadInt32());
			Assert.Equal("updated 2", br.ReadString());
			Assert.Equal("updated 9", br.ReadString());
		}

		[Fact]
		public void LogMessage_StoredData_Mail()
		{
			Assert.True(UtilWeb.WriteLogMessage("client.log", "started & ok = 100%"));
			// The stub writes the log under its folder's log subfolder, keeping &, = and % as sent
			// and ending with a line break.
			Assert.Equal("started & ok = 100%" + Environment.NewLine, File.ReadAllText(m_strDir + "log/client.log"));

			Assert.True(UtilWeb.Web_SetData("K1", "Notes", "a=1&b=\u20AC2"));
			string strValue = null;
			Assert.True(UtilWeb.Web_GetData("K1", "Notes", ref strValue));
			Assert.Equal("a=1&b=\u20AC2", strValue);
			// An unknown key still succeeds and returns an empty string.
			Assert.True(UtilWeb.Web_GetData("K2", "Notes", ref strValue));
			Assert.Equal("", strValue);

			Assert.True(UtilWeb.SendEmail_Ralrorix("me@example.org", "secret", "Me", "you@example.org", "You", "Hello", "Line 1\r\nLine 2", false));
			string[] arrMails = Directory.GetFiles(m_strDir + "outbox");
			Assert.Single(arrMails);
			string strMail = File.ReadAllText(arrMails[0]);
			Assert.Contains("To: You <you@example.org>", strMail);
			Assert.Contains("Subject: Hello", strMail);
			// The body follows the blank line that ends the headers, and the password is not
			// written into the mail.
			Assert.EndsWith("\r\n\r\nLine 1\r\nLine 2", strMail);
			Assert.DoesNotContain("secret", strMail);

			string strReturn = null;
			char[] arrData = "x=1".ToCharArray();
			Assert.True(UtilWeb.SendWebCommands_basic(null, UtilWeb.GetAspx(), "Ping", ref m_nErrorCode, ref m_strError, "Ping", arrData, arrData.Length, ref strReturn));
			Assert.Contains("status=ACCEPTED", strReturn);
			// The base URL stays the configured remote address; only the proxy settings send
			// requests to the stub.
			Assert.Equal("http://www.remote-calc.example/icasp/pa10.aspx", UtilWeb.GetBaseUrl() + UtilWeb.GetAspx());
		}

		[Fact]
		public void InternetCall_Function_Direct_BothForms_LicenceRefused()
		{
			StringToStringDictionary mapIn = new StringToStringDictionary();
			mapIn["SN"] = "1234";
			StringToStringDictionary mapOut = new StringToStringDictionary();
			Assert.True(UtilWeb.InternetCall_Function_Direct(true, UtilWeb.GetBaseUrl(), UtilWeb.GetAspx(), ref mapIn, ref mapOut, "installnet", ref m_nErrorCode, ref m_strError));
			Assert.Equal("REJECTED", mapOut["status"]);
			Assert.Equal(mapIn["code"], mapOut["code"]);

			mapOut = new StringToStringDictionary();
			Assert.True(UtilWeb.InternetCall_Function_Direct(null, "icasp", "login", ref mapIn, ref mapOut, false, false, ref m_nErrorCode, ref m_strError, "login", "agent"));
			Assert.Equal("ACCEPTED", mapOut["status"]);
			Assert.True(UtilWeb.InternetCall_Function_Direct("", "icasp", "installnet", ref mapIn, ref mapOut, true, true, ref m_nErrorCode, ref m_strError, "installnet", "agent"));
			Assert.Equal("REJECTED", mapOut["status"]);
			// A refused licence is still a successful call: the refusal is in the status entry,
			// and the error code stays 0.
			Assert.Equal(0, m_nErrorCode);
		}

		[Fact]
		public void ClosedPort_CallsFailAndSayWhy()
		{
			// With the server stopped, each of the two calls shows a message box, while
			// DoCommandsGeneral_Web instead puts its reason in the error text.
			m_server.Stop();
			ArrayList rows = null;
			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				Assert.False(UtilWeb.GetDataList2("SELECT 1", "Main", "", ref rows));
				Assert.False(UtilThisApp.GetRecords("SELECT 1", ref rows, null));
				Assert.Equal(2, closer.m_arrTexts.Count);
				Assert.NotEqual("", closer.m_arrTexts[1]);
			}
			Assert.False(UtilWeb.DoCommandsGeneral_Web(false, ref m_nErrorCode, ref m_strError, null, null, ref m_arrRes, "Main", "", ref m_nRowsAffected, new string[] { "SELECT 1" }, ref m_arrArrVals, ref m_arrTitles));
			Assert.NotEqual("", m_strError);
		}

		[Fact]
		public void UtilThisApp_WebMode()
		{
			ArrayList rows = null;
			StringToIntDictionary names = new StringToIntDictionary();
			// names maps each column title to its index.
			Assert.True(UtilThisApp.GetRecords("SELECT ProductID, ProductName FROM ProductTable ORDER BY ProductID", ref rows, names));
			Assert.Equal(new object[] { 2, "Designer" }, (object[])rows[1]);
			Assert.Equal(1, names["ProductName"]);
			long nCols = 0, nRows = 0;
			Assert.True(UtilThisApp.GetRecordsToArr("SELECT ProductName FROM ProductTable WHERE PType = 1", ref rows, ref nCols, ref nRows, null));
			Assert.Equal(2, nRows);
			string[] arrTitles = null;
			Assert.True(UtilThisApp.GetRecordsToArr2("SELECT ProductName, PType FROM ProductTable", ref rows, ref nCols, ref nRows, ref arrTitles));
			Assert.Equal(2, nCols);
			Assert.Equal("PType", arrTitles[1]);
			string[] arrTitles2 = null;
			// The dictionary keys come out lower-case, so PType is found as ptype.
			UtilThisApp.TitlesArrayToDictionary(ref arrTitles, ref names);
			Assert.Equal(1, names["ptype"]);
			Assert.True(UtilThisApp.GetMultipleRecords(new string[] { "SELECT 1", "SELECT InvoiceNo FROM OrderTable" }, ref m_arrArrVals, ref m_arrTitles));
			Assert.Equal(2, m_arrArrVals[1].Count);
			arrTitles2 = (string[])m_arrTitles[1];
			Assert.Equal("InvoiceNo", arrTitles2[0]);

			object value = null;
			Assert.True(UtilThisApp.GetValueDb("SELECT ProductName FROM ProductTable WHERE ModuleNumber = 5", ref value));
			Assert.Equal("Reports", value);
			Assert.True(UtilThisApp.GetValuesDb(new string[] { "SELECT count(*) FROM OrderTable", "SELECT max(ModuleNumber) FROM ProductTable" }, new int[] { 1, 1 }, ref m_arrRes));
			Assert.Equal(new object[] { 2, 5 }, m_arrRes);
			int nAffected = 0;
			Assert.True(UtilThisApp.RunCommand("UPDATE ProductTable SET PType = 4 WHERE PType = 1", ref nAffected));
			Assert.Equal(2, nAffected);
			Assert.True(UtilThisApp.RunCommand2(false, true, "Main", "", "DELETE FROM OrderTable WHERE DistID = 9", ref nAffected));
			// A delete that matches no row still returns true with 0 affected.
			Assert.Equal(0, nAffected);
			Assert.True(UtilThisApp.RunCommands(new string[] { "INSERT INTO UTIL VALUES ('A', 1)", "INSERT INTO UTIL VALUES ('B', 2)" }, ref nAffected));
			object[] row = null;
			Assert.True(UtilThisApp.GetTopRecord("SELECT NAME, VALUE FROM UTIL WHERE VALUE = 2", ref row));
			Assert.Equal(new object[] { "B", 2 }, row);
			// No matching row makes GetTopRecord return false.
			Assert.False(UtilThisApp.GetTopRecord("SELECT NAME, VALUE FROM UTIL WHERE VALUE = 9", ref row));
			int nID = 0;
			Assert.True(UtilThisApp.DoInsertCommand("SELECT 7", "INSERT INTO ProductTable (ProductName) VALUES ('Cloud')", "SELECT max(ProductID) FROM ProductTable", ref nID));
			// The new product takes ID 4 after the three seeded ones.
			Assert.Equal(4, nID);
			string strInvoice = null;
			Assert.True(UtilThisApp.GetNextInvoiceNo(7, ref strInvoice));
			// DistID 7 already has INV0099 and INV0100, so the next number is INV0101.
			Assert.Equal("INV0101", strInvoice);

			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				Assert.False(UtilThisApp.RunCommand("DELETE FROM NoTable", ref nAffected));
				Assert.Contains("NoTable", closer.m_arrTexts[0]);
			}
		}

		[Fact]
		public void LoadModulesNames_ThenTheFieldGivesNames()
		{
			// Loads the names from the server's ProductTable by module number, so modules 0 and 5
			// read back as the seeded names; an unknown database gives false.
			Assert.True(ModulesBitArray.LoadModulesNames(true, "", ""));
			ArrayList arrModules = new ArrayList(new int[] { 5, 0 });
			ArrayList arrBack = new ArrayList();
			Assert.Equal("ABCGenerator, Reports, ", ModulesBitArray.MakeModulesListFromField(ModulesBitArray.MakeModulesField(ref arrModules), ref arrBack));
			Assert.False(ModulesBitArray.LoadModulesNames(true, "Other", ""));
		}

		[Fact]
		public void ListAndComboBoxes_FromTheDatabase()
		{
			using (Form form = new Form())
			{
				ComboBox combo = new ComboBox();
				ListBox list = new ListBox();
				CheckedListBox checkList = new CheckedListBox();
				form.Controls.AddRange(new Control[] { combo, list, checkList });
				// The form is shown so the controls have handles and a binding context for their
				// data.
				form.Show();
				string strSql = "SELECT ProductID, ProductName FROM ProductTable ORDER BY ProductID";

				// The true flag with -1 and "(none)" adds one extra entry ahead of the three
				// products, giving four items.
				Assert.True(UtilThisApp.FillComboboxFromDb(strSql, combo, true, -1, "(none)"));
				Assert.Equal(4, combo.Items.Count);
				// With the extra entry at index 0, ID 2 sits at index 2, and this call selects it.
				Assert.Equal(2, UtilThisApp.FindTagInCombobox(2, combo, true));
				Assert.Equal("Designer", combo.Text);
				Assert.Equal(3, UtilThisApp.FindTagInCombobox_Text("3", combo, false));
				Assert.Equal(-1, UtilThisApp.FindTagInCombobox(9, combo, true));
				// Selection is still 2 after the lookup with false and the failed lookup for 9.
				Assert.Equal(2, combo.SelectedIndex);

				Assert.True(UtilThisApp.FillListboxFromDb(strSql, list));
				// The list box has no extra entry, so ID 2 is at index 1 of its data source.
				Assert.Equal(3, list.Items.Count);
				Assert.Equal("Reports", ((ListDataItemDb)list.Items[2]).ItemText);
				Assert.Equal(1, UtilThisApp.FindItemIDInListDataItemDb(2, (ArrayList)list.DataSource));

				ArrayList rows = new ArrayList(new object[] { new object[] { 5, "Five" }, new object[] { 6, "Six" } });
				Assert.True(UtilThisApp.FillCheckListboxFromDb(rows, checkList));
				Assert.Equal("Six", checkList.GetItemText(checkList.Items[1]));
				Assert.True(UtilThisApp.FillComboboxFromDb(rows, combo, false, null, null));
				Assert.Equal(2, combo.Items.Count);
				// Filled from rows without the extra entry, each item shows as ID, dash and name.
				Assert.Equal("5 - Five", combo.Items[0].ToString());
			}
		}
	}
}
