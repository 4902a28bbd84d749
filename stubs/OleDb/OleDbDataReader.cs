// Stand-in for the Jet OLE DB provider's reader (see OleDbConnection.cs): whole numbers that fit
// come back as Int32, like Jet's Long Integer.
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbDataReader
	{
		private SqliteDataReader m_rd;

		internal OleDbDataReader(SqliteDataReader rd)
		{
			m_rd = rd;
		}

		internal static object JetValue(object value)
		{
			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
			{
				return (int)(long)value;
			}
			return value;
		}

		public bool HasRows
		{
			get
			{
				return m_rd.HasRows;
			}
		}

		public int FieldCount
		{
			get
			{
				return m_rd.FieldCount;
			}
		}

		public bool IsClosed
		{
			get
			{
				return m_rd.IsClosed;
			}
		}

		public object this[int i]
		{
			get
			{
				return JetValue(m_rd[i]);
			}
		}

		public object this[string strName]
		{
			get
			{
				return JetValue(m_rd[strName]);
			}
		}

		public string GetName(int i)
		{
			return m_rd.GetName(i);
		}

		/// <summary>
		/// Gives SQLite's declared column type, such as INTEGER or TEXT, where the OLE DB reader
		/// gives DBTYPE names such as DBTYPE_I4.
		/// </summary>
		public string GetDataTypeName(int i)
		{
			return m_rd.GetDataTypeName(i);
		}

		public Type GetFieldType(int i)
		{
			Type t = m_rd.GetFieldType(i);
			return (t == typeof(long)) ? typeof(int) : t;
		}

		public bool Read()
		{
			return m_rd.Read();
		}

		public int GetValues(object[] arrValues)
		{
			int n = m_rd.GetValues(arrValues);
			for (int i = 0; i < n; i++)
			{
				arrValues[i] = JetValue(arrValues[i]);
			}
			return n;
		}

		public void Close()
		{
			m_rd.Close();
		}
	}
}
