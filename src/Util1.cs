/*
 * Static helpers for a Windows Forms program. They convert loosely typed values to numbers, dates,
 * booleans and strings, and return defaults instead of throwing. They also parse and format hex
 * and currency, validate text controls, reshape object-array tables, do simple file I/O, check MAC
 * strings, tidy menu separators and rewrite version strings. Error messages go to message boxes
 * owned by the shared `MyValues.m_formParent` when it is set, and unowned otherwise. Every date
 * conversion falls back to `MyAppData.MyConstants.m_dtMinDate`.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.IO;


namespace MyUtilSpace
{
	public class Util1
	{
		public Util1()
		{
		}

		/// <summary>
		/// The comparison ignores case. A null name or any other name returns false.
		/// </summary>
		public static bool IsMySQL (string strDbName)
		{
			if (string.Compare(strDbName, "MAINDB1", true) == 0)
				return true;
			return false;
		}

		public static string GetThisModuleFileName ()
		{
			// The buffer has 500 bytes and at most 499 are requested. The returned length tells
			// how many bytes to copy. `Array.Copy` widens each byte to one char, so only
			// single-byte characters come through unchanged.
			byte[] nameByte = new byte[500];
			int nameSize = 499;
			int nLength = Win32.GetModuleFileName(IntPtr.Zero, nameByte, nameSize);
			Char[] temp = new Char[nLength];
			Array.Copy(nameByte, 0, temp, 0, nLength);
			return new string(temp);
		}

		public static bool CheckEmptyControl (Control obj)
		{
			// The trimmed text is written back to the control, so input made only of whitespace
			// counts as empty and leaves the control blank.
			obj.Text = obj.Text.Trim();
			if (obj.Text.Length == 0) {
				obj.Focus();
				if (MyValues.m_formParent == null)
					MessageBox.Show("This value can not be Empty.");
				else
					MessageBox.Show(MyValues.m_formParent, "This value can not be Empty.");
				return false;
			}
			return true;
		}


		public static char GetHexChar(int nValue)
		{
			// Values 0–9 map to '0'–'9' and 10–15 map to 'A'–'F', so 11 gives 'B'. Any value
			// outside 0–15 gives '0'.
			char ch = '0';
			if (nValue >= 0 && nValue <= 9)
				ch = (char)('0' + nValue);
			else if (nValue >= 10 && nValue <= 15)
				ch = (char)('A' + (nValue - 10));
			return ch;
		}


		public static int GetHexValue (char ch)
		{
			// Both letter cases are accepted. A non-hex character returns 0, the same result as
			// '0', so callers cannot tell the two apart.
			int nValue = 0;
			if (ch >= '0' && ch <= '9')
				nValue = ch - '0';
			else if (ch >= 'a' && ch <= 'f')
				nValue = 10 + (ch - 'a');
			else if (ch >= 'A' && ch <= 'F')
				nValue = 10 + (ch - 'A');
			return nValue;
		}


		public static long StringHexToLong(string strHexValue)
		{
			if (strHexValue == null)
				return 0;
			// `nValue` is the place value, 16 to the power k, for the k-th hex digit counted from
			// the right. An 'x' or 'X' is skipped without advancing it: "0x1F" gives 15 + 1*16 =
			// 31, and the leading '0' adds nothing. The first non-hex character met from the right
			// ends the scan, so only the trailing hex run counts: "G12" gives 18. Null or empty
			// input gives 0.
			long nValue = 1, n = 0;
			for (int i = strHexValue.Length-1; i >= 0; i--)
			{
				char ch = strHexValue[i];
				if (ch == 'x' || ch == 'X') {
					continue;
				}
				else if (ch >= '0' && ch <= '9') {
					n += ((int)ch - '0') * nValue;
				}
				else if (ch >= 'a' && ch <= 'f') {
					n += ((int)ch - 'a' + 10) * nValue;
				}
				else if (ch >= 'A' && ch <= 'F') {
					n += ((int)ch - 'A' + 10) * nValue;
				}
				else {
					break;
				}
				nValue *= 16;
			}
			return n;
		}


		public static uint StringHexToUInt(string strHexValue)
		{
			if (strHexValue == null)
				return 0;
			// Same right-to-left scan as `StringHexToLong`, but into a uint, so only up to 8
			// significant digits fit.
			uint nValue = 1, n = 0;
			for (int i = strHexValue.Length-1; i >= 0; i--)
			{
				char ch = strHexValue[i];
				if (ch == 'x' || ch == 'X') {
					continue;
				}
				else if (ch >= '0' && ch <= '9') {
					n += ((uint)ch - (uint)'0') * nValue;
				}
				else if (ch >= 'a' && ch <= 'f') {
					n += ((uint)ch - (uint)'a' + 10) * nValue;
				}
				else if (ch >= 'A' && ch <= 'F') {
					n += ((uint)ch - (uint)'A' + 10) * nValue;
				}
				else {
					break;
				}
				nValue *= 16;
			}
			return n;
		}


		public static string String_Remove (string str, char [] anyOf)
		{
			int begIndex = 0;
			int index;
			while ((index = str.IndexOfAny(anyOf, begIndex)) != -1)
			{
				str = str.Remove(index, 1);
				// The search restarts at the same index because removing a character shifts the
				// next one into that slot. This way adjacent matches are caught too: "a--b" with
				// '-' gives "ab".
				begIndex = index;
			}
			return str;
		}

		public static bool IsHexString (string strHexValue)
		{
			// Only the digits 0–9, a–f and A–F pass. An "0x" prefix fails here, unlike in
			// `StringHexToLong`. An empty string returns true.
			for (int i = strHexValue.Length-1; i >= 0; i--)
			{
				char ch = strHexValue[i];
				if (ch >= '0' && ch <= '9') {
				}
				else if (ch >= 'a' && ch <= 'f') {
				}
				else if (ch >= 'A' && ch <= 'F') {
				}
				else
					return false;
			}
			return true;
		}




		public static bool ConvertToInt32(Object obj, ref Int32 n, bool bNoMessage)
		{	
			try {
				// `Convert.ToInt32(null)` returns 0, so a null object counts as success with `n`
				// set to 0.
				n = Convert.ToInt32(obj);
			}
			catch (Exception e) {
			 
				if (bNoMessage==false)
				{
					if (MyValues.m_formParent == null)
						MessageBox.Show(e.Message);
					else
						MessageBox.Show(MyValues.m_formParent, e.Message);
				}
				// On failure `n` is reset to 0, so callers never see a partly updated value.
				n = 0;
				return false;
			}
			return true;
		}


		public static Int32 ConvertToInt32(Object obj)
		{
			if (obj == null)
				return 0;
			try {
				return Convert.ToInt32(obj);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public static UInt32 ConvertToUInt32(Object obj)
		{
			if (obj == null)
				return 0;
			try {
				return Convert.ToUInt32(obj);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public static Int64 ConvertToInt64(Object obj)
		{
			if (obj == null)
				return 0;
			try {
				return Convert.ToInt64(obj);
			}
			catch (Exception)
			{
				return 0;
			}
		}


		public static UInt64 ConvertToUInt64(Object obj)
		{
			if (obj == null)
				return 0;
			try {
				return Convert.ToUInt64(obj);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public static string ConvertToString_Hex(UInt32 u)
		{
			try {
				// The value is widened to Int64 first, so values above `int.MaxValue` print as
				// positive hex. The output is lowercase with no leading zeros: 255 gives "ff".
				return Convert.ToString((Int64)u, 16);
			}
			catch (Exception)
			{
				return "";
			}
		}


		public static string ConvertToString(Object obj)
		{
			if (obj == null)
				return "";
			try {
				return obj.ToString();
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static string STR (string s)
		{
			if (s == null)
				return "";
			return s;
		}

		public static string ConvertToString_Escape(Object obj)
		{
			if (obj == null)
				return "";
			try {
				string str = obj.ToString();
				// A double quote becomes "&quot" with no trailing semicolon.
				// `ConvertToString_UnEscape` looks for exactly this text to turn it back.
				str = str.Replace("\"", "&quot");
				return str;
			}
			catch (Exception)
			{
				return "";
			}
		}

	
		public static string ConvertToString_UnEscape(Object obj)
		{
			if (obj == null)
				return "";
			try {
				string str = obj.ToString();
				str = str.Replace("&quot", "\"");
				return str;
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static bool ConvertToBool(Object obj)
		{
			if (obj == null)
				return false;
			try {
				return Convert.ToBoolean(obj);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static double ConvertToDouble(Object obj)
		{
			if (obj == null)
				return 0;
			try {
				return Convert.ToDouble(obj);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public static DateTime ConvertToDateTime(Object obj)
		{
			// Null input and failed parses both return the shared minimum date rather than
			// throwing.
			if (obj == null)
				return MyAppData.MyConstants.m_dtMinDate;
			try {
				return Convert.ToDateTime(obj);
			}
			catch (Exception)
			{
				return MyAppData.MyConstants.m_dtMinDate;
			}
		}
		
		public static DateTime ConvertToDateTime(Object obj, IFormatProvider provider)
		{
			if (obj == null)
				return MyAppData.MyConstants.m_dtMinDate;
			try {
				return Convert.ToDateTime(obj, provider);
			}
			catch (Exception)
			{
				return MyAppData.MyConstants.m_dtMinDate;
			}
		}

		/// <summary>
		/// This overload, not the object one, is picked when the argument's static type is string.
		/// </summary>
		public static DateTime ConvertToDateTime(string str, IFormatProvider provider)
		{
			if (str == null)
				return MyAppData.MyConstants.m_dtMinDate;
			try {
				return Convert.ToDateTime(str, provider);
			}
			catch (Exception)
			{
				return MyAppData.MyConstants.m_dtMinDate;
			}
		}



		public static bool CheckNumberControl (Control obj, bool bSetEmptyToZero)
		{
			// Empty input is accepted. It is optionally replaced by "0" so a later parse succeeds.
			obj.Text = obj.Text.Trim();
			if (obj.Text.Length == 0) {
				if (bSetEmptyToZero == true)
					obj.Text = "0";
				return true;
			}
			try {
				// Only whole numbers in Int32 range pass, parsed under the current culture: "1.5"
				// or "3000000000" fails, focuses the control and shows the exception message.
				Convert.ToInt32(obj.Text);
			}
			catch (Exception e) {
				obj.Focus();
				if (MyValues.m_formParent == null)
					MessageBox.Show(e.Message);
				else
					MessageBox.Show(MyValues.m_formParent, e.Message);
				return false;
			}
			return true;
		}


		public static bool CheckCurrencyControl (Control obj, bool bSetEmptyToZero)
		{
			obj.Text = obj.Text.Trim();
			if (obj.Text.Length == 0) {
				if (bSetEmptyToZero == true)
					obj.Text = "0";
				return true;
			}
			try {
				// Decimal parsing uses the current culture's separators, so fractional amounts
				// pass here but not in `CheckNumberControl`.
				Convert.ToDecimal(obj.Text);
			}
			catch (Exception e) {
				obj.Focus();
				if (MyValues.m_formParent == null)
					MessageBox.Show(e.Message);
				else
					MessageBox.Show(MyValues.m_formParent, e.Message);
				return false;
			}

			return true;
		}


		public static bool CheckCurrencyControl2 (Control obj, string strDefaultText)
		{
			obj.Text = obj.Text.Trim();
			if (obj.Text.Length == 0) {
				// The default text is stored without being validated as a decimal.
				obj.Text = strDefaultText;
				return true;
			}
			try {
				Convert.ToDecimal(obj.Text);
			}
			catch (Exception e) {
				obj.Focus();
				if (MyValues.m_formParent == null)
					MessageBox.Show(e.Message);
				else
					MessageBox.Show(MyValues.m_formParent, e.Message);
				return false;
			}

			return true;
		}


		public static decimal MyToDecimal(string str)
		{
			if (str.Length == 0)
				return 0;

			// These steps turn a comma decimal separator into a dot. If the comma is second from
			// last, "12,5" becomes "125" and then "12.5". If it is third from last, "1234,56"
			// becomes "1234.56". After that, spaces and other commas are dropped as group
			// separators: "1 234,56" gives "1234.56". Strings of two characters or fewer skip this
			// block.
			if (str.Length > 2)
			{
				if (str[str.Length-2] == ',') {
					str = str.Remove(str.Length-2, 1);
					str = str.Insert(str.Length-1, ".");
				} else if (str[str.Length-3] == ',') {
					str = str.Remove(str.Length-3, 1);
					str = str.Insert(str.Length-2, ".");
				}
				str = str.Replace(" ", null);
				str = str.Replace(",", null);
			}
			// Only short strings can still hold a comma here; it becomes a space, so ",5" becomes
			// " 5" before parsing.
			str = str.Replace(',', ' ');
			decimal dc;
			dc = new decimal();
			// The result is parsed under the current culture. A failed parse leaves `dc` at zero.
			// A null string throws earlier, at the `Length` check.
			try {
				dc = Convert.ToDecimal(str);
			}
			catch (Exception) {}
			return dc;
		}

		public static decimal MyToDecimal(object ob)
		{
			if (ob == null)
				return 0;
			decimal dc;
			dc = new decimal();
			try {
				dc = Convert.ToDecimal(ob);
			}
			catch (Exception) {}
			return dc;
		}

		public static decimal ConvertToDecimal(object ob)
		{
			return MyToDecimal(ob);
		}

		public static int MyRoundMoney (object obj)
		{
			if (obj == null)
				return 0;
			try {
				double d = Convert.ToDouble(obj);
				// `Convert.ToInt32(double)` rounds half to even, so 2.5 gives 2 and 3.5 gives 4.
				// Out-of-range values go to the catch and return 0.
				return Convert.ToInt32(d);
			}
			catch (Exception) {
				return 0;
			}
		}


		public static string MyFormatNumber(object obj)
		{
			if (obj == null)
				return "";
			string str = obj.ToString();
			str = str.Trim();
			if (str.Length == 0)
				return "0";
			int i;
			// Scanning starts just left of the last '.', or at the end of the string if there is
			// no dot. This way only the integer part gets separators.
			int n = str.Length-1;
			int nIndexOfDot = str.LastIndexOf('.');
			if (nIndexOfDot != -1)
				n = nIndexOfDot-1;

			int nCount = 0;
			// The loop walks left counting digits. After each third digit it inserts a comma at
			// `i`, but only if another digit lies to the left. Insertion at `i` leaves the
			// characters to the left at the same indices, so the walk continues safely. Example:
			// "1234567.89" gives "1,234,567.89". For "-1234" the walk stops at '-' and gives
			// "-1,234". An existing comma also stops the walk.
			for (i = n; i >= 0; i--)
			{
				if ('0' > str[i] || str[i] > '9')
					break;
				nCount++;
				if (nCount == 3) {
					if (i > 0) {
						if ('0' <= str[i-1] && str[i-1] <= '9') {
							str = str.Insert(i, ",");
							nCount = 0;
						}
					}
				}
			}
			return str;
		}


		public static char [] ToCharArray(string str)
		{
			if (str.Length == 0) {
				// An empty string gives a one-element array holding '\0', not an empty array.
				return new char[1];
			}
			return str.ToCharArray();
		}


		public static string MyCurrencyString(decimal dcCurrency, string strCurrencySymbol, string strCultureString)
		{
			System.Globalization.NumberFormatInfo nfi;
			// If a culture name is given, that culture's currency format is used and
			// `strCurrencySymbol` is ignored. An unknown name throws.
			if (strCultureString.Length > 0) {
				System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(strCultureString, false);
				nfi = ci.NumberFormat;
				return dcCurrency.ToString("C", nfi);
			}
			
			// With no culture name, a fresh, culture-independent `NumberFormatInfo` gets the given
			// symbol and two decimals.
			nfi = new System.Globalization.NumberFormatInfo();
			nfi.CurrencySymbol = strCurrencySymbol;
			nfi.CurrencyDecimalDigits = 2;
			return dcCurrency.ToString("C", nfi);
		}


		public static string MyCurrencyString2(decimal dcCurrency)
		{
			// With `useUserOverride` false the culture's `NumberFormat` is writable, so setting
			// the digits works. For example, 1234.5 gives "1,234.50".
			System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US", false);
			System.Globalization.NumberFormatInfo nfi = ci.NumberFormat;
			nfi.NumberDecimalDigits = 2;
			return dcCurrency.ToString("N", nfi);
		}


		public static string CurrencyFormat(int ndecimalPlaces)
		{
			// Two places give "#,##0.00". Zero or negative gives "#,##0" with no decimal point.
			if (ndecimalPlaces <= 0)
				return "#,##0";
			string str = "#,##0.";
			for (int i=0; i<ndecimalPlaces; i++) {
				str += "0";
			}
			return str;
		}


		public static string MyDbObjectString(object obj)
		{
			// Both null and `DBNull` map to "".
			if (obj != null && obj != DBNull.Value)
			{
				return String.Format("{0}", obj);
			}
			return "";
		}



		public static void CenterOnParent(Form owner, Form dlg)
		{
			int left = owner.Left + owner.Size.Width/2 - dlg.Size.Width/2;
			int top = owner.Top + owner.Size.Height/2 - dlg.Size.Height/2;
			// The dialog is clamped only at the left and top edges, so a large or offset owner
			// cannot push it to negative coordinates. The right and bottom edges are not clamped.
			left = (left < 0) ? 0 : left;
			top = (top < 0) ? 0 : top;
			dlg.Left = left;
			dlg.Top = top;
		}


		public static void CenterOnParent(Form dlg)
		{
			// This overload throws if the dialog has no `Owner` set.
			Form owner = dlg.Owner;
			int left = owner.Left + owner.Size.Width/2 - dlg.Size.Width/2;
			int top = owner.Top + owner.Size.Height/2 - dlg.Size.Height/2;
			left = (left < 0) ? 0 : left;
			top = (top < 0) ? 0 : top;
			dlg.Left = left;
			dlg.Top = top;
		}





		public static int StringListToArray(ArrayList objArrList, ref string [] arrStr)
		{
			// When the list is empty, `arrStr` is not reassigned and keeps whatever the caller
			// passed in.
			if (objArrList.Count == 0)
				return objArrList.Count;
			arrStr = new string[objArrList.Count];
			for (int i=0; i<objArrList.Count; i++) {
				arrStr[i] = objArrList[i].ToString();
			}
			return objArrList.Count;
		}


		public static int IntListToArray(ArrayList objArrList, ref int [] arrInt)
		{
			if (objArrList.Count == 0)
				return objArrList.Count;
			arrInt = new int[objArrList.Count];
			for (int i=0; i<objArrList.Count; i++) {
				// Unboxing requires every element to be a boxed Int32. Any other type throws
				// `InvalidCastException`.
				arrInt[i] = (Int32)objArrList[i];
			}
			return objArrList.Count;
		}



		public static bool InverseArray2D(ArrayList objArrList, ref ArrayList returnObjArrList)
		{
			int i, j;
			int rows = objArrList.Count;
			if (rows == 0)
				return false;
			// Each list element must be an `Object[]` row, and the column count comes from the
			// first row. The result holds one array per column, giving a transpose; a row shorter
			// than the first throws. An empty list returns false and leaves `returnObjArrList`
			// unchanged.
			int columns = ((Object[])objArrList[0]).Length;
			returnObjArrList = new ArrayList(columns);
			for (j = 0; j < columns; j++) {
				Object [] rowArray = new Object[rows];
				for (i = 0; i < rows; i++) {
					rowArray[i] = ((Object[])objArrList[i])[j];
				}
				returnObjArrList.Add(rowArray);
			}
			return true;
		}


		public static bool EliminateCols(ArrayList objArrList, int nFirstCol, int nLastCol, ref int [] arrElm, ref int nElm)
		{
			nElm = 0;
			int nColCount = nLastCol + 1;

			// `arrElm` gets one slot per column up to `nLastCol`. Columns before `nFirstCol` are
			// pre-marked so they always count as kept. Slots in range later count the non-null
			// values found across all rows.
			arrElm = new int[nColCount];
			int i;
			for (i=0; i<nFirstCol; i++)
				arrElm[i] = 1;
			for (i=nFirstCol; i<nColCount; i++)
				arrElm[i] = 0;

			int j, n;
			int rows = objArrList.Count;
			if (rows == 0)
				return false;

			// count whose not null
			for (j = 0; j < rows; j++) {
				Object [] rowArray = (Object[])objArrList[j];
				for (n = nFirstCol; n <= nLastCol; n++) {
					// A row shorter than `nLastCol` treats its missing columns as null.
					if (n >= rowArray.Length)
						break;
					if (rowArray[n] != null)
						arrElm[n]++;
				}
			}
			int nExist = 0;
			// `nElm` ends as the number of all-null columns in range. If there are none, nothing
			// is shifted and false is returned.
			for (i=0; i<nColCount; i++) {
				if (arrElm[i] != 0)
					nExist++;
				else
					nElm++;
			}
			if (nExist == nColCount)
				return false;

			// shift right to left
			for (j = 0; j < rows; j++) {
				Object [] rowArray = (Object[])objArrList[j];
				int nNewColCount = nFirstCol;
				for (n = nFirstCol; n <= nLastCol; n++) {
					if (n >= rowArray.Length)
						break;
					if (arrElm[n] != 0) {
						if (nNewColCount != n)
							rowArray[nNewColCount] = rowArray[n];
						nNewColCount++;
					}
				}
			}
			return true;
		}


		public static bool SplitComputerID(string strComputerID, ref string strMACAddress, ref long nDistID, ref long nProcessorID)
		{
			try {
				// The ID must split on '-' into exactly three parts. The first part is kept as
				// text; the other two go through the lenient hex parser. For example,
				// "001122334455-1A-FF" gives 26 and 255. A null ID reaches the catch and returns
				// false.
				string [] arrStr = strComputerID.Split('-');
				if (arrStr.Length != 3)
					return false;
				strMACAddress = arrStr[0];
				nDistID = MyUtilSpace.Util1.StringHexToLong(arrStr[1]);
				nProcessorID = MyUtilSpace.Util1.StringHexToLong(arrStr[2]);
			}
			catch (Exception) {
				return false;
			}
			return true;
		}



		public static string LoadMessages(ArrayList arrChainData, int nMax)
		{
			string str = "";
			string strText;
			int i;
			int nAll = arrChainData.Count;
			// Zero or a negative `nMax` means show every entry.
			if (nMax <= 0)
				nMax = nAll;
			for (i=0; i < nAll && i < nMax; i++) {
				Object [] values = (Object [])arrChainData[i];
				// Each entry must be an `Object[]` with at least six values, or `Format` throws.
				// Indexes 5 and 4 form the heading, 3 is the sender, 1 is the date and 2 is the
				// body; index 0 is not shown.
				strText = string.Format("{5}  {4}\r\nFrom: {3}     Date: {1}\r\n-----------------------\r\n{2}\r\n=======================\r\n",
					values);
				strText = strText.Replace("<BR>", "\r\n");
				strText = strText.Replace("<br>", "\r\n");
				str += strText;
			}
			// The trailer counts entries left out: 10 entries with `nMax` 3 add "7 more
			// messages...".
			if (nAll - nMax > 0) {
				str += string.Format("\r\n {0} more messages...", nAll - nMax);
			}
			return str;
		}


		public static bool WriteStringToFile(string strText, string strFilePath)
		{
			try {
				// `File.Create` truncates an existing file. `Encoding.GetBytes` writes no
				// byte-order mark, so the file is UTF-8 without one.
				using (FileStream fs = File.Create(strFilePath)) {
					BinaryWriter w = new BinaryWriter(fs);
					byte [] arrBytes = System.Text.Encoding.UTF8.GetBytes(strText);
					w.Write(arrBytes);
					w.Close();
					fs.Close();
				}
			}
			catch (Exception e) {
				if (MyValues.m_formParent == null)
					MessageBox.Show(e.Message);
				else
					MessageBox.Show(MyValues.m_formParent, e.Message);
				return false;
			}
			return true;
		}


		public static bool AppendStringToFile(string strText, string strFilePath)
		{
			try {
				// `AppendText` creates the file if it is missing, writes UTF-8 and adds a line
				// terminator after the text.
				using (StreamWriter sw = File.AppendText(strFilePath)) {
					sw.WriteLine(strText);
					sw.Flush();
					sw.Close();
				}
			}
			catch (Exception e) {
				if (MyValues.m_formParent == null)
					MessageBox.Show(e.Message);
				else
					MessageBox.Show(MyValues.m_formParent, e.Message);
				return false;
			}
			return true;
		}


		public static bool ReadTextFileToString(ref string strText, string strFilePath)
		{
			try {
				// If the read fails, `strText` keeps its previous value.
				strText = File.ReadAllText(strFilePath);
			}
			catch (Exception e) {
				if (MyValues.m_formParent == null)
					MessageBox.Show(e.Message);
				else
					MessageBox.Show(MyValues.m_formParent, e.Message);
				return false;
			}
			return true;
		}

		public static bool VerifyMAC (string strMAC, ref int nError)
		{
			nError = 0;
			// Input is uppercased and trimmed first, so lowercase hex and surrounding spaces are
			// accepted. Separators such as ':' or '-' are not.
			strMAC = strMAC.ToUpper().Trim();
			if (strMAC.Length != 12) {
				nError = -2;
				return false;
			}
			for (int i=0; i<12; i++)
			{
				char ch = strMAC[i];
				if (ch >= '0' && ch <= '9') {
				} else if (ch >= 'A' && ch <= 'F') {
				} else {
					// `nError` is the 1-based position of the first bad character, while -2 means
					// the length is wrong. For example, "0011223344G5" gives 11.
					nError = i + 1;
					return false;
				}
			}
			return true;
		}


		public static bool MenuItem_UpdateVisible (MenuItem mi)
		{
			bool bContainVisibleComponent = false;
			// `bFirstComponent` is true at the start and again right after a kept separator. A
			// separator seen while it is true is hidden, which removes leading and doubled
			// separators. `preMenu` holds the latest kept separator and is cleared by any visible
			// content that follows. If it is still set at the end, that separator is trailing and
			// gets hidden.
			bool bFirstComponent = true;
			MenuItem preMenu = null;
			if (!mi.Visible)
				return false;
			if (mi.IsParent) {
				int i;
				int nCount = mi.MenuItems.Count;
				for (i = 0; i < nCount; i++) {
					MenuItem menu = mi.MenuItems[i];
					if (!menu.Visible)
						continue;
					if (menu.IsParent) {
						// The recursion hides submenus that have no visible content; such submenus
						// then count as nothing here. Items hidden earlier are skipped, so
						// repeated calls give the same result.
						if (MenuItem_UpdateVisible(menu) == true) {
							bFirstComponent = false;
							preMenu = null;
							bContainVisibleComponent = true;
						}
					}
					else if (menu.Text == "-") {
						if (bFirstComponent == true) {
							menu.Visible = false;
						}
						else {
							preMenu = menu;
							bFirstComponent = true;
						}
					}
					else {
						bFirstComponent = false;
						preMenu = null;
						bContainVisibleComponent = true;
					}
				}
			}
			// A parent with no visible non-separator content is hidden itself.
			if (bContainVisibleComponent == false)
				mi.Visible = false;
			else if (preMenu != null) {
				preMenu.Visible = false;
			}
			return mi.Visible;
		}


		public static string VersionFormat20 (string strVersion)
		{
			string [] arrStr = strVersion.Split('.');
			if (arrStr == null || arrStr.Length == 0)
				return strVersion;
			int nMajor = ConvertToInt32(arrStr[0]);
			// Only a two-digit major version from 20 to 99 is rewritten. It gets a "20" prefix,
			// and a numeric minor is replaced by a letter counted from 'a'. For example, "21.2.5"
			// gives "2021c" and later parts are dropped. A missing or empty minor gives "2021a". A
			// minor that starts with a non-digit is kept as written: "21.b" gives "2021b".
			if (nMajor >= 20 && nMajor < 100 && arrStr[0].Length == 2) {
				arrStr[0] = "20" + arrStr[0];
				if (arrStr.Length > 1 && arrStr[1].Length > 0) {
					if (arrStr[1][0] >= '0' && arrStr[1][0] <= '9') {
						int n = ConvertToInt32(arrStr[1]);
						arrStr[1] = String.Format("{0}", (char)('a' + n));
					}
					return arrStr[0]+arrStr[1];
				}
				else {
					return arrStr[0] + "a";
				}
			}
			return strVersion;
		}

	} // end of class
} // end of MyUtilSpace
