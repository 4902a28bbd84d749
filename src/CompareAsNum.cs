/*
 * Orders two scalar values as Int64 numbers, and a null or empty value counts as 0.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MyUtilSpace
{
	public class CompareAsNum : IComparer
	{
		public int Compare(Object x, Object y)
		{
			long u1 = 0;
			long u2 = 0;

			if (x != null && x.ToString().Length != 0)
				u1 = Util1.ConvertToInt64(x);
			if (y != null && y.ToString().Length != 0)
				u2 = Util1.ConvertToInt64(y);

			long d = u1 - u2;

			// Reduces the difference to -1, 0 or 1.
			if (d > 0)
				return 1;
			else if (d < 0)
				return -1;
			else
				return 0;
		}

	}
}
