using System;
using System.IO;

namespace MyUtilSpace
{
	// The licence file (psim.lic): the version header SN_data.FILE_SN_VERSION,
	// then a key=value stream coded by CoderDecoderClass (CodeType.Type1).
	public class PSIMLicenseFile
	{
		public static bool ReadFile(string strPath, ref StringToStringDictionary mapParamToValue, ref int nSN)
		{
			mapParamToValue = new StringToStringDictionary();
			nSN = 0;
			try
			{
				FileStream fs = File.OpenRead(strPath);
				CoderDecoderClass cd = new CoderDecoderClass();
				bool bRead = cd.parse_stream(SN_data.FILE_SN_VERSION, fs, ref mapParamToValue, true, CodeType.Type1, null);
				fs.Close();
				if (!bRead || !mapParamToValue.Contains("SN"))
				{
					return false;
				}
				nSN = unchecked((int)Util1.ConvertToUInt32(mapParamToValue["SN"]));
			}
			catch (Exception)
			{
				return false;
			}
			return (nSN != 0);
		}
	}
}
