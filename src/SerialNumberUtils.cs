/*
 * Packs a 16-bit counter and three bits of a serial number into a second serial value (SSN), and
 * checks such a value against its serial number. Each counter bit goes to a fixed, scattered
 * position in the SSN and decodes back through the reverse table. The SN bits at 0x8, 0x1000 and
 * 0x40 are copied to SSN bits 0x2, 0x8 and 0x20. Values travel as decimal and are converted to
 * uint, so a negative or too-large input throws OverflowException.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace MyUtilSpace
{
	// =============================================================================
	// ****** Serial Number utilities for the hard-key
	// =============================================================================
	public class SerialNumberUtils
	{
		public SerialNumberUtils()
		{
			
		}
		/// <summary>
		/// Returns n1 if any bit of nTest is set in nValue, otherwise n2
		/// </summary>
		/// <param name="nValue"></param>
		/// <param name="nTest"></param>
		/// <param name="n1"></param>
		/// <param name="n2"></param>
		/// <returns></returns>
		private uint IfElse(uint nValue, uint nTest, uint n1, uint n2)
		{
			if ( (nValue & nTest) != 0)
				return n1;
			return n2;
		}
		
		private int GetCounterFromSSN(decimal nSSN1, decimal nSN1)
		{
			uint nSSN = Convert.ToUInt32(nSSN1);

			// Reverses the counter scatter of GenerateNewSSN: for example, SSN 0x2042 has bit 0x40
			// set, which yields counter 1.
			return Convert.ToInt32( 0
				| IfElse(nSSN, 0x00000040, 0x00000001, 0)
				| IfElse(nSSN, 0x00000010, 0x00000002, 0)
				| IfElse(nSSN, 0x00000080, 0x00000004, 0)
				| IfElse(nSSN, 0x00000004, 0x00000008, 0)
				| IfElse(nSSN, 0x00000001, 0x00000010, 0)
				| IfElse(nSSN, 0x00000400, 0x00000020, 0)
				| IfElse(nSSN, 0x00000100, 0x00000040, 0)
				| IfElse(nSSN, 0x00001000, 0x00000080, 0)
				| IfElse(nSSN, 0x00000800, 0x00000100, 0)
				| IfElse(nSSN, 0x00004000, 0x00000200, 0)
				| IfElse(nSSN, 0x00008000, 0x00000400, 0)
				| IfElse(nSSN, 0x00080000, 0x00000800, 0)
				| IfElse(nSSN, 0x00040000, 0x00001000, 0)
				| IfElse(nSSN, 0x00200000, 0x00002000, 0)
				| IfElse(nSSN, 0x00800000, 0x00004000, 0)
				| IfElse(nSSN, 0x00400000, 0x00008000, 0)
				);
		}

		public bool IsValidSSN(decimal nSSN1, decimal nSN1)
		{
			uint nSSN = Convert.ToUInt32(nSSN1);
			uint nSN = Convert.ToUInt32(nSN1);

			int nCounter = GetCounterFromSSN((decimal)nSSN, (decimal)nSN);
			// The decoded counter holds at most 16 bits, so this only rejects a counter of 0.
			if (nCounter < 1 || nCounter > 65535)
			{
				return false;
			}

			// Each of the three SN bits must match its copy in the SSN. For SN 0x8 and SSN 0x2042
			// the first pair is 1 and 1 and the other two pairs are 0 and 0, so the check passes.
			uint x1 = IfElse(nSN, 0x00000008, 1, 0);
			uint y1 = IfElse(nSSN, 0x00000002, 1, 0);
			if (x1 != y1)
			{
				return false;
			}
			x1 = IfElse(nSN, 0x00001000, 1, 0);
			y1 = IfElse(nSSN, 0x00000008, 1, 0);
			if (x1 != y1)
			{
				return false;
			}
			x1 = IfElse(nSN, 0x00000040, 1, 0);
			y1 = IfElse(nSSN, 0x00000020, 1, 0);
			if (x1 != y1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// USE ONLY 15/16 BITS !!!
		/// </summary>
		/// <param name="nSN1"></param>
		/// <param name="nCounter1"></param>
		/// <returns></returns>
		public decimal GenerateNewSSN(decimal nSN1, int nCounter1)
		{
			// Counter bits above 16 are dropped here rather than rejected. Bit 0x2000 is set in
			// every result, and IsValidSSN does not test it.
			uint nCounter = Convert.ToUInt32(nCounter1 & 0xFFFF);
			uint nSN = Convert.ToUInt32(nSN1);

			return Convert.ToDecimal (0
				| 0x00002000

				| IfElse(nSN, 0x00000008, 0x00000002, 0)
				| IfElse(nSN, 0x00001000, 0x00000008, 0)
				| IfElse(nSN, 0x00000040, 0x00000020, 0)

				| IfElse(nCounter, 0x00000001, 0x00000040, 0)
				| IfElse(nCounter, 0x00000002, 0x00000010, 0)
				| IfElse(nCounter, 0x00000004, 0x00000080, 0)
				| IfElse(nCounter, 0x00000008, 0x00000004, 0)
				| IfElse(nCounter, 0x00000010, 0x00000001, 0)
				| IfElse(nCounter, 0x00000020, 0x00000400, 0)
				| IfElse(nCounter, 0x00000040, 0x00000100, 0)
				| IfElse(nCounter, 0x00000080, 0x00001000, 0)
				| IfElse(nCounter, 0x00000100, 0x00000800, 0)
				| IfElse(nCounter, 0x00000200, 0x00004000, 0)
				| IfElse(nCounter, 0x00000400, 0x00008000, 0)
				| IfElse(nCounter, 0x00000800, 0x00080000, 0)
				| IfElse(nCounter, 0x00001000, 0x00040000, 0)
				| IfElse(nCounter, 0x00002000, 0x00200000, 0)
				| IfElse(nCounter, 0x00004000, 0x00800000, 0)
				| IfElse(nCounter, 0x00008000, 0x00400000, 0)
			 );
		}
	}
}
