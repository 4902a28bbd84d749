/*
 * Pins down the static Util1 conversion helpers. They cover hex parsing and printing, the
 * ConvertTo family (which gives 0, "" or false instead of throwing), dates with a set fallback,
 * quote escaping, money parsing and formatting, and MAC, computer-ID and version strings. Only the
 * date test changes shared state, MyAppData.MyConstants.m_dtMinDate, and it restores the value in
 * finally.
 */
using System;
using System.Globalization;
using MyUtilSpace;
using Xunit;

namespace MyUtil.Tests
{
	public class ConversionTests
	{
		[Fact]
		public void Hex()
		{
			Assert.Equal('A', Util1.GetHexChar(10));
			Assert.Equal('7', Util1.GetHexChar(7));
			// 16 does not fit in one hex digit and is expected to give '0'.
			Assert.Equal('0', Util1.GetHexChar(16));
			Assert.Equal(15, Util1.GetHexValue('f'));
			Assert.Equal(11, Util1.GetHexValue('B'));
			// A character that is not a hex digit reads as 0.
			Assert.Equal(0, Util1.GetHexValue('g'));
			// "0x1a2B" gives 0x1A2B, and in "zz-FF" the z's and '-' leave 0xFF, so characters
			// outside 0-9 and A-F do not change the value; null gives 0.
			Assert.Equal(0x1A2BL, Util1.StringHexToLong("0x1a2B"));
			Assert.Equal(0xFFL, Util1.StringHexToLong("zz-FF"));
			Assert.Equal(0L, Util1.StringHexToLong(null));
			// The top bit is set here, which a signed 32-bit type could not hold.
			Assert.Equal(0xC0C000CAu, Util1.StringHexToUInt("C0C000CA"));
			Assert.True(Util1.IsHexString("00aF"));
			// The 'x' in "0x1" makes the string fail, while mixed-case digits pass.
			Assert.False(Util1.IsHexString("0x1"));
			// Output is lower case, with no prefix or leading zeros.
			Assert.Equal("ff", Util1.ConvertToString_Hex(255));
		}

		[Fact]
		public void ConvertTo_GivesZeroOrEmptyForBadInput()
		{
			Assert.Equal(12, Util1.ConvertToInt32("12"));
			// Non-numeric text and null both give 0.
			Assert.Equal(0, Util1.ConvertToInt32("x"));
			Assert.Equal(0, Util1.ConvertToInt32(null));
			// 4000000000 is beyond Int32 but fits UInt32; "-1" gives 0.
			Assert.Equal(4000000000u, Util1.ConvertToUInt32("4000000000"));
			Assert.Equal(0u, Util1.ConvertToUInt32("-1"));
			Assert.Equal(5000000000L, Util1.ConvertToInt64("5000000000"));
			Assert.Equal(0UL, Util1.ConvertToUInt64("x"));
			Assert.Equal("", Util1.ConvertToString(null));
			Assert.Equal("", Util1.STR(null));
			Assert.True(Util1.ConvertToBool("True"));
			// "yes" is not read as true.
			Assert.False(Util1.ConvertToBool("yes"));
			Assert.Equal(2.5, Util1.ConvertToDouble("2.5"));
			Assert.Equal(0, Util1.ConvertToDouble("x"));
			Assert.Equal(3.25m, Util1.ConvertToDecimal(3.25));
			// MyToDecimal on a non-numeric object gives 0m.
			Assert.Equal(0m, Util1.MyToDecimal((object)"x"));

			int n = 5;
			// With the last argument true, success writes the value into n, and failure returns
			// false and resets n from 7 to 0.
			Assert.True(Util1.ConvertToInt32("7", ref n, true));
			Assert.Equal(7, n);
			Assert.False(Util1.ConvertToInt32("x", ref n, true));
			Assert.Equal(0, n);
			// With the last argument false, a failure also shows exactly one message box, which
			// MessageBoxCloser records in m_arrTexts.
			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				Assert.False(Util1.ConvertToInt32("x", ref n, false));
				Assert.Single(closer.m_arrTexts);
			}
		}

		[Fact]
		public void ConvertToDateTime_BadInputGivesTheMinDate()
		{
			// m_dtMinDate is shared static state; it is saved here and set to 1900-01-01 so the
			// fallbacks can be compared, and finally restores it even when an assertion fails.
			DateTime dtMin = MyAppData.MyConstants.m_dtMinDate;
			try
			{
				MyAppData.MyConstants.m_dtMinDate = new DateTime(1900, 1, 1);
				Assert.Equal(new DateTime(2026, 3, 4), Util1.ConvertToDateTime((object)"2026-03-04"));
				// Unparsable text and null both return m_dtMinDate.
				Assert.Equal(new DateTime(1900, 1, 1), Util1.ConvertToDateTime((object)"not a date"));
				Assert.Equal(new DateTime(1900, 1, 1), Util1.ConvertToDateTime((object)null));
				CultureInfo de = new CultureInfo("de-DE");
				// With de-DE, "04.03.2026" puts the day first and gives 4 March 2026; "31.31.2026"
				// has month 31 and falls back to the minimum date.
				Assert.Equal(new DateTime(2026, 3, 4), Util1.ConvertToDateTime("04.03.2026", de));
				Assert.Equal(new DateTime(2026, 3, 4), Util1.ConvertToDateTime((object)"04.03.2026", de));
				Assert.Equal(new DateTime(1900, 1, 1), Util1.ConvertToDateTime("31.31.2026", de));
			}
			finally
			{
				MyAppData.MyConstants.m_dtMinDate = dtMin;
			}
		}

		[Fact]
		public void Escape_UnEscape()
		{
			// A double quote becomes "&quot" with no semicolon, and UnEscape reverses exactly that
			// form; null gives "".
			Assert.Equal("say &quothi&quot", Util1.ConvertToString_Escape("say \"hi\""));
			Assert.Equal("say \"hi\"", Util1.ConvertToString_UnEscape("say &quothi&quot"));
			Assert.Equal("", Util1.ConvertToString_Escape(null));
		}

		[Fact]
		public void Money()
		{
			// A space groups thousands, and a comma followed by one or two digits is the decimal
			// mark: "1 234,56" is 1234.56 and "1234,5" is 1234.5, while "1,234" has three digits
			// after the comma and reads as 1234; empty text gives 0.
			Assert.Equal(1234.56m, Util1.MyToDecimal("1 234,56"));
			Assert.Equal(1234.5m, Util1.MyToDecimal("1234,5"));
			Assert.Equal(1234m, Util1.MyToDecimal("1,234"));
			Assert.Equal(0m, Util1.MyToDecimal(""));
			// 12.6 rounds to 13, and null gives 0.
			Assert.Equal(13, Util1.MyRoundMoney(12.6));
			Assert.Equal(0, Util1.MyRoundMoney(null));
			// Commas group the thousands and all three decimals are kept; blank text formats as
			// "0".
			Assert.Equal("1,234,567.891", Util1.MyFormatNumber("1234567.891"));
			Assert.Equal("-12,345", Util1.MyFormatNumber(-12345));
			Assert.Equal("0", Util1.MyFormatNumber(" "));
			// The argument is the number of decimal places added after "#,##0".
			Assert.Equal("#,##0", Util1.CurrencyFormat(0));
			Assert.Equal("#,##0.00", Util1.CurrencyFormat(2));
			Assert.Equal("1,234.50", Util1.MyCurrencyString2(1234.5m));
			// An empty currency text takes the symbol from the culture, here "$" for en-US; a
			// given currency text is put in front exactly as written.
			Assert.Equal("$1,234.50", Util1.MyCurrencyString(1234.5m, "", "en-US"));
			Assert.Equal("EUR1,234.50", Util1.MyCurrencyString(1234.5m, "EUR", ""));
			// DBNull becomes "" and any other value its text.
			Assert.Equal("", Util1.MyDbObjectString(DBNull.Value));
			Assert.Equal("5", Util1.MyDbObjectString(5));
		}

		[Fact]
		public void Strings_MacComputerIdVersions()
		{
			// Even an empty string is expected to give a one-element array.
			Assert.Single(Util1.ToCharArray(""));
			Assert.Equal("abc", Util1.String_Remove("a-b--c-", new char[] { '-' }));
			int nError = 0;
			// With the dashes removed, the surrounding spaces and the lower case are still
			// accepted as a 12-digit MAC.
			Assert.True(Util1.VerifyMAC(" 00a0c9-14c829 ".Replace("-", ""), ref nError));
			// Ten digits are refused with nError -2; in "00A0C914C8G9" the G is the eleventh
			// character, and nError is expected to be 11.
			Assert.False(Util1.VerifyMAC("00A0C914C8", ref nError));
			Assert.Equal(-2, nError);
			Assert.False(Util1.VerifyMAC("00A0C914C8G9", ref nError));
			Assert.Equal(11, nError);

			string strMAC = null;
			long nDistID = 0, nProcessorID = 0;
			// The ID splits on '-' into the MAC, a hex distribution ID (1F is 31) and a hex
			// processor ID; with only two parts it is refused.
			Assert.True(Util1.SplitComputerID("00A0C914C829-1F-BFEBFBFF", ref strMAC, ref nDistID, ref nProcessorID));
			Assert.Equal("00A0C914C829", strMAC);
			Assert.Equal(31, nDistID);
			Assert.Equal(0xBFEBFBFFL, nProcessorID);
			Assert.False(Util1.SplitComputerID("00A0C914C829-1F", ref strMAC, ref nDistID, ref nProcessorID));

			// "21.3" becomes "2021d" and a bare "22" becomes "2022a", while "19.3" is expected
			// back unchanged.
			Assert.Equal("2021d", Util1.VersionFormat20("21.3"));
			Assert.Equal("2022a", Util1.VersionFormat20("22"));
			Assert.Equal("19.3", Util1.VersionFormat20("19.3"));
			Assert.True(Util1.IsMySQL("maindb1"));
			Assert.False(Util1.IsMySQL("DemoDb1"));
		}
	}
}
