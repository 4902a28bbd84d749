/* Stand-in for kernel32's GetModuleFileName, which Mono on Linux does not have (Util1.GetThisModuleFileName
   calls it through Win32.GetModuleFileName). It gives the path of the running program, as the kernel tells
   it for the process, in the bytes of lpFilename, and its length. MyUtil.dll.config maps kernel32.dll here. */
#include <unistd.h>

int GetModuleFileName(void *hModule, char *lpFilename, int nSize)
{
	ssize_t nLength;
	(void)hModule;
	if (nSize <= 0)
	{
		return 0;
	}
	nLength = readlink("/proc/self/exe", lpFilename, (size_t)nSize);
	if (nLength < 0)
	{
		return 0;
	}
	if (nLength >= nSize)
	{
		/* truncated, as GetModuleFileName does it */
		lpFilename[nSize - 1] = '\0';
		return nSize;
	}
	lpFilename[nLength] = '\0';
	return (int)nLength;
}
