/*
 * Tests row handling on ArrayLists of object[] rows. It covers merging rows by a key column,
 * merging two lists by keys, comparers and sorters, row search and filtering in UtilThisApp,
 * string splitting and DB formatting, array reshaping and message text. The Rows helper turns each
 * argument into one row, and most tests then change those rows in place through ref arguments.
 */
using System.Collections;
using MyUtilSpace;
using Xunit;

namespace MyUtil.Tests
{
	public class ListTests
	{
		/// <summary>
		/// Each object[] argument becomes one element, that is one row, of the list.
		/// </summary>
		private static ArrayList Rows(params object[][] arrRows)
		{
			return new ArrayList(arrRows);
		}

		[Fact]
		public void MergeRows_JoinsDifferingValuesOfEqualKeys()
		{
			ArrayList rows = Rows(
				new object[] { 1, "Red", "S" },
				new object[] { 1, "Blue", "S" },
				new object[] { 1, "Red", "M" },
				new object[] { 2, "Green", "L" });
			// The empty instruction is skipped, and " merge 0 " still works with spaces and lower
			// case; rows with equal column 0 are folded into one row.
			UtilListFunctions.DoSpecialInstructions(ref rows, new string[] { "", " merge 0 " });
			Assert.Equal(2, rows.Count);
			// The merged key becomes the string "1", and each other column lists its distinct
			// values joined by ", " in first-seen order: Red, Blue, Red gives "Red, Blue".
			Assert.Equal(new object[] { "1", "Red, Blue", "S, M" }, (object[])rows[0]);
			// A key with a single row is left as it was, including the int 2.
			Assert.Equal(new object[] { 2, "Green", "L" }, (object[])rows[1]);
		}

		[Fact]
		public void DoSpecialInstructions_TwoDigitColumn_AndNegativeIndexDoesNothing()
		{
			object[] row1 = new object[12];
			object[] row2 = new object[12];
			for (int i = 0; i < 12; i++)
			{
				row1[i] = i;
				row2[i] = i;
			}
			row1[11] = "k";
			row2[11] = "k";
			row2[3] = 30;
			ArrayList rows = Rows(row1, row2);
			// A negative column index is expected to leave the rows untouched.
			UtilListFunctions.MergeRows(ref rows, -1, new CompareAsString());
			Assert.Equal(2, rows.Count);
			// "MERGE11" reads as column 11, which both rows share as "k"; the only differing
			// column, 3, becomes "3, 30".
			UtilListFunctions.DoSpecialInstructions(ref rows, new string[] { "MERGE11" });
			Assert.Single(rows);
			Assert.Equal("3, 30", ((object[])rows[0])[3]);
		}

		[Fact]
		public void Merge2Arrays_ByKeys()
		{
			ArrayList arr1 = Rows(new object[18], new object[18], new object[18]);
			((object[])arr1[0])[0] = "30";
			((object[])arr1[1])[0] = "10";
			((object[])arr1[2])[0] = "9";
			ArrayList arr2 = Rows(
				new object[] { "10", "ten", "x", "y" },
				new object[] { "9", "nine", "", "z" });
			object param = null;
			// Both lists are sorted numerically on column 0, so arr1 becomes 9, 10, 30; for key 9,
			// columns 13, 15 and 16 take "nine", "" and "z" from arr2, and key 30, with no match,
			// keeps null.
			UtilListFunctions.Merge2Arrays(ref arr1, ref arr2, 0, 0, new CompareAsNum(), new SorterAsNum(0), new SorterAsNum(0), new MyMergeByKeys1(), ref param, false);
			Assert.Equal("9", ((object[])arr1[0])[0]);
			Assert.Equal(new object[] { "nine", "", "z" }, new object[] { ((object[])arr1[0])[13], ((object[])arr1[0])[15], ((object[])arr1[0])[16] });
			Assert.Equal("ten", ((object[])arr1[1])[13]);
			Assert.Null(((object[])arr1[2])[13]);

			// The sorters are null here, and arr1 is already in key order from the first call;
			// MyMergeByKeys2 writes "ten" into column 17.
			UtilListFunctions.Merge2Arrays(ref arr1, ref arr2, 0, 0, new CompareAsNum(), null, null, new MyMergeByKeys2(), ref param, false);
			Assert.Equal("ten", ((object[])arr1[1])[17]);

			// MyMergeByKeysVersion puts "x" into column 13 for key 10, while for key 9, whose arr2
			// row has "" in its third column, column 13 still shows "nine".
			UtilListFunctions.Merge2Arrays(ref arr1, ref arr2, 0, 0, new CompareAsNum(), null, null, new MyMergeByKeysVersion(), ref param, false);
			Assert.Equal("x", ((object[])arr1[1])[13]);
			Assert.Equal("nine", ((object[])arr1[0])[13]);
		}

		[Fact]
		public void Comparers_NumbersAsNumbers_RowsByColumn()
		{
			// CompareAsNum compares "10" and "9" as numbers and treats "" and null as equal;
			// CompareAsString orders them as text, so "10" comes first.
			Assert.Equal(1, new CompareAsNum().Compare("10", "9"));
			Assert.Equal(0, new CompareAsNum().Compare("", null));
			Assert.True(new CompareAsString().Compare("10", "9") < 0);

			ArrayList rows = Rows(new object[] { "b", "10" }, new object[] { "a", "9" }, new object[] { "c", null });
			// Sorted by column 1 as numbers, the null row comes first and "10" last: c, a, b.
			rows.Sort(new SorterAsNum(1));
			Assert.Equal("c", ((object[])rows[0])[0]);
			Assert.Equal("b", ((object[])rows[2])[0]);

			// mySortRows(0, true) is expected to put "c" first; the string sorter then orders the
			// rows a, b, c.
			rows.Sort(new mySortRows(0, true));
			Assert.Equal("c", ((object[])rows[0])[0]);
			rows.Sort(new mySortRows_String(0));
			Assert.Equal("a", ((object[])rows[0])[0]);
			// The binary search compares a plain key with column 0 of each row, and the absent
			// "bb" gives a negative result; a null column sorts before "b", which is found at
			// index 1.
			Assert.Equal(2, rows.BinarySearch("c", new myBinarySearchRows_String(0)));
			Assert.True(rows.BinarySearch("bb", new myBinarySearchRows_String(0)) < 0);
			Assert.Equal(1, Rows(new object[] { null }, new object[] { "b" }).BinarySearch("b", new myBinarySearchRows_String(0)));
		}

		[Fact]
		public void FindAndFilterRows()
		{
			// The null row is passed over; the one-column row {7} is found for 7 at index 2, and
			// the column-1 search passes it by.
			ArrayList rows = Rows(new object[] { 5, "Pen" }, null, new object[] { 7 }, new object[] { 7, "Ink" }, new object[] { 5, "Cap" });
			Assert.Equal(2, UtilThisApp.FindNumberInArrayListObjArr(rows, 0, 7));
			Assert.Equal(-1, UtilThisApp.FindNumberInArrayListObjArr(rows, 0, 8));
			// String searches ignore case: "INK" finds "Ink" at index 3. The string-array search
			// skips null entries, and a null array gives -1.
			Assert.Equal(3, UtilThisApp.FindStringInArrayListObjArr(rows, 1, "INK"));
			Assert.Equal(1, UtilThisApp.FindStringInStringArray(new string[] { null, "Ab" }, "aB"));
			Assert.Equal(-1, UtilThisApp.FindStringInStringArray(null, "x"));
			Assert.Equal("Ink", UtilThisApp.GetValue_FromArrList(rows, 3, 1));
			// The first row with ID 5 gives "Pen"; an absent ID gives null, or "" from the string
			// variant.
			Assert.Equal("Pen", UtilThisApp.FindValue_OfID(rows, 0, 5, 1));
			Assert.Null(UtilThisApp.FindValue_OfID(rows, 0, 6, 1));
			Assert.Equal("", UtilThisApp.FindStrValue_OfID(rows, 0, 6, 1));
			ArrayList arrOut = new ArrayList();
			// Copies the rows whose column 0 is 5 and returns their count, 2.
			Assert.Equal(2, UtilThisApp.GetArrayListFromArrayList(rows, ref arrOut, 0, 5));

			ArrayList arrIn = Rows(new object[] { 1, 1 }, new object[] { 1, 1 }, new object[] { 1, 2 }, new object[] { 2, 2 });
			ArrayList arrUnique = new ArrayList();
			// Rows are equal when columns 0 and 1 both match: (1,1) twice, (1,2) and (2,2) leave
			// 3.
			Assert.Equal(3, UtilThisApp.FilterArray_UniqueRows(ref arrUnique, ref arrIn, 0, 1));
		}

		[Fact]
		public void SplitStrings_FormatForDb_NextInvoice()
		{
			// Splits into fixed-width chunks, with a shorter last chunk; null gives one empty
			// string.
			Assert.Equal(new string[] { "abcd", "efgh", "i" }, UtilThisApp.SplitStr("abcdefghi", 4));
			Assert.Equal(new string[] { "" }, UtilThisApp.SplitStr(null, 4));
			string str1 = null, str2 = null, str3 = null;
			// Returns the number of pieces used, 2 for six characters in threes, and the unused
			// third piece is "".
			Assert.Equal(2, UtilThisApp.SplitStr_3("abcdef", 3, ref str1, ref str2, ref str3));
			Assert.Equal("def", str2);
			Assert.Equal("", str3);

			// 30 a's, a space and 10 b's make 41 characters, within 45, so the line stays whole
			// and only "\r\n" splits the text.
			string strText = new string('a', 30) + " " + new string('b', 10) + "\r\n" + new string('c', 20);
			ArrayList arrLines = UtilThisApp.SplitStrDB_Message(strText, 45);
			Assert.Equal(new object[] { new string('a', 30) + " " + new string('b', 10), new string('c', 20) }, arrLines.ToArray());
			// 61 characters over width 40 break at the space, which is dropped; with no space, 25
			// characters at width 20 are cut into 20 and 5; trailing spaces past the width add no
			// line.
			arrLines = UtilThisApp.SplitStrDB_Message(new string('a', 30) + " " + new string('b', 30), 40);
			Assert.Equal(new object[] { new string('a', 30), new string('b', 30) }, arrLines.ToArray());
			Assert.Equal(new object[] { new string('a', 20), new string('a', 5) }, UtilThisApp.SplitStrDB_Message(new string('a', 25), 20).ToArray());
			Assert.Single(UtilThisApp.SplitStrDB_Message(new string('a', 30) + new string(' ', 30), 40));

			// Braces become parentheses and double quotes become single quotes.
			Assert.Equal("f(x) 'q'", UtilThisApp.FormatStrForDB("f{x} \"q\""));
			// The number keeps its zero-padded width, so 0099 becomes 0100, and it grows when
			// needed, so 9 becomes 10; empty stays empty.
			Assert.Equal("INV0100", UtilThisApp.GetNextInvoiceNo("INV0099"));
			Assert.Equal("A10", UtilThisApp.GetNextInvoiceNo("A9"));
			Assert.Equal("", UtilThisApp.GetNextInvoiceNo(""));
		}

		[Fact]
		public void Arrays_InverseEliminateConvert()
		{
			ArrayList arrInv = null;
			// Three rows of two become two rows of three, and row 1 holds the second values 2, 4,
			// 6; an empty list gives false.
			Assert.True(Util1.InverseArray2D(Rows(new object[] { 1, 2 }, new object[] { 3, 4 }, new object[] { 5, 6 }), ref arrInv));
			Assert.Equal(new object[] { 2, 4, 6 }, (object[])arrInv[1]);
			Assert.False(Util1.InverseArray2D(new ArrayList(), ref arrInv));

			ArrayList rows = Rows(new object[] { "id", null, "x", null }, new object[] { "id2", null, null, "y" });
			int[] arrElm = null;
			int nElm = 0;
			// Within columns 1 to 3, column 1 is null in every row and is removed, so nElm is 1
			// and the later columns move left by one.
			Assert.True(Util1.EliminateCols(rows, 1, 3, ref arrElm, ref nElm));
			Assert.Equal(1, nElm);
			Assert.Equal(new object[] { "id", "x", null }, new object[] { ((object[])rows[0])[0], ((object[])rows[0])[1], ((object[])rows[0])[2] });
			Assert.Equal("y", ((object[])rows[1])[2]);
			// No column in the range is empty, so nothing is removed and the result is false.
			Assert.False(Util1.EliminateCols(Rows(new object[] { 1, 2 }), 0, 1, ref arrElm, ref nElm));

			string[] arrStr = null;
			// The items become strings, so 1 gives "1".
			Assert.Equal(2, Util1.StringListToArray(new ArrayList(new object[] { 1, "b" }), ref arrStr));
			Assert.Equal(new string[] { "1", "b" }, arrStr);
			int[] arrInt = null;
			// An empty list returns 0 and leaves arrInt null.
			Assert.Equal(0, Util1.IntListToArray(new ArrayList(), ref arrInt));
			Assert.Null(arrInt);
			Assert.Equal(2, Util1.IntListToArray(new ArrayList(new int[] { 4, 5 }), ref arrInt));
			Assert.Equal(new int[] { 4, 5 }, arrInt);

			SqlCommandList list = new SqlCommandList();
			list.Add("DELETE FROM T", 0);
			list.Add("SELECT 1", 1);
			// MakeArrays returns the count and two parallel arrays, the SQL texts and the numbers
			// given with them, in the order they were added.
			Assert.Equal(2, list.MakeArrays(ref arrStr, ref arrInt));
			Assert.Equal(new int[] { 0, 1 }, arrInt);
			Assert.Equal("SELECT 1", arrStr[1]);
		}

		[Fact]
		public void LoadMessages_FormatsAndCounts()
		{
			ArrayList arr = Rows(
				new object[] { 1, "2026-01-02", "Hello<br>there", "Ann", "Re: x", "#1" },
				new object[] { 2, "2026-01-03", "Bye", "Bob", "Re: y", "#2" });
			// Only one message is written out; the rest are counted in the closing line.
			string str = Util1.LoadMessages(arr, 1);
			// Columns 5 and 4 form the first line and columns 3 and 1 the second; column 2 is the
			// body, where <br> becomes "\r\n".
			Assert.StartsWith("#1  Re: x\r\nFrom: Ann     Date: 2026-01-02\r\n", str);
			Assert.Contains("Hello\r\nthere", str);
			Assert.DoesNotContain("Bob", str);
			Assert.EndsWith("\r\n 1 more messages...", str);
		}
	}
}
