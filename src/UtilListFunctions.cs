using System;
using System.Windows.Forms;
using System.Collections;

namespace MyUtilSpace
{
	/// <summary>
	/// This class has the basic functions to:
	/// 1) merge two object ArrayLists, based on the relationship between two of their columns,
	///    which must be sorted appropriately beforehand
	/// 2) compare the types of different objects
	/// 3) merge two columns in an object Array List
	/// </summary>
	public class UtilListFunctions
	{
		/// <summary>
		/// Compares two objects by their string values
		/// </summary>
		public static bool CompareTypes(Object obj1, Object obj2)
		{
			return obj1.ToString() == obj2.ToString();
		}


		/// <summary>
		/// MergeRows - this function merges rows of a column by comparing values in the supplied column
		/// and merging all consecutive rows that have identical values for this column.
		/// Differing values of the other columns are joined with ", ".
		/// </summary>
		/// <param name="objArrArr"></param>
		/// <param name="nCompareIndex"></param>
		/// <param name="cmp"></param>
		public static void MergeRows(ref ArrayList objArrArr, int nCompareIndex, IComparer cmp)
		{
			if ( nCompareIndex < 0)
			{
				return;
			}

			for (int i = 1; i < objArrArr.Count;i++)
			{
				object [] obj1 = (object []) objArrArr[i-1];
				object [] obj2 = (object []) objArrArr[i];
				if (cmp.Compare(obj1[nCompareIndex], obj2[nCompareIndex]) == 0) 
				{
					int nStart = i-1;
					int nn;
					int nCount = obj1.Length;

					object [] objNew = new object [nCount];
					for (nn = 0; nn<nCount; nn++)
					{
						objNew[nn] = obj1[nn].ToString();
					}

					obj2 = (object []) objArrArr[i];
					bool b1;
					do
					{
						for (nn = 0; nn<nCount; nn++)
						{
							b1 = false;
							for (int k=nStart; k<i; k++)
							{
								if (CompareTypes( ((object [])objArrArr[k])[nn], obj2[nn] ) == true)
								{
									b1 = true;
									break;
								}
							}
							if (!b1)
							{
								objNew[nn] = objNew[nn].ToString() + ", " + obj2[nn].ToString();
							}
						}
						if (i+1 < objArrArr.Count)
						{
							obj2 = (object []) objArrArr[i+1];
							if (CompareTypes(obj1[nCompareIndex], obj2[nCompareIndex]) == true)
							{
								i++;
								continue;
							}
						}

						break;
					}
					while (true);

					objArrArr[nStart] = objNew;

					for (int k=nStart+1; k<=i; k++)
					{
						objArrArr.RemoveAt(nStart + 1);
					}
					i = nStart;
				}
			}
		}

		//*******************************************************************
		// Process special instructions supplied by a Filter object

		public static void DoSpecialInstructions(ref ArrayList objArrArr, string [] arrSpecialInstructions)
		{
			if (arrSpecialInstructions == null)
			{
				return;
			}

			CompareAsString cmpStr = new CompareAsString();

			foreach (string str1 in arrSpecialInstructions)
			{
				if (str1.Length == 0)
				{
					continue;
				}

				string str2 = str1.Trim().ToUpper();
				str2 = str2.Replace(" ", "");
				if (str2.StartsWith("MERGE"))
				{
					int nIndex = 5;
					int nColumnIndex = 0;
					if (nIndex < str2.Length &&
						str2[nIndex] >= '0' && str2[nIndex] <= '9')
					{
						nColumnIndex = str2[nIndex] - '0';
						nIndex ++;

						if (nIndex < str2.Length &&
							str2[nIndex] >= '0' && str2[nIndex] <= '9')
						{
							nColumnIndex *= 10;
							nColumnIndex += str2[nIndex] - '0';
							nIndex ++;
						}
					}
					MergeRows(ref objArrArr, nColumnIndex, cmpStr);
				}
			}
		}

		//***************************************************
		//**** Merge 2 ArrayLists by comparing their columns

		public static void Merge2Arrays(ref ArrayList objArrArr1, ref ArrayList objArrArr2, 
			int nCompareIndex1, int nCompareIndex2, 
			IComparer cmp, IComparer sorter1, IComparer sorter2, MyBaseDoMerge merge, ref object param1, 
			bool nCompare_OrderDescending)
		{
			// The lists have to be sorted beforehand 
			if (nCompareIndex1 < 0)
			{
				return;
			}
			if (nCompareIndex2 < 0)
			{
				return;
			}

			// Sort objArrArr1 and objArrArr2 if appropriate sorting objects are supplied
			if (sorter1 != null)
			{
				objArrArr1.Sort(sorter1);
			}

			if (sorter2 != null)
			{
				objArrArr2.Sort(sorter2);
			}

			int nRow1 =0;
			int nRow2 =0;
			int nRet;
			while (nRow1 < objArrArr1.Count && nRow2 < objArrArr2.Count)
			{
				object [] o1 = (object [])objArrArr1[nRow1];
				object [] o2 = (object [])objArrArr2[nRow2];
				nRet = cmp.Compare(o1[nCompareIndex1], o2[nCompareIndex2]);

				if (nCompare_OrderDescending)
					nRet *= -1;

				if (nRet == 0)
				{
					merge.Merge(ref objArrArr1, ref objArrArr2, ref nRow1, ref nRow2, ref param1);
					while (nRow1+1 < objArrArr1.Count && 
						cmp.Compare(((object [])objArrArr1[nRow1+1])[nCompareIndex1], o2[nCompareIndex2]) == 0)
					{
						nRow1++;
						merge.Merge(ref objArrArr1, ref objArrArr2, ref nRow1, ref nRow2, ref param1);
					}

					while (nRow2+1 < objArrArr2.Count && 
						cmp.Compare(o1[nCompareIndex1], ((object [])objArrArr2[nRow2+1])[nCompareIndex2]) == 0)
					{
						nRow2++;
					}

					++nRow1;
					++nRow2;
				}
				else if (nRet > 0)
				{
					++nRow2;
				}
				else
				{
					++nRow1;
				}
			}
		}
	}
}
