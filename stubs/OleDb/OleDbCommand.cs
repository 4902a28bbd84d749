// Stand-in for the Jet OLE DB provider's command (see OleDbConnection.cs): it runs the SQL on SQLite,
// first turning the Jet forms that MyUtil's own SQL uses into SQLite's:
// SELECT TOP n ... into ... LIMIT n, a table name before a column being set by UPDATE ... SET,
// and ? parameters bound in the order they were added.
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbParameterCollection
	{
		internal ArrayList m_arrValues = new ArrayList();

		public void Clear()
		{
			m_arrValues.Clear();
		}

		public void AddWithValue(string strName, object value)
		{
			m_arrValues.Add(value);
		}
	}

	public class OleDbCommand
	{
		private OleDbParameterCollection m_parameters = new OleDbParameterCollection();

		public OleDbConnection Connection;
		public OleDbTransaction Transaction;
		public string CommandText;

		public OleDbCommand()
		{
		}

		public OleDbCommand(string strCommandText)
		{
			CommandText = strCommandText;
		}

		public OleDbParameterCollection Parameters
		{
			get
			{
				return m_parameters;
			}
		}

		private static string JetToSqlite(string strSql)
		{
			Match top = Regex.Match(strSql, @"^(\s*SELECT\s+)TOP\s+(\d+)\s+(.*?)[\s;]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (top.Success)
			{
				strSql = top.Groups[1].Value + top.Groups[3].Value + " LIMIT " + top.Groups[2].Value + ";";
			}
			if (Regex.IsMatch(strSql, @"^\s*UPDATE\s", RegexOptions.IgnoreCase))
			{
				strSql = Regex.Replace(strSql, @"(?<=(\bSET|,)\s*)\[?\w+\]?\.(\[?\w+\]?)(?=\s*=)", "$2", RegexOptions.IgnoreCase);
			}
			return strSql;
		}

		private SqliteCommand MakeSqliteCommand()
		{
			SqliteCommand command = new SqliteCommand(JetToSqlite(CommandText), Connection.m_conn);
			if (Transaction != null)
			{
				command.Transaction = Transaction.m_tr;
			}
			foreach (object value in m_parameters.m_arrValues)
			{
				SqliteParameter parameter = new SqliteParameter();
				parameter.Value = value;
				command.Parameters.Add(parameter);
			}
			return command;
		}

		public int ExecuteNonQuery()
		{
			return MakeSqliteCommand().ExecuteNonQuery();
		}

		public object ExecuteScalar()
		{
			return OleDbDataReader.JetValue(MakeSqliteCommand().ExecuteScalar());
		}

		public OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new OleDbDataReader(MakeSqliteCommand().ExecuteReader(behavior & ~CommandBehavior.KeyInfo));
		}
	}
}
