/*
 * Collects SQL strings with an integer type for each in two parallel lists that share indexes, and
 * copies them out as matching arrays.
 */
using System.Windows.Forms;
using System.Collections;

namespace MyUtilSpace
{
	public class SqlCommandList 
	{
		protected ArrayList m_arrStrSql;
		protected ArrayList m_arrIntType;

		public SqlCommandList()
		{
			m_arrStrSql = new ArrayList();
			m_arrIntType = new ArrayList();
		}

		public int Add(string strSql, int nType)
		{
			int rdx = m_arrStrSql.Add(strSql);
			m_arrIntType.Add(nType);

			return rdx;
		}

		public int Count
		{
			get
			{
				return m_arrStrSql.Count;
			}
		}

		/// <summary>
		/// With no commands it returns 0 and leaves the caller's arrays as they were; otherwise it
		/// replaces them with new arrays of Count entries.
		/// </summary>
		public int MakeArrays(ref string [] arrStr, ref int [] arrInt)
		{
			int nCount = Count;
			if (nCount == 0)
			{
				return nCount;
			}

			arrStr = new string[nCount];
			arrInt = new int[nCount];

			for (int i=0; i<nCount; i++)
			{
				arrStr[i] = m_arrStrSql[i].ToString();
				arrInt[i] = (int)m_arrIntType[i];
			}

			return nCount;
		}

	}

}
