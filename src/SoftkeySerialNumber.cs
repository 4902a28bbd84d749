/*
 * Builds and reads 32-bit software serial numbers that carry a counter, a small database index, a
 * fixed format pattern and random filler bits. It also has SSN helpers that use the same layout as
 * SerialNumberUtils on int values. GenerateNewSerialNumber scatters the counter's 16 bits to fixed
 * positions that GetCounterFromSerialNumber gathers back. It writes the database index to four
 * bits that GetdbIndexFromSerialNumber reads. The index is static state shared by all instances:
 * it is seeded randomly while still -1, and each generated number advances it by one modulo
 * m_nMaxDbIndex.
 */
using System;

namespace MyUtilSpace
{
	public class SoftkeySerialNumber
	{
		/// <summary>
		/// This static variable helps to avoid the SN operations to be better distributed on the actual
		/// hard-key database.
		/// </summary>
		public static int m_nDbIndex = -1;
		/// <summary>
		/// Number of database indexes in the rotation; with 6, indexes 0 to 5 are used and index
		/// bit 8 is never set.
		/// </summary>
		public static int m_nMaxDbIndex = 6;

		public SoftkeySerialNumber()
		{
			// Only an instance constructed while the index is -1 seeds it, so later instances
			// continue the rotation. The clock-seeded draw gives a start between 0 and
			// m_nMaxDbIndex - 1.
			if (m_nDbIndex == -1) 
			{
				m_nDbIndex = new Random((int)DateTime.Now.Ticks).Next(m_nMaxDbIndex);
			}
		}

		/// <summary>
		/// Inverse of the counter scatter in GenerateNewSerialNumber; for example, 0x00041614
		/// decodes to 8+32+64+128+256+512 = 1000.
		/// </summary>
		public uint GetCounterFromSerialNumber(uint nSN)
		{
			uint x = 0;
			x |=  Convert.ToUInt32((nSN & 0x10000000) == 0 ? 0 : 1);
			x |=  Convert.ToUInt32((nSN & 0x04000000) == 0 ? 0 : 2);
			x |=  Convert.ToUInt32((nSN & 0x00100000) == 0 ? 0 : 4);
			x |=  Convert.ToUInt32((nSN & 0x00040000) == 0 ? 0 : 8);
			x |=  Convert.ToUInt32((nSN & 0x00008000) == 0 ? 0 : 16);
			x |=  Convert.ToUInt32((nSN & 0x00001000) == 0 ? 0 : 32);
			x |=  Convert.ToUInt32((nSN & 0x00000400) == 0 ? 0 : 64);
			x |=  Convert.ToUInt32((nSN & 0x00000010) == 0 ? 0 : 128);
			x |=  Convert.ToUInt32((nSN & 0x00000004) == 0 ? 0 : 256);
			x |=  Convert.ToUInt32((nSN & 0x00000200) == 0 ? 0 : 512);
			x |=  Convert.ToUInt32((nSN & 0x00000800) == 0 ? 0 : 1024);
			x |=  Convert.ToUInt32((nSN & 0x00002000) == 0 ? 0 : 2048);
			x |=  Convert.ToUInt32((nSN & 0x00010000) == 0 ? 0 : 4096);
			x |=  Convert.ToUInt32((nSN & 0x00080000) == 0 ? 0 : 8192);
			x |=  Convert.ToUInt32((nSN & 0x02000000) == 0 ? 0 : 16384);
			x |=  Convert.ToUInt32((nSN & 0x08000000) == 0 ? 0 : 32768);

			return x;
		}

		/// <summary>
		/// Reads the four index bits. When bDSIM is true the random filler can also set 0x00020000,
		/// 0x20 and 0x4000, and otherwise it can set 0x01000000, so the result combines filler and
		/// index.
		/// </summary>
		public int GetdbIndexFromSerialNumber(int nSN)
		{
			int x = 0;
			x |=  (nSN & 0x00020000) == 0 ? 0 : 1;
			x |=  (nSN & 0x00000020) == 0 ? 0 : 2;
			x |=  (nSN & 0x01000000) == 0 ? 0 : 4;
			x |=  (nSN & 0x00004000) == 0 ? 0 : 8;

			return x;
		}

		public bool IsValidSN(uint nSN)
		{
			uint nCounter = GetCounterFromSerialNumber(nSN);
			// A decoded counter must lie in 1000..32000, so a number generated with a counter
			// outside that range fails here.
			if (nCounter < 1000 || nCounter > 32000) 
			{
				return false;
			}

			// Requires bits 0x00800000, 0x80, 0x40 and 0x08 set and bits 0x00400000 and 0x02
			// clear, which both base patterns in GenerateNewSerialNumber satisfy.
			if ( (nSN & 0x00C000CA) != 0x008000C8 )
			{
				return false;
			}

			return true;
		}

		public bool IsSN_Type2(uint nSN)
		{
			// Bit 0x02000000 is also where counter bit 0x4000 is written, so any counter with that
			// bit set also reads as type 2.
			if ((nSN & 0x02000000) == 0x02000000)
			{
				return true;
			}
			return false;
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

		public uint GenerateNewSerialNumber (bool bDSIM, int nCounter1, int nLicenseType)
		{
			// A negative counter throws OverflowException here, and counter bits above 0x8000 are
			// not written.
			uint nCounter = Convert.ToUInt32(nCounter1);
			uint x = 0;

			// Compute the fixed formats (non-random bits)
			
			if (bDSIM)
			{
				x = 0x008000C8; // DSIM

				// The license-type bits 0x00000001 and 0x02000000 lie outside the mask IsValidSN
				// checks, so they don't affect validity.
				if ((nLicenseType & 0x0001) != 0)
				{
					x |= (uint)0x00000001; // JalderioFullKey
				}
				if ((nLicenseType & 0x0002) != 0)
				{
					x |= (uint)0x02000000; // DJalderioFullKey
				}
			}
			else
				x = 0x408000C8;	// DJalderio

			
			// Each random byte is shifted into place and masked so that only the chosen filler
			// bits survive. None of them land on the mask bits or the counter positions.
			Random rand = new Random ( (int)(DateTime.Now.Ticks) );
			uint r = Convert.ToUInt32(rand.Next(256));
			r <<=24;

			if (bDSIM) {
				x |= r & 0x20000000; // bit 30
			}
			else
			{
				x |= r & 0x01000000; // bit 25
			}


			r = Convert.ToUInt32(rand.Next(256));
			r <<=16;

			if (bDSIM) {
				x |= r & 0x00220000; // bit 22, 18
			}
			else
			{
				x |= r & 0x00200000; // bit 22
			}


			r = Convert.ToUInt32(rand.Next(256));
			r <<=8;

			if (bDSIM) {
				x |= r & 0x00004100; // bit 15, 9
			}
			else
			{
				x |= r & 0x00000100; // bit 9
			}

			r = Convert.ToUInt32(rand.Next(256));

			if (bDSIM) {
				x |= r & 0x00000020; // bit 6
			}
			else
			{
				x |= r & 0x00000001; // bit 1
			}


			// Example: counter 1000 sets bits 0x8, 0x20, 0x40, 0x80, 0x100 and 0x200, which land
			// on 0x00040000, 0x1000, 0x400, 0x10, 0x4 and 0x200.
			x |= IfElse(nCounter, 0x00000001, 0x10000000, 0x00000000);
			x |= IfElse(nCounter, 0x00000002, 0x04000000, 0x00000000);
			x |= IfElse(nCounter, 0x00000004, 0x00100000, 0x00000000);
			x |= IfElse(nCounter, 0x00000008, 0x00040000, 0x00000000);
			x |= IfElse(nCounter, 0x00000010, 0x00008000, 0x00000000);
			x |= IfElse(nCounter, 0x00000020, 0x00001000, 0x00000000);
			x |= IfElse(nCounter, 0x00000040, 0x00000400, 0x00000000);
			x |= IfElse(nCounter, 0x00000080, 0x00000010, 0x00000000);
			x |= IfElse(nCounter, 0x00000100, 0x00000004, 0x00000000);
			x |= IfElse(nCounter, 0x00000200, 0x00000200, 0x00000000);
			x |= IfElse(nCounter, 0x00000400, 0x00000800, 0x00000000);
			x |= IfElse(nCounter, 0x00000800, 0x00002000, 0x00000000);
			x |= IfElse(nCounter, 0x00001000, 0x00010000, 0x00000000);
			x |= IfElse(nCounter, 0x00002000, 0x00080000, 0x00000000);
			x |= IfElse(nCounter, 0x00004000, 0x02000000, 0x00000000);
			x |= IfElse(nCounter, 0x00008000, 0x08000000, 0x00000000);

			// Use nDbIndex
			int nDbIndex = m_nDbIndex % m_nMaxDbIndex;
			// Advances the shared index and wraps it, so successive numbers cycle through 0 to
			// m_nMaxDbIndex - 1; a start of 4 gives 4, 5, 0, 1.
			++m_nDbIndex;
			m_nDbIndex %= m_nMaxDbIndex;

			// These four positions are the ones GetdbIndexFromSerialNumber reads.
			x |= Convert.ToUInt32((nDbIndex & 1) != 0  ? 0x00020000 : 0); // bit 18
			x |= Convert.ToUInt32((nDbIndex & 2) != 0  ? 0x00000020 : 0); // bit 6
			x |= Convert.ToUInt32((nDbIndex & 4) != 0  ? 0x01000000 : 0); // bit 25
			x |= Convert.ToUInt32((nDbIndex & 8) != 0  ? 0x00004000 : 0); // bit 15

			return x;
		}


		/// <summary>
		/// Same decode as SerialNumberUtils.GetCounterFromSSN, on int values.
		/// </summary>
		public int GetCounterFromSSN(int nSSN, int nSN)
		{
			int x = 0;

			x |=  (nSSN & 0x00000040) == 0 ? 0 : 1;
			x |=  (nSSN & 0x00000010) == 0 ? 0 : 2;
			x |=  (nSSN & 0x00000080) == 0 ? 0 : 4;
			x |=  (nSSN & 0x00000004) == 0 ? 0 : 8;
			x |=  (nSSN & 0x00000001) == 0 ? 0 : 16;
			x |=  (nSSN & 0x00000400) == 0 ? 0 : 32;
			x |=  (nSSN & 0x00000100) == 0 ? 0 : 64;
			x |=  (nSSN & 0x00001000) == 0 ? 0 : 128;
			x |=  (nSSN & 0x00000800) == 0 ? 0 : 256;
			x |=  (nSSN & 0x00004000) == 0 ? 0 : 512;
			x |=  (nSSN & 0x00008000) == 0 ? 0 : 1024;
			x |=  (nSSN & 0x00080000) == 0 ? 0 : 2048;
			x |=  (nSSN & 0x00040000) == 0 ? 0 : 4096;
			x |=  (nSSN & 0x00200000) == 0 ? 0 : 8192;
			x |=  (nSSN & 0x00800000) == 0 ? 0 : 16384;
			x |=  (nSSN & 0x00400000) == 0 ? 0 : 32768;

			return x;
		}

		public bool IsValidSSN(int nSSN, int nSN)
		{
			int nCounter = GetCounterFromSSN(nSSN, nSN);
			if (nCounter < 1 || nCounter > 65535)
			{
				return false;
			}

			// The three SN-to-SSN bit pairs must agree, as in the decimal IsValidSSN.
			if (((nSN & 0x00000008) != 0 ? 1 : 0) != ((nSSN & 0x00000002) != 0 ? 1 : 0))
			{
				return false;
			}
			if (((nSN & 0x00001000) != 0 ? 1 : 0) != ((nSSN & 0x00000008) != 0 ? 1 : 0))
			{
				return false;
			}
			if (((nSN & 0x00000040) != 0 ? 1 : 0) != ((nSSN & 0x00000020) != 0 ? 1 : 0))
			{
				return false;
			}


			return true;
		}

		/*
			USE ONLY 15/16 BITS !!!
		*/
		public int GenerateNewSSN(int nSN, int nCounter)
		{
			// Rejects counters wider than 16 bits by returning 0, which IsValidSSN refuses because
			// its counter decodes to 0.
			if ( (nCounter & ~0xFFFF) != 0 )
			{
				return 0;
			}
			int x = 0x00000000;
				
			x |= (nSN & 0x00000008)  != 0  ? 0x00000002 : 0;
			x |= (nSN & 0x00001000)  != 0  ? 0x00000008 : 0;
			x |= (nSN & 0x00000040)  != 0  ? 0x00000020 : 0;

			// Fixed bit written into each SSN that passes the width check, and the validators
			// don't test it.
			x |= 0x00002000;

			x |= (nCounter & 0x00000001) != 0  ? 0x00000040 : 0;
			x |= (nCounter & 0x00000002) != 0  ? 0x00000010 : 0;
			x |= (nCounter & 0x00000004) != 0  ? 0x00000080 : 0;
			x |= (nCounter & 0x00000008) != 0  ? 0x00000004 : 0;
			x |= (nCounter & 0x00000010) != 0  ? 0x00000001 : 0;
			x |= (nCounter & 0x00000020) != 0  ? 0x00000400 : 0;
			x |= (nCounter & 0x00000040) != 0  ? 0x00000100 : 0;
			x |= (nCounter & 0x00000080) != 0  ? 0x00001000 : 0;
			x |= (nCounter & 0x00000100) != 0  ? 0x00000800 : 0;
			x |= (nCounter & 0x00000200) != 0  ? 0x00004000 : 0;
			x |= (nCounter & 0x00000400) != 0  ? 0x00008000 : 0;
			x |= (nCounter & 0x00000800) != 0  ? 0x00080000 : 0;
			x |= (nCounter & 0x00001000) != 0  ? 0x00040000 : 0;
			x |= (nCounter & 0x00002000) != 0  ? 0x00200000 : 0;
			x |= (nCounter & 0x00004000) != 0  ? 0x00800000 : 0;
			x |= (nCounter & 0x00008000) != 0  ? 0x00400000 : 0;
			x |= (nCounter & 0x00010000) != 0  ? 0x01000000 : 0;
			x |= (nCounter & 0x00020000) != 0  ? 0x02000000 : 0;
			x |= (nCounter & 0x00040000) != 0  ? 0x04000000 : 0;
			x |= (nCounter & 0x00080000) != 0  ? 0x08000000 : 0;
			x |= (nCounter & 0x00100000) != 0  ? 0x10000000 : 0;
			x |= (nCounter & 0x00200000) != 0  ? 0x20000000 : 0;
			x |= (nCounter & 0x00400000) != 0  ? 0x40000000 : 0;
			x |= (nCounter & 0x00800000) != 0  ? unchecked((int)0x80000000) : 0;

			return x;
		}
	}
}
