/*
 * Imports kernel32's GetModuleFileName, which writes a module path into bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace MyUtilSpace
{
	public class Win32
	{
		[DllImport("kernel32.dll")]
		public static extern int GetModuleFileName(IntPtr hModule, byte[] lpFilename, int nSize);
	}
}
