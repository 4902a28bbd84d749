/*
 * Static helpers that run SQL either through UtilWeb.DoCommandsGeneral_Web or over an
 * OleDbConnection opened by CUtilAccessDB, then turn the returned rows into list, check-list and
 * combo-box items. Most query helpers pack their SQL text and command types into arrays and pass
 * them to DoCommandsGeneral, which picks the route, turns DBNull into null and returns errors
 * through ref parameters. The wrappers show those errors in a message box, owned by
 * MyValues.m_formParent when that is set. A row set arrives as an ArrayList of object[] rows plus
 * a string[] of column titles, and the search, split and filter helpers further down work on that
 * shape.
 */
using System;
using System.Data.OleDb;
using System.Collections;
using System.Windows.Forms;
using System.Data;

namespace MyUtilSpace
{
    public class UtilThisApp
    {
        /// <summary>
        /// Chooses the route whenever a caller asks for default credentials: true sends commands
        /// through UtilWeb, false uses the shared local connection in m_pDB. Every wrapper in this
        /// class asks for default credentials, so this field, not their bServerDB argument, decides
        /// where their SQL runs.
        /// </summary>
        static public bool m_bServerDB = true;
        /// <summary>
        /// Shared local connection, opened on first use by GetRecords_local or by the local
        /// default-credentials branch of DoCommandsGeneral. It is then kept open and reused by
        /// later calls. It is reset to null when opening fails, so the next call tries again.
        /// </summary>
        static public OleDbConnection m_pDB = null;
        static public string m_strAppPath = null;
        /// <summary>
        /// Folder passed to CUtilAccessDB.OpenAccessDatabase through GetAppDir. It must be set
        /// before the first local query, because the path is read only at the moment a connection
        /// is opened.
        /// </summary>
        static public string m_strAppDir = null;

        static public Form m_mainWnd = null;
        public UtilThisApp()
        {
        }
        static public string GetAppDir()
        {
            return m_strAppDir;
        }
        /// <summary>
        /// Reads a column by name and returns it as text through string.Format, so numbers and
        /// dates use the current culture. A null or DBNull value becomes "" rather than null, so
        /// callers cannot tell an empty string from a missing value.
        /// </summary>
        static public string GetFieldAt(OleDbDataReader rd, string strField)
        {
            object o = rd[strField];
            if (o != null && o != System.DBNull.Value)
                return string.Format("{0}",o);
            return "";
        }
        /// <summary>
        /// Returns the named column as an int, with 0 for null, DBNull or any value Convert.ToInt32
        /// rejects, such as "abc". Doubles are rounded to the nearest even integer, so 2.5 gives 2
        /// and 3.5 gives 4.
        /// </summary>
        static public int GetFieldAt_Num(OleDbDataReader rd, string strField)
        {
            object o = rd[strField];
            int n = 0;
            if (o != null && o != System.DBNull.Value)
            {
                try
                {
                    n = Convert.ToInt32(o);
                }
                catch { n = 0; }
            }
            else
            {
                return 0;
            }
            return n;
        }

        /// <summary>
        /// Runs strSql on the shared local connection and returns an open reader through rd. The
        /// caller owns that reader and must close it. On any exception the message is shown, an
        /// already assigned reader is closed and nulled, and false is returned.
        /// </summary>
        static public bool GetRecords_local(String strSql,
         ref System.Data.OleDb.OleDbDataReader rd)
        {
            try
            {
                // Opens the shared connection only once. Later calls reuse m_pDB even if it was
                // opened by DoCommandsGeneral.
                if (m_pDB == null)
                {
                    bool bRet = CUtilAccessDB.OpenAccessDatabase(ref m_pDB, UtilThisApp.GetAppDir(), MyAppData.MyConstants.m_strDbName, MyAppData.MyConstants.m_strDbPassword);
                    if (!bRet)
                    {
                        m_pDB = null;
                        return false;
                    }
                }
                System.Data.OleDb.OleDbCommand pCom = new System.Data.OleDb.OleDbCommand(strSql);
                pCom.Connection = m_pDB;

                // KeyInfo asks the provider to also return column and primary-key metadata with
                // the rows.
                rd = pCom.ExecuteReader(System.Data.CommandBehavior.KeyInfo);
            }
            catch (System.Exception exc)
            {
                if (MyValues.m_formParent == null)
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                else
                    System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, exc.Message);

                if (rd != null)
                {
                    if (!rd.IsClosed)
                        rd.Close();
                    rd = null;
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a fresh title-to-position map from a column title array, replacing whatever
        /// FieldNames pointed to. For example, titles {"ID","Name"} give ID→0 and Name→1, matching
        /// the column order of each object[] row.
        /// </summary>
        static public void TitlesArrayToDictionary(ref string[] ArrTitles, ref StringToIntDictionary FieldNames)
        {
            FieldNames = new StringToIntDictionary();
            for (int i = 0; i < ArrTitles.Length; i++)
            {
                FieldNames.Add(ArrTitles[i], i);
            }
            return;
        }
        /// <summary>
        /// Looks a column up by title in the map built from the row set's titles and returns that
        /// cell of the row. The code treats an index of -1 as an unknown title and returns null,
        /// the same value a DBNull cell becomes after DoCommandsGeneral.
        /// </summary>
        static public object GetField(ref object[] objArr, ref StringToIntDictionary FieldNames, string strFieldName)
        {
            int idx = FieldNames[strFieldName];
            if (idx == -1)
                return null;
            return objArr[idx];
        }
        /// <summary>
        /// Same lookup as GetField, but returns the cell as text, with "" for a title that maps to
        /// -1.
        /// </summary>
        static public string GetField_str(ref object[] objArr, ref StringToIntDictionary FieldNames, string strFieldName)
        {
            int idx = FieldNames[strFieldName];
            if (idx == -1)
                return "";
            return objArr[idx].ToString();
        }
        /// <summary>
        /// Same lookup as GetField, converted with Convert.ToInt32. Both an unknown title and an
        /// unconvertible value come back as 0, so 0 is ambiguous to the caller.
        /// </summary>
        static public int GetField_int(ref object[] objArr, ref StringToIntDictionary FieldNames, string strFieldName)
        {
            int idx = FieldNames[strFieldName];
            if (idx == -1)
                return 0;

            try
            {
                return Convert.ToInt32(objArr[idx]);
            }
            catch (Exception)
            {
                return 0;
            }

        }
        /// <summary>
        /// Shortcut for GetRecordsToArr that discards the column and row counts. FieldNames may be
        /// null when the caller only needs the rows.
        /// </summary>
        static public bool GetRecords(String strSql, ref ArrayList objArrArr, StringToIntDictionary FieldNames)
        {
            long nCols = 0;
            long nRows = 0;
            return UtilThisApp.GetRecordsToArr(strSql, ref objArrArr, ref nCols, ref nRows, FieldNames);
        }

        /// <summary>
        /// Runs one row-returning query and hands back its rows, column count, row count and,
        /// optionally, title-to-column entries. The SQL goes in the arrStrSqlVals slot, which
        /// DoCommandsGeneral treats as queries that return row sets, while the scalar and command
        /// slots stay null.
        /// </summary>
        static public bool GetRecordsToArr(String strSql, ref ArrayList objArrArr, ref long nCols, ref long nRows, StringToIntDictionary FieldNames)
        {

            string[] arrStrSql = new string[1]; 
            object[] arrReturnSqlResults = null;
            object[] arrRetVals = null;
            long nTotNumRowsAffected = 0;
            int nErrorCode = 0;
            string strErrorMsg = "";
            ArrayList[] arrArrValReturns = null;

            arrStrSql[0] = strSql;

            // The three true arguments mean: show the second-thread dialog, use default
            // credentials, and take the server route. Because default credentials are requested,
            // m_bServerDB actually decides the route and the database name and password come from
            // MyAppData.MyConstants.
            if (!DoCommandsGeneral(true, true, true, null, null, ref nErrorCode, ref strErrorMsg, null, null, ref arrReturnSqlResults, ref nTotNumRowsAffected, arrStrSql, ref arrArrValReturns, ref arrRetVals))
            {
                if (strErrorMsg.Length > 0)
                {
                    if (MyValues.m_formParent == null)
                        System.Windows.Forms.MessageBox.Show(strErrorMsg);
                    else
                        System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, strErrorMsg);
                }
                return false;
            }

            // Result set 0 belongs to the single query placed in arrStrSql[0]. Its titles arrive
            // as the string[] in arrRetVals[0], in the same order as the cells of each row.
            objArrArr = arrArrValReturns[0];
            string[] ArrTitles = (string[])arrRetVals[0];

            nCols = ArrTitles.Length;
            nRows = objArrArr.Count;
            // Entries are added to the caller's existing dictionary, not a new one, so the caller
            // is expected to pass an empty map.
            if (FieldNames != null)
            {
                for (int k = 0; k < nCols; k++)
                {
                    FieldNames.Add(ArrTitles[k], k);
                }
            }
            return true;
        }
        /// <summary>
        /// Same as GetRecordsToArr, but returns the column titles as an array instead of filling a
        /// title-to-index map.
        /// </summary>
        static public bool GetRecordsToArr2(String strSql, ref ArrayList objArrArr, ref long nCols, ref long nRows, ref string[] ArrTitles)
        {

            string[] arrStrSql = new string[1];
            object[] arrReturnSqlResults = null;
            object[] arrRetVals = null;
            long nTotNumRowsAffected = 0;
            int nErrorCode = 0;
            string strErrorMsg = "";
            ArrayList[] arrArrValReturns = null;

            arrStrSql[0] = strSql;


            if (!DoCommandsGeneral(true, true, true, null, null, ref nErrorCode, ref strErrorMsg, null, null, ref arrReturnSqlResults, ref nTotNumRowsAffected, arrStrSql, ref arrArrValReturns, ref arrRetVals))
            {
                if (strErrorMsg.Length > 0)
                {
                    if (MyValues.m_formParent == null)
                        System.Windows.Forms.MessageBox.Show(strErrorMsg);
                    else
                        System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, strErrorMsg);
                }
                return false;
            }

            objArrArr = arrArrValReturns[0];
            ArrTitles = (string[])arrRetVals[0];

            nCols = ArrTitles.Length;
            nRows = objArrArr.Count;
            return true;
        }

         /// <summary>
         /// Central dispatcher that every query helper here reaches. arrStrSql and arrSqlType hold
         /// single commands with one result per entry in arrReturnSqlResults: type 0 is marked as
         /// no data return, and type 1 is used by the scalar helpers. arrStrSqlVals holds
         /// row-returning queries, with one ArrayList of object[] rows in arrArrValReturns and one
         /// title array in ArrArrTitles per query. The result is true only if the chosen backend
         /// reports success. Any exception sets nErrorCode to -1, puts its message in strErrorMsg
         /// and returns false.
         /// </summary>
         static public bool DoCommandsGeneral(bool bShowSecondThreadDlg,
                                bool bUseDefaultCredentials, bool bServerDB, string strDbName, string strDbPass,

                               ref int nErrorCode, ref string strErrorMsg,
                                string[] arrStrSql,  int[] arrSqlType, ref object[]arrReturnSqlResults, ref long nRowsAffected,
			                   string[] arrStrSqlVals, ref ArrayList[] arrArrValReturns, ref object[] ArrArrTitles)
         {
             bool bRet = false;
             try
             {
                 ///////////////////////////////////////////////////////
                 if (bUseDefaultCredentials)
                 {
                     if (m_bServerDB)
                     {
                         bRet = UtilWeb.DoCommandsGeneral_Web(bShowSecondThreadDlg,
                                ref nErrorCode, ref strErrorMsg,
                                arrStrSql, arrSqlType, ref arrReturnSqlResults, MyAppData.MyConstants.m_strDbName, MyAppData.MyConstants.m_strDbPassword,
                         ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles);
                     }
                     else
                     {
                         // The local default route keeps its connection open across calls in
                         // m_pDB. A failed open leaves it null and returns false without setting
                         // an error message, so the wrappers show no message box in that case.
                         if (m_pDB == null)
                         {
                             bRet = CUtilAccessDB.OpenAccessDatabase(ref m_pDB, UtilThisApp.GetAppDir(), MyAppData.MyConstants.m_strDbName, MyAppData.MyConstants.m_strDbPassword);
                             if (!bRet)
                             {
                                 m_pDB = null;
                                 return false;
                             }
                         }

                         bRet = CUtilAccessDB.DoCommandsGeneral_local(ref m_pDB,
                            ref nErrorCode, ref strErrorMsg,
                            arrStrSql, arrSqlType, ref arrReturnSqlResults,
                         ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles);
                     }
                 }
                 else if (bServerDB)
                 {
                     bRet = UtilWeb.DoCommandsGeneral_Web(bShowSecondThreadDlg,
                            ref nErrorCode, ref strErrorMsg,
                            arrStrSql, arrSqlType, ref arrReturnSqlResults, strDbName, strDbPass,
                     ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles);
                 }
                 else
                 {
                     // This route opens a private connection for this call only and closes it
                     // after the commands, so it never touches the shared m_pDB.
                     System.Data.OleDb.OleDbConnection pDB = null;

                     bRet = CUtilAccessDB.OpenAccessDatabase(ref pDB, UtilThisApp.GetAppDir(), strDbName, strDbPass);
                     if (!bRet)
                     {
                         pDB = null;
                         return false;
                     }

                     bRet = CUtilAccessDB.DoCommandsGeneral_local(ref pDB,
                                ref nErrorCode, ref strErrorMsg,
                                arrStrSql, arrSqlType, ref arrReturnSqlResults,
                     ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles);

                     pDB.Close();
                     pDB = null;
                 }

                 // After success, every DBNull result is normalised to null, so callers only need
                 // to test for null. This covers scalar results and each cell of each row in every
                 // result set. The rows are changed in place.
                 if (bRet)
                 {
                     if (arrReturnSqlResults != null)
                     {
                         int n = arrReturnSqlResults.Length;
                         for (int i = 0; i < n; i++)
                         {
                             if (arrReturnSqlResults[i] != null && System.DBNull.Value.Equals(arrReturnSqlResults[i]))
                                 arrReturnSqlResults[i] = null;
                         }
                     }
                     if (arrArrValReturns != null)
                     {
                         int n = arrArrValReturns.Length;
                         for (int i = 0; i < n; i++)
                         {
                             ArrayList arr = arrArrValReturns[i];
                             if (arr != null)
                             {
                                 int resultLen = arr.Count;
                                 for (int nResult = 0; nResult < resultLen; nResult++)
                                 {
                                     object[] args = (object[])arr[nResult];
                                     for (int k = 0; k < args.Length; k++)
                                     {
                                         if (args[k] != null && System.DBNull.Value.Equals(args[k]))
                                             args[k] = null; 
                                     }
                                 }
                             }
                         }
                     }


                     return true;
                 }
             }
             catch (Exception exc)
             {
                 nErrorCode = -1;
                 strErrorMsg = exc.Message;
                 return false;
             }
             return bRet;
         }
         /// <summary>
         /// Runs several row-returning queries in one call. Result set i and title array i belong
         /// to arrStrSqlVals[i]. Errors are shown in a message box and return false.
         /// </summary>
         static public bool GetMultipleRecords(string[] arrStrSqlVals, ref ArrayList[] arrArrValReturns, ref object[] ArrArrTitles)
         {
             int nErrorCode = 0;
             string strErrorMsg = "";
             object[] arrReturnSqlResults = null;
             long nRowsAffected = 0;

             if (!DoCommandsGeneral(true, true, true, null, null, ref nErrorCode, ref strErrorMsg, null, null, ref arrReturnSqlResults, ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles))
             {
                 if (strErrorMsg.Length > 0)
                 {
                     if (MyValues.m_formParent == null)
                         System.Windows.Forms.MessageBox.Show(strErrorMsg);
                     else
                         System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, strErrorMsg);
                 }
                 return false;
             }

             return true;
         }


         /// <summary>
         /// Runs one scalar command (type 1) and returns its first result. A DBNull from the
         /// database comes back as null because of the normalisation in DoCommandsGeneral, and
         /// GetNextInvoiceNo relies on that to detect an empty table.
         /// </summary>
         static public bool GetValueDb(String strSql, ref object ret)
         {
             string[] arrstrSql = new string[1];
             int[] arrSqlType = new int[1];
             arrstrSql[0] = strSql;
             arrSqlType[0] = 1;

             int nErrorCode = 0;
             string strErrorMsg = "";
             object[] arrReturnSqlResults = null;
             long nRowsAffected = 0;
             string[] arrStrSqlVals = null;
             ArrayList[] arrArrValReturns = null;
             object[] ArrArrTitles = null;

             if (!DoCommandsGeneral(true, true, true, null, null, ref nErrorCode, ref strErrorMsg, arrstrSql, arrSqlType, ref arrReturnSqlResults, ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles))
             {
                 if (strErrorMsg.Length > 0)
                 {
                     if (MyValues.m_formParent == null)
                         System.Windows.Forms.MessageBox.Show(strErrorMsg);
                     else
                         System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, strErrorMsg);
                 }
                 return false;
             }

             ret = arrReturnSqlResults[0];
             return true;
         }

         /// <summary>
         /// Passes the caller's command and type arrays straight through. arrReturnSqlResults gets
         /// one entry per command, in the same order, with DBNull already turned into null.
         /// </summary>
         static public bool GetValuesDb(string[] arrStrSql, int[] arrSqlType, ref object[]arrReturnSqlResults)
         {
             int nErrorCode = 0;
             string strErrorMsg = "";
             long nRowsAffected = 0;
             string[] arrStrSqlVals = null;
             ArrayList[] arrArrValReturns = null;
             object[] ArrArrTitles = null;

             if (!DoCommandsGeneral(true, true, true, null, null, ref nErrorCode, ref strErrorMsg, arrStrSql, arrSqlType, ref arrReturnSqlResults, ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles))
             {
                 if (strErrorMsg.Length > 0)
                 {
                     if (MyValues.m_formParent == null)
                         System.Windows.Forms.MessageBox.Show(strErrorMsg);
                     else
                         System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, strErrorMsg);
                 }
                 return false;
             }

             return true;
         }
         /// <summary>
         /// The only wrapper that passes its own routing flags. Even so, when
         /// bUseDefaultCredentials is true, the bServerDB, strDbName and strDbPass arguments have
         /// no effect, as in DoCommandsGeneral. The row count from the backend is narrowed from
         /// long to int.
         /// </summary>
         static public bool RunCommand2(bool bUseDefaultCredentials, bool bServerDB, string strDbName, string strDbPass, String strSql, ref int nNumRowsAffected)
         {
             string[] arrstrSql = new string[1];
             int[] arrSqlType = new int[1];
             arrstrSql[0] = strSql;
             arrSqlType[0] = 0; //no data return

             int nErrorCode = 0;
             string strErrorMsg = "";
             object[] arrReturnSqlResults = null;
             long nRowsAffected = 0;
             string[] arrStrSqlVals = null;
             ArrayList[] arrArrValReturns = null;
             object[] ArrArrTitles = null;

             if (!DoCommandsGeneral(true, bUseDefaultCredentials, bServerDB, strDbName, strDbPass, ref nErrorCode, ref strErrorMsg, arrstrSql, arrSqlType, ref arrReturnSqlResults, ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles))
             {
                 if (strErrorMsg.Length > 0)
                 {
                     if (MyValues.m_formParent == null)
                         System.Windows.Forms.MessageBox.Show(strErrorMsg);
                     else
                         System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, strErrorMsg);
                 }
                 return false;
             }

             nNumRowsAffected = (int)nRowsAffected;
             return true;
         }

         /// <summary>
         /// Runs one non-query command on the default route and reports the rows affected. Failures
         /// are shown in a message box and return false.
         /// </summary>
         static public bool RunCommand(String strSql, ref int nNumRowsAffected)
         {
             string[] arrstrSql = new string[1];
             int[] arrSqlType = new int[1];
             arrstrSql[0] = strSql;
             arrSqlType[0] = 0; //no data return

             int nErrorCode = 0;
             string strErrorMsg = "";
             object[] arrReturnSqlResults = null;
             long nRowsAffected = 0;
             string[] arrStrSqlVals = null;
             ArrayList[] arrArrValReturns = null;
             object[] ArrArrTitles = null;

             if (!DoCommandsGeneral(true, true, true, null, null, ref nErrorCode, ref strErrorMsg, arrstrSql, arrSqlType, ref arrReturnSqlResults, ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles))
             {
                 if (strErrorMsg.Length > 0)
                 {
                     if (MyValues.m_formParent == null)
                         System.Windows.Forms.MessageBox.Show(strErrorMsg);
                     else
                         System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, strErrorMsg);
                 }
                 return false;
             }

             nNumRowsAffected = (int)nRowsAffected;
             return true;
         }
         /// <summary>
         /// Marks every command as type 0 (no data) and sends them all in one DoCommandsGeneral
         /// call. nNumRowsAffected receives whatever single count the backend reports for the
         /// batch.
         /// </summary>
         static public bool RunCommands(string[] arrStrSql, ref int nNumRowsAffected)
         {
             int n = arrStrSql.Length;
             int[] arrSqlType = new int[n];
             for (int i = 0; i < n; i++)
             {
                 arrSqlType[i] = 0; //no data return
             }
             int nErrorCode = 0;
             string strErrorMsg = "";
             object[] arrReturnSqlResults = null;
             long nRowsAffected = 0;
             string[] arrStrSqlVals = null;
             ArrayList[] arrArrValReturns = null;
             object[] ArrArrTitles = null;

             if (!DoCommandsGeneral(true, true, true, null, null, ref nErrorCode, ref strErrorMsg, arrStrSql, arrSqlType, ref arrReturnSqlResults, ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles))
             {
                 if (strErrorMsg.Length > 0)
                 {
                     if (MyValues.m_formParent == null)
                         System.Windows.Forms.MessageBox.Show(strErrorMsg);
                     else
                         System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, strErrorMsg);
                 }
                 return false;
             }
             nNumRowsAffected = (int)nRowsAffected;
             return true;
         }


        /// <summary>
        /// Returns the first row of the first result set as object[]. Unlike the other wrappers it
        /// shows no message box on failure, and it also returns false, leaving objArr unchanged,
        /// when the query returns no rows.
        /// </summary>
        static public bool GetTopRecord(string strSql, ref object[] objArr)
        {
            int nErrorCode = 0;
            string strErrorMsg = "";
            object[] arrReturnSqlResults = null;
            long nRowsAffected = 0;
            ArrayList[] arrArrValReturns = null;
            object[] ArrArrTitles = null;
            string[] arrStrSqlVals = new string[1];
            arrStrSqlVals[0] = strSql;

            if (!DoCommandsGeneral(true, true, true, null, null, ref nErrorCode, ref strErrorMsg, null, null, ref arrReturnSqlResults, ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles))
            {
                return false;
            }
            if (arrArrValReturns == null || arrArrValReturns.Length == 0 || arrArrValReturns[0].Count == 0)
                return false;

            objArr = (object[])arrArrValReturns[0][0];

            return true;
        }
        /// <summary>
        /// Sends an insert and a scalar ID query in one batch, optionally preceded by another
        /// scalar query in strGetLineNumber. The new ID is read from the last result: index 2 when
        /// the extra query is present and index 1 otherwise. The extra query's own result is not
        /// returned. Failures return false without a message box.
        /// </summary>
        static public bool DoInsertCommand(string strGetLineNumber, String strSqlInsert, String strSqlGetID, ref int nID)
        {
            string[] arrstrSql = null;
            int[] arrSqlType = null;

            bool bSimultaniousCommands = false;
            // A null or empty strGetLineNumber selects the two-command layout {insert, get-ID}.
            // Anything else gives the three-command layout {strGetLineNumber, insert, get-ID}.
            if (strGetLineNumber != null && strGetLineNumber.Length > 0)
            {
                bSimultaniousCommands = true;
                arrstrSql = new string[3];
                arrSqlType = new int[3];
                arrstrSql[0] = strGetLineNumber;
                arrSqlType[0] = 1;
                arrstrSql[1] = strSqlInsert;
                arrSqlType[1] = 0; //no data return
                arrstrSql[2] = strSqlGetID;
                arrSqlType[2] = 1;
            }
            else
            {
                bSimultaniousCommands = false;
                arrstrSql = new string[2];
                arrSqlType = new int[2];
                arrstrSql[0] = strSqlInsert;
                arrSqlType[0] = 0; //no data return
                arrstrSql[1] = strSqlGetID;
                arrSqlType[1] = 1;
            }

            int nErrorCode = 0;
            string strErrorMsg = "";
            object[] arrReturnSqlResults = null;
            long nRowsAffected = 0;
            string[] arrStrSqlVals = null;
            ArrayList[] arrArrValReturns = null;
            object[] ArrArrTitles = null;

            if (!DoCommandsGeneral(true, true, true, null, null, ref nErrorCode, ref strErrorMsg, arrstrSql, arrSqlType, ref arrReturnSqlResults, ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles))
            {
                return false;
            }
            if (bSimultaniousCommands)
            {
                // An unboxing cast: it succeeds only if the backend returned the ID boxed as
                // exactly an int. A long, a decimal or a null result throws here.
                nID = (int)arrReturnSqlResults[2];
            }
            else
            {
                nID = (int)arrReturnSqlResults[1];
            }
            return true;
        }


        //************** list/combo stuff ************

        static public bool FillListboxFromDb(string strSql, ListBox listBox)
        {
            try
            {
                int i;
                ArrayList objArrArr = null;
                if (UtilThisApp.GetRecords(strSql, ref objArrArr, null))
                {
                    ArrayList arrItems = new ArrayList();
                    if (objArrArr.Count > 0)
                    {
                        for (i = 0; i < objArrArr.Count; i++)
                        {
                            arrItems.Add(new ListDataItemDb(((object[])objArrArr[i])[0], ((object[])objArrArr[i])[1].ToString()));
                        }
                    }

                    // DisplayMember and ValueMember name the ItemText and ItemID properties of
                    // ListDataItemDb. Renaming those properties would break this binding without
                    // any compile error.
                    listBox.DataSource = arrItems;
                    listBox.DisplayMember = "ItemText";
                    listBox.ValueMember = "ItemID";
                }
                else
                    return false;
            }
            catch (Exception exc)
            {
                if (MyValues.m_formParent == null)
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                else
                    System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, exc.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Binds rows the caller already fetched into a CheckedListBox, using the same column-0
        /// value and column-1 text layout as FillListboxFromDb. The display and value members are
        /// set only when there is at least one item.
        /// </summary>
        static public bool FillCheckListboxFromDb(ArrayList objArrArr, CheckedListBox checkListBox)
        {
            try
            {
                int i;
                ArrayList arrItems = new ArrayList();
                if (objArrArr.Count > 0)
                {
                    for (i = 0; i < objArrArr.Count; i++)
                    {
                        arrItems.Add(new ListDataItemDb(((object[])objArrArr[i])[0], ((object[])objArrArr[i])[1].ToString()));
                    }
                }

                checkListBox.DataSource = arrItems;
                if (arrItems.Count > 0)
                {
                    checkListBox.DisplayMember = "ItemText";
                    checkListBox.ValueMember = "ItemID";
                }
            }
            catch (Exception exc)
            {
                if (MyValues.m_formParent == null)
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                else
                    System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, exc.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Binds query rows to a combo box, optionally adding the item (nDefaultID, strDefaultText)
        /// first, for example (0, "All"). If GetRecords fails, the combo still gets bound with just
        /// the default item, and the method returns true. GetRecords has already shown its own
        /// message box by then.
        /// </summary>
        static public bool FillComboboxFromDb(string strSql, ComboBox comboBox,
                         bool bDefaultRow, object nDefaultID, object strDefaultText)
        {
            try
            {
                int i;
                ArrayList arrItems = new ArrayList();
                if (bDefaultRow)
                {
                    arrItems.Add(new ListDataItemDb(nDefaultID, strDefaultText.ToString()));
                }
                ArrayList objArrArr = null;
                // The && stops the Count check when GetRecords fails, which leaves objArrArr null.
                if (UtilThisApp.GetRecords(strSql, ref objArrArr, null) && objArrArr.Count > 0)
                {
                    for (i = 0; i < objArrArr.Count; i++)
                    {
                        arrItems.Add(new ListDataItemDb(((object[])objArrArr[i])[0], ((object[])objArrArr[i])[1].ToString()));
                    }
                }

                comboBox.DataSource = arrItems;
                if (arrItems.Count > 0)
                {
                    comboBox.DisplayMember = "ItemText";
                    comboBox.ValueMember = "ItemID";
                }
            }
            catch (Exception exc)
            {
                if (MyValues.m_formParent == null)
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                else
                    System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, exc.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same as the query version but takes rows the caller already fetched, so several combos
        /// can be filled from one result set. A null strDefaultText with bDefaultRow set throws in
        /// ToString, and that is reported through the catch below.
        /// </summary>
        static public bool FillComboboxFromDb(ArrayList objArrArr, ComboBox comboBox,
                                             bool bDefaultRow, object nDefaultID, object strDefaultText)
        {
            try
            {
                int i;
                ArrayList arrItems = new ArrayList();
                if (bDefaultRow)
                {
                    arrItems.Add(new ListDataItemDb(nDefaultID, strDefaultText.ToString()));
                }
                if (objArrArr.Count > 0)
                {
                    for (i = 0; i < objArrArr.Count; i++)
                    {
                        arrItems.Add(new ListDataItemDb(((object[])objArrArr[i])[0], ((object[])objArrArr[i])[1].ToString()));
                    }
                }

                comboBox.DataSource = arrItems;
                if (arrItems.Count > 0)
                {
                    comboBox.DisplayMember = "ItemText";
                    comboBox.ValueMember = "ItemID";
                }
            }
            catch (Exception exc)
            {
                if (MyValues.m_formParent == null)
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                else
                    System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, exc.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Finds the item whose ID equals nID and returns its index, optionally selecting it, or -1
        /// if none matches. It reads items from comboBox.DataSource as an ArrayList of
        /// ListDataItemDb, so it only works on combos bound by the Fill methods above. IDs must be
        /// boxed ints: anything else throws an InvalidCastException, which is shown in a message
        /// box and gives -1.
        /// </summary>
        static public int FindTagInCombobox(int nID, ComboBox comboBox, bool bSelect)
        {
            try
            {
                int n = comboBox.Items.Count;
                for (int i = 0; i < n; i++)
                {
                    ListDataItemDb item = (ListDataItemDb)(((ArrayList)(comboBox.DataSource))[i]);
                    if ((int)item.m_nID == nID)
                    {
                        if (bSelect)
                        {
                            comboBox.SelectedIndex = i;
                        }
                        return i;
                    }
                }
            }
            catch (Exception exc)
            {
                if (MyValues.m_formParent == null)
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                else
                    System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, exc.Message);
                return -1;
            }
            return -1;
        }
        /// <summary>
        /// Searches an ArrayList of ListDataItemDb for the first item whose ID unboxes to an int
        /// equal to nItemID. It returns that index, or -1 if nothing matches or an item has a
        /// non-int ID.
        /// </summary>
        static public int FindItemIDInListDataItemDb(int nItemID, ArrayList pDataSource)
        {
            try
            {
                int n = pDataSource.Count;
                for (int i = 0; i < n; i++)
                {
                    ListDataItemDb item = (ListDataItemDb)pDataSource[i];
                    if ((int)item.ItemID == nItemID)
                    {
                        return i;
                    }
                }
            }
            catch (Exception exc)
            {
                if (MyValues.m_formParent == null)
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                else
                    System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, exc.Message);
                return -1;
            }
            return -1;
        }
        /// <summary>
        /// Like FindTagInCombobox but compares the ID's ToString() with strTag, so it also works
        /// for non-int IDs. For example, tag "5" matches an ID of 5 or "5". The comparison is exact
        /// and case-sensitive.
        /// </summary>
        static public int FindTagInCombobox_Text(string strTag, ComboBox comboBox, bool bSelect)
        {
            try
            {
                int n = comboBox.Items.Count;
                for (int i = 0; i < n; i++)
                {
                    ListDataItemDb item = (ListDataItemDb)(((ArrayList)(comboBox.DataSource))[i]);
                    if (item.m_nID.ToString() == strTag)
                    {
                        if (bSelect)
                        {
                            comboBox.SelectedIndex = i;
                        }
                        return i;
                    }
                }
            }
            catch (Exception exc)
            {
                if (MyValues.m_formParent == null)
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                else
                    System.Windows.Forms.MessageBox.Show(MyValues.m_formParent, exc.Message);
                return -1;
            }
            return -1;
        }

        //********************

        static public bool GetNextInvoiceNo(int nDistID, ref string strInvoiceNumber)
        {
            // Clearing the output first means every false return leaves strInvoiceNumber as "".
            strInvoiceNumber = "";
            // Takes the highest InvoiceNo for the distributor under the database's ordering of
            // that column. The new number is derived from that single value.
            string strCommand = string.Format("SELECT Top 1 InvoiceNo from OrderTable where DistId={0} order by InvoiceNo Desc ;", nDistID);
            object objLastInvoice = null;
            if (!UtilThisApp.GetValueDb(strCommand, ref objLastInvoice))
            {
                return false;
            }
            // Null here covers both no matching row and a NULL InvoiceNo, because
            // DoCommandsGeneral has already turned DBNull into null.
            if (objLastInvoice == null)
            {
                return false; //no invoice  number in DB
            }

            string strLastInvoiceNum = objLastInvoice.ToString();
            int nLen = strLastInvoiceNum.Length;
            if (nLen == 0)
                return false;

            strInvoiceNumber = GetNextInvoiceNo(strLastInvoiceNum);
            return true;
        }
        /// <summary>
        /// Increments the run of digits at the end of an invoice number and keeps the prefix and
        /// zero padding. For example, "INV0099" splits into "INV" and "0099", and 99+1 gives
        /// "0100", so the result is "INV0100". Padding only adds zeros, so "INV999" becomes
        /// "INV1000", and an all-digit "123" becomes "124". An empty input returns "".
        /// </summary>
        static public string GetNextInvoiceNo(string strLastInvoiceNum)
        {
            string strInvoiceNumber = "";

            int nLen = strLastInvoiceNum.Length;
            if (nLen == 0)
                return "";

            int i = nLen - 1;
            // Walks back from the end until the first non-digit. Afterwards i is that character's
            // index, or -1 if every character is a digit. Char.IsNumber also accepts numeric
            // characters outside 0-9.
            for (; i >= 0; i--)
            {
                if (!Char.IsNumber(strLastInvoiceNum[i]))
                    break;
            }
            // Moves i to the first character of the trailing digit run, so Substring(0, i) is the
            // prefix and Substring(i) is the digits.
            i++;
            string str1 = "";
            if (i > 0)
                str1 = strLastInvoiceNum.Substring(0, i);
            string str2 = strLastInvoiceNum.Substring(i);
            string str3;
            str3 = Convert.ToString(Util1.ConvertToInt64(str2) + 1);
            str3.Trim();
            // Restores leading zeros so the digit part keeps at least its original width, for
            // example "7" becomes "007" when the digits were "006".
            while (str3.Length < str2.Length)
            {
                str3 = "0" + str3;
            }
            strInvoiceNumber = str1 + str3;
            return strInvoiceNumber;
        }
        /// <summary>
        /// Returns the index of the first row whose cell nIndex converts through
        /// Util1.ConvertToInt32 to nNumberToFind, or -1. Null rows and rows with too few cells are
        /// skipped rather than causing an exception.
        /// </summary>
        static public int FindNumberInArrayListObjArr(ArrayList arr, int nIndex, int nNumberToFind)
        {
            int n = arr.Count;
            for (int i = 0; i < n; i++)
            {
                if (arr[i] == null)
                    continue;
                object[] objArr = (object[])arr[i];
                if (objArr.Length <= nIndex)
                    continue;
                int nNum = Util1.ConvertToInt32(objArr[nIndex]);
                if (nNum == nNumberToFind)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the index of the first row whose cell nIndex, as text, equals strToFind ignoring
        /// case, or -1. For example, "red" matches "Red". Null rows and short rows are skipped.
        /// </summary>
        static public int FindStringInArrayListObjArr(ArrayList arr, int nIndex, string strToFind)
        {
            int n = arr.Count;
            for (int i = 0; i < n; i++)
            {
                if (arr[i] == null)
                    continue;
                object[] objArr = (object[])arr[i];
                if (objArr.Length <= nIndex)
                    continue;
                string str1 = objArr[nIndex].ToString();
                if (String.Compare(str1, strToFind, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Case-insensitive search of a string array. A null array gives -1 and null entries are
        /// skipped.
        /// </summary>
        static public int FindStringInStringArray(string[] arr, string strToFind)
        {
            if (arr == null)
                return -1;
            int n = arr.Length;
            for (int i = 0; i < n; i++)
            {
                if (arr[i] == null)
                    continue;
                if (String.Compare(arr[i], strToFind, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Direct cell access with no checks: a bad row or column index throws, and a row that is
        /// not object[] fails the cast.
        /// </summary>
        static public object GetValue_FromArrList(ArrayList arr, int nRow, int nCol)
        {
            return (((object[])arr[nRow])[nCol]);
        }
        /// <summary>
        /// Returns cell nReturnIndex of the first row whose ID cell matches, or null if there is no
        /// match. Because DoCommandsGeneral turns DBNull into null, a null result can also mean the
        /// row exists and the cell is empty.
        /// </summary>
        static public object FindValue_OfID(ArrayList arr, int nIDIndex, int nID_ToFind, int nReturnIndex)
        {
            int n = FindNumberInArrayListObjArr(arr, nIDIndex, nID_ToFind);
            if (n >= 0)
            {
                return (((object[])arr[n])[nReturnIndex]);
            }
            return null;
        }
        /// <summary>
        /// String form of FindValue_OfID, returning "" when no row matches. The conversion of the
        /// found cell is done by Util1.ConvertToString.
        /// </summary>
        static public string FindStrValue_OfID(ArrayList arr, int nIDIndex, int nID_ToFind, int nReturnIndex)
        {
            int n = FindNumberInArrayListObjArr(arr, nIDIndex, nID_ToFind);
            if (n >= 0)
            {
                return Util1.ConvertToString((((object[])arr[n])[nReturnIndex]));
            }
            return "";
        }
        /// <summary>
        /// Appends to arrOut, which the caller must create, every row whose cell nIndex converts to
        /// nNumberToFind. The same object[] instances are added, so changing a cell through arrOut
        /// also changes arrIn. The return value is arrOut.Count, which includes anything already in
        /// arrOut.
        /// </summary>
        static public int GetArrayListFromArrayList(ArrayList arrIn, ref ArrayList arrOut, int nIndex, int nNumberToFind)
        {
            int n = arrIn.Count;
            for (int i = 0; i < n; i++)
            {
                if (arrIn[i] == null)
                    continue;
                object[] objArr = (object[])arrIn[i];
                if (objArr.Length <= nIndex)
                    continue;
                int nNum = Util1.ConvertToInt32(objArr[nIndex]);
                if (nNum == nNumberToFind)
                {
                    arrOut.Add(objArr);
                }
            }
            return arrOut.Count;
        }
        /// <summary>
        /// Character substitution applied to the text: { becomes (, } becomes ), and " becomes '.
        /// For example, {"a"} becomes ('a'). No other characters are touched.
        /// </summary>
        static public string FormatStrForDB(string strData)
        {
            strData = strData.Replace('{', '(');
            strData = strData.Replace('}', ')');
            strData = strData.Replace('"', '\'');
            return strData;
        }

        //----------------------

        static public ArrayList SplitStrDB_Message(string strData, int nLen)
        {
            ArrayList arrRet = new ArrayList();
            int n = 0;
            while (n + nLen < strData.Length)
            {
                int i = n + (nLen - 20); //look for a break within the last 20 characters
                int nSpace = i;
                int nBreak = 0;
                // Scans the window [n+nLen-20, n+nLen). The first CR or LF stops the scan at once,
                // while for spaces and tabs the last one found wins. For example, with nLen 30 and
                // a newline at index 15, the first piece is characters 0 to 14 and the next starts
                // at 16.
                for (; i < n + nLen; i++)
                {
                    if (strData[i] == '\r' || strData[i] == '\n')
                    {
                        nBreak = i;
                        break;
                    }
                    if (strData[i] == ' ' || strData[i] == '\t')
                    {
                        nSpace = i;
                    }
                }
                // When the window holds no CR or LF, nSpace is used. If it also held no space or
                // tab, nSpace still has its starting value n+nLen-20, so with nLen 30 the piece is
                // 10 characters long.
                if (nBreak == 0)
                    nBreak = nSpace;
                if (nBreak <= n)
                    nBreak = n + nLen; // no break within reach: cut at the full length

                arrRet.Add(strData.Substring(n, nBreak - n));
                n = nBreak;
                while (n < strData.Length && (strData[n] == '\r' || strData[n] == '\n' || strData[n] == ' ' || strData[n] == '\t'))
                {
                    n++;
                }
            }
            if (n < strData.Length)
            {
                arrRet.Add(strData.Substring(n));
            }
            return arrRet;
        }

        /// <summary>
        /// Cuts text into consecutive fixed-length pieces, with the last one holding the remainder.
        /// For example, 25 characters with nLen 10 gives 2 full lines plus 1 more, so the pieces
        /// have lengths 10, 10 and 5. Null or empty input yields a single "" element, never an
        /// empty array.
        /// </summary>
        static public string[] SplitStr(string strData, int nLen)
        {
            string[] arrRet = null;
            if (strData == null || strData.Length == 0)
            {
                arrRet = new string[1];
                arrRet[0] = "";
                return arrRet;
            }
            // Rounds the line count up: integer division gives the full lines, and one more is
            // added when characters remain.
            int nLines = strData.Length / nLen;
            if (strData.Length > nLines * nLen)
            {
                nLines++;
            }
            arrRet = new string[nLines];
            for (int i = 0; i < nLines; i++)
            {
                if (i == nLines - 1)
                {
                    arrRet[i] = strData.Substring(i * nLen);
                }
                else
                {
                    arrRet[i] = strData.Substring(i * nLen, nLen);
                }
            }
            return arrRet;
        }
        /// <summary>
        /// Fills up to three pieces from SplitStr and leaves unused slots as "". It returns the
        /// total piece count, which can be above 3. In that case pieces from the fourth on are
        /// dropped, so callers can compare the result with 3 to detect overflow.
        /// </summary>
        static public int SplitStr_3(string strData, int nLen, ref string str1, ref string str2, ref string str3)
        {
            str1 = "";
            str2 = "";
            str3 = "";
            string[] arr = SplitStr(strData, nLen);
            if (arr.Length >= 1)
            {
                str1 = arr[0];
            }
            if (arr.Length >= 2)
            {
                str2 = arr[1];
            }
            if (arr.Length >= 3)
            {
                str3 = arr[2];
            }
            return arr.Length;
        }

        /*
        //Takes in arrIn, filters out rows, returns arrOut=those that have unique nFieldIndex1+nFieldIndex2
        //     ret = number of rows in arrOut
        //    nFieldIndex1 and nFieldIndex2 mean table indexes - not row indexes!
        // Each unique given  pair of values: nFieldIndex1, nFieldIndex2
        // Example: Get unique ProdID, ColorID - filling the bin
        */
        static public int FilterArray_UniqueRows(ref ArrayList arrOut, ref ArrayList arrIn, int nFieldIndex1, int nFieldIndex2)
        {
            // The -1 starting values are overwritten from row 0 before any comparison, so they
            // never cause a match by themselves.
            int nLastProdID = -1;
            int nLastColorID = -1;
            int n = arrIn.Count;

            if (n > 0)
            {
                arrOut.Add(arrIn[0]);
                // The (int) casts are unboxing casts, so both key cells must be boxed ints in
                // every row. A null, long or decimal cell throws.
                nLastProdID = (int)((object[])arrIn[0])[nFieldIndex1];
                nLastColorID = (int)((object[])arrIn[0])[nFieldIndex2];
            }

            // Each row is compared only with the last kept row, so only consecutive duplicates are
            // dropped. Input such as A,B,A keeps all three rows. arrIn must be ordered by the two
            // key fields for each pair to appear once. The result is appended to arrOut, and its
            // count includes earlier contents.
            for (int i = 1; i < n; i++)
            {
                if ((int)((object[])arrIn[i])[nFieldIndex1] != nLastProdID ||
                   (int)((object[])arrIn[i])[nFieldIndex2] != nLastColorID)
                {
                    arrOut.Add(arrIn[i]);
                    nLastProdID = (int)((object[])arrIn[i])[nFieldIndex1];
                    nLastColorID = (int)((object[])arrIn[i])[nFieldIndex2];
                }
            }
            return arrOut.Count;
        }
    }

    //*************** Combobox listbox support ******************
    public class ListDataItemDb
    {
        /// <summary>
        /// Holds an item's value, its display text and an optional extra object for the list
        /// controls filled above. ItemID and ItemText are the property names those methods bind to,
        /// and the Find methods read m_nID directly.
        /// </summary>
        public object m_nID;
        public string m_strText;
        public object m_objParam;
        public ListDataItemDb(object nID, string strText)
        {
            m_nID = nID;
            m_strText = strText;
            m_objParam = null;
        }
        public ListDataItemDb(object nID, string strText, object objParam)
        {
            m_nID = nID;
            m_strText = strText;
            m_objParam = objParam;
        }
        public object ItemID { get { return m_nID; } }
        public string ItemText { get { return m_strText; } }
        public override string ToString()
        {
            // Text form "ID - text", for example "5 - Red". It throws if the ID is null, as a null
            // default ID passed to FillComboboxFromDb would be.
            return m_nID.ToString() + " - " + m_strText;
        }
        /// <summary>
        /// Extra data set only by the three-argument constructor. It is null for items created by
        /// the Fill methods above.
        /// </summary>
        public object Param { get { return m_objParam; } }
    }
}
