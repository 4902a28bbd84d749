// Stand-in for the Jet OLE DB provider's transaction: a SQLite transaction (see OleDbConnection.cs).
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbTransaction
	{
		internal SqliteTransaction m_tr;

		internal OleDbTransaction(SqliteTransaction tr)
		{
			m_tr = tr;
		}

		public void Commit()
		{
			m_tr.Commit();
		}

		public void Rollback()
		{
			m_tr.Rollback();
		}
	}
}
