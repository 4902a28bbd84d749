/*
 * Makes unique temporary folders and fills SQLite database files in them from the schema script
 * plus extra statements.
 */
extern alias sysdata;
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace MyUtil.Tests
{
	// Database files for the tests, made from db/schema.sql (SQLite files, which the Jet stand-in opens).
	public static class TestDb
	{
		public static string MakeDir()
		{
			// The trailing separator lets Create and callers append file and folder names
			// directly.
			string strDir = Path.Combine(Path.GetTempPath(), "myutil_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(strDir);
			return strDir;
		}

		public static string Create(string strDir, string strDbName, params string[] arrSql)
		{
			string strPath = strDir + strDbName + ".mdb";
			SqliteConnection conn = new SqliteConnection("Data Source=" + strPath + ";Version=3");
			conn.Open();
			SqliteCommand command = conn.CreateCommand();
			// The extra statements follow the schema text in one batch; with none, only the schema
			// runs.
			command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")) + string.Join(";\n", arrSql);
			command.ExecuteNonQuery();
			conn.Close();
			return strPath;
		}
	}
}
