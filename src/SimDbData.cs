/*
 * Holds an OLE DB query result in memory as an array of rows, where each row is an object[] of
 * column values, together with each column's title and type name. Initialize loads up to a given
 * number of rows from an open reader. The accessors then read cells by index, returning null or ""
 * when the index is out of range. Sort reorders the rows through mySortRows. The two string
 * comparers compare one column of an object[] row: one against another row, the other against a
 * bare string key.
 */
using System;
using System.Media;
using System.Windows.Forms;
using System.Management;
using System.Net.NetworkInformation;
using System.Collections;     // IComparer

namespace MyUtilSpace
{
	// 문자열 비교 IComparer
	public class mySortRows_String : IComparer
	{
		public Int32 m_nActiveCol;
		public mySortRows_String (Int32 nActiveCol)
		{
			m_nActiveCol = nActiveCol;
		}

		public Int32 Compare (Object x, Object y)
		{
			// Both arguments must be object[] rows, and a null cell counts as "", so it sorts
			// before any non-empty string.
			object strX = ((object[])x)[m_nActiveCol];
			object strY = ((object[])y)[m_nActiveCol];
			if (strX == null)
				strX = "";
			if (strY == null)
				strY = "";
			return ((string)strX).CompareTo ((string)strY);
		}


	} // class


	// 문자열 비교 IComparer for BinarySearch
	public class myBinarySearchRows_String : IComparer
	{
		public Int32 m_nActiveCol;
		public myBinarySearchRows_String (Int32 nActiveCol)
		{
			m_nActiveCol = nActiveCol;
		}

		public Int32 Compare (Object x, Object y)
		{
			string strX = (string)((object[])x)[m_nActiveCol];
			// Here y is the search key itself, not a row, so only x is indexed by column.
			string strY = (string)y;
			if (strX == null)
				strX = "";
			return strX.CompareTo (strY);
		}


	} // class


	// object[] Column sort IComparer
	public class mySortRows : IComparer
	{
		public Int32 m_nActiveCol;
		public Boolean m_nDescending;
		public CaseInsensitiveComparer m_compDefault;
		public mySortRows (Int32 nActiveCol, Boolean bDesc)
		{
			m_nActiveCol = nActiveCol;
			m_nDescending = bDesc;
			m_compDefault = new CaseInsensitiveComparer ();
		}

		public Int32 Compare (Object x, Object y)
		{
			object va, vb;
			va = ((object[])x)[m_nActiveCol];
			vb = ((object[])y)[m_nActiveCol];

			if (m_nDescending == false)
				return m_compDefault.Compare (va, vb);

			// Swapping the operands reverses the order for descending sorts.
			return m_compDefault.Compare (vb, va);
		}
	} // class

	public class SimDbData
	{
		private Int32 m_nRowCount;
		private Int32 m_nColCount;
		private string[] m_strArrTitles;
		private string[] m_strArrTypes;
		private object[] m_ptrArrData;

		public SimDbData ()
		{
		}

		~SimDbData ()
		{
			ClearData ();
		}

		public void ClearData ()
		{
			m_nRowCount = 0;
			m_nColCount = 0;
			m_strArrTitles = null;
			m_strArrTypes = null;
			m_ptrArrData = null;
		}

		public bool Initialize (System.Data.OleDb.OleDbDataReader rd, Int32 nRowCount)
		{
			ClearData ();
			// nRowCount is only an upper bound on how many rows to read.
			if (rd == null || rd.HasRows == false || nRowCount <= 0)
				return false;

			// column count 저장
			m_nColCount = rd.FieldCount;
			if (m_nColCount <= 0)
				return false;
			m_nRowCount = nRowCount;

			// Title, Types 설정
			m_strArrTitles = new string[m_nColCount];
			m_strArrTypes = new string[m_nColCount];
			m_ptrArrData = new object[m_nRowCount];
			Int32 k;
			for (k = 0; k < m_nColCount; k++)
			{
				m_strArrTitles [k] = rd.GetName (k);
				m_strArrTypes [k] = rd.GetDataTypeName (k);
			}

			// 전체 설정
			Int32 nRow;
			for (nRow = 0; nRow < m_nRowCount && rd.Read (); nRow++)
			{
				// 각각의 row 1차원 배열 생성
				object[] t_arrRow = new object[m_nColCount];
				// Row에 필드 배열 지정
				m_ptrArrData [nRow] = t_arrRow;

				// 필드 배열에 Data를 구해내어 저장
				for (k = 0; k < m_nColCount; k++)
				{
					object t_obj = rd [k];
					// DBNull cells stay null in the row, so callers see null rather than
					// DBNull.Value.
					if (t_obj != null && t_obj != DBNull.Value)
						t_arrRow [k] = t_obj;
				}
			}
			// If the reader ends early, for example 60 rows read when nRowCount is 100, the count
			// becomes 60 and the array is trimmed to 60. This leaves no empty row slots for Sort
			// or the accessors.
			m_nRowCount = nRow;
			Array.Resize (ref m_ptrArrData, nRow);

			return true;
		}


		public Int32 GetRows ()
		{
			return m_nRowCount;
		}

		public Int32 GetCols ()
		{
			return m_nColCount;
		}

		public string GetTitle (Int32 nColIndex)
		{
			return m_strArrTitles [nColIndex];	/* index exception unchecked */
		}

		public object GetCellData (Int32 nRow, Int32 nCol)
		{
			if (nRow < 0 || nRow >= m_nRowCount || nCol < 0 || nCol >= m_nColCount)
				return null;
			return ((object[])m_ptrArrData [nRow]) [nCol];
		}
		// object에 ToString 함수가 구현이 안된 경우를 대비하여 형식 변환
		public string GetCellData_String (Int32 nRow, Int32 nCol)
		{
			if (nRow < 0 || nRow >= m_nRowCount || nCol < 0 || nCol >= m_nColCount)
				return "";
			// Formatting a null cell this way yields "", not an exception.
			return string.Format("{0}", ((object[])m_ptrArrData [nRow]) [nCol]);
		}

		public void Sort (Int32 nCol, Boolean bDesc)
		{
			// 정렬
			mySortRows t_netCompare = new mySortRows (nCol, bDesc);
			// This reorders the row references in place, and nCol is not range-checked here.
			Array.Sort (m_ptrArrData, t_netCompare);
		}


	} // class


} // namespace
