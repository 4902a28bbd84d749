// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0), which Mono does not have:
// the database file named by the connection string's Data Source is opened as a SQLite database
// through Mono.Data.Sqlite. The Jet database password is not checked.
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal SqliteConnection m_conn;
		private string m_strPath;

		public OleDbConnection(string strConnection)
		{
			m_strPath = Regex.Match(strConnection, @"Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
		}

		public void Open()
		{
			if (!File.Exists(m_strPath))
			{
				throw new OleDbException(string.Format("Could not find file '{0}'.", m_strPath));
			}
			m_conn = new SqliteConnection("Data Source=" + m_strPath + ";Version=3;FailIfMissing=True");
			m_conn.Open();
		}

		public void Close()
		{
			if (m_conn != null)
			{
				m_conn.Close();
				m_conn = null;
			}
		}

		public OleDbCommand CreateCommand()
		{
			OleDbCommand command = new OleDbCommand();
			command.Connection = this;
			return command;
		}

		public OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
		{
			return new OleDbTransaction(m_conn.BeginTransaction(isolationLevel));
		}
	}
}
