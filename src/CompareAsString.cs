/*
 * Orders two values by their ToString text using the culture-sensitive string.Compare.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MyUtilSpace
{
	public class CompareAsString : IComparer
	{
		public int Compare(Object x, Object y)
		{
			return string.Compare(x.ToString(), y.ToString());
		}

	}
}
