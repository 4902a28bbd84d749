/*
 * Checks the softkey serial numbers and their SSNs, which are made from a counter and checked
 * against the serial number they belong to, and the decimal hard-key SSNs.
 */
using MyUtilSpace;
using Xunit;

namespace MyUtil.Tests
{
	public class SerialNumberTests
	{
		[Fact]
		public void Softkey_MakeCheckReadBack()
		{
			// The database index is static; generating a serial number puts it where
			// GetdbIndexFromSerialNumber masked with 3 reads it back, then advances it from 2 to
			// 3.
			SoftkeySerialNumber.m_nDbIndex = 2;
			SoftkeySerialNumber sk = new SoftkeySerialNumber();
			uint nSN = sk.GenerateNewSerialNumber(false, 1234, 0);
			Assert.True(sk.IsValidSN(nSN));
			Assert.Equal(1234u, sk.GetCounterFromSerialNumber(nSN));
			Assert.Equal(2, sk.GetdbIndexFromSerialNumber((int)nSN) & 3);
			Assert.Equal(3, SoftkeySerialNumber.m_nDbIndex);
			Assert.False(sk.IsSN_Type2(nSN));

			int nSSN = sk.GenerateNewSSN((int)nSN, 777);
			Assert.True(sk.IsValidSSN(nSSN, (int)nSN));
			Assert.Equal(777, sk.GetCounterFromSSN(nSSN, (int)nSN));
		}

		[Fact]
		public void Softkey_DSIM_LicenceTypeBits()
		{
			SoftkeySerialNumber sk = new SoftkeySerialNumber();
			uint nSN = sk.GenerateNewSerialNumber(true, 5000, 1);
			Assert.True(sk.IsValidSN(nSN));
			// With the first flag true, type 1 shows as the lowest bit of the serial number, while
			// only type 2 makes IsSN_Type2 true.
			Assert.Equal(1u, nSN & 1);
			Assert.False(sk.IsSN_Type2(nSN));
			Assert.True(sk.IsSN_Type2(sk.GenerateNewSerialNumber(true, 5000, 2)));
		}

		[Fact]
		public void Softkey_IsValidSN_RefusesCounterOutOfRangeAndWrongFixedBits()
		{
			SoftkeySerialNumber sk = new SoftkeySerialNumber();
			Assert.True(sk.IsValidSN(sk.GenerateNewSerialNumber(false, 1000, 0)));
			// Counters 1000 to 32000 are accepted, both ends included, and bit 0x00800000 must be
			// set while 0x00400000 must be clear.
			Assert.True(sk.IsValidSN(sk.GenerateNewSerialNumber(false, 32000, 0)));
			Assert.False(sk.IsValidSN(sk.GenerateNewSerialNumber(false, 999, 0)));
			Assert.False(sk.IsValidSN(sk.GenerateNewSerialNumber(false, 32001, 0)));
			uint nSN = sk.GenerateNewSerialNumber(false, 2000, 0);
			Assert.False(sk.IsValidSN(nSN & ~0x00800000u));
			Assert.False(sk.IsValidSN(nSN | 0x00400000u));
		}

		[Fact]
		public void Softkey_SSN_RefusesOtherSNAndTooLargeCounter()
		{
			SoftkeySerialNumber sk = new SoftkeySerialNumber();
			int nSN = (int)sk.GenerateNewSerialNumber(false, 1500, 0);
			int nSSN = sk.GenerateNewSSN(nSN, 42);
			// Flipping any one of these bits of the serial number makes the SSN fail, so each
			// takes part in the check.
			Assert.False(sk.IsValidSSN(nSSN, nSN ^ 0x00000008));
			Assert.False(sk.IsValidSSN(nSSN, nSN ^ 0x00001000));
			Assert.False(sk.IsValidSSN(nSSN, nSN ^ 0x00000040));
			Assert.False(sk.IsValidSSN(sk.GenerateNewSSN(nSN, 0), nSN));
			// Counter 0 yields an SSN that fails validation, and a counter above 16 bits yields 0.
			Assert.Equal(0, sk.GenerateNewSSN(nSN, 0x10000));
		}

		[Fact]
		public void HardKey_SSN_MakeAndCheck()
		{
			SerialNumberUtils su = new SerialNumberUtils();
			decimal nSN = 0x00001048;
			decimal nSSN = su.GenerateNewSSN(nSN, 4321);
			Assert.True(su.IsValidSSN(nSSN, nSN));
			Assert.False(su.IsValidSSN(nSSN, 0));
			Assert.False(su.IsValidSSN(su.GenerateNewSSN(nSN, 0x10000), nSN));
		}
	}
}
