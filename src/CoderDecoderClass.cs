/*
 * Turns text into a keyed, randomized alphanumeric stream and back, and converts between
 * name=value&name=value text and string dictionaries. Encoding first percent-escapes every
 * non-alphanumeric char, using two hex digits when m_nVersion is 0 and four otherwise. Each
 * escaped char then becomes a random lead char, zero to two random fillers and a pair of chars
 * whose indices sum to the char's code plus a key char, modulo 65. For V8 and V8s an encoded
 * length and checksum header goes in front. Decoding reverses these steps with the same key,
 * restarting the key index at 0 for both the header and the body. parse_stream and make_stream
 * join this coding with the map conversion, and StringToStringDictionary holds the pairs.
 */
using System;
using System.Collections ;

namespace MyUtilSpace
{
/// <summary>
/// CoderDecoderClass 的摘要說明。
/// </summary>

public class CoderDecoderClass
{
	//---------------------------------//
	public static string CodeString(CodeType nType, string str1)
	{
		// An empty input returns at once without creating a codec.
		if(str1.Length == 0)
		{
			return "";
		}

		// A fresh instance has m_nVersion 0, so escapes use the two-digit form and only the low
		// eight bits of each escaped char are kept.
		CoderDecoderClass codec = new CoderDecoderClass();
		char[] szOutput = null;
		int nOutputLen = 0;
		// Only the first nOutputLen chars of szOutput are meaningful, because for non-V8 types the
		// array is the oversized work buffer.
		if(codec.CodeStream(nType, str1.ToCharArray(0, str1.Length),
			str1.Length, ref szOutput, ref nOutputLen))
		{
			System.Text.StringBuilder sb1 = 
		      new System.Text.StringBuilder(nOutputLen, nOutputLen);
			sb1.Insert(0, szOutput, 0, nOutputLen);
			return sb1.ToString();
		}
		else
		{
			// Any CodeStream failure also gives an empty string, so callers see the same result as
			// for empty input.
			return string.Empty;
		}
	}

	//---------------------------------//
	public static string DecodeString(CodeType nType, string strCoded)
	{
		if(strCoded.Length==0)
		{
			return "";
		}

		// Decoding needs the same key as encoding but not the same random seed, so a new instance
		// decodes output from any other instance.
		CoderDecoderClass codec = new CoderDecoderClass();
		char[] szOutput = null;
		int nOutputLen = 0;
		// A false result here only comes from the V8 and V8s header checks; other types decode
		// whatever units they find.
		if(codec.UnCodeStream(nType, strCoded.ToCharArray(0,strCoded.Length),
			strCoded.Length, ref szOutput, ref nOutputLen))
		{
			System.Text.StringBuilder sb1 = 
				new System.Text.StringBuilder(nOutputLen, nOutputLen);
			sb1.Insert(0, szOutput, 0, nOutputLen);
			return sb1.ToString();
		}
		else
		{
			return string.Empty;
		}
	}
	//---------------------------------//

	private string	g_szCodePass = 
@"CODE_PASS_PLACEHOLDER";

	/// <summary>
	/// The key that CodeStream and UnCodeStream use when the type is V8; V8s uses the next field,
	/// and every other type and both Caesar methods use g_szCodePass.
	/// </summary>
	private string	g_szCodePass_V8 = 
@"CODE_PASS_V8_PLACEHOLDER";

	private string	g_szCodePass_V8s = 
@"CODE_PASS_V8S_PLACEHOLDER";

	//---------------------------------//
	public int m_nVersion;		//=0, 'x' ; =1, 'xxxx'
	//---------------------------------//
	private System.Random m_rd;
	//---------------------------------//
	public CoderDecoderClass()
	{
		// Version 0 selects the two-hex-digit escape form in HTTPEscape and HTTPUnEscape2.
		m_nVersion = 0;
		// The cast keeps only the low 32 bits of the tick count, and the seed only affects the
		// filler chars and the split of each pair, never what decodes.
		int nPlus = (int)System.DateTime.Now.Ticks + m_seedPlus;
		m_rd = new Random(nPlus);
	}
	/// <summary>
	/// Any nonzero nVersion selects the four-hex-digit escape form, so both ends must use the same
	/// version.
	/// </summary>
	public CoderDecoderClass(int nVersion)
	{
		m_nVersion = nVersion;
		int nPlus = (int)System.DateTime.Now.Ticks + m_seedPlus;
		m_rd = new Random(nPlus);
	}
	//---------------------------------//
	private static int m_seedPlus = 5;
	//---------------------------------//
	private int GetVersion()
	{
		return m_nVersion;
	}
	//---------------------------------//
	private void SetVersion(int nVersion)
	{
		m_nVersion = nVersion;
	}

	//--------------------------------------------//
	private char x2c_V0(char m, char l)
	{
		// Converts two hex digits to one char, accepting both letter cases; for example '4','1'
		// gives 4*16+1 = 65, which is 'A'.
		int hi32, lo32;
		if('A'<=m && m<='F')
			hi32 = ((int)m) - ((int)'A') + 10;
		else if('a'<=m && m <='f')
			hi32 = ((int)m) - ((int)'a') + 10;
		else
			hi32 = ((int)m) - 48;
		if('A'<=l && l<='F')
			lo32 = ((int)l) - ((int)'A') + 10;
		else if('a'<=l && l <='f')
			lo32 = ((int)l) - ((int)'a') + 10;
		else
			lo32 = ((int)l) - 48;

		hi32 = hi32*16+lo32;
		return (char)hi32;
	}
	//--------------------------------------------//
	private void c2x_V0(char inValue, char[] digits)
	{
		// The byte cast keeps only the low eight bits, and the digits come out in upper case; for
		// example a space (32) gives '2','0'.
		int hi32 = ((byte)inValue) / 16;
		int lo32 = ((byte)inValue) % 16;
		if(hi32<10)
			digits[0] = (char)(hi32+48);
		else
			digits[0] = (char)(hi32-10+65);
		if(lo32<10)
			digits[1] = (char)(lo32+48);
		else
			digits[1] = (char)(lo32-10+65);
	}

	//--------------------------------------------//
	private char x2c(char hihi, char hilo, char lohi, char lolo)
	{
		// Rebuilds a 16-bit char from four hex digits, high byte first; for example "4E2D" gives
		// (4*16+14)*256 + (2*16+13) = 19968 + 45 = 20013.
		int hi, lo;
		if('A'<=hihi && hihi<='F')
			hi = ((int)hihi) - ((int)'A') + 10;
		else if('a'<=hihi && hihi <='f')
			hi = ((int)hihi) - ((int)'a') + 10;
		else
			hi = ((int)hihi) - 48;

		hi = hi*16;

		if('A'<=hilo && hilo<='F')
			hi = hi + ((int)hilo) - ((int)'A') + 10;
		else if('a'<=hilo && hilo <='f')
			hi = hi + ((int)hilo) - ((int)'a') + 10;
		else
			hi = hi + ((int)hilo) - 48;

		hi = hi*256;

		if('A'<=lohi && lohi<='F')
			lo = ((int)lohi) - ((int)'A') + 10;
		else if('a'<=lohi && lohi <='f')
			lo = ((int)lohi) - ((int)'a') + 10;
		else
			lo = ((int)lohi) - 48;

		lo = lo*16;

		if('A'<=lolo && lolo<='F')
			lo = lo + ((int)lolo) - ((int)'A') + 10;
		else if('a'<=lolo && lolo <='f')
			lo = lo + ((int)lolo) - ((int)'a') + 10;
		else
			lo = lo + ((int)lolo) - 48;

		return (char)(hi + lo);
	}

	//--------------------------------------------//
	private void c2x(char inValue, char[] digits)
	{
		// Splits the char into its high and low bytes, then splits each byte into two upper-case
		// hex digits, so 0x00E9 gives "00E9".
		int hi = ((int)inValue) / 256;
		int lo = ((int)inValue) % 256;

		int hi32 = hi / 16;
		int lo32 = hi % 16;

		int hi16 = lo / 16;
		int lo16 = lo % 16;

		if(hi32<10)
			digits[0] = (char)(hi32+48);
		else
			digits[0] = (char)(hi32-10+65);
		if(lo32<10)
			digits[1] = (char)(lo32+48);
		else
			digits[1] = (char)(lo32-10+65);
		if(hi16<10)
			digits[2] = (char)(hi16+48);
		else
			digits[2] = (char)(hi16-10+65);
		if(lo16<10)
			digits[3] = (char)(lo16+48);
		else
			digits[3] = (char)(lo16-10+65);
	}
	//--------------------------------------------//
	public int HTTPUnEscape2(char[] strDestSrc, ref int nLenDestSrc)
	{
		//unconvert
		int idx_moved=0;
		// Compacts the escapes in place: the write index idx_moved never passes the read index
		// idx, so no unread char is overwritten; with version 0, "a%41b" becomes "aAb" and the
		// length becomes 3.
		for(int idx = 0;
			idx<nLenDestSrc;
			idx++)
		{
			if(strDestSrc[idx]=='%')
			{
				if(m_nVersion==0)
				{
					strDestSrc[idx_moved] = x2c_V0(
						strDestSrc[idx+1],
						strDestSrc[idx+2]);
					idx_moved++;
					// Skips the two hex digits just consumed; the loop's own increment then steps
					// past the last one.
					idx = idx + 2;
				}
				else
				{
					strDestSrc[idx_moved] = x2c(
						strDestSrc[idx+1],
						strDestSrc[idx+2],
						strDestSrc[idx+3],
						strDestSrc[idx+4]);
					idx_moved++;
					idx = idx + 4;
				}
			}
			else
			{
				strDestSrc[idx_moved] = strDestSrc[idx];
				idx_moved++;
			}
		}
		strDestSrc[idx_moved] = '\0';
		// The new length is passed back both through the ref argument and as the return value.
		nLenDestSrc = idx_moved;
		return nLenDestSrc;
	}

	//--------------------------------------------//
	public string HTTPUnEscape2(string strSrc)
	{
		// An empty string, or one with no '%', is returned as it is without copying.
		if(strSrc.Length == 0)
		{
			return "";
		}

		//check whether if there is '%'
		bool bFindPercent = false;
		int idx=0;
		for(idx = 0;
			idx<strSrc.Length;
			idx++)
		{
			if(strSrc[idx] == '%')
			{
				bFindPercent = true;
				break;
			}
		}
		if(!bFindPercent)
		{
			return strSrc;
		}

		// Works on a copy sized exactly to the input, then builds the result from the compacted
		// length.
		char[] szSrc = strSrc.ToCharArray();
		int nLen = strSrc.Length;
		HTTPUnEscape2(szSrc, ref nLen);
		return new string(szSrc, 0, nLen);
	}
	//---------------------------------//
	private char UnCodeStep1(int nCode)
	{
		// Inverts CodeStep1: 0 to 61 map to A-Z, a-z and 0-9, 62 to '%', 63 to '&' and 64 to '=';
		// any other value also gives '&'.
		int newCode;
		if(0<= nCode && nCode<=25)
		{
			newCode = 'A' + nCode;
		}
		else if(26<= nCode && nCode<=51)
		{
			newCode = 'a' + (nCode-26);
		}
		else if(52<= nCode && nCode<=61)
		{
			newCode = '0' + (nCode-52);
		}
		else if(nCode==64)
		{
			newCode = '=';
		}
		else if(nCode==63)
		{
			newCode = '&';
		}
		else if(nCode==62)
		{
			newCode = '%';
		}
		else
		{
			newCode = '&';
		}
		return (char)newCode;
	}

	private int UnCodeStep2(char ch)
	{
		// Inverts CodeStep2 for alphanumeric chars; every caller passes a char already filtered by
		// UnCodeAlpha_GetNextChar, so the final branch only receives digits.
		if('A'<=ch && ch<='Z')
		{
			return ch - 'A';
		}
		else if('a'<=ch && ch<='z')
		{
			return ch - 'a' + 26;
		}
		else
		{
			return ch - '0' + 52;
		}
	}
	//---------------------------------//
	private bool UnCodeAlpha_GetNextChar(ref char ch, char[] szBuffer, ref int nBufferCtr, int nLen)
	{
		// Skips any non-alphanumeric chars, such as line breaks added on the way, and leaves the
		// counter just past the char it returns; it returns false at the end of input.
		while(nBufferCtr<nLen)
		{
			ch = szBuffer[nBufferCtr];
			nBufferCtr++;
			if((('A'<=ch && ch<='Z')||('a'<=ch && ch<='z')||('0'<=ch && ch<='9')))
			{
				return true;
			}
		}
		return false;
	}
	//---------------------------------//
	private bool UnCodeAlpha(ref char ch, ref int nBufferCtr, char[] szBuffer, int nLen,
		ref int nPassCtr, int nPassLen, string szCodePass)
	{
		// Reads one coded unit as CodeAlpha writes it: the lead char's index modulo 3 gives the
		// number of fillers, so 'D' (3) has none and 'E' (4) has one.
		char ch1 = '\0';
		char ch2 = '\0';
		if(false == UnCodeAlpha_GetNextChar(ref ch1, szBuffer, ref nBufferCtr, nLen))
		{
			return false;
		}
		int nSkip = UnCodeStep2(ch1) % 3;
		// Fillers are skipped by raw position and not through GetNextChar, because the encoder
		// writes them right after the lead char.
		nBufferCtr +=  nSkip;
		if(false == UnCodeAlpha_GetNextChar(ref ch1, szBuffer, ref nBufferCtr, nLen))
		{
			return false;
		}
		if(false == UnCodeAlpha_GetNextChar(ref ch2, szBuffer, ref nBufferCtr, nLen))
		{
			return false;
		}
		
		// With the pair 'B','C' the sum is 1+2 = 3; the key char is then subtracted to undo the
		// addition in CodeAlpha.
		int nCode = UnCodeStep2(ch1) + UnCodeStep2(ch2);
		// The key index wraps to 0 at the key's end, in step with CodeAlpha, so both sides must
		// see the same number of units.
		if(nPassCtr < nPassLen)
		{
			nCode = (nCode - szCodePass[nPassCtr++]) % 65;
		}
		else
		{
			nPassCtr = 0;
			nCode = (nCode - szCodePass[nPassCtr++]) % 65;
		}
		// C# % keeps the sign of the dividend: 3 minus 65 gives -62, and adding 65 restores 3,
		// which is 'D'.
		while(nCode<0)
		{
			nCode += 65;
		}
		ch = UnCodeStep1(nCode);
		return true;
	}
	//---------------------------------//
	public bool UnCodeStream(CodeType nType, char[] szCodedInput, int nInputLen,
		ref char[] szUnCodedOutput, ref int nOutputLen)
	{
		nOutputLen = 0;
		// Each unit uses at least three coded chars to produce one char, so half the input length
		// plus one is enough room.
		szUnCodedOutput = new Char [nInputLen / 2 + 1];

		char ch1 = '\0';
		int nBufferCtr = 0;
		int nOutputCtr = 0;
		int nPassCtr = 0, nPassLen;
		string szCodePass;
		// Must pick the same key as CodeStream for the same type.
		if(nType == CodeType.V8)
		{
			nPassLen = g_szCodePass_V8.Length;
			szCodePass = g_szCodePass_V8;
		}
		else if(nType == CodeType.V8s)
		{
			nPassLen = g_szCodePass_V8s.Length;
			szCodePass = g_szCodePass_V8s;
		}
		else
		{
			nPassLen = g_szCodePass.Length;
			szCodePass = g_szCodePass;
		}
		int nDecodingParamVersion=0;
		int nReversedLen=0;
		int nCheckSum=0;
		// The header decodes to text such as "12X5X": digits before the first 'X' give the body
		// length, and digits after it give the checksum. Any other char fails.
		if(nType == CodeType.V8 || nType == CodeType.V8s)
		{
			//try to read decoding param..
			while(nBufferCtr < nInputLen)
			{
				if(false==UnCodeAlpha(ref ch1, ref nBufferCtr, 
					szCodedInput, nInputLen, ref nPassCtr, nPassLen, szCodePass))
				{
					return false;//parity error..
				}
				if(ch1=='X')
				{
					nDecodingParamVersion++;
					if(nDecodingParamVersion==2)//head seq read
					{
						break;
					}
				}
				else
				{
					if(nDecodingParamVersion==0)
					{
						if('0'<= ch1 && ch1<='9')
						{
							nReversedLen *=10;
							nReversedLen += ((int)ch1-(int)'0');
						}
						else
						{
							return false;//error
						}
					}
					else if(nDecodingParamVersion==1)
					{
						if('0'<= ch1 && ch1<='9')
						{
							nCheckSum *= 10;
							nCheckSum += ((int)ch1-(int)'0');
						}
						else
						{
							return false;//error
						}
					}
					else//err
					{
						return false;
					}
				}
				// Input that ends before the second 'X' leaves the loop here, and the length check
				// below then fails.
				if(nBufferCtr >= nInputLen)
				{
					break;
				}
			}//end while
			
			//[nReversedLen][data of nReversedLen][chksum]
			int nChksum2=0;
			int nChk;
			// The checksum is summed over the raw coded body chars, fillers included, matching
			// what CodeStream summed.
			for(nChk = nBufferCtr;
				nChk<nInputLen;
				nChk++)
			{
				nChksum2 += szCodedInput[nChk];
			}
			// A 12-char body whose chars sum to 1001 must carry checksum 1001 % 12 = 5; a zero
			// length is rejected before the division.
			if(nReversedLen==0 || (nChksum2%nReversedLen)!=nCheckSum ||
				(nInputLen-nBufferCtr) != nReversedLen)
			{
				return false;//nothing ..
			}
			//do decoding!!
		}
		ch1 = '\0';
		nOutputCtr = 0;
		// The body is decoded with the key index starting again at 0, because CodeStream encodes
		// the body before the header, with each starting at index 0.
		nPassCtr = 0;

		// A trailing partial unit ends the loop without failing, so the decoded chars are kept and
		// true is still returned.
		while(nBufferCtr < nInputLen)
		{
			if(false==UnCodeAlpha(ref ch1, ref nBufferCtr, 
				szCodedInput, nInputLen, ref nPassCtr, nPassLen, szCodePass))
			{
				break;
			}
			szUnCodedOutput[nOutputCtr++] = ch1;
		}
		// Undoes HTTPEscape in place; nOutputCtr shrinks to the unescaped length.
		HTTPUnEscape2(szUnCodedOutput, ref nOutputCtr);
		nOutputLen = nOutputCtr;
		return true;
	}

	//---------------------------------------------//
	 public void ReadRestOfStream(System.IO.Stream s, ref String strStream) 
	{ 
		// Appends each remaining byte as one char with its 0-255 value, without text decoding,
		// until ReadByte reports the end of the stream.
		while (true)
		{ 
			int b = s.ReadByte(); 
			if(b < 0) 
				break; 
			strStream = strStream + ((char)b).ToString(); 
		}
	}
	//---------------------------------------------//
	public bool parse_stream(String strFunctionName, System.IO.Stream streamCodedInput, 
		ref StringToStringDictionary mapParamToValue, 
		bool bDecode, CodeType nType, string strLastDataName)
	{
		// m_strLastParseStream collects the prefix bytes read; on a mismatch it also receives the
		// rest of the stream, so the caller can inspect what arrived.
		m_strLastParseStream = "";
		int b; 
		int iCtrFunctionParsing, nFunNameLen;
		b=-1;
		// The map is cleared first, so every false return leaves it empty.
		mapParamToValue.Clear();
		for(nFunNameLen = strFunctionName.Length, iCtrFunctionParsing = 0;
			iCtrFunctionParsing < nFunNameLen; 
			iCtrFunctionParsing++)
		{
			b = streamCodedInput.ReadByte();
			if(b < 0)
			{
				return false;
			}
			m_strLastParseStream += ((char)b).ToString();
			if(strFunctionName[iCtrFunctionParsing] != b)
			{
				//read the rest part..
				ReadRestOfStream(streamCodedInput, ref m_strLastParseStream);
				return false;
			}
		}

		char[] szInput=null;
		int nInputLen = 0;
		// A seekable stream sizes the buffer to its full length; otherwise the buffer starts at
		// 200 chars and grows by 200 as needed.
		int nInputLenMax = streamCodedInput.CanSeek?(int)streamCodedInput.Length:200;
		szInput = new char[nInputLenMax+10];
		while(true)
		{
			b = streamCodedInput.ReadByte();
			if(b < 0)
			{
				break;
			}
			// The array has 10 spare slots beyond nInputLenMax, so the write at index nInputLenMax
			// still fits before growth is triggered.
			if(nInputLen > nInputLenMax)
			{
				//dynamic allocate
				char[] stmp = new char[nInputLenMax+200+10];
				System.Array.Copy(szInput,0,stmp,0,nInputLen);
				nInputLenMax+=200;
				szInput = stmp;
			}
			szInput[nInputLen] = (char)b;
			nInputLen++;
		}
		// Only the bytes after the matched prefix are parsed.
		return parse_stream(szInput, nInputLen, ref mapParamToValue, bDecode, 
			nType, strLastDataName);
	}
	//---------------------------------------------//
	public bool parse_stream(char[] szInput, int nInputLen,
		ref StringToStringDictionary mapParamToValue, 
		bool bDecode, CodeType nType, string strLastDataName)
	{
		mapParamToValue.Clear();
		if(bDecode)
		{
			char[] szOutput = null;
			int nOutputLen = 0;
			// The decode result is not checked; a failed decode leaves nOutputLen at 0, so
			// StringToMap then produces an empty map and returns true.
			UnCodeStream(nType, szInput, nInputLen, ref szOutput, ref nOutputLen);
			szInput = szOutput;//mete address copy..
			nInputLen = nOutputLen;
		}
		return StringToMap(szInput, nInputLen, ref mapParamToValue, strLastDataName);
	}
	//---------------------------------------------//
	public bool StringToMap(char[] szInput, int nLen,
		ref StringToStringDictionary mapParamToValue, string strLastDataName)
	{
		// Splits text on '&' into name=value pairs, ignores CR and LF, and unescapes names and
		// values; a name without '=' gets an empty value, and a later duplicate name overwrites an
		// earlier one.
		int nIdx = 0;
		int cc;
		char[] szName;
		long nlenNameMax = 256; 
		szName = new char[nlenNameMax+10];

		char[] szValue;
		long nLenValueMax = 2000; 
		szValue = new char[nLenValueMax+10];
		int nNameCtr = 0, nValueCtr = 0;
		bool bQuit = false;
		bool bWriteIntoMap = false;
		bool bReadName = true;
		String strName = null;
		while(!bQuit)
		{
			// At the end of input the pending pair is flushed like an '&'.
			if(nIdx >= nLen)
			{
				bQuit = true;
				bWriteIntoMap = true;
			}
			else
			{
				cc = szInput[nIdx];
				nIdx++;
				switch(cc)
				{
				case '=':
					bReadName = false;
					// The name is unescaped as soon as '=' arrives so that it can be compared with
					// strLastDataName.
					HTTPUnEscape2(szName,ref nNameCtr);
					strName = new String(szName, 0, nNameCtr);
					if(strLastDataName!=null)
					{
						// When the name matches, everything after '=' becomes the value raw and
						// unescaped, so "a=1&data=x&y=z" with "data" gives a = "1" and data =
						// "x&y=z", as make_stream writes it.
						if(strLastDataName == strName)
						{
							//the last data takes all the rest of the input
							String strValue = new  String(szInput, nIdx, nLen-nIdx);
							mapParamToValue[strName] = strValue;
							nValueCtr = 0;
							nNameCtr = 0;
							bWriteIntoMap = false;
							bReadName = true;//received new name..
							nIdx = nLen;
							bQuit = true;//end this while-------------->
						}
					}
					break;
				case '&':
					bWriteIntoMap = true;
					break;
				case '\r':
				case '\n':
					break;
				
				default:
					if(bReadName)
					{
						// Names start with room for 256 chars and values with room for 2000; each
						// grows by 200 when full.
						if(nNameCtr >= nlenNameMax)
						{
							//dynamic allocate
							char[] stmp = new char[nlenNameMax+200+10];
							System.Array.Copy(szName,0,stmp,0,nNameCtr);
							nlenNameMax+=200;
							szName = stmp;
						}
						szName[nNameCtr] = (char)cc;
						nNameCtr++;
					}
					else
					{
						if(nValueCtr >= nLenValueMax)
						{
							//dynamic allocate
							char[] stmp = new char[nLenValueMax+200+10];
							System.Array.Copy(szValue,0,stmp,0,nValueCtr);
							nLenValueMax+=200;
							szValue = stmp;
						}
						szValue[nValueCtr] = (char)cc;
						nValueCtr++;
					}
					break;
				}//end switch..
			}

			if(bWriteIntoMap)
			{
				// The name was not unescaped yet only if no '=' was seen.
				if(bReadName)
				{
					//a name without '=' has an empty value..
					HTTPUnEscape2(szName,ref nNameCtr);
					strName = new String(szName, 0, nNameCtr);
				}
				HTTPUnEscape2(szValue,ref nValueCtr);
     			String strValue = new  String(szValue, 0, nValueCtr);
				// Pairs whose name is empty, as from "&&" or "=x", are dropped.
				if(nNameCtr != 0)
				{
					mapParamToValue[strName] = strValue;
				}
				nNameCtr = 0;
				nValueCtr = 0;
				bWriteIntoMap = false;
				bReadName = true;//received new name..
			}
		}//end while..
		return true;
	}
	//---------------------------------------------//
	//additional ignore tab characters..
	//---------------------------------------------//
	public bool StringToMap2(char[] szInput, int nLen,
		ref StringToStringDictionary mapParamToValue)
	{
		// Works like StringToMap, except that CR and LF also end a pair, tabs are dropped and
		// names and values are trimmed; there is no raw last-data rule.
		int nIdx = 0;
		int cc;
		char[] szName;
		long nlenNameMax = 256; 
		szName = new char[nlenNameMax+10];
		char[] szValue;
		long nLenValueMax = 256; 
		szValue = new char[nLenValueMax+10];
		int nNameCtr = 0;
		int nValueCtr = 0;
		bool bQuit = false;
		bool bWriteIntoMap = false;
		bool bReadName = true;
		while(!bQuit)
		{
			if(nIdx >= nLen)
			{
				bQuit = true;
				bWriteIntoMap = true;
			}
			else
			{
				cc = szInput[nIdx];
				nIdx++;

				switch(cc)
				{
				case '=':
					bReadName = false;
					break;
				
				case '&':
				case '\r':
				case '\n':
					// A separator seen before any name char does not flush, so blank lines and
					// repeated separators add no empty entries.
					if(nNameCtr>0)//be careful..
					{
						bWriteIntoMap = true;
					}
					break;
				
				case '\t':
					break;

				default:
					if(bReadName)
					{
						if(nNameCtr >= nlenNameMax)
						{
							//dynamic allocate
							char[] stmp = new char[nlenNameMax+200+10];
							System.Array.Copy(szName,0,stmp,0,nNameCtr);
							nlenNameMax+=200;
							szName = stmp;
						}

						szName[nNameCtr] = (char)cc;
						nNameCtr++;
					}
					else
					{
						if(nValueCtr >= nLenValueMax)
						{
							//dynamic allocate
							char[] stmp = new char[nLenValueMax+200+10];
							System.Array.Copy(szValue,0,stmp,0,nValueCtr);
							nLenValueMax+=200;
							szValue = stmp;
						}

						szValue[nValueCtr] = (char)cc;
						nValueCtr++;
					}
					break;
				}//end switch..
			}

			if(bWriteIntoMap)
			{
				// Names are unescaped only here, at flush time, unlike StringToMap.
				HTTPUnEscape2(szName, ref nNameCtr);
				HTTPUnEscape2(szValue, ref nValueCtr);
				String	strName = new String(szName, 0, nNameCtr).Trim();
				String strValue = new  String(szValue, 0, nValueCtr).Trim();
				// The check uses the untrimmed length, so a name made only of spaces is stored
				// under an empty key.
				if(nNameCtr!=0)
				{
					mapParamToValue[strName] = strValue;
				}
				nNameCtr = 0;
				nValueCtr = 0;
				bWriteIntoMap = false;
				bReadName = true;//received new name..
			}
		}
		return true;
	}

	//---------------------------------//
	private int CodeStep1(char ch)
	{
		// Maps A-Z to 0-25, a-z to 26-51 and 0-9 to 52-61; '%' is 62, '&' is 63, '=' is 64, and
		// any other char also gives 63.
		if('A'<=ch && ch<='Z')
		{
			return ch - 'A';
		}
		else if('a'<=ch && ch<='z')
		{
			return ch - 'a' + 26;
		}
		else if('0'<=ch && ch<='9')
		{
			return ch - '0' + 52;
		}
		else
		{
			switch(ch)
			{
			case '=':
				return 64;
			case '&':
				return 63;
			case '%':
				return 62;
			}
			//other c is encoding after :-)
			return 63;
		}
	}
	//---------------------------------------------//
	private char CodeStep2(int nCode)
	{
		// Maps 0 to 61 back to A-Z, a-z and 0-9. Every caller in CodeAlpha passes a value below
		// 62, so the output is always alphanumeric.
		int newCode;
		if(0<= nCode && nCode<=25)
		{
			newCode = 'A' + nCode;
		}
		else if(26<= nCode && nCode<=51)
		{
			newCode = 'a' + (nCode-26);
		}
		else
		{
			newCode = '0' + (nCode-52);		
		}
		return (char)newCode;
	}

	//---------------------------------------------//
	//make 1 randomed char into szBuffer/,nBufferCtr..
	//while ch read from idx nInputCtr position..
	private void CodeAlpha(char ch, char[] szBuffer, ref int nBufferCtr,
		ref int nPassCtr, int nPassLen, string szCodePass)
	{
		int ctrRandomAdd;
		// Next(62) returns 0 to 61; this lead char's index modulo 3 gives the filler count that
		// UnCodeAlpha recomputes.
		int nCode = m_rd.Next(62);
		szBuffer[nBufferCtr++] = CodeStep2(nCode);
		int rand_times = nCode%3;
		for(ctrRandomAdd = 0; 
			ctrRandomAdd<rand_times;
			ctrRandomAdd++)
		{
			nCode = m_rd.Next(62);//0~nCode-1
			szBuffer[nBufferCtr++] = CodeStep2(nCode);
		}

		int nCodeSource = CodeStep1(ch);
		// Adds the current key char and wraps the key index in step with UnCodeAlpha; the result
		// lies in 0 to 64.
		if(nPassCtr < nPassLen)
		{
			nCodeSource = (nCodeSource + szCodePass[nPassCtr++]) % 65;
		}
		else
		{
			nPassCtr = 0;
			nCodeSource = (nCodeSource + szCodePass[nPassCtr++]) % 65;
		}

		// Codes 0 and 1 get fixed pairs, "AA" (0+0) and "AB" (0+1).
		if(nCodeSource == 0)
		{
			szBuffer[nBufferCtr++] = 'A';
			szBuffer[nBufferCtr++] = 'A';
		}
		else if(nCodeSource == 1)
		{
			szBuffer[nBufferCtr++] = 'A';
			szBuffer[nBufferCtr++] = 'B';
		}
		else
		{
			int  r1, r2;
			do
			{
				// r1 is drawn below min(code, 61), so r2 is at least 1; the loop retries until r2
				// is below 62. For code 40, r1 = 15 gives r2 = 25, which writes 'P','Z'.
				r1 = m_rd.Next(nCodeSource<61?nCodeSource:61);//rand 1 char
				r2 = nCodeSource - r1;//at least 2 digits..
			}
			while(r2>=62);

			szBuffer[nBufferCtr++] = CodeStep2(r1);
			szBuffer[nBufferCtr++] = CodeStep2(r2);
		}
	}
	//---------------------------------//
	public bool CodeStream(CodeType nType, 
		char[] szUnCodedInput, int nInputLen,
		ref char[] szCodedOutput, ref int nOutputLen)
	{
		nOutputLen = 0;
		//---convert stream to suitable for embeded in http...!
		char[] szInputEscaped=null;
		int nInputEscapedLen=0;
		// Escaping first means only alphanumerics and '%' reach CodeAlpha. Each char then becomes
		// at most 5 coded chars, so the 10-times buffer below has room.
		HTTPEscape(szUnCodedInput, nInputLen,
			ref szInputEscaped, ref nInputEscapedLen);
		//---

		char[] szOutput = new Char [nInputEscapedLen * 10];

		// Must pick the same key as UnCodeStream for the same type.
		int nPassCtr=0, nPassLen;
		string szCodePass;
		if(nType == CodeType.V8)
		{
			nPassLen = g_szCodePass_V8.Length;
			szCodePass = g_szCodePass_V8;
		}
		else if(nType == CodeType.V8s)
		{
			nPassLen = g_szCodePass_V8s.Length;
			szCodePass = g_szCodePass_V8s;
		}
		else
		{
			nPassLen = g_szCodePass.Length;
			szCodePass = g_szCodePass;
		}

		int nCtr;

		int nOutputCtr = 0;
		for(nCtr = 0; nCtr<nInputEscapedLen; nCtr++)
		{
			CodeAlpha(
				szInputEscaped[nCtr],
				szOutput, ref nOutputCtr, 
				ref nPassCtr, nPassLen, szCodePass);
		}

		int nCodedOutputLen = nOutputCtr;
		// An empty input produces no units and returns false, which CodeString turns into an empty
		// string.
		if(nCodedOutputLen == 0)
		{
			return false;
		}

		if(nType == CodeType.V8 || nType == CodeType.V8s)
		{
			// The header text is the body length, 'X', the char sum modulo the length, then 'X'; a
			// 12-char body summing to 1001 gives "12X5X".
			int nCheckSum=0;
			for(nCtr = 0; nCtr<nCodedOutputLen; nCtr++)
			{
				nCheckSum += szOutput[nCtr];
			}
			string strCheckSum = nCodedOutputLen.ToString()+"X"+
				(nCheckSum%nCodedOutputLen).ToString()+"X";

			// The header restarts the key at index 0, which is how UnCodeStream reads it before
			// restarting again for the body.
			nPassCtr = 0; 
			char[] szHeader = new char [strCheckSum.Length * 10];//should be smaller whatever..
			int nHeaderLen = 0;
			for(nCtr = 0; nCtr<strCheckSum.Length; nCtr++)
			{
				CodeAlpha(
					strCheckSum[nCtr],
					szHeader, ref nHeaderLen,
					ref nPassCtr, nPassLen, szCodePass);
			}
			int nCodedHeaderLen = nHeaderLen;
			// The header goes first so that UnCodeStream can validate the body before decoding it.
			szCodedOutput = new Char [nCodedHeaderLen+nCodedOutputLen];
			System.Array.Copy(szHeader, 0, szCodedOutput, 0, nCodedHeaderLen);
			System.Array.Copy(szOutput, 0, szCodedOutput, nCodedHeaderLen, nCodedOutputLen);
			nOutputLen = nCodedOutputLen+nCodedHeaderLen;
		}
		else
		{
			// For other types the oversized work buffer is returned, and nOutputLen marks its used
			// part.
			szCodedOutput = szOutput;
			nOutputLen = nCodedOutputLen;
		}
		return true;
	}
	//---------------------------------//
	//seq: chcode..entered code..
	public void HTTPEscape(char[] szInput, int nInputLen, ref char[] szOutput, ref int nOutputLen)
	{
		// Array wrapper over the string overload; the result array is sized exactly to the escaped
		// text.
		string strSrc = new String(szInput, 0, nInputLen);
		strSrc = HTTPEscape(strSrc);
		nOutputLen = strSrc.Length;
		szOutput = strSrc.ToCharArray(0, nOutputLen);
	}
	//---------------------------------//
	//seq: chcode..entered code..
	public string HTTPEscape(string strSrc)
	{
		// Builds the output array only at the first char that needs escaping. nDest advances from
		// the start, so the copied prefix lines up; with version 0, "a b" becomes "a%20b".
		int nSrcLen = strSrc.Length;
		char[] szHexMiddle = new Char [4];
		char[] szHexMiddle2 = null;
		bool bShouldChange = false;
		int nDest=0;
		int nSrc;
		for(nSrc = 0; 
			nSrc<nSrcLen; 
			nSrc++)
		{
			char ch = strSrc[nSrc];
			if(	('A' <= ch && ch <= 'Z') ||
				('a' <= ch && ch <= 'z') ||
				('0' <= ch && ch <= '9'))
			{
				if(bShouldChange==true)
				{
					szHexMiddle2[nDest]=ch;
				}
				nDest++;	// 表示法はそのまま全部移植
			}
			else
			{
				if(bShouldChange==false)
				{
					// Sized for the prefix plus at most five output chars for each remaining char,
					// which covers the four-digit form, plus one for the terminator.
					szHexMiddle2 = new Char [nSrcLen + (nSrcLen-nSrc)*5+1];
					int i;
					for(i=0; i<nSrc; i++)
					{
						szHexMiddle2[i]=strSrc[i];
					}
					bShouldChange = true;
				}

				if(m_nVersion == 0)
				{
					c2x_V0(ch, szHexMiddle);
					szHexMiddle2[nDest++]='%';
					szHexMiddle2[nDest++]=szHexMiddle[0];
					szHexMiddle2[nDest++]=szHexMiddle[1];
				}
				else
				{
					c2x(ch, szHexMiddle);
					szHexMiddle2[nDest++]='%';
					szHexMiddle2[nDest++]=szHexMiddle[0];
					szHexMiddle2[nDest++]=szHexMiddle[1];
					szHexMiddle2[nDest++]=szHexMiddle[2];
					szHexMiddle2[nDest++]=szHexMiddle[3];
				}
			}
		}
		// Text that is already alphanumeric is returned as it is.
		if(bShouldChange==false)
		{
			return strSrc;
		}
		szHexMiddle2[nDest] = '\0';
		strSrc = new String(szHexMiddle2, 0, nDest);
		return strSrc;
	}
	//---------------------------------//
	//second encoding..
	public bool make_stream(ref StringToStringDictionary mapParamToValue, 
		ref char[] szOutput, ref int nOutputLen, bool bCode, CodeType nType, 
		string strLastDataName, string strLastDataValue
		)
	{
		// Makes two passes over the map: the first sums raw lengths to size the buffer, and the
		// second writes escaped name=value pairs joined by '&', in the enumeration order of the
		// underlying hashtable.
		System.Collections.IDictionaryEnumerator myEnumerator1 = mapParamToValue.GetEnumerator();
		myEnumerator1.Reset();

		int nLenOutput=0;
		int nLengthSum = 0;
		{
			while(myEnumerator1.MoveNext())
			{
				nLengthSum += ((string)myEnumerator1.Key).Length + ((string)myEnumerator1.Value).Length + 2;
			}
			if(strLastDataName != null && strLastDataValue != null)
			{
				nLengthSum += (strLastDataName.Length+strLastDataValue.Length+2);
			}
		}
		// Escaping turns a char into at most five chars, so five times the raw length, plus the
		// separators counted as 2 per pair, bounds the output.
		char[] szOut = new char [nLengthSum*5 + 5];//packetsize unknown..

		// Rewinds the same enumerator for the writing pass.
		myEnumerator1.Reset();
		int nFixedLen1= 0;
		string strTemp;
		while(myEnumerator1.MoveNext())
		{
			if(nLenOutput != 0)
			{
				szOut[nLenOutput] = '&';
				nLenOutput++;
			}
			strTemp  = (string)myEnumerator1.Key;
			strTemp = HTTPEscape(strTemp);
			nFixedLen1 = strTemp.Length;
			strTemp.CopyTo(0, szOut, nLenOutput, nFixedLen1);
			nLenOutput = nLenOutput + nFixedLen1;
			szOut[nLenOutput] = '=';
			nLenOutput++;
			strTemp  = (string)myEnumerator1.Value;
        	strTemp = HTTPEscape(strTemp);
			nFixedLen1 = strTemp.Length;
			strTemp.CopyTo(0, szOut, nLenOutput, nFixedLen1);
			nLenOutput = nLenOutput + nFixedLen1;
		}

		// The last pair is added only when both its name and value are given; only the name is
		// escaped.
		if(strLastDataName != null && strLastDataValue != null)
		{
			if(nLenOutput != 0)
			{
				szOut[nLenOutput] = '&';
				nLenOutput++;
			}
			strTemp = HTTPEscape(strLastDataName);
			nFixedLen1 = strTemp.Length;
			strTemp.CopyTo(0, szOut, nLenOutput, nFixedLen1);
			nLenOutput += nFixedLen1;
			szOut[nLenOutput] = '=';
			nLenOutput++;
			// The value is copied raw so that it can hold '&' and '='; StringToMap reads it back
			// whole when given the same name.
			strTemp = strLastDataValue;
			nFixedLen1 = strTemp.Length;
			strTemp.CopyTo(0, szOut, nLenOutput, nFixedLen1);
			nLenOutput += nFixedLen1;
		}

		if(bCode == true)
		{
			// CodeStream's result is not checked, and true is returned either way.
			CodeStream(nType, szOut, nLenOutput, ref szOutput, ref nOutputLen);
		}
		else
		{
			// Without coding, the output is trimmed to the exact written length.
			szOutput = new Char [nLenOutput];
			System.Array.Copy(szOut, 0, szOutput, 0, nLenOutput);
			nOutputLen = nLenOutput;
		}
		return true;
	}
	//---------------------------------//
	public string Code_CaesarShift(string strData)
	{
		// DeCode_CaesarShift subtracts exactly what this method adds, and both Char casts wrap
		// modulo 65536, so the pair round-trips any string.
		int len = strData.Length;
		Char [] szTemp = new Char[len];
		int codectr = 0;
		int codelen = g_szCodePass.Length;
		int i;
		for(i=0; i<len; i++)
		{
			if(codectr>=codelen)
			{
				codectr = 0;
			}
			szTemp[i] = (Char)(strData[i] + g_szCodePass[codectr]); 
		}
		System.Text.StringBuilder sb1 = new System.Text.StringBuilder(len, len+1);
		sb1.Insert(0, szTemp, 0, len);
		return sb1.ToString();
	}
	//---------------------------------//
	public string DeCode_CaesarShift(string strData)
	{
		int len = strData.Length;
		Char [] szTemp = new Char[len];
		int codectr = 0;
		int codelen = g_szCodePass.Length;
		int i;
		for(i=0; i<len; i++)
		{
			if(codectr>=codelen)
			{
				codectr = 0;
			}
			szTemp[i] = (Char)(strData[i] - g_szCodePass[codectr]); 
		}
		System.Text.StringBuilder sb1 = new System.Text.StringBuilder(len, len+1);
		sb1.Insert(0, szTemp, 0, len);
		return sb1.ToString();
	}

	//---------------------------------//
	public string m_strLastParseStream;
	//---------------------------------//
}


/// <summary>
/// A DictionaryBase whose hooks reject any key or value that is not a string by throwing
/// ArgumentException; the members below only forward to the inner dictionary.
/// </summary>
public class StringToStringDictionary : System.Collections.DictionaryBase
{
	public StringToStringDictionary()
	{
	}

	/// <summary>
	/// Pairs keys with values by position, and keys beyond the values array, or all keys when it is
	/// null, get "". A repeated key makes Add throw.
	/// </summary>
	public StringToStringDictionary(string [] keys, string[] values)
	{
		int i;
		int nLen = keys.Length;
		int nValueLen = (values==null?0:values.Length);
		for(i=0; i<nLen; i++)
		{				
			if(i<nValueLen)
			{
				this.Add(keys[i], values[i]);
			}
			else
			{
				this.Add(keys[i], "");
			}
		}
	}

	/// <summary>
	/// The setter adds or replaces; the getter casts whatever the inner dictionary returns for the
	/// key.
	/// </summary>
	public string this[string key]  
	{  
		get  
		{
			return( (string) Dictionary[key] );  
		} 
		set  
		{  
			Dictionary[key] = value;  
		}  
	}  

	public System.Collections.ICollection Keys  
	{  
		get  
		{
			return( Dictionary.Keys );  
		}  
	}  

	public System.Collections.ICollection Values  
	{  
		get  
		{
			return( Dictionary.Values );  
		}  
	}  

	public void Add( string key, string value )  
	{  
		Dictionary.Add( key, value );  
	}  

	/// <summary>
	/// Unlike the indexer, a missing key gives "".
	/// </summary>
	public string Get( string key )  
	{  
		if(Dictionary.Contains(key))
		{  
			return (string)Dictionary[key];
		}
		return "";
	}

	public bool Contains( string key )  
	{  
		return Dictionary.Contains( key );  
	}  

	public void Remove( string key )  
	{  
		Dictionary.Remove( key );  
	}  

	/// <summary>
	/// Checks exact runtime types; DictionaryBase calls these hooks before each insert, set and
	/// remove.
	/// </summary>
	protected override void OnInsert(Object key,Object value)   
	{  
		if ( key.GetType() != System.Type.GetType("System.String") )  
			throw new ArgumentException( "key must be of type String.", "key" );  
		if ( value.GetType() != System.Type.GetType("System.String") )  
			throw new ArgumentException( "value must be of type String.", "value" );  
	}  

	protected override void OnRemove(Object key, Object value )  
	{  
		if ( key.GetType() != System.Type.GetType("System.String") )  
			throw new ArgumentException( "key must be of type String.", "key" );  
	} 

	protected override void OnSet(Object key, Object oldValue, Object newValue)  
	{  
		if ( key.GetType() != System.Type.GetType("System.String") )  
			throw new ArgumentException( "key must be of type String.", "key" );  
		if ( newValue.GetType() != System.Type.GetType("System.String") )  
			throw new ArgumentException( "newValue must be of type String.", "newValue" );  
	}
		
	protected override void OnValidate(Object key, Object value)  
	{  
		if ( key.GetType() != System.Type.GetType("System.String") )  
			throw new ArgumentException( "key must be of type String.", "key" );  
		if ( value.GetType() != System.Type.GetType("System.String") )  
			throw new ArgumentException( "value must be of type String.", "value" );  
	}
	/// <summary>
	/// Every pair, the last included, is followed by the item separator, and nothing is escaped:
	/// {a:"1"} with "=" and "&amp;" gives "a=1&amp;".
	/// </summary>
	public string CopyToString (
		 string strNameValueSeparator,//"="
		 string strItemSeparator//"&"
		 )
	{
		string strData = "";
		string	strName, strValue;
		System.Collections.IDictionaryEnumerator myEnumerator1 = GetEnumerator();
		myEnumerator1.Reset();
		while(myEnumerator1.MoveNext()) 
		{
			//First From Source..
			strName  = (string)myEnumerator1.Key;
			strValue = (string)myEnumerator1.Value;
			strData = strData + strName + strNameValueSeparator +
				strValue + strItemSeparator;
		}////--------End While
		return strData;
	}
	//static
	public static void CopyTo(ref StringToStringDictionary mapSrc, 
		ref StringToStringDictionary mapDest)
	{
		// A null source does nothing; source entries overwrite matching keys in mapDest, and its
		// other entries remain.
		if(null == mapSrc)
		{
			return;
		}
		string	strName, strValue;
		System.Collections.IDictionaryEnumerator myEnumerator1 = mapSrc.GetEnumerator();
		myEnumerator1.Reset();
		while(myEnumerator1.MoveNext()) 
		{
			//First From Source..
			strName  = (string)myEnumerator1.Key;
			strValue = (string)myEnumerator1.Value;
			mapDest[strName] = strValue;
		}////--------End While
	}
	
}

}
