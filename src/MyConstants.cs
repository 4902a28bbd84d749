using System;

namespace MyAppData
{
	// Settings of the client program, which it may change before it calls the library.
	public class MyConstants
	{
		// What Util1.ConvertToDateTime gives for bad input
		public static DateTime m_dtMinDate = DateTime.MinValue;
		// The default database of UtilThisApp and the web calls
		public static string m_strDbName = "MainDb1";
		// Coded with CoderDecoderClass (CodeType.Type1); decoded before use
		public static string m_strDbPassword = "";
		// Sent as AppCode only when longer than one character
		public static string m_strAppCodeName = "";
	}
}
