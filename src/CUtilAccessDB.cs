using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using System.Collections;
//
using MyUtilSpace;

namespace MyUtilSpace
{
    /// <summary>
    /// Every member except DoCommandsGeneral_local2 is static, so the public constructor is only
    /// needed by callers that want that one instance method.
    /// </summary>
    public class CUtilAccessDB
    {
        public CUtilAccessDB()
        {
        }
        //
        public static bool OpenAccessDatabase(
            ref OleDbConnection pDB,
            string strDbDir,
            string strDbName,
            string strPassword)
        {
            // The path is built by plain concatenation, so strDbDir has to end with a directory
            // separator. A name with no dot gets the .mdb extension, and a name with any dot is
            // used unchanged. Example: strDbDir "data\" and strDbName "shop" give "data\shop.mdb",
            // while "shop.bak" stays "shop.bak". On success pDB is replaced by a new, already
            // opened connection, which stays open for the caller.
            string strDbPathName = strDbDir;
            if (strDbName.IndexOf(".") < 0)
            {
                strDbPathName += strDbName + ".mdb";
            }
            else
            {
                strDbPathName += strDbName;
            }
            //
            strPassword = CoderDecoderClass.DecodeString(CodeType.Type1, strPassword);
            // The connection string holds the password after CoderDecoderClass has decoded it, not
            // the value the caller passed in. The provider checks that decoded text against the
            // database password.
            string strConnection =
                "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" +
                strDbPathName + "; " +
                "Jet OLEDB:Database Password=" + strPassword + "; ";
            //
            try
            {
                pDB = new OleDbConnection(strConnection);
                pDB.Open();
            }
            catch (Exception ex)
            {
                // Errors are shown to the user here and are not rethrown. The message box is owned
                // by MyValues.m_formParent when one is set. The caller only sees false and a null
                // pDB, so it has to test the return value before it uses the connection.
                if (MyValues.m_formParent == null)
                {
                    MessageBox.Show(ex.Message);
                }
                else
                {
                    MessageBox.Show(MyValues.m_formParent, ex.Message);
                }
                pDB = null;
                return false;
            }
            return true;
        }
        //
        // the command runs strSql formatted with arrArgs; a quoted text that holds a {n} goes as a ? parameter
        public static void SetCommandSql(OleDbCommand myCommand, string strSql, Object[] arrArgs)
        {
            // Parameters are cleared first because OLE DB binds ? markers by position, and a
            // parameter left over from an earlier statement on the shared command would shift
            // every value. The regex matches single- or double-quoted literals, including doubled
            // quotes inside them, and its callback runs from left to right, so parameters are
            // added in the order their ? markers appear. Example: "select ID from T where
            // NAME='{0}' and N={1}" with args {"O'Hara", 5} becomes "select ID from T where NAME=?
            // and N=5", with one parameter that holds O'Hara.
            myCommand.Parameters.Clear();
            myCommand.CommandText = string.Format(System.Text.RegularExpressions.Regex.Replace(strSql,
                "'((?:[^']|'')*)'|\"((?:[^\"]|\"\")*)\"",
                delegate(System.Text.RegularExpressions.Match match)
                {
                    // A literal with no brace is returned unchanged and stays inline in the SQL
                    // text. The outer string.Format still passes over it but finds nothing to
                    // replace.
                    if (match.Value.IndexOf('{') < 0)
                    {
                        return match.Value;
                    }
                    // Group 1 holds the content of a single-quoted literal and group 2 the content
                    // of a double-quoted one. The doubled-quote escape is undone because the value
                    // goes to the provider as data, not as SQL text. Any other text inside the
                    // literal is kept, so '{0}%' with the argument ab sends the value ab%.
                    // Returning "?" removes the literal's braces from the command text, so the
                    // outer string.Format only fills placeholders that sit outside quotes.
                    string strText = match.Groups[1].Success ? match.Groups[1].Value.Replace("''", "'") : match.Groups[2].Value.Replace("\"\"", "\"");
                    myCommand.Parameters.AddWithValue("?", string.Format(strText, arrArgs));
                    return "?";
                }), arrArgs);
        }
        //
        private static bool RunInnerLoop(
            ref OleDbCommand myCommand,
            string[] arrStrSql,
            int[] arrSqlType,
            ref Object[] arrReturnSqlResults,
            bool bResultsIsParams,
            Object[] arrParams,
            ref long nRowsAffected,
            ref string strErrorMessage)
        {
            // Runs arrStrSql in order on myCommand, chooses the handling of each entry by its
            // arrSqlType code, and stores one result per entry at the same index in
            // arrReturnSqlResults, which must be at least as long as arrStrSql. It returns true
            // when the loop ends. It returns false when an entry stops the batch: a 4000–4999
            // code, a failed 3001 or 3003 step, or a nested batch that fails. Exceptions go on to
            // the caller, which owns the transaction. Null arrays or arrays of unequal length skip
            // every entry and still return true.
            int seq;
            Object oo = null;
            string strSqlApplied;
            int nNumRows = 0;
            OleDbDataReader rd = null;
            try
            {
                if (arrStrSql != null
                    && arrSqlType != null
                    && arrStrSql.Length == arrSqlType.Length)
                {
                    // seq starts at -1 and is advanced at the top of each pass. A branch that
                    // skips later entries therefore only adds to seq and sets the skipped slots to
                    // 0, and the next pass lands on the first entry after them.
                    seq = -1;
                    while (true)
                    {
                        seq++;
                        if (seq >= arrStrSql.Length) break;
                        // A null or empty entry runs nothing and records 0. Callers can leave gaps
                        // in a fixed layout this way without shifting the {n} indexes that later
                        // entries use.
                        if (arrStrSql[seq] == null || arrStrSql[seq].Length == 0)
                        {
                            arrReturnSqlResults[seq] = 0;
                            continue; // no sql
                        }
                        // With bResultsIsParams true, the results array itself supplies the format
                        // arguments, so {2} in a later statement becomes the result already stored
                        // for entry 2. Slots of a freshly allocated array that have not been
                        // filled yet are null and format as empty text. In a nested call (false)
                        // the arguments are the column values of the current row instead.
                        Object[] arrArgs = bResultsIsParams ? arrReturnSqlResults : arrParams;
                        // strSqlApplied is the fully formatted text. It is computed for every
                        // entry, although only codes 3011, 4000 and 5000–5999 read it. A
                        // placeholder index beyond the end of the argument array makes
                        // string.Format throw a FormatException at this point, whatever the
                        // entry's code.
                        strSqlApplied = string.Format(arrStrSql[seq], arrArgs);
                        myCommand.Parameters.Clear();
                        //
                        if (arrSqlType[seq] == 0)
                        {
                            // Code 0 runs a non-query. Its affected-row count is stored in the
                            // slot and also added to nRowsAffected. That total is accumulated and
                            // never reset here, so nested calls add into the same total.
                            SetCommandSql(myCommand, arrStrSql[seq], arrArgs);
                            nNumRows = myCommand.ExecuteNonQuery();
                            arrReturnSqlResults[seq] = nNumRows;
                            nRowsAffected = nRowsAffected + nNumRows;
                        }
                        else if (arrSqlType[seq] < 1000)
                        {
                            // Every code below 1000 other than 0, negative codes included, runs as
                            // a scalar query. A query that returns no row gives null, which is
                            // stored as 0, so later {n} references see 0 rather than empty text. A
                            // NULL first column comes back as DBNull and is stored as it is.
                            SetCommandSql(myCommand, arrStrSql[seq], arrArgs);
                            oo = myCommand.ExecuteScalar();
                            if (oo != null)
                            {
                                arrReturnSqlResults[seq] = oo;
                            }
                            else
                            {
                                arrReturnSqlResults[seq] = 0;
                            }
                            //
                            if (arrSqlType[seq] == 1)
                            {
                                // do nothing
                            }
                            else if (arrSqlType[seq] == 2)
                            {
                                // Code 2 is a guard: when the scalar is missing or zero, the next
                                // entry is set to 0 and skipped; otherwise the next entry runs.
                                // Example: entry 0 has code 2 and counts matching rows, and entry
                                // 1 has code 4000. A count of 3 lets entry 1 run and stop the
                                // batch, while a count of 0 skips it.
                                if (oo == null || Util1.ConvertToInt32(oo) == 0)
                                {
                                    seq = seq + 1;
                                    if (seq < arrStrSql.Length)
                                    {
                                        arrReturnSqlResults[seq] = 0;
                                    }
                                    else
                                    {
                                        // should not happen 
                                    }
                                }
                            }
                            else if (arrSqlType[seq] == 3)
                            {
                                // Code 3 is the reverse guard: a non-zero scalar skips the next
                                // entry, and a missing or zero scalar lets it run.
                                if (oo != null && Util1.ConvertToInt32(oo) != 0)
                                {
                                    // next + 1 sql do nohing
                                    seq = seq + 1;
                                    if (seq < arrStrSql.Length)
                                    {
                                        arrReturnSqlResults[seq] = 0;
                                    }
                                    else
                                    {
                                        // should not happen 
                                    }
                                }
                            }
                            else if (arrSqlType[seq] > 20 &&
                                arrSqlType[seq] <= 29)
                            {
                                if (oo == null || Util1.ConvertToInt32(oo) == 0)
                                {
                                    // Codes 21–29 extend code 2 to several entries, and the number
                                    // skipped is the code minus 20. Example: code 23 at index 4
                                    // with a zero result sets slots 5, 6 and 7 to 0, and the loop
                                    // resumes at index 8. A skip that reaches past the end of the
                                    // array is cut short by the bounds check.
                                    int nToDo = arrSqlType[seq] - 20;
                                    for (int j = 0; j < nToDo; j++)
                                    {
                                        seq = seq + 1;
                                        if (seq < arrStrSql.Length)
                                        {
                                            arrReturnSqlResults[seq] = 0;
                                        }
                                    }
                                }
                            }
                            else if (arrSqlType[seq] > 30 &&
                                arrSqlType[seq] <= 39)
                            {
                                // Codes 31–39 skip the next (code minus 30) entries when the
                                // scalar is non-zero. So code 32 with a result of 1 skips two
                                // entries, and with a result of 0 it skips none.
                                if (oo != null && Util1.ConvertToInt32(oo) != 0)
                                {
                                    // next + 1 sql do nohing
                                    int nToDo = arrSqlType[seq] - 30;
                                    for (int j = 0; j < nToDo; j++)
                                    {
                                        seq = seq + 1;
                                        if (seq < arrStrSql.Length)
                                        {
                                            arrReturnSqlResults[seq] = 0;
                                        }
                                    }
                                }
                            }
                            else if (arrSqlType[seq] > 100 &&
                                arrSqlType[seq] <= 199)
                            {
                                // In the 101–199 range only code 101 changes anything: a scalar
                                // query with no row stores empty text instead of 0. A later {n}
                                // reference to that slot then formats to nothing, which a
                                // 5011–5029 entry can test. Codes 4–20, 30, 40–100 and 102–999
                                // only store the scalar.
                                if (arrSqlType[seq] == 101 &&
                                    oo == null)
                                {
                                    arrReturnSqlResults[seq] = "";
                                }
                            }
                        }
                        else if (arrSqlType[seq] >= 1000 &&
                            arrSqlType[seq] < 2000)
                        {
                            // Codes 1000–1999 read every row and join the non-null first-column
                            // values with commas, so the values 4, NULL, 7 become "4,7". The part
                            // above 1000 is nNumCols. Any non-zero value there turns an empty
                            // result into "0". Values of 21–29 or 31–39 add the same skip rules as
                            // the scalar codes, based on whether any non-null value was found.
                            arrReturnSqlResults[seq] = "";
                            string strRes = "";
                            int nRealRowNum = 0;
                            int nNumCols = arrSqlType[seq] - 1000;
                            SetCommandSql(myCommand, arrStrSql[seq], arrArgs);
                            rd = myCommand.ExecuteReader(CommandBehavior.KeyInfo);
                            if (rd.FieldCount > 0)
                            {
                                while (rd.Read())
                                {
                                    object oo1 = rd[0];
                                    // Only the first column is read. nRealRowNum counts non-null
                                    // values, not rows, so a result that holds only NULLs counts
                                    // as empty for the "0" rule and for the skip rules.
                                    if (oo1 != null &&
                                        oo1.GetType().ToString() != "System.DBNull")
                                    {
                                        if (nRealRowNum > 0)
                                        {
                                            strRes = strRes + ",";
                                        }
                                        strRes = strRes + oo1.ToString();
                                        nRealRowNum++;
                                    }
                                }
                            }
                            rd.Close();
                            rd = null;
                            arrReturnSqlResults[seq] = strRes;
                            // Example: code 1000 with no rows stores empty text, and code 1001
                            // stores "0". Code 1022 with no rows stores "0" and skips the next two
                            // entries, and code 1032 with one non-null value stores that value and
                            // skips the next two.
                            if (nNumCols != 0 && nRealRowNum == 0)
                            {
                                strRes = "0";
                                arrReturnSqlResults[seq] = strRes;
                            }
                            //
                            if (nNumCols > 20 &&
                                nNumCols <= 29)
                            {
                                if (nRealRowNum == 0)
                                {
                                    int nToDo = nNumCols - 20;
                                    for (int j = 0; j < nToDo; j++)
                                    {
                                        seq = seq + 1;
                                        if (seq < arrStrSql.Length)
                                        {
                                            arrReturnSqlResults[seq] = 0;
                                        }
                                    }
                                }
                            }
                            else if (nNumCols > 30 &&
                                nNumCols <= 39)
                            {
                                if (nRealRowNum != 0)
                                {
                                    int nToDo = nNumCols - 30;
                                    for (int j = 0; j < nToDo; j++)
                                    {
                                        seq = seq + 1;
                                        if (seq < arrStrSql.Length)
                                        {
                                            arrReturnSqlResults[seq] = 0;
                                        }
                                    }
                                }
                            }

                        }
                        else if (arrSqlType[seq] >= 2000 &&
                            arrSqlType[seq] < 3000)
                        {
                            // Codes 2000–2999 fetch all rows and store only the row count in this
                            // slot. NULL column values are replaced by the integer 0, so the rows
                            // can be formatted into the nested statements. The part above 2000
                            // says how many of the following entries form a nested batch, which
                            // runs once for each fetched row.
                            arrReturnSqlResults[seq] = "";
                            int nNumAddnlCols = arrSqlType[seq] - 2000;
                            SetCommandSql(myCommand, arrStrSql[seq], arrArgs);
                            rd = myCommand.ExecuteReader(CommandBehavior.KeyInfo);

                            System.Collections.ArrayList arrArr = new System.Collections.ArrayList();
                            int nNumCols = rd.FieldCount;
                            if (nNumCols > 0)
                            {
                                object[] arrRow = null;
                                while (rd.Read())
                                {
                                    arrRow = new object[nNumCols];
                                    rd.GetValues(arrRow);
                                    for (int h = 0; h < nNumCols; h++)
                                    {
                                        if (arrRow[h] == null || arrRow[h].GetType().ToString() == "System.DBNull")
                                        {
                                            arrRow[h] = 0;// NOTE: may be wont work with date works with string

                                        }
                                    }
                                    arrArr.Add(arrRow);
                                    arrRow = null;
                                }
                            }
                            // The reader is closed before the nested batch starts, because the
                            // nested calls reuse myCommand on the same connection.
                            rd.Close();
                            rd = null;

                            arrReturnSqlResults[seq] = arrArr.Count;

                            string[] strAddlSql = null;
                            int[] nAddlSql = null;
                            if (nNumAddnlCols > 0 && nNumAddnlCols < 100)
                            {
                                // The nested batch is cut down to the entries that remain. If none
                                // remain, the break leaves the outer while loop and the method
                                // still returns true.
                                if ((seq + 1) + nNumAddnlCols > arrStrSql.Length)
                                {
                                    nNumAddnlCols = arrStrSql.Length - (seq + 1);
                                }
                                if (nNumAddnlCols <= 0)
                                {
                                    // error 
                                    break;
                                }
                                else
                                {
                                    // NOTE: using [seq+1] to return num rows affected
                                    strAddlSql = new string[nNumAddnlCols];
                                    nAddlSql = new int[nNumAddnlCols];
                                    for (int j = 0; j < nNumAddnlCols; j++)
                                    {
                                        // The nested entries are copied out together with their
                                        // own type codes, so they can use any code described
                                        // above, including guards and further 2000-range loops. In
                                        // the outer results they are all set to 0 before any of
                                        // them runs.
                                        strAddlSql[j] = arrStrSql[seq + 1 + j];
                                        nAddlSql[j] = arrSqlType[seq + 1 + j];
                                        arrReturnSqlResults[seq + 1 + j] = 0;
                                    }
                                    //
                                    long nRowsAff = 0;
                                    // arrReturnSqlResults2 is shared by the call for every row,
                                    // and its values are thrown away. Only nRowsAff is kept; it is
                                    // passed by ref and never reset, so it sums the affected rows
                                    // across all rows. Example: code 2002 at index 0 fetches 3
                                    // rows, so entries 1 and 2 each run three times, with {0}
                                    // meaning the row's first column. Afterwards slot 0 holds 3,
                                    // slot 1 the summed row count and slot 2 holds 0, and the loop
                                    // continues at index 3.
                                    Object[] arrReturnSqlResults2 = new Object[nNumAddnlCols];
                                    for (int j = 0; j < arrArr.Count; j++)
                                    {
                                        if (!RunInnerLoop(ref myCommand, strAddlSql,
                                            nAddlSql,
                                            ref arrReturnSqlResults2,
                                            false,
                                            (Object[])arrArr[j],
                                            ref nRowsAff,
                                            ref strErrorMessage))
                                        {
                                            // A nested batch that stops also stops the remaining
                                            // rows and the outer batch. If the nested entry set
                                            // strErrorMessage, that message reaches the caller
                                            // unchanged.
                                            return false;
                                        }
                                    }
                                    arrReturnSqlResults[seq + 1] = nRowsAff;
                                    nRowsAffected = nRowsAffected + nRowsAff;
                                    seq = seq + nNumAddnlCols;
                                }
                            }
                        }
                        else if (arrSqlType[seq] >= 3000 &&
                            arrSqlType[seq] < 4000)
                        {
                            // Codes 3000–3999 are fixed operations whose entry text is data, not
                            // SQL. Any code in this range other than 3001, 3002, 3003 and 3011
                            // does nothing and leaves its slot unassigned.
                            int nMode = arrSqlType[seq];
                            switch (nMode)
                            {
                                case 3001:
                                    {
                                        // For 3001 the entry text is converted to a decimal and
                                        // combined with the SSNCOUNTER value from the UTIL table
                                        // by SerialNumberUtils.GenerateNewSSN. A zero result stops
                                        // the batch without setting an error message. When a value
                                        // is produced, it is stored and the counter is incremented
                                        // inside the same transaction, so a later rollback also
                                        // undoes the increment. If the UTIL row is missing,
                                        // nothing is stored.
                                        decimal nSN = Util1.ConvertToDecimal(arrStrSql[seq]);
                                        //
                                        myCommand.CommandText = "select VALUE from UTIL where NAME='SSNCOUNTER'; ";
                                        oo = myCommand.ExecuteScalar();
                                        //
                                        if (oo != null)
                                        {
                                            int nSSNCounter = Util1.ConvertToInt32(oo);
                                            Decimal nSSN;
                                            //
                                            SerialNumberUtils ss = new SerialNumberUtils();
                                            nSSN = ss.GenerateNewSSN(nSN, nSSNCounter);
                                            if (nSSN == Decimal.Zero)
                                            {
                                                return false;
                                            }

                                            arrReturnSqlResults[seq] = nSSN;
                                            //
                                            myCommand.CommandText =
                                                " UPDATE UTIL " +
                                                "SET [UTIL].[VALUE] = [UTIL].[VALUE]+1 " +
                                                "WHERE ( [UTIL].[NAME] = 'SSNCOUNTER' ); ";
                                            //
                                            nNumRows = myCommand.ExecuteNonQuery();

                                        }
                                    }
                                    break;
                                case 3002:
                                    // 3002 runs nothing and records 0. That makes it fit an entry
                                    // that only carries data for the entry after it, such as the
                                    // password that 3003 reads.
                                    arrReturnSqlResults[seq] = 0; // succeed
                                    break;
                                // 3003 checks a password. The previous entry's text is the encoded
                                // password, and this entry's text is the number looked up in the
                                // ssn table. The previous entry is still processed under its own
                                // code, so it needs a code that does not run its text, such as
                                // 3002. A missing row or a mismatch stops the batch with an error
                                // message; a match stores 3004.
                                case 3003:
                                    {
                                        //
                                        if (seq == 0)
                                        {
                                            // At index 0 there is no previous entry to hold the
                                            // password, so the check fails at once.
                                            strErrorMessage = "Invalid password. Error #5569";
                                            return false;  // fail
                                        }
                                        string strPassWord = arrStrSql[seq - 1].ToString();
                                        decimal nSSN = Util1.ConvertToDecimal(arrStrSql[seq]);
                                        //
                                        myCommand.CommandText = string.Format(
                                            "select pass from ssn where ssn={0}",
                                            nSSN);
                                        oo = myCommand.ExecuteScalar();
                                        //
                                        if (oo == null)
                                        {
                                            strErrorMessage = "Invalid password. Error #5568";
                                            return false;  // fail
                                        }
                                        // string.Compare here is case-sensitive and uses the
                                        // current culture. The stored value is compared with the
                                        // decoded password, not with the encoded text of the
                                        // previous entry.
                                        if (string.Compare(oo.ToString(), CoderDecoderClass.DecodeString(CodeType.Type1, strPassWord)) != 0)
                                        {
                                            strErrorMessage = "Invalid password. Error #5567";
                                            return false;  // fail
                                        }
                                        //
                                        arrReturnSqlResults[seq] = 3004;// succeed
                                    }
                                    break;
                                case 3011:
                                    // 3011 proposes the next invoice number for one distributor.
                                    // strSqlApplied, the formatted entry text, becomes the DistID
                                    // value in the query, and the five newest invoice numbers by
                                    // OrderDate are read.
                                    myCommand.CommandText = string.Format(
                                        " SELECT Top 5  OrderTable.InvoiceNo from OrderTable " +
        " WHERE OrderTable.DistID = {0} " +
        " order by OrderDate Desc; ",
        strSqlApplied);
                                    //
                                    rd = myCommand.ExecuteReader(CommandBehavior.KeyInfo);
                                    //
                                    string[] arrayPrefix = new string[2];
                                    string[] arrayInvoice = new string[2];
                                    long[] arrayNumber = new long[2];
                                    int[] arrayCount = new int[2];
                                    //
                                    int nNumFound = 0;
                                    arrayNumber[0] = 0;
                                    arrayNumber[1] = 0;
                                    if (rd.FieldCount > 0)
                                    {
                                        while (rd.Read())
                                        {
                                            object oinvnum = rd[0];
                                            if (oinvnum != null && oinvnum.GetType().ToString
                                                () != "System.DBNull")
                                            {
                                                string invnum = oinvnum.ToString();
                                                if (invnum.Length > 0)
                                                {
                                                    string Prefix = "";
                                                    string Num = "";
                                                    GetNextInvoiceNo(invnum, ref Prefix, ref Num);
                                                    // At most two different prefixes are tracked, and an
                                                    // invoice with a third prefix is ignored. Num is
                                                    // already the incremented tail returned by
                                                    // GetNextInvoiceNo, so for each prefix arrayNumber
                                                    // keeps the highest next number and arrayInvoice its
                                                    // zero-padded text. Example: INV0041 and INV0040
                                                    // give the prefix INV with next numbers 42 and 41,
                                                    // and 42 and "0042" are kept.
                                                    if (arrayPrefix[0] == null || arrayPrefix[0] == Prefix)
                                                    {
                                                        arrayPrefix[0] = Prefix;
                                                        arrayCount[0]++;
                                                        long n = System.Convert.ToInt64(Num);
                                                        if (n > arrayNumber[0])
                                                        {
                                                            arrayInvoice[0] = Num;
                                                            arrayNumber[0] = n;
                                                        }
                                                        nNumFound++;
                                                    }
                                                    else if (arrayPrefix[1] == null || arrayPrefix[1] == Prefix)
                                                    {
                                                        arrayPrefix[1] = Prefix;
                                                        arrayCount[1]++;
                                                        long n = System.Convert.ToInt64(Num);
                                                        if (n > arrayNumber[1])
                                                        {
                                                            arrayInvoice[1] = Num;
                                                            arrayNumber[1] = n;
                                                        }
                                                        nNumFound++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    rd.Close();
                                    rd = null;

                                    //
                                    arrReturnSqlResults[seq] = "";
                                    string strNext = "";
                                    // With no invoice found, the slot keeps the empty text set
                                    // above.
                                    if (nNumFound > 0)
                                    {
                                        // The prefix with the larger next number wins, and a tie
                                        // goes to the first prefix seen, which belongs to the
                                        // newest invoice. Example: INV with 42 and B with 7 give
                                        // INV0042.
                                        if (arrayNumber[1] > arrayNumber[0])
                                        {
                                            strNext = arrayPrefix[1] + arrayInvoice[1];
                                        }
                                        else
                                        {
                                            strNext = arrayPrefix[0] + arrayInvoice[0];
                                        }
                                        // The candidate is checked against all of OrderTable, not
                                        // only this distributor's rows. If it is already taken,
                                        // GetNextInvoiceNo is applied to it once more, so INV0042
                                        // becomes INV0043. The parameter name plays no part in
                                        // binding, because OLE DB matches ? markers by position.
                                        myCommand.CommandText =
                                            " SELECT count(OrderTable.InvoiceNo) from OrderTable " +
            " WHERE OrderTable.InvoiceNo = ?; ";
                                        myCommand.Parameters.Clear();
                                        myCommand.Parameters.AddWithValue("@InvoiceNo", strNext);
                                        oo = myCommand.ExecuteScalar();
                                        myCommand.Parameters.Clear();
                                        if (oo != null && Util1.ConvertToInt32(oo) > 0)
                                        {
                                            // NOTE: this check is probably done by the client program
                                            // just increment the number
                                            string Prefix = "";
                                            string Num = "";
                                            string NewX = GetNextInvoiceNo(strNext, ref Prefix, ref Num);
                                            arrReturnSqlResults[seq] = NewX;
                                        }
                                        else
                                        {
                                            arrReturnSqlResults[seq] = strNext;
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }

                        }
                        else if (arrSqlType[seq] >= 4000 &&
                            arrSqlType[seq] < 5000)
                        {
                            // Every code in 4000–4999 stops the batch once it is reached, so such
                            // an entry normally follows a guard that can skip it. 4000 uses the
                            // formatted entry text as the error message. 4001 runs the entry as a
                            // scalar query and uses its result as the message. Any other code
                            // stops the batch with the message left unchanged, and the caller then
                            // rolls back.
                            int nMode = arrSqlType[seq];
                            if (nMode == 4000)
                            {
                                strErrorMessage = strSqlApplied;
                            }
                            else if (nMode == 4001)
                            {
                                SetCommandSql(myCommand, arrStrSql[seq], arrArgs);
                                oo = myCommand.ExecuteScalar();
                                if (oo != null)
                                    strErrorMessage = oo.ToString();
                            }
                            if (rd != null)
                            {
                                rd.Close();
                                rd = null;
                            }
                            return false;
                        }
                        else if (arrSqlType[seq] >= 5000 &&
                            arrSqlType[seq] < 6000)
                        {
                            int nMode = arrSqlType[seq];
                            // Codes 5011–5019 skip the next (code minus 5010) entries when the
                            // formatted text is empty, and codes 5021–5029 skip the next (code
                            // minus 5020) when it is not; neither runs anything. Example: the text
                            // "{2}", where slot 2 holds empty text from a code 101 entry, makes
                            // code 5012 skip the next two entries. The slot of the 5000-range
                            // entry itself is left unassigned.
                            if (nMode >= 5011 && nMode <= 5019)
                            {
                                if (strSqlApplied.Length == 0)
                                {
                                    // 5010 is base
                                    int nNum = nMode - 5010;
                                    for (int j = 0; j < nNum; j++)
                                    {
                                        seq = seq + 1;
                                        if (seq < arrStrSql.Length)
                                        {
                                            arrReturnSqlResults[seq] = 0;
                                        }
                                    }
                                }
                            }
                            else if (nMode >= 5021 &&
                                nMode <= 5029)
                            {
                                if (strSqlApplied.Length != 0)
                                {
                                    // 5020 is base
                                    int nNum = nMode - 5020;
                                    for (int j = 0; j < nNum; j++)
                                    {
                                        seq = seq + 1;
                                        if (seq < arrStrSql.Length)
                                        {
                                            arrReturnSqlResults[seq] = 0;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Codes of 6000 and above run nothing and record 0. Negative codes
                            // never reach this branch, because they already fall into the scalar
                            // case.
                            arrReturnSqlResults[seq] = 0;
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block closes any reader that is still open, including after an
                // exception thrown while a 1000-, 2000- or 3011-range reader was active, so the
                // shared command is not left with an open reader.
                if (rd != null)
                {
                    rd.Close();
                    rd = null;
                }

            }
            return true;
        }
        //
        public static bool DoCommandsGeneral_local(
            ref OleDbConnection pDB,
            ref int nErrorCode,
            ref string strErrorMsg,
            string[] arrStrSql,
            int[] arrSqlType,
            ref Object[] arrReturnSqlResults,
            ref long nRowsAffected,
            string[] arrStrSqlVals,
            ref ArrayList[] arrArrValReturns,
            ref Object[] ArrArrTitles
            )
        {
            // Runs one batch in a single ReadCommitted transaction. First RunInnerLoop executes
            // arrStrSql, using the results array as format arguments. Then each query in
            // arrStrSqlVals is formatted from those results, and its rows and column names are
            // collected. The transaction is committed only if both stages succeed. A false return
            // or any exception rolls it back and sets nErrorCode to -1, with strErrorMsg holding
            // the batch's message or the exception text. A null connection fails before a
            // transaction is started.
            nErrorCode = 0;
            nRowsAffected = 0;
            int seq;
            if (pDB == null)
            {
                strErrorMsg = "Database is Closed.";
                nErrorCode = -1;
                return false;
            }
            OleDbTransaction myTransaction = null;
            OleDbDataReader rd = null;
            try
            {
                OleDbCommand myCommand = pDB.CreateCommand();
                myCommand.Connection = pDB;
                myTransaction = pDB.BeginTransaction
                    (IsolationLevel.ReadCommitted);
                myCommand.Transaction = myTransaction;
                //
                if (arrStrSql != null && arrStrSql.Length != 0)
                {
                    // The results array is reallocated on every call, so any array passed in is
                    // discarded. With no statements it gets a single slot holding 0, which value
                    // queries can still reference as {0}.
                    arrReturnSqlResults = new Object[arrStrSql.Length];
                }
                else
                {
                    // error
                    arrReturnSqlResults = new Object[1];
                    arrReturnSqlResults[0] = 0;
                }
                //
                if (arrStrSql != null && arrSqlType != null
                    && arrStrSql.Length == arrSqlType.Length)
                {
                    // When the two arrays are null or differ in length, the batch is skipped
                    // without an error and the value queries still run.
                    if (!RunInnerLoop(ref myCommand, arrStrSql, arrSqlType,
                        ref arrReturnSqlResults, true, null, ref nRowsAffected,
                        ref strErrorMsg))
                    {
                        // error
                        nErrorCode = -1;
                        try
                        {
                            if (myTransaction != null)
                            {
                                myTransaction.Rollback();
                            }
                        }
                        catch (OleDbException)
                        {
                            // this catch is a non-issue
                            // do nothing
                        }
                        catch (System.Exception)
                        {
                            // ignore
                            // do nothing
                        }
                        return false;
                    }
                }
                //
                string strReplace;
                // Value queries are optional. When arrStrSqlVals is null or empty,
                // arrArrValReturns and ArrArrTitles are left as they were passed in. Otherwise
                // each query gets one list of rows and one title array at its own index.
                if (arrStrSqlVals != null && arrStrSqlVals.Length != 0)
                {
                    long numOfStrings = arrStrSqlVals.Length;
                    arrArrValReturns = new ArrayList[numOfStrings];
                    for (seq = 0; seq < numOfStrings; seq++)
                    {
                        arrArrValReturns[seq] = new ArrayList();
                    }
                    //
                    ArrArrTitles = new Object[numOfStrings];

                    for (seq = 0; seq < numOfStrings; seq++)
                    {
                        string[] arrStrT = null;
                        long nCol = 0;
                        long nRow = 0;
                        rd = null;
                        strReplace = string.Format(arrStrSqlVals[seq],
                            arrReturnSqlResults);
                        // The formatted text is used only to test whether it is empty. An empty
                        // result skips the query, which leaves an empty row list and a null title
                        // entry at that index; for example, a query written as "{3}" is skipped
                        // when slot 3 holds empty text.
                        if (strReplace.Length != 0)
                        {
                            SetCommandSql(myCommand, arrStrSqlVals[seq], arrReturnSqlResults);
                            // These queries run inside the transaction, which is still open, so
                            // they see the batch's uncommitted changes. Rows are stored as raw
                            // GetValues arrays, so NULL columns stay DBNull here, unlike the
                            // 2000-range rows in RunInnerLoop, which turn them into 0.
                            rd = myCommand.ExecuteReader(CommandBehavior.KeyInfo);
                            nCol = rd.FieldCount;
                            if (nCol != 0)
                            {
                                arrStrT = new string[nCol];
                                int k;
                                for (k = 0; k < nCol; k++)
                                {
                                    arrStrT[k] = rd.GetName(k);

                                }
                                ArrArrTitles[seq] = arrStrT;
                                // 
                                object[] arrObjT = null;
                                while (rd.Read())
                                {
                                    arrObjT = new object[nCol];
                                    rd.GetValues(arrObjT);
                                    arrArrValReturns[seq].Add(arrObjT);
                                    // reset in case we dont want this variable 
                                    arrObjT = null;
                                    nRow++;
                                }
                            }
                            rd.Close();
                            rd = null;
                        }
                    }
                }
                //
                myTransaction.Commit();
                // The reference is cleared after Commit so that the catch block below never tries
                // to roll back a transaction that has already been committed.
                myTransaction = null;

                return true;
            }
            catch (System.Exception e)
            {
                nErrorCode = -1;
                strErrorMsg = e.Message;
                // Rollback failures are swallowed, so strErrorMsg keeps the message of the
                // original exception and not the rollback's.
                try
                {
                    if (myTransaction != null)
                    {
                        myTransaction.Rollback();
                    }
                }
                catch (OleDbException)
                {
                    // this catch is a non-issue
                    // do nothing
                }
                catch (System.Exception)
                {
                    // ignore
                    // do nothing
                }
                return false;
            }
            finally
            {
                // ensure rd is closed
                if (rd != null)
                {
                    rd.Close();
                    rd = null;
                }

            }
        }

        /// <summary>
        /// Handles a batch the same way as DoCommandsGeneral_local, but without the value-query
        /// stage. The statements run in one ReadCommitted transaction, which is committed on
        /// success. A stopped batch or an exception rolls it back and returns false with nErrorCode
        /// set to -1. Unlike its neighbours this is an instance method, so it needs a CUtilAccessDB
        /// object.
        /// </summary>
        public bool DoCommandsGeneral_local2(
            ref OleDbConnection pDB,
            ref int nErrorCode,
            ref string strErrorMsg,
            string[] arrStrSql,
            int[] arrSqlType,
            ref Object[] arrReturnSqlResults,
            ref long nRowsAffected
            )
        {
            nErrorCode = 0;
            nRowsAffected = 0;
            if (pDB == null)
            {
                strErrorMsg = "Database is Closed.";
                nErrorCode = -1;
                return false;
            }
            OleDbTransaction myTransaction = null;
            OleDbDataReader rd = null;
            try
            {
                OleDbCommand myCommand = pDB.CreateCommand();
                myCommand.Connection = pDB;
                myTransaction = pDB.BeginTransaction
                    (IsolationLevel.ReadCommitted);
                myCommand.Transaction = myTransaction;
                //
                if (arrStrSql != null && arrStrSql.Length != 0)
                {
                    arrReturnSqlResults = new Object[arrStrSql.Length];
                }
                else
                {
                    // error
                    arrReturnSqlResults = new Object[1];
                    arrReturnSqlResults[0] = 0;
                }
                //
                if (arrStrSql != null && arrSqlType != null
                    && arrStrSql.Length == arrSqlType.Length)
                {
                    if (!RunInnerLoop(ref myCommand, arrStrSql, arrSqlType,
                        ref arrReturnSqlResults, true, null, ref nRowsAffected,
                        ref strErrorMsg))
                    {
                        // error
                        nErrorCode = -1;
                        try
                        {
                            if (myTransaction != null)
                            {
                                myTransaction.Rollback();
                            }
                        }
                        catch (OleDbException)
                        {
                            // this catch is a non-issue
                            // do nothing
                        }
                        catch (System.Exception)
                        {
                            // ignore
                            // do nothing
                        }
                        return false;
                    }
                }
                //
                myTransaction.Commit();
                myTransaction = null;

                return true;
            }
            catch (System.Exception e)
            {
                nErrorCode = -1;
                strErrorMsg = e.Message;
                try
                {
                    if (myTransaction != null)
                    {
                        myTransaction.Rollback();
                    }
                }
                catch (OleDbException)
                {
                    // this catch is a non-issue
                    // do nothing
                }
                catch (System.Exception)
                {
                    // ignore
                    // do nothing
                }
                return false;
            }
            finally
            {
                // ensure rd is closed
                if (rd != null)
                {
                    rd.Close();
                    rd = null;
                }

            }
        }

        //
        public static bool SerializeDB_Text(
            OleDbDataReader rd,
            ref long nRowCount,
            ref long nColCount,
            ref string strColData,
            ref string strDbData)
        {
            // Flattens a reader into two strings in which each field ends with a semicolon.
            // strColData holds a name;type pair for each column. strDbData holds every value of
            // every row in sequence with no row marker, so whoever reads the text has to split it
            // using nColCount. Semicolons inside names, type names and values become %3B, and NULL
            // becomes an empty field. Example: one row (5, "a;b") gives "5;a%3Bb;". The outputs
            // are reset first, so a null reader leaves empty strings and zero counts.
            nRowCount = 0;
            nColCount = 0;
            strColData = "";
            strDbData = "";
            if (rd == null)
            {
                return false;
            }
            nColCount = rd.FieldCount;
            if (nColCount <= 0)
            {
                // error - no fields
                return false;
            }
            string strType;
            string strName;
            string[] arrStrTypes = new string[nColCount];
            int i;
            for (i = 0; i < nColCount; i++)
            {
                strName = rd.GetName(i);
                strType = rd.GetDataTypeName(i);
                arrStrTypes[i] = strType;
                strColData = strColData + strName.Replace(";", "%3B") + ";";
                strColData = strColData + strType.Replace(";", "%3B") + ";";
            }
            //
            object oo;
            while (rd.Read())
            {
                for (i = 0; i < nColCount; i++)
                {
                    oo = rd[i];
                    if (oo == null || oo == System.DBNull.Value)
                    {
                        strDbData = strDbData + ";";
                    }
                    else
                    {
                        // DateTime values are written as their OLE Automation date number from
                        // ToOADate, a double in days, so a date travels as a plain number and not
                        // as a locale date string.
                        if (Type.GetTypeCode(oo.GetType()) == TypeCode.DateTime)
                        {
                            strDbData = strDbData + ((DateTime)oo).ToOADate().ToString()
                                + ";";
                        }
                        else
                        {
                            strDbData = strDbData + oo.ToString().Replace(";","%3B")
                                + ";";
                        }
                    }
                }
                nRowCount++;
            }
            return true;
        }

        //
        public static void Bin_Write(
            ref BinaryWriter b,
            ref object obj,
            TypeCode t)
        {
            // Writes one value with the BinaryWriter overload chosen by t, so the number of bytes
            // follows the type code, not obj's runtime type. A non-empty value is unboxed to the
            // exact type that t names, so an Int16 passed with TypeCode.Int32 throws
            // InvalidCastException. NULL or DBNull writes that type's zero, an empty string or
            // false, so after Bin_Read an empty value cannot be told apart from a real zero. Codes
            // that are not listed, such as DateTime, are written as ToString text.
            bool bEmpty = false;
            if (obj == null || obj == System.DBNull.Value)
            {
                bEmpty = true;
            }
            if (t == TypeCode.String)
            {
                if (!bEmpty)
                {
                    b.Write(obj.ToString());
                }
                else
                {
                    b.Write("");
                }
            }
            else if (t == TypeCode.Int32)
            {
                if (!bEmpty)
                {
                    b.Write((int)obj);
                }
                else
                {
                    b.Write((int)0);
                }
            }
            else if (t == TypeCode.Int64)
            {
                if (!bEmpty)
                {
                    b.Write((Int64)obj);
                }
                else
                {
                    b.Write((Int64)0);
                }
            }
            else if (t == TypeCode.Decimal)
            {
                if (!bEmpty)
                {
                    b.Write((decimal)obj);
                }
                else
                {
                    b.Write(decimal.Zero);
                }
            }
            else if (t == TypeCode.Double)
            {
                if (!bEmpty)
                {
                    b.Write((double)obj);
                }
                else
                {
                    b.Write((double)0);
                }
            }
            else if (t == TypeCode.Single)
            {
                if (!bEmpty)
                {
                    b.Write((float)obj);
                }
                else
                {
                    b.Write((float)0);
                }
            }
            else if (t == TypeCode.UInt64)
            {
                if (!bEmpty)
                {
                    b.Write((UInt64)obj);
                }
                else
                {
                    b.Write((UInt64)0);
                }
            }
            else if (t == TypeCode.UInt32)
            {
                if (!bEmpty)
                {
                    b.Write((UInt32)obj);
                }
                else
                {
                    b.Write((UInt32)0);
                }
            }
            else if (t == TypeCode.UInt16)
            {
                if (!bEmpty)
                {
                    b.Write((UInt16)obj);
                }
                else
                {
                    b.Write((UInt16)0);
                }
            }
            else if (t == TypeCode.Boolean)
            {
                if (!bEmpty)
                {
                    b.Write((bool)obj);
                }
                else
                {
                    b.Write(false);
                }
            }
            else if (t == TypeCode.Char)
            {
                if (!bEmpty)
                {
                    b.Write((char)obj);
                }
                else
                {
                    b.Write((char)0);
                }
            }
            else if (t == TypeCode.Byte)
            {
                if (!bEmpty)
                {
                    b.Write((byte)obj);
                }
                else
                {
                    b.Write((byte)0);
                }
            }
            else if (t == TypeCode.Int16)
            {
                if (!bEmpty)
                {
                    b.Write((Int16)obj);
                }
                else
                {
                    b.Write((Int16)0);
                }
            }
            else if (t == TypeCode.SByte)
            {
                if (!bEmpty)
                {
                    b.Write((sbyte)obj);
                }
                else
                {
                    b.Write((sbyte)0);
                }
            }
            else
            {
                // assume string
                // this should not happen 
                if (!bEmpty)
                {
                    b.Write(obj.ToString());
                }
                else
                {
                    b.Write("");
                }
            }
        }
        //
        public static void Bin_Read(
            ref BinaryReader b,
            ref object obj,
            TypeCode t)
        {
            // Mirror of Bin_Write: reads one value of the type that t names and boxes it into obj.
            // The stream carries no tag for each value, so the caller must pass the same sequence
            // of type codes that was used when writing; one wrong code shifts every later read.
            // Codes that are not listed read a length-prefixed string, matching the fallback in
            // Bin_Write.
            if (t == TypeCode.String)
            {
                obj = b.ReadString();
            }
            else if (t == TypeCode.Int32)
            {
                obj = b.ReadInt32();
            }
            else if (t == TypeCode.Int64)
            {
                obj = b.ReadInt64();
            }
            else if (t == TypeCode.Decimal)
            {
                obj = b.ReadDecimal();
            }
            else if (t == TypeCode.Double)
            {
                obj = b.ReadDouble();
            }
            else if (t == TypeCode.Single)
            {
                obj = b.ReadSingle();
            }
            else if (t == TypeCode.UInt64)
            {
                obj = b.ReadUInt64();
            }
            else if (t == TypeCode.UInt32)
            {
                obj = b.ReadUInt32();
            }
            else if (t == TypeCode.UInt16)
            {
                obj = b.ReadUInt16();
            }
            else if (t == TypeCode.Boolean)
            {
                obj = b.ReadBoolean();
            }
            else if (t == TypeCode.Char)
            {
                obj = b.ReadChar();
            }
            else if (t == TypeCode.Byte)
            {
                obj = b.ReadByte();
            }
            else if (t == TypeCode.Int16)
            {
                obj = b.ReadInt16();
            }
            else if (t == TypeCode.SByte)
            {
                obj = b.ReadSByte();
            }
            else
            {
                // assume string
                // this should not happen 
                obj = b.ReadString();
            }
        }
        //
        //
        public static bool SerializeDB(
            OleDbDataReader rd,
            ref System.IO.MemoryStream ms,
            ref BinaryWriter b)
        {
            // Writes a reader's schema and rows to b in the layout that DeSerializeDB reads. The
            // layout is an Int32 row count, an Int32 column count, then for each column its name,
            // provider type name and Int32 TypeCode, then each row's values column by column with
            // the same encoding as Bin_Write. The row count is only known once the reader is
            // drained, so a 0 is written first at nPos and patched at the end. nPos is read from
            // ms, so ms has to be the stream that b writes to.
            int nPos = (int)ms.Position;
            int numOfCols = 0;
            int numOfRows = 0;
            if (rd != null) numOfCols = rd.FieldCount;
            // this will hold the counter value, we don't have it yet
            // the value will be required when we deserialize
            b.Write(numOfRows);
            // number of columns
            b.Write(numOfCols);
            // With no reader or no columns, the two header integers are still written.
            // DeSerializeDB then sees a column count of zero and stops, so the stream stays
            // readable even after this false return.
            if (rd == null || numOfCols <= 0)
            {
                return false;
            }
            string strType;
            string strName;
            string[] arrStrTypes = new string[numOfCols];
            TypeCode[] arrTypes = new TypeCode[numOfCols];
            TypeCode tt;
            int ntt;
            int i;
            for (i = 0; i < numOfCols; i++)
            {
                strName = rd.GetName(i);
                strType = rd.GetDataTypeName(i);
                // The TypeCode comes from the field's .NET type and decides how each value is
                // encoded. strType is only the provider's name for the column type and is passed
                // along for the receiver.
                tt = Type.GetTypeCode(rd.GetFieldType(i));
                arrTypes[i] = tt;
                arrStrTypes[i] = strType;
                b.Write(strName);
                b.Write(strType);
                ntt = (int)tt;
                b.Write(ntt);
            }
            bool bEmpty;
            while (rd.Read())
            {
                for (i = 0; i < numOfCols; i++)
                {
                    Object oo = rd[i];
                    tt = arrTypes[i];
                    bEmpty = false;
                    if (oo == null || oo == System.DBNull.Value)
                    {
                        bEmpty = true;
                    }
                    // Values are encoded here with the same rules as Bin_Write, so the two have to
                    // change together. NULL becomes the type's zero, and DateTime columns fall
                    // through to the ToString branch and arrive as strings.
                    if (tt == TypeCode.String)
                    {
                        if (!bEmpty)
                        {
                            b.Write(oo.ToString());
                        }
                        else
                        {
                            b.Write("");
                        }
                    }
                    else if (tt == TypeCode.Int32)
                    {
                        if (!bEmpty)
                        {
                            b.Write((int)oo);
                        }
                        else
                        {
                            b.Write((int)0);
                        }
                    }
                    else if (tt == TypeCode.Int64)
                    {
                        if (!bEmpty)
                        {
                            b.Write((Int64)oo);
                        }
                        else
                        {
                            b.Write((Int64)0);
                        }
                    }
                    else if (tt == TypeCode.Decimal)
                    {
                        if (!bEmpty)
                        {
                            b.Write((decimal)oo);
                        }
                        else
                        {
                            b.Write(decimal.Zero);
                        }
                    }
                    else if (tt == TypeCode.Double)
                    {
                        if (!bEmpty)
                        {
                            b.Write((double)oo);
                        }
                        else
                        {
                            b.Write((double)0);
                        }
                    }
                    else if (tt == TypeCode.Single)
                    {
                        if (!bEmpty)
                        {
                            b.Write((float)oo);
                        }
                        else
                        {
                            b.Write((float)0);
                        }
                    }
                    else if (tt == TypeCode.UInt64)
                    {
                        if (!bEmpty)
                        {
                            b.Write((UInt64)oo);
                        }
                        else
                        {
                            b.Write((UInt64)0);
                        }
                    }
                    else if (tt == TypeCode.UInt32)
                    {
                        if (!bEmpty)
                        {
                            b.Write((UInt32)oo);
                        }
                        else
                        {
                            b.Write((UInt32)0);
                        }
                    }
                    else if (tt == TypeCode.UInt16)
                    {
                        if (!bEmpty)
                        {
                            b.Write((UInt16)oo);
                        }
                        else
                        {
                            b.Write((UInt16)0);
                        }
                    }
                    else if (tt == TypeCode.Boolean)
                    {
                        if (!bEmpty)
                        {
                            b.Write((bool)oo);
                        }
                        else
                        {
                            b.Write(false);
                        }
                    }
                    else if (tt == TypeCode.Char)
                    {
                        if (!bEmpty)
                        {
                            b.Write((char)oo);
                        }
                        else
                        {
                            b.Write((char)0);
                        }
                    }
                    else if (tt == TypeCode.Byte)
                    {
                        if (!bEmpty)
                        {
                            b.Write((byte)oo);
                        }
                        else
                        {
                            b.Write((byte)0);
                        }
                    }
                    else if (tt == TypeCode.Int16)
                    {
                        if (!bEmpty)
                        {
                            b.Write((Int16)oo);
                        }
                        else
                        {
                            b.Write((Int16)0);
                        }
                    }
                    else if (tt == TypeCode.SByte)
                    {
                        if (!bEmpty)
                        {
                            b.Write((sbyte)oo);
                        }
                        else
                        {
                            b.Write((sbyte)0);
                        }
                    }
                    else
                    {
                        // assume string
                        // this should not happen 
                        if (!bEmpty)
                        {
                            b.Write(oo.ToString());
                        }
                        else
                        {
                            b.Write("");
                        }
                    }
                }
                numOfRows++;

            }
            // Seeks back to the placeholder, overwrites it with the real row count, then returns
            // to the end so any later writes go after the table. Example: if ms already held 20
            // bytes when the call started, nPos is 20 and the count lands in bytes 20 to 23.
            b.Seek(nPos, System.IO.SeekOrigin.Begin);
            // number of rows
            b.Write(numOfRows);
            b.Seek(0, System.IO.SeekOrigin.End);
            return true;
        }
        //
        public static bool DeSerializeDB(
              ref BinaryReader b,
              ref System.Collections.ArrayList objArrArr,
            ref long nColCount,
            ref long nRowCount,
            ref string[] ArrTypes,
            ref string[] ArrTitles
            )
        {
            // Reads the layout written by SerializeDB into objArrArr, one object array per row,
            // with column names in ArrTitles and provider type names in ArrTypes. Each value is
            // read with the TypeCode stored for its column, so NULLs come back as zeros, empty
            // strings or false, and DateTime or other unlisted columns come back as strings. Any
            // read error is shown in a message box and reported as false.
            try
            {
                nColCount = 0;
                nRowCount = 0;
                //
                nRowCount = b.ReadInt32();
                nColCount = b.ReadInt32();
                //
                if (nColCount <= 0)
                {
                    // error
                    objArrArr = new System.Collections.ArrayList();
                    // A column count of zero or less, which SerializeDB writes for a missing or
                    // column-less reader, gives an empty list and false. The row count read before
                    // it is still returned in nRowCount.
                    return false;
                }
                //
                objArrArr = new System.Collections.ArrayList((int)nRowCount);
                //
                ArrTypes = new string[nColCount];
                ArrTitles = new string[nColCount];


                string strType;
                string strName;
                TypeCode[] arrTypes = new TypeCode[nColCount];
                TypeCode tt;
                int i = 0;
                for (; i < nColCount; i++)
                {
                    strName = b.ReadString();
                    strType = b.ReadString();
                    ArrTitles[i] = strName;
                    ArrTypes[i] = strType;
                    tt = (TypeCode)b.ReadInt32();
                    arrTypes[i] = tt;
                }
                //
                int j = 0;
                for (; j < nRowCount; j++)
                {
                    Object[] objArr1 = new Object[nColCount];
                    i = 0;
                    for (; i < nColCount; i++)
                    {
                        tt = arrTypes[i];
                        if (tt == TypeCode.String)
                        {
                            objArr1[i] = b.ReadString();
                        }
                        else if (tt == TypeCode.Int32)
                        {
                            objArr1[i] = b.ReadInt32();
                        }
                        else if (tt == TypeCode.Int64)
                        {
                            objArr1[i] = b.ReadInt64();
                        }
                        else if (tt == TypeCode.Decimal)
                        {
                            objArr1[i] = b.ReadDecimal();
                        }
                        else if (tt == TypeCode.Double)
                        {
                            objArr1[i] = b.ReadDouble();
                        }
                        else if (tt == TypeCode.Single)
                        {
                            objArr1[i] = b.ReadSingle();
                        }
                        else if (tt == TypeCode.UInt64)
                        {
                            objArr1[i] = b.ReadUInt64();
                        }
                        else if (tt == TypeCode.UInt32)
                        {
                            objArr1[i] = b.ReadUInt32();
                        }
                        else if (tt == TypeCode.UInt16)
                        {
                            objArr1[i] = b.ReadUInt16();
                        }
                        else if (tt == TypeCode.Boolean)
                        {
                            objArr1[i] = b.ReadBoolean();
                        }
                        else if (tt == TypeCode.Char)
                        {
                            objArr1[i] = b.ReadChar();
                        }
                        else if (tt == TypeCode.Byte)
                        {
                            objArr1[i] = b.ReadByte();
                        }
                        else if (tt == TypeCode.Int16)
                        {
                            objArr1[i] = b.ReadInt16();
                        }
                        else if (tt == TypeCode.SByte)
                        {
                            objArr1[i] = b.ReadSByte();
                        }
                        else
                        {
                            // assume string
                            // this should not happen 
                            objArr1[i] = b.ReadString();
                        }
                    }
                    objArrArr.Add(objArr1);
                }
                //
                return true;
            }
            catch (System.Exception ex)
            {
                if (MyValues.m_formParent == null)
                {
                    MessageBox.Show(ex.Message);
                }
                else
                {
                    MessageBox.Show(MyValues.m_formParent, ex.Message);
                }
            }
            return false;
        }
        //
        public static bool SynchronizeDBTable(
            ref OleDbConnection pDB,
            string strTableName,
            string strAddSql,
            string strUpdateSql,
            string strTestAddUpdate,
            string strReturnOnAdd,
            string strReturnOnUpdate,
            ref System.Collections.ArrayList objArrArr,
            ref System.Collections.ArrayList objArrReturn,
            bool bAddOnly,
            ref int  nNumRowsAffected)
        {
            // Inserts or updates each record of objArrArr in one ReadCommitted transaction. Every
            // SQL text is formatted from that record through SetCommandSql, so {i} means the
            // record's column i. For each record, a non-null scalar from the test query means the
            // row exists and strUpdateSql runs; otherwise strAddSql runs. The scalar of the
            // optional return query, such as a new key, is added to objArrReturn, or null when
            // there is no return query, so objArrReturn[i] belongs to record i. Either every
            // record is written or none is.
            nNumRowsAffected = 0;
            int numOfRecs  = objArrArr.Count;
            objArrReturn  =new System.Collections.ArrayList(numOfRecs);
            // An empty list returns true before the connection is checked, so nothing is reported
            // even when the database is closed.
            if(numOfRecs == 0)
            {
                return true;
            }
            if (pDB == null)
            {
                MyMessages.Show("Database is Closed.");
                return false;
            }
            OleDbCommand myCommand = pDB.CreateCommand();
            // The transaction is started before the try block, so an error while starting it is
            // not caught here and reaches the caller as an exception.
            OleDbTransaction myTransaction = pDB.BeginTransaction(IsolationLevel.ReadCommitted);
            myCommand.Connection = pDB;
            myCommand.Transaction = myTransaction;

            try
            {
                int i;
                object oo = null;
                if (!bAddOnly)
                {
                    // When the target table is empty, every record must be new, so the test query
                    // for each record is skipped and all records are inserted.
                    myCommand.CommandText = string.Format("Select count(*) from {0}; ", strTableName);
                    if ((int)myCommand.ExecuteScalar() == 0)
                    {
                        bAddOnly = true;
                    }
                }
                for (i = 0; i < numOfRecs; i++)
                {
                    Object[] arrObj = (Object[])objArrArr[i];
                    //
                    // determine if Add or Update
                    bool bAdd = true;
                    if (!bAddOnly)
                    {
                        SetCommandSql(myCommand, strTestAddUpdate, arrObj);
                        // Only a missing row counts as absent. A test query that returns a row
                        // whose first column is NULL yields DBNull, not null, so that record is
                        // still updated.
                        if (myCommand.ExecuteScalar() != null)
                        {
                            bAdd = false;
                        }
                        else
                        {
                            bAdd = true;
                        }
                    }

                    //
                    oo = null;
                    if (bAdd)
                    {
                        // add the record
                        SetCommandSql(myCommand, strAddSql, arrObj);
                        int rowsAffectedInitial = myCommand.ExecuteNonQuery();
                        nNumRowsAffected = nNumRowsAffected+rowsAffectedInitial;
                        //
                        if(strReturnOnAdd != null && strReturnOnAdd.Length > 0)
                        {
                            
                            SetCommandSql(myCommand, strReturnOnAdd, arrObj);
                            oo = myCommand.ExecuteScalar();
                        }
                    }
                    else
                    {
                        // update the record
                        SetCommandSql(myCommand, strUpdateSql, arrObj);
                        int rowsAffectedInitialUpdate = myCommand.ExecuteNonQuery();
                        nNumRowsAffected = nNumRowsAffected + rowsAffectedInitialUpdate;
                        if(strReturnOnUpdate != null && strReturnOnUpdate.Length > 0)
                        {
                            SetCommandSql(myCommand, strReturnOnUpdate, arrObj);
                            oo = myCommand.ExecuteScalar();
                        }
                    }
                    //
                    // to client include the oo value corresponding to one new arr obj that was just updated/added
                    objArrReturn.Add(oo);
                }
                //
                myTransaction.Commit();
                //

                return true;
            }
            catch (System.Exception ex)
            {
                // ensure rollback should not produce errors
                try
                {
                    // Only an OleDbException from Rollback is swallowed. The original error is
                    // then shown with MyMessages.Show, and the caller gets false, with
                    // nNumRowsAffected still holding the rows counted before the failure even
                    // though they were rolled back.
                    myTransaction.Rollback();
                }
                catch (OleDbException)
                {
                    // this catch is a non-issue
                    // do nothing
                }
                MyMessages.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Packs a table sync request into ms. It writes six length-prefixed strings (the table
        /// name and the insert, update, test, return-on-insert and return-on-update SQL), then the
        /// rows of strLocalGetRecordSql in SerializeDB's layout. Strings are written as UTF-16
        /// through Encoding.Unicode, and SyncTable_Deserialize reads with the same encoding and in
        /// the same order, so both have to change together. None of the six strings may be null,
        /// because BinaryWriter.Write(string) rejects null.
        /// </summary>
        public static bool SyncTable_Serialize(
            ref System.IO.MemoryStream ms,

            string strTableName, 
            string strInsertSql, 
            string strUpdateSql, 
            string strTestInsertUpdateSql,
            string strReturnInsertSql, 
            string strReturnUpdateSql, 
            string strLocalGetRecordSql
             )
        {
            System.IO.BinaryWriter b = new System.IO.BinaryWriter(ms, System.Text.Encoding.Unicode);
            //
            b.Write(strTableName);
            b.Write(strInsertSql);
            b.Write(strUpdateSql);
            b.Write(strTestInsertUpdateSql);
            b.Write(strReturnInsertSql);
            b.Write(strReturnUpdateSql);
            //
            OleDbDataReader rd1 = null;
            // GetRecords_local fills rd1 with a reader for the local query. A false return here,
            // or a result with no columns in SerializeDB, makes the whole request fail.
            if (!UtilThisApp.GetRecords_local(strLocalGetRecordSql,ref rd1))
            {
                return false;
            }
            if (!SerializeDB(rd1, ref ms, ref b))
            {
                return false;
            }
            //
            rd1.Close();
            rd1 = null;
            //
            return true;
        }
        /// <summary>
        /// Receiving side of SyncTable_Serialize. It reads the six strings and the rows, applies
        /// them to pDB through SynchronizeDBTable, which tests each record for insert or update,
        /// and writes the reply to msReturn as an Int32 count followed by one string per record. A
        /// false return at any stage leaves msReturn unwritten.
        /// </summary>
        public static bool SyncTable_Deserialize(
            ref OleDbConnection pDB,
            ref System.IO.MemoryStream ms,
            ref System.IO.MemoryStream msReturn,
            ref int nNumRowsAffected)
        {
            BinaryReader b1 = new BinaryReader(ms,System.Text.Encoding.Unicode);
            //
            string strTableName = b1.ReadString();
            string strInsertSql = b1.ReadString();
            string strUpdateSql = b1.ReadString();
            string strTestInsertUpdateSql = b1.ReadString();
            string strReturnInsertSql = b1.ReadString();
            string strReturnUpdateSql = b1.ReadString();
            //
            System.Collections.ArrayList objArrArr = null;
            long nColCount = 0;
            long nRowCount = 0;
            string[] ArrTypes = null;
            string[] ArrTitles = null;
            if (!DeSerializeDB(ref b1, ref objArrArr, ref nColCount, ref nRowCount, ref ArrTypes, ref ArrTitles))
            {
                return false;
            }
            // objArrReturn will contain the SqlReturn data such as auto_increment id
            System.Collections.ArrayList objArrReturn = null;
            if (!SynchronizeDBTable(
                ref pDB,
                strTableName, strInsertSql, strUpdateSql, strTestInsertUpdateSql,
                strReturnInsertSql, strReturnUpdateSql, ref objArrArr, ref objArrReturn, 
                false,
                ref nNumRowsAffected)
                )
            {
                return false;
            }
            // build the return 
            int numOfRets = objArrReturn.Count;
            
            System.IO.BinaryWriter b2 = new System.IO.BinaryWriter(msReturn,System.Text.Encoding.Unicode);
            b2.Write(numOfRets);
            int k;
            string strT = "";
            string strVal = "";
            for(k=0;k < numOfRets;k++)
            {
                // Return values are sent as their ToString text and a missing value as empty text,
                // so the sender cannot tell a null return from an empty one. The order matches the
                // records sent, so the third string is the value for the third row.
                if(objArrReturn[k] == null)
                {
                    b2.Write(strT);
                    continue;
                }
                strVal = objArrReturn[k].ToString();
                b2.Write(strVal);
            }

            return true;
        }
        /// <summary>
        /// Maps a value from 0 to 15 to a byte according to the rotation. Rotation 1 gives 65–80.
        /// Rotation 2 gives 81–90 for 0–9 and 97–102 for 10–15. Rotation 3 gives 105–120. Any other
        /// rotation gives 32. Example: 12 gives 77 with rotation 1, 99 with rotation 2 and 117 with
        /// rotation 3.
        /// </summary>
        public static byte Code_byte(int nVal, int nRotation)
        {
            if (nRotation == 1)
            {
                return (byte)(65 + nVal);
            }
            else if (nRotation == 2)
            {
                if (nVal < 10)
                {
                    return (byte)(81 + nVal);
                }
                return (byte)(87 + nVal);
            }
            else if (nRotation == 3)
            {
                return (byte)(105 + nVal);
            }
            // means cannot rotate
            return (byte)32;
        }
        //
        public static int Decode_byte(byte b)
        {
            // Reverses Code_byte without needing the rotation. The four output ranges do not
            // overlap, so the byte alone tells which offset to subtract. Example: 77, 99 and 117
            // all give 12, and 85 gives 4. Any byte outside the ranges, including the 32 that
            // Code_byte returns for an unknown rotation, gives -1.
            int bb = b;
            if (65 <= bb && bb <= 80)
            {
                return bb - 65;
            }
            else if (81 <= bb && bb <= 90)
            {
                return bb - 81;
            }
            else if (97 <= bb && bb <= 102)
            {
                return bb - 87;
            }
            else if (105 <= bb && bb <= 120)
            {
                return bb - 105;
            }
            // error 
            return -1;
        }
        public static bool Code_TransferBuffer(
            ref byte[] buffer,
            ref byte[] bufferReturn)
        {
            // The fourteen rotations are used one per half-byte, and k carries on across input
            // bytes, so the pattern repeats every seven input bytes. Decoding does not need this
            // array, because Decode_byte works from the value ranges alone.
            int[] arrRotations = new int[] { 1, 1, 2,   3, 1, 3, 2,   2, 3,1,  3,2, 3, 1 };
            int numOfRotations = arrRotations.Length;
            int k = 0; // rotation index
            //
            bufferReturn = new byte[buffer.Length * 2];
            //
            int i;
            int nLen = buffer.Length;
            int h = 0;
            // Each input byte becomes two output bytes, high half first, so the output is exactly
            // twice as long as the input. Example: byte 200 splits into 12 and 8. At k 0 and 1
            // (rotations 1 and 1) it becomes 77, 73. The same byte at k 2 and 3 (rotations 2 and
            // 3) becomes 99, 113.
            for (i = 0; i < nLen; i++)
            {
                byte bThis  = buffer[i];
                int nThis2 = bThis / 16;
                int nThis1 = bThis - nThis2 * 16;
                //
                bufferReturn[h] = CUtilAccessDB.Code_byte(nThis2,arrRotations[k]);
                h++;
                k = (k + 1) % numOfRotations;
                bufferReturn[h] = CUtilAccessDB.Code_byte(nThis1,arrRotations[k]);
                h++;
                k = (k + 1) % numOfRotations;
            }

            return true;
        }
        //
        public static bool Decode_TransferBuffer(
            ref byte[] buffer,
            ref byte[] bufferReturn)
        {
            // Reverses Code_TransferBuffer two bytes at a time. The first byte of each pair is the
            // high half, even though it lands in nThis1. The output is half the input length, so a
            // trailing odd byte is ignored. Example: 77, 73 decode to 12 and 8, giving 12 × 16 + 8
            // = 200.
            bufferReturn = new byte[buffer.Length / 2];
            //
            int nWhole;
            int i,j;
            int nLen = bufferReturn.Length;
            j = 0;
            i = 0;
            for (; i < nLen; i++)
            {
                int nThis1 = Decode_byte(buffer[j]);
                j++;
                int nThis2 = Decode_byte(buffer[j]);
                j++;
                //
                nWhole = nThis1 * 16 + nThis2;
                bufferReturn[i] = (byte)nWhole;
            }

            return true;
        }
        //
        public static string GetNextInvoiceNo(string strLastInvoiceNum, ref string strPrefix, ref string strNumNext)
        {
            // Splits the invoice number at its trailing run of digits and returns the prefix plus
            // that run incremented by one. It also hands back the prefix and the new number
            // separately. The new number is left-padded with zeros to the old width but may grow
            // past it. Examples: INV0099 gives INV and 0100, A999 gives A and 1000, and 123 gives
            // an empty prefix and 124. An empty input returns empty text with both outputs empty.
            string strRet = "";
            strPrefix = "";
            strNumNext = "";
            //
            int nLast = strLastInvoiceNum.Length;
            if (nLast == 0)
            {
                return strRet;
            }
            // nStart walks left over the digits and stops one position before the run, which is
            // why it is incremented after the loop. With an input that is all digits it ends at 0
            // and no prefix is taken.
            int nStart = nLast - 1;
            while ( (nStart >= 0) && (char.IsNumber(strLastInvoiceNum[nStart])) )
            {
                nStart--;
            }
            nStart++;
            if (nStart > 0)
            {
                strPrefix = strLastInvoiceNum.Substring(0, nStart);
            }
            string strOldNumber = strLastInvoiceNum.Substring(nStart);
            //
            strNumNext = (Util1.ConvertToInt32(strOldNumber)+1).ToString();
            strNumNext.Trim();
            // Padding uses the old width, so leading zeros survive the increment: 0041 plus 1 is
            // 42, which is padded back to 0042.
            while (strNumNext.Length < strOldNumber.Length)
            {
                strNumNext = "0" + strNumNext;
            }
            // 
            strRet = strPrefix + strNumNext;
            //
            return strRet;


        }

    }
}
