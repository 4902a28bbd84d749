// Stand-in for the Jet OLE DB provider's error (see OleDbConnection.cs).
using System.Data.Common;

namespace System.Data.OleDb
{
	public class OleDbException : DbException
	{
		public OleDbException(string strMessage) : base(strMessage)
		{
		}
	}
}
