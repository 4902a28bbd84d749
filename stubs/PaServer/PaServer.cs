// Stand-in for the maker's web service under http://www.remote-calc.example/icasp/ (pa10.aspx, and pa.aspx
// for mail), which can't be had here. It listens on 127.0.0.1 only; a client reaches it through UtilWeb's
// own proxy settings, so each request line carries the whole URL: it reads plain HTTP/1.1 with
// Content-Length and answers with Content-Length. A request's command is the URL's query.
// The work is done by the library's own code: CoderDecoderClass reads and makes the streams, CUtilAccessDB
// runs the SQL on <data folder>/<DB>.mdb through the Jet stand-in (stubs/OleDb).
// installnet, the licence server, always refuses. SendEmail1, a mail service, writes each mail into
// <data folder>/outbox. LogMessage1 appends to <data folder>/log. Any other command is a sign-in: accepted.
extern alias sysdata;
using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MyUtilSpace;
using sysdata::System.Data;

namespace PaServerStub
{
	public class PaServer
	{
		private string m_strDataDir;
		private TcpListener m_listener = null;
		private Hashtable m_mapStoredData = new Hashtable();

		public PaServer(string strDataDir)
		{
			m_strDataDir = Path.GetFullPath(strDataDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}

		// Listens on 127.0.0.1:nPort (a free port where nPort is 0) and gives the port.
		public int Start(int nPort)
		{
			m_listener = new TcpListener(IPAddress.Loopback, nPort);
			m_listener.Start();
			Thread thread = new Thread(new ThreadStart(AcceptLoop));
			thread.IsBackground = true;
			thread.Start();
			return ((IPEndPoint)m_listener.LocalEndpoint).Port;
		}

		public void Stop()
		{
			m_listener.Stop();
		}

		private void AcceptLoop()
		{
			while (true)
			{
				TcpClient client = null;
				try
				{
					client = m_listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return; // stopped
				}
				try
				{
					Serve(client.GetStream());
				}
				catch (Exception)
				{
					// the client went away
				}
				client.Close();
			}
		}

		private void Serve(NetworkStream stream)
		{
			StringBuilder sbHeader = new StringBuilder();
			while (!sbHeader.ToString().EndsWith("\r\n\r\n"))
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					return;
				}
				sbHeader.Append((char)b);
			}
			string[] arrLines = sbHeader.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			string strUrl = arrLines[0].Split(' ')[1];
			int nContentLength = 0;
			string strContentType = "";
			foreach (string strLine in arrLines)
			{
				int n = strLine.IndexOf(':');
				string strName = (n < 0) ? "" : strLine.Substring(0, n).Trim().ToLower();
				if (strName == "content-length")
				{
					nContentLength = int.Parse(strLine.Substring(n + 1).Trim());
				}
				else if (strName == "content-type")
				{
					strContentType = strLine.Substring(n + 1).Trim();
				}
			}
			byte[] arrBody = new byte[nContentLength];
			int nRead = 0;
			while (nRead < nContentLength)
			{
				int n = stream.Read(arrBody, nRead, nContentLength - nRead);
				if (n <= 0)
				{
					return;
				}
				nRead += n;
			}

			byte[] arrAnswer = Answer(strUrl.Substring(strUrl.IndexOf('?') + 1), strContentType, arrBody);
			byte[] arrHeader = Encoding.ASCII.GetBytes(string.Format(
				"HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", arrAnswer.Length));
			stream.Write(arrHeader, 0, arrHeader.Length);
			stream.Write(arrAnswer, 0, arrAnswer.Length);
			stream.Flush();
		}

		// The answer to one request: it starts with the command as prefix; an error is its text alone.
		public byte[] Answer(string strCommand, string strContentType, byte[] arrBody)
		{
			try
			{
				if (strCommand == "SyncTable")
				{
					return SyncTable(arrBody);
				}
				// the 11-argument InternetCall_Function_Direct and SendEmail_Ralrorix use coder version 0
				CoderDecoderClass coder = new CoderDecoderClass((strContentType.Contains("x-psim-encoded") || strCommand == "SendEmail1") ? 0 : UtilWeb.INTERNETCONNECT_VERSION);
				bool bCoded = Array.IndexOf(arrBody, (byte)'=', strCommand.Length) < 0;
				string strDataName = strCommand.StartsWith("SetData") ? strCommand.Substring(7) : null;
				StringToStringDictionary map = new StringToStringDictionary();
				if (!coder.parse_stream(strCommand, new MemoryStream(arrBody), ref map, bCoded, CodeType.Type1, strDataName))
				{
					return Encoding.ASCII.GetBytes("Bad request: " + coder.m_strLastParseStream);
				}

				StringToStringDictionary mapOut = new StringToStringDictionary();
				mapOut["status"] = "ACCEPTED";
				mapOut["code"] = map.Get("code");
				string strLastValue = null;
				if (strCommand == "SqlCommGeneral")
				{
					return SqlCommGeneral(strCommand, map);
				}
				else if (strCommand == "GetDataList")
				{
					return GetDataList(strCommand, map);
				}
				else if (strCommand == "DoCommands")
				{
					DoCommands(map, ref mapOut);
				}
				else if (strCommand == "LogMessage1")
				{
					Directory.CreateDirectory(m_strDataDir + "log");
					File.AppendAllText(Path.Combine(m_strDataDir + "log", Path.GetFileName(map["FileName"])), map["Message"] + Environment.NewLine);
				}
				else if (strDataName != null)
				{
					m_mapStoredData[map.Get("ID") + "/" + strDataName] = map.Get(strDataName);
				}
				else if (strCommand.StartsWith("GetData"))
				{
					strDataName = strCommand.Substring(7);
					strLastValue = (string)m_mapStoredData[map.Get("ID") + "/" + strDataName];
				}
				else if (strCommand == "SendEmail1")
				{
					Directory.CreateDirectory(m_strDataDir + "outbox");
					File.WriteAllText(Path.Combine(m_strDataDir + "outbox", DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".txt"),
						string.Format("From: {0} <{1}>\r\nTo: {2} <{3}>\r\nSubject: {4}\r\nHTML: {5}\r\n\r\n{6}",
							map["FromName"], map["FromEmail"], map["ToName"], map["ToEmail"], map["Subject"], map["HTMLmail"], map["Body"]));
					return Encoding.ASCII.GetBytes(strCommand + "status=MailSent");
				}
				else if (strCommand == "installnet")
				{
					mapOut["status"] = "REJECTED";
				}

				char[] arrOut = null;
				int nOutLen = 0;
				coder.make_stream(ref mapOut, ref arrOut, ref nOutLen, bCoded, CodeType.Type1, strDataName, strLastValue);
				return Encoding.ASCII.GetBytes(strCommand + new string(arrOut, 0, nOutLen));
			}
			catch (Exception e)
			{
				return Encoding.ASCII.GetBytes(e.Message);
			}
		}

		private OleDbConnection OpenDb(string strDbName, string strCodedPassword)
		{
			// the file that OpenAccessDatabase opens, checked first: a server shows no message box
			if (!File.Exists(m_strDataDir + strDbName + (strDbName.IndexOf(".") < 0 ? ".mdb" : "")))
			{
				throw new Exception("No such database: " + strDbName);
			}
			OleDbConnection pDB = null;
			CUtilAccessDB.OpenAccessDatabase(ref pDB, m_strDataDir, strDbName, strCodedPassword);
			return pDB;
		}

		// The database that the request names
		private OleDbConnection OpenDb(StringToStringDictionary map)
		{
			return OpenDb(map.Get("DB"), CoderDecoderClass.CodeString(CodeType.Type1, map.Get("Pass")));
		}

		// The commands as DoCommandsGeneral_local runs them; where they fail, its error text is the answer.
		private static object[] RunCommands(OleDbConnection pDB, string[] arrStrSql, int[] arrSqlType, ref long nRowsAffected)
		{
			int nErrorCode = 0;
			string strErrorMsg = "";
			object[] arrResults = null;
			ArrayList[] arrArrValReturns = null;
			object[] arrTitles = null;
			if (!CUtilAccessDB.DoCommandsGeneral_local(ref pDB, ref nErrorCode, ref strErrorMsg, arrStrSql, arrSqlType, ref arrResults, ref nRowsAffected, null, ref arrArrValReturns, ref arrTitles))
			{
				throw new Exception(strErrorMsg);
			}
			return arrResults;
		}

		private static string[] Items(StringToStringDictionary map, string strName, int nCount)
		{
			string[] arrItems = new string[nCount];
			for (int i = 0; i < nCount; i++)
			{
				arrItems[i] = map.Get(strName + (i + 1));
			}
			return arrItems;
		}

		// The commands S1... (types T1...) as DoCommandsGeneral_local runs them, then the value queries b1...,
		// in the binary form that UtilWeb.DoCommandsGeneral_Web_basic reads.
		private byte[] SqlCommGeneral(string strCommand, StringToStringDictionary map)
		{
			int nSLen = Util1.ConvertToInt32(map.Get("SLen"));
			string[] arrStrSql = null;
			int[] arrSqlType = null;
			if (nSLen > 0)
			{
				arrStrSql = Items(map, "S", nSLen);
				arrSqlType = Array.ConvertAll(Items(map, "T", nSLen), Util1.ConvertToInt32);
			}
			string[] arrStrSqlVals = Items(map, "b", Util1.ConvertToInt32(map.Get("bLen")));

			OleDbConnection pDB = OpenDb(map);
			try
			{
				long nRowsAffected = 0;
				object[] arrResults = RunCommands(pDB, arrStrSql, arrSqlType, ref nRowsAffected);

				MemoryStream ms = new MemoryStream();
				ms.Write(Encoding.ASCII.GetBytes(strCommand), 0, strCommand.Length);
				BinaryWriter b = new BinaryWriter(ms, Encoding.Unicode);
				b.Write((long)arrStrSqlVals.Length);
				b.Write(nRowsAffected);
				b.Write((long)arrResults.Length);
				for (int i = 0; i < arrResults.Length; i++)
				{
					TypeCode t = Convert.GetTypeCode(arrResults[i]);
					b.Write((int)t);
					CUtilAccessDB.Bin_Write(ref b, ref arrResults[i], t);
				}
				b.Write((long)arrStrSqlVals.Length);
				for (int i = 0; i < arrStrSqlVals.Length; i++)
				{
					OleDbCommand command = pDB.CreateCommand();
					CUtilAccessDB.SetCommandSql(command, arrStrSqlVals[i], arrResults);
					WriteTable(command, ref ms, ref b);
				}
				b.Write(nRowsAffected);
				return ms.ToArray();
			}
			finally
			{
				pDB.Close();
			}
		}

		private static void WriteTable(OleDbCommand command, ref MemoryStream ms, ref BinaryWriter b)
		{
			OleDbDataReader rd = null;
			if (command.CommandText.Length != 0)
			{
				rd = command.ExecuteReader(CommandBehavior.KeyInfo);
			}
			CUtilAccessDB.SerializeDB(rd, ref ms, ref b);
			if (rd != null)
			{
				rd.Close();
			}
		}

		// The rows of the command, as SerializeDB writes them.
		private byte[] GetDataList(string strCommand, StringToStringDictionary map)
		{
			OleDbConnection pDB = OpenDb(map);
			try
			{
				MemoryStream ms = new MemoryStream();
				ms.Write(Encoding.ASCII.GetBytes(strCommand), 0, strCommand.Length);
				BinaryWriter b = new BinaryWriter(ms, Encoding.Unicode);
				OleDbCommand command = pDB.CreateCommand();
				command.CommandText = map.Get("command");
				WriteTable(command, ref ms, ref b);
				return ms.ToArray();
			}
			finally
			{
				pDB.Close();
			}
		}

		// The commands c1... and the value queries b1..., whose first values are answered as b1...
		private void DoCommands(StringToStringDictionary map, ref StringToStringDictionary mapOut)
		{
			int nCommands = 0;
			while (map.Contains("c" + (nCommands + 1)))
			{
				nCommands++;
			}
			int nVals = 0;
			while (map.Contains("b" + (nVals + 1)))
			{
				nVals++;
			}
			string[] arrStrSql = new string[nCommands + nVals];
			Items(map, "c", nCommands).CopyTo(arrStrSql, 0);
			Items(map, "b", nVals).CopyTo(arrStrSql, nCommands);
			int[] arrSqlType = new int[nCommands + nVals];
			for (int i = nCommands; i < arrSqlType.Length; i++)
			{
				arrSqlType[i] = 1;
			}

			OleDbConnection pDB = OpenDb(map);
			try
			{
				long nRowsAffected = 0;
				object[] arrResults = RunCommands(pDB, arrStrSql, arrSqlType, ref nRowsAffected);
				mapOut["modifyrows"] = nRowsAffected.ToString();
				for (int i = 0; i < nVals; i++)
				{
					mapOut["b" + (i + 1)] = Util1.ConvertToString(arrResults[nCommands + i]);
				}
			}
			finally
			{
				pDB.Close();
			}
		}

		// The binary form that UtilWeb.SyncTable writes and reads; the rows go into the default database.
		private byte[] SyncTable(byte[] arrBody)
		{
			BinaryReader br = new BinaryReader(new MemoryStream(arrBody), Encoding.Unicode);
			string strCode = br.ReadString();
			int nVersion = br.ReadInt32();
			br.ReadInt32(); // option
			bool bCodeSent = br.ReadBoolean();
			bool bCodeReturn = br.ReadBoolean();
			byte[] arrData = br.ReadBytes(br.ReadInt32());
			if (bCodeSent)
			{
				byte[] arrDecoded = null;
				CUtilAccessDB.Decode_TransferBuffer(ref arrData, ref arrDecoded);
				arrData = arrDecoded;
			}

			MemoryStream msIn = new MemoryStream(arrData);
			MemoryStream msReturn = new MemoryStream();
			int nRows = 0;
			bool bSynced = false;
			OleDbConnection pDB = OpenDb(MyAppData.MyConstants.m_strDbName, MyAppData.MyConstants.m_strDbPassword);
			try
			{
				bSynced = CUtilAccessDB.SyncTable_Deserialize(ref pDB, ref msIn, ref msReturn, ref nRows);
			}
			finally
			{
				pDB.Close();
			}
			byte[] arrReturn = msReturn.ToArray();
			if (bCodeReturn)
			{
				byte[] arrCoded = null;
				CUtilAccessDB.Code_TransferBuffer(ref arrReturn, ref arrCoded);
				arrReturn = arrCoded;
			}

			MemoryStream ms = new MemoryStream();
			BinaryWriter b = new BinaryWriter(ms, Encoding.Unicode);
			b.Write(strCode);
			b.Write(nVersion);
			b.Write(bSynced ? 0 : 1);
			b.Write(bCodeReturn);
			b.Write(arrReturn.Length);
			b.Write(arrReturn);
			return ms.ToArray();
		}
	}
}
