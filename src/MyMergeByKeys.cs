/*
 * Merge strategies that Merge2Arrays calls for each pair of rows whose keys match. Each one copies
 * chosen columns from the row at nRow2 of the second list into the row at nRow1 of the first. The
 * rows are object arrays changed in place, so the first list's entries update without being
 * replaced.
 */
using System.Collections;

namespace MyUtilSpace
{
	public abstract class MyBaseDoMerge
	{
		public abstract void Merge(ref ArrayList objArrArr1, ref ArrayList objArrArr2, 
			ref int nRow1, ref int nRow2, ref object param1);
	}


	public class MyMergeByKeys1 : MyBaseDoMerge
	{
		public override void Merge(ref ArrayList objArrArr1, ref ArrayList objArrArr2, 
			ref int nRow1, ref int nRow2, ref object param1)
		{
			object[] o1 = (object[])objArrArr1[nRow1];
			object[] o2 = (object[])objArrArr2[nRow2];

			o1[13] = o2[1];
			o1[15] = o2[2];
			o1[16] = o2[3];
		}

	}

	public class MyMergeByKeys2 : MyBaseDoMerge
	{
		public override void Merge(ref ArrayList objArrArr1, ref ArrayList objArrArr2, 
			ref int nRow1, ref int nRow2, ref object param1)
		{
			object[] o1 = (object[])objArrArr1[nRow1];
			object[] o2 = (object[])objArrArr2[nRow2];

			o1[17] = o2[1];
		}

	}

	public class MyMergeByKeysVersion : MyBaseDoMerge
	{
		public override void Merge(ref ArrayList objArrArr1, ref ArrayList objArrArr2, 
			ref int nRow1, ref int nRow2, ref object param1)
		{
			object[] o1 = (object[])objArrArr1[nRow1];
			object[] o2 = (object[])objArrArr2[nRow2];

			// A null or empty value leaves whatever column 13 of the first row already holds.
			if (o2[2] != null && o2[2].ToString().Length > 0)
				o1[13] = o2[2];
		}

	}
}
