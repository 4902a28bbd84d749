/*
 * Orders table rows, each an object array, by the numeric value of column m_nIndex, as
 * Merge2Arrays uses it with ArrayList.Sort. A null or empty cell counts as 0, and the result is
 * reduced to -1, 0 or 1.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MyUtilSpace
{
	public class SorterAsNum : IComparer
	{
		public int m_nIndex = 1;

		public SorterAsNum(int nIndex)
		{
			m_nIndex = nIndex;
		}

		public int Compare(Object x, Object y)
		{
			long u1 = 0;
			long u2 = 0;

			if (((object[])x)[m_nIndex] != null && ((object[])x)[m_nIndex].ToString().Length != 0)
				u1 = Util1.ConvertToInt64(((object[])x)[m_nIndex]);
			if (((object[])y)[m_nIndex] != null && ((object[])y)[m_nIndex].ToString().Length != 0)
				u2 = Util1.ConvertToInt64(((object[])y)[m_nIndex]);

			long d = u1 - u2;

			if (d > 0)
				return 1;
			else if (d < 0)
				return -1;
			else
				return 0;
		}
	}
}
