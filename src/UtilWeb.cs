/*
 * Sends requests from this client to a remote web program over HTTP POST and turns the replies
 * into results for the caller. Most methods build a string map of named fields, add a version
 * field and a random "code", have CoderDecoderClass turn the map into characters, and post an
 * ASCII prefix followed by those characters. A reply is accepted only if it starts with the
 * expected prefix or carries the same code back. The static proxy fields are shared by every
 * method and read at each call, so they must be set before a request is made. While a call runs it
 * shows a SecondThreadDialog, hides it before returning and ends it in finally.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Net;
using System.Text;
using System.Collections;

namespace MyUtilSpace
{
    /// <summary>
    /// Class used to handle web functions
    /// </summary>
    public class UtilWeb
    {
        /// <summary>
        /// Base address that the methods join directly with a page name and a query, with no
        /// separator added, e.g. base + m_strKeyProgram + "?SyncTable"; methods given an empty base
        /// fall back to it.
        /// </summary>
        private const string m_strBaseUrl = "http://www.remote-calc.example/icasp/";
        /// <summary>
        /// Page name placed after m_strBaseUrl by most methods; the email method passes its own
        /// page name to SendWebCommands_basic instead.
        /// </summary>
        private const string m_strKeyProgram = "pa10.aspx";

        /// <summary>
        /// Key of the version field that most request maps carry, paired with
        /// INTERNETCONNECT_VERSION, so those requests hold "VI" = "6"; the second
        /// InternetCall_Function_Direct writes "5" under the same key.
        /// </summary>
        public const string INTERNETCONNECT_VERSIONTITLE = "VI";
        /// <summary>
        /// Also passed to the CoderDecoderClass constructor on both the encoding and the parsing
        /// side in most methods, so changing it changes both the field value sent and how the
        /// coders are set up.
        /// </summary>
        public const int INTERNETCONNECT_VERSION = 6;

        /// <summary>
        /// Proxy settings read again by every request method; when m_bUseProxy is false the request
        /// keeps its default proxy and the other four fields are ignored.
        /// </summary>
        public static bool m_bUseProxy = false;
        public static string m_strProxyAddress = "";
        /// <summary>
        /// Joined with m_strProxyAddress as "address:port", so with the default port an address A
        /// yields "A:80".
        /// </summary>
        public static int m_nProxyPort = 80;
        /// <summary>
        /// Credentials are attached only when the username is non-empty; an empty username sends no
        /// credentials even if a password is set. A null username throws where its Length is read,
        /// which is inside each method's try block, so the call fails through its catch path.
        /// </summary>
        public static string m_strProxyUsername = "";
        public static string m_strProxyPassword = "";

        /// <summary>
        /// Posts strMapIn to strBaseUrl + strKeyProgram + "?installnet" and fills
        /// mapParamToValueReturn from the reply. Returns true only when the reply parses and
        /// contains "status" and a "code" equal to the one sent; the value of "status" is not
        /// checked. nErrorCode is set to 0 and stays 0, and strErrorMsg is written only when an
        /// exception is caught. The caller's strMapIn is changed: it gains the version, code and
        /// possibly AppCode fields.
        /// </summary>
        public static bool InternetCall_Function_Direct(bool bShowSecondThreadDlg, string strBaseUrl, string strKeyProgram, ref StringToStringDictionary strMapIn, ref StringToStringDictionary mapParamToValueReturn, string szContentPrefix, ref int nErrorCode, ref string strErrorMsg)
        {
            nErrorCode = 0;
            bool bRet = false;

            // The dialog is optional here; every use is guarded by a null check, so passing false
            // for bShowSecondThreadDlg skips all dialog calls.
            SecondThreadDialog dlgThreadConnect = null;
            if (bShowSecondThreadDlg)
            {
                dlgThreadConnect = new SecondThreadDialog();
            }

            try
            {
                // Process-wide ServicePointManager setting: POST bodies go out without first
                // waiting for a 100-Continue reply, and the setting stays in force for later
                // requests too. Each method sets it again before its own request.
                System.Net.ServicePointManager.Expect100Continue = false;
                
                nErrorCode = 0;

                //assign values to parameters
                System.Net.WebRequest objRequest = System.Net.WebRequest.Create(new Uri(strBaseUrl + strKeyProgram + "?installnet"));

				WebProxy wProxy = null;
                if (m_bUseProxy)
                { 
					// With the default port and an address A the proxy string is "A:80"; the
					// second WebProxy argument makes local addresses bypass the proxy. The same
					// setup is repeated in each request method.
					string strProxyURI = string.Format("{0}:{1}", m_strProxyAddress, m_nProxyPort.ToString());
					wProxy = new WebProxy(strProxyURI, true);
					if (m_strProxyUsername.Length > 0)
					{
						wProxy.Credentials = new NetworkCredential(m_strProxyUsername, m_strProxyPassword);
					}
				
					objRequest.Proxy = wProxy;
				}
				
                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";

                // Written into the caller's map, so after the call strMapIn still holds the
                // version, AppCode and code fields.
                strMapIn[INTERNETCONNECT_VERSIONTITLE] = INTERNETCONNECT_VERSION.ToString();
                
                // AppCode is sent only when the name is longer than one character; an empty or
                // single-character name leaves the field out.
                if (MyAppData.MyConstants.m_strAppCodeName.Length > 1)
                    strMapIn["AppCode"] = MyAppData.MyConstants.m_strAppCodeName;

                
                System.Random rnd = new Random();
                // Next(9999) gives 0 through 9998, e.g. "4711"; the reply must echo this exact
                // string in its "code" field for the call to succeed.
                string strCode = rnd.Next(9999).ToString();
                strMapIn["code"] = strCode;
                char[] chdata = null;
                int nlength = 0;

                CoderDecoderClass coder = new CoderDecoderClass(INTERNETCONNECT_VERSION);
                // make_stream fills chdata and reports in nlength how many of its characters to
                // send. On failure nothing is posted and the method returns false with nErrorCode
                // 0 and strErrorMsg untouched.
                if (!coder.make_stream(ref strMapIn, ref chdata, ref nlength, true, CodeType.Type1, null, null))
                {
                    if (dlgThreadConnect != null)
                        dlgThreadConnect.HideConnectDlg();

                    return false;
                }


                byte[] databuf = null;
                // ASCII encoding gives one byte per character, so byte counts equal character
                // counts; any non-ASCII character would be sent as '?'.
                databuf = System.Text.Encoding.ASCII.GetBytes(chdata, 0, nlength);

                byte[] prefixbuf = null;
                prefixbuf = System.Text.Encoding.ASCII.GetBytes(szContentPrefix);
                // ContentLength must equal the exact total of the two writes below, prefix first
                // then data; e.g. a 6-character prefix and 200 encoded characters give 206.
                objRequest.ContentLength = prefixbuf.Length + databuf.Length;

                Stream st = objRequest.GetRequestStream();

                st.Write(prefixbuf, 0, prefixbuf.Length);
                st.Write(databuf, 0, databuf.Length);

                // Closing the request stream completes the body; GetResponse is called only after
                // that.
                st.Close();


                // GetResponse throws on failed connections and on HTTP error statuses, which lands
                // in the catch block with the exception text in strErrorMsg.
                System.Net.WebResponse objResponse = objRequest.GetResponse();

                int contentLength = (int)objResponse.ContentLength;
                BufferedStream bufStream = new BufferedStream(objResponse.GetResponseStream());

                
                CoderDecoderClass coder1 = new CoderDecoderClass(INTERNETCONNECT_VERSION);
                // parse_stream is given the same prefix that was sent and reads the reply from the
                // buffered stream into mapParamToValueReturn.
                if (coder1.parse_stream(szContentPrefix, bufStream, ref mapParamToValueReturn, true, CodeType.Type1, null))
                {
                    // A matching code ties this reply to this request; a parsed reply without
                    // "status", without "code" or with another code leaves bRet false.
                    if (mapParamToValueReturn.Contains("status") && mapParamToValueReturn.Contains("code") && mapParamToValueReturn["code"] == strCode)
                    {
                        bRet = true;
                    }
                }
                

                objResponse.Close();

                // Each exit path hides the dialog before returning, and finally then ends it, so
                // Hide runs before End.
                if (dlgThreadConnect != null)
                    dlgThreadConnect.HideConnectDlg();

                return bRet;
            }
            catch (System.Exception err)
            {
                if (dlgThreadConnect != null)
                    dlgThreadConnect.HideConnectDlg();

                strErrorMsg = err.Message;
                return bRet;
            }
            finally
            {
                if (dlgThreadConnect != null)
                    dlgThreadConnect.EndConnectDlg();
            }
        }

        /// <summary>
        /// Returns the fixed base address, for callers that pass it back into the methods that take
        /// a base URL.
        /// </summary>
        public static string GetBaseUrl()
        {
            return m_strBaseUrl;
        }


        /// <summary>
        /// Returns the fixed page name, the counterpart of GetBaseUrl for methods that take
        /// strKeyProgram.
        /// </summary>
        public static string GetAspx()
        {
            return m_strKeyProgram;
        }


        /// <summary>
        /// Exchanges one byte buffer with the remote program in a BinaryWriter/BinaryReader layout
        /// instead of a field map. The request holds a random code string, buffer version 1, option
        /// 0, the two coding flags, then a length and the bytes; the reply must start with the same
        /// code string, followed by a version, an error value, a coded flag, a length and the
        /// bytes. Returns true when a buffer was read, false on a code mismatch or on any
        /// exception, which is also shown in a message box.
        /// </summary>
        public static bool SyncTable(ref byte[] sendBuffer, bool bCodeSent, ref byte[] receiveBuffer, bool bCodeReturn)
        {
            // Created unconditionally here, unlike the methods with a bShowSecondThreadDlg
            // argument.
            SecondThreadDialog dlgThreadConnect = new SecondThreadDialog();

            try
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                
                string szCommand = "SyncTable";

                //assign values to parameters
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(m_strBaseUrl + m_strKeyProgram + "?" + szCommand);

				WebProxy wProxy = null;
                if (m_bUseProxy)
                { 
					string strProxyURI = string.Format("{0}:{1}", m_strProxyAddress, m_nProxyPort.ToString());
					wProxy = new WebProxy(strProxyURI, true);
					if (m_strProxyUsername.Length > 0)
					{
						wProxy.Credentials = new NetworkCredential(m_strProxyUsername, m_strProxyPassword);
					}
				
					objRequest.Proxy = wProxy;
				}
				
                // No ContentLength is set before writing, so buffering is enabled to let the
                // request collect the whole body before sending.
                objRequest.AllowWriteStreamBuffering = true;
                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";

                // With Unicode encoding, Write(string) sends a 7-bit encoded byte count and then
                // UTF-16 bytes; the reader below uses the same encoding so ReadString can read the
                // code back.
                BinaryWriter bw = new BinaryWriter(objRequest.GetRequestStream(), System.Text.Encoding.Unicode);

                System.Random rnd = new Random();
                string strCode = rnd.Next(9999).ToString();
                // Example: code "42" is written as the count byte 4 followed by four UTF-16 bytes,
                // then each Write(int) adds four little-endian bytes.
                bw.Write(strCode);


                int nBufferVersion = 1;
                bw.Write(nBufferVersion);

                int nOption = 0;
                bw.Write(nOption);

                // Each flag is written as one byte; the layout is purely positional, so the order
                // of these writes is the format.
                bw.Write(bCodeSent);
                bw.Write(bCodeReturn);

                // When bCodeSent is true the buffer is converted by Code_TransferBuffer first and
                // the converted length is sent; otherwise sendBuffer goes as is. Either way the
                // length precedes the bytes, e.g. a 300-byte buffer writes Int32 300 and then 300
                // bytes.
                if (bCodeSent)
                {
                    byte[] databufferout = null;
                    CUtilAccessDB.Code_TransferBuffer(ref sendBuffer, ref databufferout);
                    int nLength = databufferout.Length;

                    bw.Write(nLength);
                    bw.Write(databufferout);
                }
                else
                {
                    int nLength = sendBuffer.Length;
                    bw.Write(nLength);
                    bw.Write(sendBuffer);
                }

                // Closing the writer closes the request stream, which completes the buffered body
                // before GetResponse is called.
                bw.Close();


                BinaryReader br = new BinaryReader(objRequest.GetResponse().GetResponseStream(), System.Text.Encoding.Unicode);

                string strReadCode = br.ReadString();
                // A mismatched code returns false without any message, and receiveBuffer keeps
                // whatever the caller passed in.
                if (strReadCode != strCode)
                {
                    br.Close();
                    dlgThreadConnect.HideConnectDlg();
                    return false;
                }

                // The version and error values must be consumed to reach the coded flag; the
                // reply's own flag, not bCodeReturn, decides whether the bytes are decoded.
                int nVersionRead = br.ReadInt32();
                int nErrRead = br.ReadInt32();
                bool bCodeReceived = br.ReadBoolean();
                if (bCodeReceived)
                {
                    int nLengthRead = br.ReadInt32();
                    // The Int32 read just before sets how many bytes are taken, e.g. 120 reads the
                    // next 120 bytes, which are then turned into receiveBuffer by
                    // Decode_TransferBuffer.
                    byte[] databufferin = br.ReadBytes(nLengthRead);

                    CUtilAccessDB.Decode_TransferBuffer(ref databufferin, ref receiveBuffer);
                }
                else
                {
                    int nBufferLen = br.ReadInt32();
                    // Uncoded replies are stored directly, so receiveBuffer becomes a new array of
                    // the read length.
                    receiveBuffer = br.ReadBytes(nBufferLen);
                }
                br.Close();

                dlgThreadConnect.HideConnectDlg();
                return true;
            }
            catch (System.Exception err)
            {
                dlgThreadConnect.HideConnectDlg();

                // Message boxes are owned by MyValues.m_formParent when it is set and shown
                // without an owner otherwise; the same pattern recurs in the methods below.
                if (MyValues.m_formParent == null)
                    MessageBox.Show(err.Message);
                else
                    MessageBox.Show(MyValues.m_formParent, err.Message);

                return false;
            }
            finally
            {
                dlgThreadConnect.EndConnectDlg();
            }
        }

        /// <summary>
        /// Sends one SQL query with a database name and password and reads back a table. The reply
        /// body must begin with the ASCII bytes of "GetDataList"; the rest is handed to
        /// DeSerializeDB, which fills the rows, counts, column types and titles. When the prefix
        /// differs, the whole reply text is shown in a message box and false is returned;
        /// exceptions are shown the same way.
        /// </summary>
        public static bool GetDataList(string strSql, string strDB, string strPassword, ref System.Collections.ArrayList objArrArr, ref long nColCount, ref long nRowCount, ref string[] ArrTypes, ref string[] ArrTitles)
        {
            SecondThreadDialog dlgThreadConnect = new SecondThreadDialog();
            WebResponse objResponse = null;

            try
            {
				System.Net.ServicePointManager.Expect100Continue = false;
                
                // The password argument is passed through DecodeString before it is placed in the
                // "Pass" field, so callers hand over its coded form.
                strPassword = CoderDecoderClass.DecodeString(CodeType.Type1, strPassword);



                string szCommand = "GetDataList";

                //assign values to parameters
                System.Net.WebRequest objRequest = WebRequest.Create(m_strBaseUrl + m_strKeyProgram + "?" + szCommand);

				WebProxy wProxy = null;
                if (m_bUseProxy)
                { 
					string strProxyURI = string.Format("{0}:{1}", m_strProxyAddress, m_nProxyPort.ToString());
					wProxy = new WebProxy(strProxyURI, true);
					if (m_strProxyUsername.Length > 0)
					{
						wProxy.Credentials = new NetworkCredential(m_strProxyUsername, m_strProxyPassword);
					}
				
					objRequest.Proxy = wProxy;
				}
				
                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";


                // Fields sent: version, "command" with the SQL text, "DB", "Pass" and the random
                // "code"; this method checks only the reply's prefix, not its code.
                StringToStringDictionary mapParamToValue = new StringToStringDictionary();
                

                CoderDecoderClass coder = new CoderDecoderClass(INTERNETCONNECT_VERSION);

                mapParamToValue.Add(INTERNETCONNECT_VERSIONTITLE, INTERNETCONNECT_VERSION.ToString());
                mapParamToValue.Add("command", strSql);
                mapParamToValue.Add("DB", strDB);
                mapParamToValue.Add("Pass", strPassword);

                Random rnd = new Random();
                int tick = rnd.Next(9999);
                string strtick = tick.ToString();

                mapParamToValue.Add("code", strtick);
                char[] chdata = null;
                int nlength = 0;

                if (!coder.make_stream(ref mapParamToValue, ref chdata, ref nlength, true, CodeType.Type1, null, null))
                {
                    dlgThreadConnect.HideConnectDlg();

                    return false;
                }

                byte[] databuf = null;
                databuf = System.Text.Encoding.ASCII.GetBytes(chdata, 0, nlength);

                byte[] prefixbuf = null;
                // The command name serves as both the query string and the body prefix, and the
                // reply is expected to start with it too.
                prefixbuf = System.Text.Encoding.ASCII.GetBytes(szCommand);
                objRequest.ContentLength = prefixbuf.Length + databuf.Length;

                Stream st = objRequest.GetRequestStream();
                
                st.Write(prefixbuf, 0, prefixbuf.Length);
                st.Write(databuf, 0, databuf.Length);

                st.Close();

                objResponse = objRequest.GetResponse();
                
                BufferedStream bufStream = new BufferedStream(objResponse.GetResponseStream());


                // Reads one byte per prefix character and stops at the first difference. End of
                // stream yields -1, which never equals a character, so a short reply fails. Read
                // bytes are kept in strprefixTemp, including the first wrong one, so the error
                // text shown later starts from the reply's first byte: a reply "Error: login"
                // fails at 'E' against 'G' with strprefixTemp "E".
                string strprefixTemp = "";
                bool bprefixOK = true;
                for (int i = 0; i < szCommand.Length; i++)
                { 
                    int ich = bufStream.ReadByte();
                    if (ich != -1)
                    {
                        strprefixTemp += ((char)ich).ToString();
                    }

                    if (szCommand[i] != ich)
                    {
                        bprefixOK = false;
                        break;
                    }
                }

                if (bprefixOK)
                {
                    // The reader continues just after the prefix, and DeSerializeDB reads the
                    // table from there using the same Unicode encoding.
                    BinaryReader brTemp = new BinaryReader(bufStream, System.Text.Encoding.Unicode);
                        

                    // Its result becomes the method's result; the ref arguments hold whatever
                    // DeSerializeDB wrote.
                    bool bRetDeSerialize = CUtilAccessDB.DeSerializeDB(ref brTemp, ref objArrArr, ref nColCount, ref nRowCount, ref ArrTypes, ref ArrTitles);

                    objResponse.Close();

                    dlgThreadConnect.HideConnectDlg();

                    return bRetDeSerialize;
                }
                else
                {
                    // On a mismatch the rest of the reply is read to end of stream and appended,
                    // each byte mapped to one char, so the message box shows the reply as text.
                    while (true)
                    {
                        int ich = bufStream.ReadByte();
                        if (ich == -1)
                            break;
                        
                        strprefixTemp += ((char)ich).ToString();
                    }

                    objResponse.Close();

                    dlgThreadConnect.HideConnectDlg();

                    if (MyValues.m_formParent == null)
                        MessageBox.Show(strprefixTemp);
                    else
                        MessageBox.Show(MyValues.m_formParent, strprefixTemp);


                    return false;
                }
            }
            catch (System.Exception err)
            {
                // objResponse is declared outside the try block so the catch can close it when the
                // failure came after GetResponse.
                if (objResponse != null)
                    objResponse.Close();
                dlgThreadConnect.HideConnectDlg();

                if (MyValues.m_formParent == null)
                    MessageBox.Show(err.Message);
                else
                    MessageBox.Show(MyValues.m_formParent, err.Message);

                return false;
            }
            finally
            {
                dlgThreadConnect.EndConnectDlg();
            }
        }

        /// <summary>
        /// Same request as GetDataList for callers that only need the rows; the counts, types and
        /// titles are filled into locals and dropped.
        /// </summary>
        public static bool GetDataList2(string strSql, string strDB, string strPassword, ref System.Collections.ArrayList objArrArr)
        {
            long nColCount = 0;
            long nRowCount = 0;
            string[] ArrTypes = null;
            string[] ArrTitles = null;
            return GetDataList(strSql, strDB, strPassword, ref objArrArr, ref nColCount, ref nRowCount, ref ArrTypes, ref ArrTitles);
        }


        /// <summary>
        /// Posts a message and a file name under "LogMessage1" and ignores the reply content. True
        /// means encoding, sending and GetResponse completed without exception; false means
        /// make_stream failed or an exception was shown in a message box.
        /// </summary>
        public static bool WriteLogMessage(string strFileName, string strMessage)
        {
            SecondThreadDialog dlgThreadConnect = new SecondThreadDialog();

            try
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                
                string szCommand = "LogMessage1";

                //assign values to parameters
                System.Net.WebRequest objRequest = WebRequest.Create(m_strBaseUrl + m_strKeyProgram + "?" + szCommand);

				WebProxy wProxy = null;
                if (m_bUseProxy)
                { 
					string strProxyURI = string.Format("{0}:{1}", m_strProxyAddress, m_nProxyPort.ToString());
					wProxy = new WebProxy(strProxyURI, true);
					if (m_strProxyUsername.Length > 0)
					{
						wProxy.Credentials = new NetworkCredential(m_strProxyUsername, m_strProxyPassword);
					}
				
					objRequest.Proxy = wProxy;
				}
				
                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";


                StringToStringDictionary mapParamToValue = new StringToStringDictionary();

                CoderDecoderClass coder = new CoderDecoderClass(INTERNETCONNECT_VERSION);

                mapParamToValue.Add(INTERNETCONNECT_VERSIONTITLE, INTERNETCONNECT_VERSION.ToString());
                mapParamToValue.Add("Message", strMessage);
                mapParamToValue.Add("FileName", strFileName);

                Random rnd = new Random();
                int tick = rnd.Next(9999);
                string strtick = tick.ToString();

                mapParamToValue.Add("code", strtick);
                char[] chdata = null;
                int nlength = 0;

                if (!coder.make_stream(ref mapParamToValue, ref chdata, ref nlength, true, CodeType.Type1, null, null))
                {
                    dlgThreadConnect.HideConnectDlg();
                    return false;
                }

                byte[] databuf = null;
                databuf = System.Text.Encoding.ASCII.GetBytes(chdata, 0, nlength);

                byte[] prefixbuf = null;
                prefixbuf = System.Text.Encoding.ASCII.GetBytes(szCommand);
                objRequest.ContentLength = prefixbuf.Length + databuf.Length;

                Stream st = objRequest.GetRequestStream();

                st.Write(prefixbuf, 0, prefixbuf.Length);
                st.Write(databuf, 0, databuf.Length);

                st.Close();

                // The response is opened only to complete the exchange and is closed without
                // reading it.
                WebResponse objResponse = objRequest.GetResponse();
                
                objResponse.Close();

                dlgThreadConnect.HideConnectDlg();

                return true;
            }
            catch (System.Exception err)
            {
                dlgThreadConnect.HideConnectDlg();

                if (MyValues.m_formParent == null)
                    MessageBox.Show(err.Message);
                else
                    MessageBox.Show(MyValues.m_formParent, err.Message);

                return false;
            }
            finally
            {
                dlgThreadConnect.EndConnectDlg();
            }
        }


        /// <summary>
        /// Runs DoCommandsVal with no extra values; its arrStrValReturn stays null because nothing
        /// is sent under b keys.
        /// </summary>
        public static bool DoCommands(string[] arrStrSql, string strDB, string strPassword, ref int nRowsAffected)
        {
            string[] arrStrValReturn = null;

            return DoCommandsVal(arrStrSql, strDB, strPassword, ref nRowsAffected, null, ref arrStrValReturn);
        }

        /// <summary>
        /// Sends a list of SQL statements and optional string values, then reads back the affected
        /// row count and the values. Statements go out as c1..cN and values as b1..bM in array
        /// order; the reply must parse with status "ACCEPTED" and the same code. On success
        /// nRowsAffected comes from "modifyrows", and each bK is copied back to position K-1.
        /// </summary>
        public static bool DoCommandsVal(string[] arrStrSql, string strDB, string strPassword, ref int nRowsAffected, string[] arrStrVals, ref string[] arrStrValReturn)
        {
            SecondThreadDialog dlgThreadConnect = new SecondThreadDialog();
            // Cleared first, so every failing path reports 0 rows.
            nRowsAffected = 0;
            try
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                
				strPassword = CoderDecoderClass.DecodeString(CodeType.Type1, strPassword);

                string szCommand = "DoCommands";

                //assign values to parameters
                System.Net.WebRequest objRequest = WebRequest.Create(m_strBaseUrl + m_strKeyProgram + "/?" + szCommand);

				WebProxy wProxy = null;
                if (m_bUseProxy)
                { 
					string strProxyURI = string.Format("{0}:{1}", m_strProxyAddress, m_nProxyPort.ToString());
					wProxy = new WebProxy(strProxyURI, true);
					if (m_strProxyUsername.Length > 0)
					{
						wProxy.Credentials = new NetworkCredential(m_strProxyUsername, m_strProxyPassword);
					}
				
					objRequest.Proxy = wProxy;
				}
				
                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";


                StringToStringDictionary mapParamToValue = new StringToStringDictionary();

                mapParamToValue.Add(INTERNETCONNECT_VERSIONTITLE, INTERNETCONNECT_VERSION.ToString());
                mapParamToValue.Add("DB", strDB);
                mapParamToValue.Add("Pass", strPassword);

                int i;
                string strlableTemp;
                
                // Labels are one-based: arrStrSql {"A","B"} yields c1="A" and c2="B". A null array
                // sends no c fields, and no count field is sent either.
                if (arrStrSql != null)
                {
                    for (i = 0; i < arrStrSql.Length; i++)
                    {
                        strlableTemp = string.Format("c{0}",i+1);

                        mapParamToValue.Add(strlableTemp, arrStrSql[i]);
                    }
                }

                if (arrStrVals != null)
                {
                    for (i = 0; i < arrStrVals.Length; i++)
                    {
                        strlableTemp = string.Format("b{0}", i + 1);

                        mapParamToValue.Add(strlableTemp, arrStrVals[i]);
                    }
                }

                Random rnd = new Random();
                int tick = rnd.Next(9999);
                string strtick = tick.ToString();

                mapParamToValue.Add("code", strtick);
                char[] chdata = null;
                int nlength = 0;

                CoderDecoderClass coder = new CoderDecoderClass(INTERNETCONNECT_VERSION);
                if (!coder.make_stream(ref mapParamToValue, ref chdata, ref nlength, true, CodeType.Type1, null, null))
                {
                    dlgThreadConnect.HideConnectDlg();
                    return false;
                }

                byte[] databuf = null;
                databuf = System.Text.Encoding.ASCII.GetBytes(chdata, 0, nlength);

                byte[] prefixbuf = null;
                prefixbuf = System.Text.Encoding.ASCII.GetBytes(szCommand);
                objRequest.ContentLength = prefixbuf.Length + databuf.Length;

                Stream st = objRequest.GetRequestStream();

                st.Write(prefixbuf, 0, prefixbuf.Length);
                st.Write(databuf, 0, databuf.Length);

                st.Close();

                // Any HTTP failure from GetResponse goes to the catch block and is shown as the
                // exception message.
                WebResponse objResponse = objRequest.GetResponse();
               
                BufferedStream bufStream = new BufferedStream(objResponse.GetResponseStream());


                StringToStringDictionary mapParamToValueIn = new StringToStringDictionary();

                CoderDecoderClass coder1 = new CoderDecoderClass(INTERNETCONNECT_VERSION);
                // The reply must begin with "DoCommands", the same prefix that was posted;
                // parse_stream fills mapParamToValueIn from the rest.
                if (coder1.parse_stream(szCommand, bufStream, ref mapParamToValueIn, true, CodeType.Type1, null))
                {
                    // Both keys must exist before indexing, and status must be exactly "ACCEPTED";
                    // any other reply goes to the message branch, which shows the coder's
                    // m_strLastParseStream text.
                    if (mapParamToValueIn.Contains("status") && mapParamToValueIn.Contains("code") && mapParamToValueIn["status"] == "ACCEPTED" && mapParamToValueIn["code"] == strtick )
                    {
                        if (mapParamToValueIn.Contains("modifyrows"))
                        {
                            strlableTemp = mapParamToValueIn["modifyrows"];

                            // Writes into nRowsAffected; if "modifyrows" is absent it stays 0 from
                            // the start of the method.
                            Util1.ConvertToInt32(strlableTemp, ref nRowsAffected, true); 
                        }


                        if (arrStrVals != null)
                        { 
                            // One slot per value sent, filled by position: two values sent and
                            // only b1 returned as "x" give {"x", ""}. When arrStrVals is null,
                            // arrStrValReturn is left as the caller passed it.
                            arrStrValReturn = new string[arrStrVals.Length];
                            for (i = 0; i < arrStrVals.Length; i++)
                            {
                                strlableTemp = string.Format("b{0}", i + 1);

                                if(mapParamToValueIn.Contains(strlableTemp)) 
                                {
                                    arrStrValReturn[i] = mapParamToValueIn[strlableTemp];
                                }
                                else
                                {
                                    arrStrValReturn[i] = "";
                                }
                            }
                        }
                        
                        
                        objResponse.Close();

                        dlgThreadConnect.HideConnectDlg();

                        return true;
                    }
                    else
                    {
                        objResponse.Close();

                        dlgThreadConnect.HideConnectDlg();

                        if (MyValues.m_formParent == null)
                            MessageBox.Show(coder1.m_strLastParseStream);
                        else
                            MessageBox.Show(MyValues.m_formParent, coder1.m_strLastParseStream);


                        return false;
                    }
                }
                else
                {
                    objResponse.Close();

                    dlgThreadConnect.HideConnectDlg();

                    if (MyValues.m_formParent == null)
                        MessageBox.Show(coder1.m_strLastParseStream);
                    else
                        MessageBox.Show(MyValues.m_formParent, coder1.m_strLastParseStream);


                    return false;
                }
            }
            catch (System.Exception err)
            {
                dlgThreadConnect.HideConnectDlg();

                if (MyValues.m_formParent == null)
                    MessageBox.Show(err.Message);
                else
                    MessageBox.Show(MyValues.m_formParent, err.Message);

                return false;
            }
            finally
            {
                dlgThreadConnect.EndConnectDlg();
            }
        }

        /// <summary>
        /// Calls DoCommandsGeneral_Web_basic with the fixed base address and page, using
        /// "SqlCommGeneral" as both the query and the reply prefix.
        /// </summary>
        public static bool DoCommandsGeneral_Web(bool bShowSecondThreadDlg, ref int nErrorCode, ref string strErrorMsg, string[] arrStrSql, int[] arrSqlType, ref object[] arrReturnSqlResults, string strDB, string strPassword, ref Int64 nRowsAffected, string[] arrStrSqlVals, ref System.Collections.ArrayList[] arrArrValReturns, ref object[] ArrArrTitles)
        {
            string szCheck = "SqlCommGeneral";
            return DoCommandsGeneral_Web_basic(bShowSecondThreadDlg, szCheck, m_strBaseUrl, m_strKeyProgram, ref nErrorCode, ref strErrorMsg, arrStrSql, arrSqlType, ref arrReturnSqlResults, strDB, strPassword, ref nRowsAffected, arrStrSqlVals, ref arrArrValReturns, ref ArrArrTitles);
        }


        /// <summary>
        /// Sends statements with a type number for each and optional values, then reads a binary
        /// reply holding scalar results, result tables and a row count. Errors are not shown here;
        /// their text goes into strErrorMsg. nErrorCode is set to 0 in the try block and not
        /// changed afterward. Returns true when the reply starts with strCheck and its parts were
        /// read without exception.
        /// </summary>
        public static bool DoCommandsGeneral_Web_basic(bool bShowSecondThreadDlg, string strCheck, string strBaseUrl, string strKeyProgram, ref int nErrorCode, ref string strErrorMsg, string[] arrStrSql, int[] arrSqlType, ref object[] arrReturnSqlResults, string strDB, string strPassword, ref Int64 nRowsAffected, string[] arrStrSqlVals, ref System.Collections.ArrayList[] arrArrValReturns, ref object[] ArrArrTitles)
        {
            SecondThreadDialog dlgThreadConnect = null;
            if (bShowSecondThreadDlg)
            {
                // The dialog is optional, and every later use is guarded by a null check.
                dlgThreadConnect = new SecondThreadDialog();
            }
            System.Net.WebResponse objResponse = null;

            nRowsAffected = 0;

            try
            {
                System.Net.ServicePointManager.Expect100Continue = false;
                
                strPassword = CoderDecoderClass.DecodeString(CodeType.Type1, strPassword);
                
                nErrorCode = 0;

                nRowsAffected = 0;

                //assign values to parameters
                System.Net.WebRequest objRequest = WebRequest.Create(new Uri(strBaseUrl + strKeyProgram + "/?" + strCheck));

				WebProxy wProxy = null;
                if (m_bUseProxy)
                { 
					string strProxyURI = string.Format("{0}:{1}", m_strProxyAddress, m_nProxyPort.ToString());
					wProxy = new WebProxy(strProxyURI, true);
					if (m_strProxyUsername.Length > 0)
					{
						wProxy.Credentials = new NetworkCredential(m_strProxyUsername, m_strProxyPassword);
					}
				
					objRequest.Proxy = wProxy;
				}
				
                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";

                StringToStringDictionary mapParamToValueIn = new StringToStringDictionary();

                mapParamToValueIn.Add(INTERNETCONNECT_VERSIONTITLE, INTERNETCONNECT_VERSION.ToString());
                mapParamToValueIn.Add("DB", strDB);
                mapParamToValueIn.Add("Pass", strPassword);
                // AppCode is added only for a name longer than one character, as in the first
                // InternetCall_Function_Direct.
                if (MyAppData.MyConstants.m_strAppCodeName.Length > 1)
                    mapParamToValueIn.Add("AppCode", MyAppData.MyConstants.m_strAppCodeName);

                int i;
                string strlableTemp;

                // Statements are sent only when both arrays exist and have equal length, as SLen
                // plus S1..Sn and T1..Tn; {"q1","q2"} with {0,1} gives SLen=2, S1="q1", T1="0",
                // S2="q2", T2="1". A null array or a length mismatch sends SLen=0 and no
                // statements.
                if (arrStrSql != null && arrSqlType != null && arrStrSql.Length == arrSqlType.Length )
                {
                    mapParamToValueIn.Add("SLen", arrStrSql.Length.ToString());
                    for (i = 0; i < arrStrSql.Length; i++)
                    {
                        strlableTemp = string.Format("S{0}", i + 1);
                        mapParamToValueIn.Add(strlableTemp, arrStrSql[i]);

                        strlableTemp = string.Format("T{0}", i + 1);
                        mapParamToValueIn.Add(strlableTemp, arrSqlType[i].ToString());
                    }
                }
                else
                {
                    mapParamToValueIn.Add("SLen", "0");
                }

                int nValLen = 0;
                // bLen holds the value count, or "0" for a null array, followed by b1..bM.
                if (arrStrSqlVals != null)
                {
                    nValLen = arrStrSqlVals.Length;
                    mapParamToValueIn.Add("bLen", nValLen.ToString());
                    for (i = 0; i < nValLen; i++)
                    {
                        strlableTemp = string.Format("b{0}", i + 1);
                        mapParamToValueIn.Add(strlableTemp, arrStrSqlVals[i]);
                    }
                }
                else
                {
                    mapParamToValueIn.Add("bLen", "0");
                }
                
                Random rnd = new Random();
                int tick = rnd.Next(9999);
                string strtick = tick.ToString();

                mapParamToValueIn.Add("code", strtick);
                char[] chdata = null;
                int nlength = 0;

                CoderDecoderClass coder = new CoderDecoderClass(INTERNETCONNECT_VERSION);
                if (!coder.make_stream(ref mapParamToValueIn, ref chdata, ref nlength, true, CodeType.Type1, null, null))
                {
                    if (dlgThreadConnect != null)
                        dlgThreadConnect.HideConnectDlg();

                    return false;
                }

                byte[] databuf = null;
                databuf = System.Text.Encoding.ASCII.GetBytes(chdata, 0, nlength);

                byte[] prefixbuf = null;
                // strCheck is the body prefix here and also the prefix the reply must start with.
                prefixbuf = System.Text.Encoding.ASCII.GetBytes(strCheck);
                objRequest.ContentLength = prefixbuf.Length + databuf.Length;

                Stream st = objRequest.GetRequestStream();

                st.Write(prefixbuf, 0, prefixbuf.Length);
                st.Write(databuf, 0, databuf.Length);
                st.Close();
                
                // now read the return
                objResponse = objRequest.GetResponse();
                BufferedStream bufStream = new BufferedStream(objResponse.GetResponseStream());


                string strprefixTemp = "";
                bool bprefixOK = true;
                // Same byte-by-byte prefix check as in GetDataList: a short or different reply
                // fails at its first mismatching byte, which stays in strprefixTemp.
                for (i = 0; i < strCheck.Length; i++)
                {
                    int ich = bufStream.ReadByte();
                    if (ich != -1)
                    {
                        strprefixTemp += ((char)ich).ToString();
                    }

                    if (strCheck[i] != ich)
                    {
                        bprefixOK = false;
                        break;
                    }
                }

                if (bprefixOK)
                {
                    BinaryReader brTemp = new BinaryReader(bufStream, System.Text.Encoding.Unicode);

                    // Reply layout after the prefix, read in order with a Unicode BinaryReader:
                    // two Int64 header values consumed here, an Int64 count of scalar results each
                    // preceded by an Int32 TypeCode, an Int64 count of tables each read by
                    // DeSerializeDB, and a trailing Int64 row count.
                    long nQueryReturnLen = brTemp.ReadInt64();
                    long nAllRowCount = brTemp.ReadInt64();
                    long nRetArrLen = brTemp.ReadInt64();


                    // With a count of 0, arrReturnSqlResults is not replaced and keeps the
                    // caller's array. Each element is read by Bin_Read according to its TypeCode;
                    // for example a code of 9 is TypeCode.Int32.
                    if (nRetArrLen > 0)
                    {
                        arrReturnSqlResults = new object[nRetArrLen];
                        for (i = 0; i < nRetArrLen; i++)
                        {
                            System.TypeCode eType = (TypeCode)brTemp.ReadInt32();

                            CUtilAccessDB.Bin_Read(ref brTemp, ref arrReturnSqlResults[i], eType);
                        }
                    }


                    long nQueryArrLen = brTemp.ReadInt64();
                    if (nQueryArrLen > 0)
                    {
                        // Each table goes into its own ArrayList slot and its titles into
                        // ArrArrTitles at the same index; the counts and types for each table are
                        // reset before each read and then dropped.
                        arrArrValReturns = new System.Collections.ArrayList[nQueryArrLen];
                        ArrArrTitles = new object[nQueryArrLen];

                        long nRowCountGet = 0;
                        long nColCountGet = 0;
                        string[] arrStrType = null;
                        string[] arrStrTitles = null;
                        for (i = 0; i < nQueryArrLen; i++)
                        {
                            arrStrType = null;
                            arrStrTitles = null;
                            nRowCountGet = 0;
                            nColCountGet = 0;

                            CUtilAccessDB.DeSerializeDB(ref brTemp, ref arrArrValReturns[i], ref nColCountGet, ref nRowCountGet, ref arrStrType, ref arrStrTitles);

                            ArrArrTitles[i] = arrStrTitles;
                        }
                    }

                    // The trailing row count is optional: a reply that ends before it throws
                    // inside this inner try, which is swallowed, so nRowsAffected stays 0 and the
                    // method still returns true.
                    try
                    {
                        nRowsAffected = brTemp.ReadInt64();
                    }
                    catch (System.Exception)
                    {
                    }

                    objResponse.Close();

                    if (dlgThreadConnect != null)
                        dlgThreadConnect.HideConnectDlg();

                    return true;
                }
                else
                {
                    // On a prefix mismatch the whole reply text goes to strErrorMsg and no message
                    // box is shown.
                    while (true)
                    {
                        int ich = bufStream.ReadByte();
                        if (ich == -1)
                            break;

                        strprefixTemp += ((char)ich).ToString();
                    }

                    objResponse.Close();

                    if (dlgThreadConnect != null)
                        dlgThreadConnect.HideConnectDlg();

                    strErrorMsg = strprefixTemp;

                    return false;
                }
                
            }
            catch (System.Exception err)
            {
                if (objResponse != null)
                    objResponse.Close();
                if (dlgThreadConnect != null)
                    dlgThreadConnect.HideConnectDlg();

                strErrorMsg = err.Message;

                return false;
            }
            finally
            {
                if (dlgThreadConnect != null)
                    dlgThreadConnect.EndConnectDlg();
            }
        }


        /// <summary>
        /// Posts characters the caller has already prepared under the prefix strCheck and returns
        /// the reply text after that prefix. strKeyProgram is appended directly after the base,
        /// then "/?" and strCommand. On a prefix match strReturnData holds the rest of the reply
        /// and strErrorMsg is untouched; on a mismatch strErrorMsg holds the reply text; on an
        /// exception it holds the exception message.
        /// </summary>
        public static bool SendWebCommands_basic(string strBaseUrl, string strKeyProgram, string strCommand, ref int nErrorCode, ref string strErrorMsg, string strCheck, char[] szData, int nDataLen, ref string strReturnData )
        {
            // A null or empty base falls back to m_strBaseUrl, so callers can pass "" to use the
            // default address.
            if (strBaseUrl == null || strBaseUrl.Length == 0)
            {
                strBaseUrl = m_strBaseUrl;
            }

            // Cleared first, so every failing path returns an empty reply.
            strReturnData = "";

            SecondThreadDialog dlgThreadConnect = new SecondThreadDialog();

            try
            {
                nErrorCode = 0;

                System.Net.ServicePointManager.Expect100Continue = false;

                //assign values to parameters
                System.Net.WebRequest objRequest = WebRequest.Create(new Uri(strBaseUrl + strKeyProgram + "/?" + strCommand));

                WebProxy wProxy = null;
                if (m_bUseProxy)
                {
                    string strProxyURI = string.Format("{0}:{1}", m_strProxyAddress, m_nProxyPort.ToString());
                    wProxy = new WebProxy(strProxyURI, true);
                    if (m_strProxyUsername.Length > 0)
                    {
                        wProxy.Credentials = new NetworkCredential(m_strProxyUsername, m_strProxyPassword);
                    }

                    objRequest.Proxy = wProxy;
                }



                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";

                byte[] databuf = null;
                // Only the first nDataLen characters of szData are sent; a 500-character array
                // with nDataLen 120 sends 120 bytes.
                databuf = System.Text.Encoding.ASCII.GetBytes(szData, 0, nDataLen);

                byte[] prefixbuf = null;
                prefixbuf = System.Text.Encoding.ASCII.GetBytes(strCheck);
                objRequest.ContentLength = prefixbuf.Length + databuf.Length;

                Stream st = objRequest.GetRequestStream();

                st.Write(prefixbuf, 0, prefixbuf.Length);
                st.Write(databuf, 0, databuf.Length);
                st.Close();



                // now read the return
                System.Net.WebResponse objResponse = objRequest.GetResponse();
                BufferedStream bufStream = new BufferedStream(objResponse.GetResponseStream());




                string strprefixTemp = "";
                bool bprefixOK = true;
                // Same byte-by-byte prefix check as the other methods; a reply shorter than
                // strCheck fails on the -1 end-of-stream value.
                for (int i = 0; i < strCheck.Length; i++)
                {
                    int ich = bufStream.ReadByte();
                    if (ich != -1)
                    {
                        strprefixTemp += ((char)ich).ToString();
                    }

                    if (strCheck[i] != ich)
                    {
                        bprefixOK = false;
                        break;
                    }
                }

                if (bprefixOK)
                {
                    strReturnData = "";
                    // Bytes after the prefix are turned into characters one at a time until end of
                    // stream, so each byte becomes one char from 0 to 255.
                    while (true)
                    {
                        int ich = bufStream.ReadByte();
                        if (ich == -1)
                            break;

                        strReturnData += ((char)ich).ToString();
                    }


                    objResponse.Close();

                    dlgThreadConnect.HideConnectDlg();

                    return true;
                }
                else
                {
                    while (true)
                    {
                        int ich = bufStream.ReadByte();
                        if (ich == -1)
                            break;

                        strprefixTemp += ((char)ich).ToString();
                    }

                    objResponse.Close();

                    dlgThreadConnect.HideConnectDlg();

                    strErrorMsg = strprefixTemp;

                    return false;
                }
            }
            catch (System.Exception err)
            {
                dlgThreadConnect.HideConnectDlg();

                strErrorMsg = err.Message;

                return false;
            }
            finally
            {
                dlgThreadConnect.EndConnectDlg();
            }
        }

        
        /// <summary>
        /// Posts strMapIn to strBaseUrl/szPath/?strCommand and returns the reply fields in
        /// strMapOut. nErrorCode is 0 on success, 1 when the reply does not parse or its code
        /// differs, and 2 on an exception; every failure also shows a "Failed to login." message
        /// box. bCodeSent and bDeCodeReceived are passed to the coder for the outgoing and incoming
        /// sides.
        /// </summary>
        public static bool InternetCall_Function_Direct(string strBaseUrl, string szPath, string strCommand, ref StringToStringDictionary strMapIn, ref StringToStringDictionary strMapOut, bool bCodeSent, bool bDeCodeReceived, ref int nErrorCode, ref string strErrorMsg, string strContentPrefix, string strAgentName)
        {
            // The code and version fields are written into the caller's map before encoding; the
            // version here is the literal "5", not INTERNETCONNECT_VERSION.
            Random rnd = new Random();
            string strCode = rnd.Next(9999).ToString();

            strMapIn["code"] = strCode;
            strMapIn[INTERNETCONNECT_VERSIONTITLE] = "5";

            char[] chdata = null;
            int nlength = 0;

            CoderDecoderClass coder = new CoderDecoderClass();
            coder.make_stream(ref strMapIn, ref chdata, ref nlength, bCodeSent, CodeType.Type1, null, null);



            // A null or empty base falls back to m_strBaseUrl, as in SendWebCommands_basic.
            if (strBaseUrl == null || strBaseUrl.Length == 0)
            {
                strBaseUrl = m_strBaseUrl;
            }

            SecondThreadDialog dlgThreadConnect = new SecondThreadDialog();

            try
            {
                nErrorCode = 0;

                System.Net.ServicePointManager.Expect100Continue = false;

                //assign values to parameters
                System.Net.WebRequest objRequest = WebRequest.Create(new Uri(strBaseUrl + "/" + szPath + "/?" + strCommand));

                WebProxy wProxy = null;
                if (m_bUseProxy)
                {
                    string strProxyURI = string.Format("{0}:{1}", m_strProxyAddress, m_nProxyPort.ToString());
                    wProxy = new WebProxy(strProxyURI, true);
                    if (m_strProxyUsername.Length > 0)
                    {
                        wProxy.Credentials = new NetworkCredential(m_strProxyUsername, m_strProxyPassword);
                    }

                    objRequest.Proxy = wProxy;
                }



                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-psim-encoded";

                byte[] databuf = null;
                databuf = System.Text.Encoding.ASCII.GetBytes(chdata, 0, nlength);

                byte[] prefixbuf = null;
                prefixbuf = System.Text.Encoding.ASCII.GetBytes(strContentPrefix);
                objRequest.ContentLength = prefixbuf.Length + databuf.Length;

                Stream st = objRequest.GetRequestStream();

                st.Write(prefixbuf, 0, prefixbuf.Length);
                st.Write(databuf, 0, databuf.Length);

                st.Close();

                System.Net.WebResponse objResponse = objRequest.GetResponse();

                BufferedStream bufStream = new BufferedStream(objResponse.GetResponseStream());

                // The reply coder is built with 0, while the request coder above uses the
                // parameterless constructor.
                CoderDecoderClass coder1 = new CoderDecoderClass(0);
                if (coder1.parse_stream(strContentPrefix, bufStream, ref strMapOut, bDeCodeReceived, CodeType.Type1, null))
                {
                    strMapOut.CopyToString(",", "|");
                    
                    // Only the code is compared; no "status" field is required for success in this
                    // overload.
                    if (strMapOut.Contains("code") && strMapOut["code"] == strCode)
                    {
                        nErrorCode = 0;
                        objResponse.Close();
                        dlgThreadConnect.HideConnectDlg();

                        return true;
                    }

                    // A parsed reply with a missing or different code gives error code 1 and shows
                    // the coder's last parse text.
                    nErrorCode = 1;
                    strErrorMsg = coder1.m_strLastParseStream;
                    MessageBox.Show("Failed to login. " + coder1.m_strLastParseStream);
                    objResponse.Close();
                    dlgThreadConnect.HideConnectDlg();
                    return false;
                }
                else
                {
                    nErrorCode = 1;
                    strErrorMsg = coder1.m_strLastParseStream;
                    MessageBox.Show("Failed to login. " + coder1.m_strLastParseStream);
                    objResponse.Close();
                    dlgThreadConnect.HideConnectDlg();
                    return false;
                }

            }
            catch (System.Exception err)
            {
                dlgThreadConnect.HideConnectDlg();

                // Exceptions, including HTTP failures from GetResponse, give error code 2 with the
                // exception message.
                nErrorCode = 2;

                strErrorMsg = err.Message;

                MessageBox.Show("Failed to login. " + strErrorMsg);

                return false;
            }
            finally
            {
                dlgThreadConnect.EndConnectDlg();
            }
        }


        /// <summary>
        /// Sends the mail fields as one encoded map through SendWebCommands_basic to page
        /// "pa.aspx", with "SendEmail1" as both command and prefix and the default base address.
        /// Any error text from that call is shown in a message box and false is returned; otherwise
        /// the result is true only when the reply text starts with "status=MailSent".
        /// </summary>
        public static bool SendEmail_Ralrorix(string strFromEmail, string strFromPassword, string strFromName, string strToEmail, string strUserName, string strSubject, string strBody, bool bBodyIsHtml)
        {
            StringToStringDictionary mapParamToValue = new StringToStringDictionary();
            mapParamToValue.Add("FromEmail", strFromEmail);
            mapParamToValue.Add("FromPassword", strFromPassword);
            mapParamToValue.Add("FromName", strFromName);
            mapParamToValue.Add("ToEmail", strToEmail);
            mapParamToValue.Add("ToName", strUserName);
            mapParamToValue.Add("Subject", strSubject);
            mapParamToValue.Add("Body", strBody);
            // The HTML flag is sent as "1" or "0".
            mapParamToValue.Add("HTMLmail", bBodyIsHtml? "1":"0");

            CoderDecoderClass coder = new CoderDecoderClass();
            char[] cHData = null;
            int nlength = 0;
            coder.make_stream(ref mapParamToValue, ref cHData, ref nlength, true, CodeType.Type1, null, null);

            int nErrorCode = 0;
            string strLog = "";
            string strReturnData = "";
            // Success is judged from strLog and strReturnData rather than from the return value;
            // SendWebCommands_basic writes its error text only on failure, so an empty strLog
            // means the prefix matched.
            SendWebCommands_basic("", "pa.aspx", "SendEmail1", ref nErrorCode, ref strLog, "SendEmail1", cHData, nlength, ref strReturnData);
            if (strLog.Length > 0)
            {
                if (MyValues.m_formParent == null)
                    MessageBox.Show(strLog);
                else
                    MessageBox.Show(MyValues.m_formParent, strLog);

                return false;
            }
            else
            {
                if (strReturnData.StartsWith("status=MailSent"))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
        }
        #region "store RALRORIX data to webserver"

        
        /// <summary>
        /// Stores a named value for an ID on the remote program. The query and reply prefix are
        /// "SetData" plus strDataName, e.g. "SetDataColor" for "Color". The map carries the
        /// version, ID and code, while the name and value are handed to make_stream as its last two
        /// arguments rather than added as map fields. Returns true only for a reply that parses
        /// with status "ACCEPTED" and the same code; failures are shown in a message box.
        /// </summary>
        public static bool Web_SetData(string strKeyID, string strDataName, string strDataValue)
        {
            System.Net.ServicePointManager.Expect100Continue = false;
            
            string szCommand = "SetData" + strDataName;

            SecondThreadDialog dlgThreadConnect = new SecondThreadDialog();

            try
            {
                //assign values to parameters
                System.Net.WebRequest objRequest = WebRequest.Create(m_strBaseUrl + m_strKeyProgram + "/?" + szCommand);

                WebProxy wProxy = null;
                if (UtilWeb.m_bUseProxy)
                {
                    string strProxyURI = string.Format("{0}:{1}", UtilWeb.m_strProxyAddress, UtilWeb.m_nProxyPort.ToString());
                    wProxy = new WebProxy(strProxyURI, true);
                    if (UtilWeb.m_strProxyUsername.Length > 0)
                    {
                        wProxy.Credentials = new NetworkCredential(UtilWeb.m_strProxyUsername, UtilWeb.m_strProxyPassword);
                    }

                    objRequest.Proxy = wProxy;
                }

                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";


                StringToStringDictionary mapParamToValue = new StringToStringDictionary();

                mapParamToValue.Add(INTERNETCONNECT_VERSIONTITLE, INTERNETCONNECT_VERSION.ToString());
                mapParamToValue.Add("ID", strKeyID);

                Random rnd = new Random();
                int tick = rnd.Next(9999);
                string strtick = tick.ToString();


                mapParamToValue.Add("code", strtick);
                char[] chdata = null;
                int nlength = 0;

                CoderDecoderClass coder = new CoderDecoderClass(INTERNETCONNECT_VERSION);
                // Unlike the other calls, make_stream receives strDataName and strDataValue here
                // instead of null, null.
                if (!coder.make_stream(ref mapParamToValue, ref chdata, ref nlength, true, CodeType.Type1, strDataName, strDataValue))
                {
                    dlgThreadConnect.HideConnectDlg();

                    return false;
                }


                byte[] databuf = null;
                databuf = System.Text.Encoding.ASCII.GetBytes(chdata, 0, nlength);

                byte[] prefixbuf = null;
                prefixbuf = System.Text.Encoding.ASCII.GetBytes(szCommand);
                objRequest.ContentLength = prefixbuf.Length + databuf.Length;

                Stream st = objRequest.GetRequestStream();

                st.Write(prefixbuf, 0, prefixbuf.Length);
                st.Write(databuf, 0, databuf.Length);

                st.Close();

                WebResponse objResponse = objRequest.GetResponse();

                BufferedStream bufStream = new BufferedStream(objResponse.GetResponseStream());


                StringToStringDictionary mapParamToValueIn = new StringToStringDictionary();

                CoderDecoderClass coder1 = new CoderDecoderClass(INTERNETCONNECT_VERSION);
                // The reply must begin with the same "SetData" plus name prefix that was posted.
                if (coder1.parse_stream(szCommand, bufStream, ref mapParamToValueIn, true, CodeType.Type1, null))
                {
                    if (mapParamToValueIn.Contains("status") && mapParamToValueIn.Contains("code") && mapParamToValueIn["status"] == "ACCEPTED" && mapParamToValueIn["code"] == strtick)
                    {

                        objResponse.Close();

                        dlgThreadConnect.HideConnectDlg();

                        return true;
                    }
                    else
                    {
                        objResponse.Close();

                        dlgThreadConnect.HideConnectDlg();

                        if (MyValues.m_formParent == null)
                            MessageBox.Show(coder1.m_strLastParseStream);
                        else
                            MessageBox.Show(MyValues.m_formParent, coder1.m_strLastParseStream);


                        return false;
                    }
                }
                else
                {
                    objResponse.Close();

                    dlgThreadConnect.HideConnectDlg();

                    if (MyValues.m_formParent == null)
                        MessageBox.Show(coder1.m_strLastParseStream);
                    else
                        MessageBox.Show(MyValues.m_formParent, coder1.m_strLastParseStream);


                    return false;
                }
            }
            catch (System.Exception err)
            {
                dlgThreadConnect.HideConnectDlg();

                if (MyValues.m_formParent == null)
                    MessageBox.Show(err.Message);
                else
                    MessageBox.Show(MyValues.m_formParent, err.Message);

                return false;
            }
            finally
            {
                dlgThreadConnect.EndConnectDlg();
            }
        }

        /// <summary>
        /// Reads a named value for an ID. The query and prefix are "GetData" plus strDataName; the
        /// request map holds strDataName as a key, and parse_stream receives the name too. On an
        /// accepted reply with a matching code, strDataValue takes the field of that name, or stays
        /// "" if the reply lacks it; on failure it is "" and a message box is shown.
        /// </summary>
        public static bool Web_GetData(string strKeyID, string strDataName, ref string strDataValue)
        {
            System.Net.ServicePointManager.Expect100Continue = false;
            
            // Cleared first, so every failing path leaves strDataValue empty.
            strDataValue = "";

            string szCommand = "GetData" + strDataName;
            SecondThreadDialog dlgThreadConnect = new SecondThreadDialog();

            try
            {
                //assign values to parameters
                System.Net.WebRequest objRequest = WebRequest.Create(m_strBaseUrl + m_strKeyProgram + "/?" + szCommand);

                WebProxy wProxy = null;
                if (UtilWeb.m_bUseProxy)
                {
                    string strProxyURI = string.Format("{0}:{1}", UtilWeb.m_strProxyAddress, UtilWeb.m_nProxyPort.ToString());
                    wProxy = new WebProxy(strProxyURI, true);
                    if (UtilWeb.m_strProxyUsername.Length > 0)
                    {
                        wProxy.Credentials = new NetworkCredential(UtilWeb.m_strProxyUsername, UtilWeb.m_strProxyPassword);
                    }

                    objRequest.Proxy = wProxy;
                }


                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";


                StringToStringDictionary mapParamToValue = new StringToStringDictionary();

                mapParamToValue.Add(INTERNETCONNECT_VERSIONTITLE, INTERNETCONNECT_VERSION.ToString());
                mapParamToValue.Add("ID", strKeyID);
                // strDataValue was cleared above, so the named field goes out with an empty value.
                mapParamToValue.Add(strDataName, strDataValue);


                Random rnd = new Random();
                int tick = rnd.Next(9999);
                string strtick = tick.ToString();

                mapParamToValue.Add("code", strtick);
                char[] chdata = null;
                int nlength = 0;

                CoderDecoderClass coder = new CoderDecoderClass(INTERNETCONNECT_VERSION);
                if (!coder.make_stream(ref mapParamToValue, ref chdata, ref nlength, true, CodeType.Type1, null, null))
                {
                    dlgThreadConnect.HideConnectDlg();
                    return false;
                }

                byte[] databuf = null;
                databuf = System.Text.Encoding.ASCII.GetBytes(chdata, 0, nlength);

                byte[] prefixbuf = null;
                prefixbuf = System.Text.Encoding.ASCII.GetBytes(szCommand);
                objRequest.ContentLength = prefixbuf.Length + databuf.Length;

                Stream st = objRequest.GetRequestStream();

                st.Write(prefixbuf, 0, prefixbuf.Length);
                st.Write(databuf, 0, databuf.Length);

                st.Close();

                WebResponse objResponse = objRequest.GetResponse();

                BufferedStream bufStream = new BufferedStream(objResponse.GetResponseStream());


                StringToStringDictionary mapParamToValueIn = new StringToStringDictionary();

                CoderDecoderClass coder1 = new CoderDecoderClass(INTERNETCONNECT_VERSION);
                // The data name is passed as the last parse_stream argument, matching the extra
                // name given to make_stream in Web_SetData.
                if (coder1.parse_stream(szCommand, bufStream, ref mapParamToValueIn, true, CodeType.Type1, strDataName))
                {
                    if (mapParamToValueIn.Contains("status") && mapParamToValueIn.Contains("code") && mapParamToValueIn["status"] == "ACCEPTED" && mapParamToValueIn["code"] == strtick)
                    {
                        if (mapParamToValueIn.Contains(strDataName))
                        {
                            // A reply accepted without the named field still returns true with
                            // strDataValue "".
                            strDataValue = mapParamToValueIn[strDataName];
                        }

                        objResponse.Close();

                        dlgThreadConnect.HideConnectDlg();

                        return true;
                    }
                    else
                    {
                        objResponse.Close();

                        dlgThreadConnect.HideConnectDlg();

                        if (MyValues.m_formParent == null)
                            MessageBox.Show(coder1.m_strLastParseStream);
                        else
                            MessageBox.Show(MyValues.m_formParent, coder1.m_strLastParseStream);


                        return false;
                    }
                }
                else
                {
                    objResponse.Close();

                    dlgThreadConnect.HideConnectDlg();

                    if (MyValues.m_formParent == null)
                        MessageBox.Show(coder1.m_strLastParseStream);
                    else
                        MessageBox.Show(MyValues.m_formParent, coder1.m_strLastParseStream);


                    return false;
                }
            }
            catch (System.Exception err)
            {
                dlgThreadConnect.HideConnectDlg();

                if (MyValues.m_formParent == null)
                    MessageBox.Show(err.Message);
                else
                    MessageBox.Show(MyValues.m_formParent, err.Message);

                return false;
            }
            finally
            {
                dlgThreadConnect.EndConnectDlg();
            }
        }


        #endregion




    }
}
