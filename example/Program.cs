/*
 * Runs three MyUtil facilities in turn and prints each result. It makes a softkey serial number
 * and checks it. It turns a module list into a field string and parses it back. It codes a
 * key=value map into a character stream and parses that back with the same coder.
 */
using System;
using System.Collections;
using MyUtilSpace;

// A client program's use of MyUtil: a softkey serial number, a module list, a coded key=value stream.
class Program
{
	static void Main()
	{
		SoftkeySerialNumber sk = new SoftkeySerialNumber();
		uint nSN = sk.GenerateNewSerialNumber(false, 1234, 0);
		Console.WriteLine("serial number {0:X8}: valid {1}, counter {2}", nSN, sk.IsValidSN(nSN), sk.GetCounterFromSerialNumber(nSN));

		ArrayList arrModules = new ArrayList(new int[] { 1, 5, 70 });
		string strField = ModulesBitArray.MakeModulesField(ref arrModules);
		ArrayList arrBack = new ArrayList();
		ModulesBitArray.MakeModulesListFromField(strField, ref arrBack);
		// ToArray(typeof(int)) builds a typed int[] so string.Join prints the numbers. It throws
		// if the list holds anything that is not an int.
		Console.WriteLine("modules 1, 5, 70: field {0}, read back {1}", strField, string.Join(", ", (int[])arrBack.ToArray(typeof(int))));

		StringToStringDictionary map = new StringToStringDictionary();
		map["User"] = "Jane Doe";
		map["Amount"] = "12.50 EUR";
		CoderDecoderClass coder = new CoderDecoderClass(6);
		char[] arrStream = null;
		int nLen = 0;
		coder.make_stream(ref map, ref arrStream, ref nLen, true, CodeType.V8, null, null);
		StringToStringDictionary mapBack = new StringToStringDictionary();
		// Parsing reuses the coder, flag and CodeType given to make_stream, and nLen from that
		// call sets how much of the stream is read.
		coder.parse_stream(arrStream, nLen, ref mapBack, true, CodeType.V8, null);
		Console.WriteLine("coded stream of {0} characters, parsed back: {1}", nLen, mapBack.CopyToString("=", "; "));
	}
}
