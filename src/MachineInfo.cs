/*
 * Fills its reference parameters with hardware identifiers of the local machine. These are the MAC
 * address of the first network interface that is up and not loopback, then, by WMI, the volume
 * serial of the given drive, the model of the first disk drive, the first processor's id and all
 * memory serial numbers joined together. Every output is reset first, so an identifier that is not
 * found stays empty or zero.
 */
using System;
using System.Management;
using System.Net.NetworkInformation;
using MyUtilSpace;

namespace MachineInfo
{
	// The machine identity that a licence is bound to.
	public class GetInfo
	{
		public static void GetComputerID(ref string strMemoryCardData, ref string strMACAddress, string strDrive, ref long nHardDiskDriveSerial, ref long nProcessorData, ref string strHardDiskDriveModel)
		{
			strMemoryCardData = "";
			strMACAddress = "";
			nHardDiskDriveSerial = 0;
			nProcessorData = 0;
			strHardDiskDriveModel = "";

			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				{
					strMACAddress = ni.GetPhysicalAddress().ToString();
					break;
				}
			}

			// Only NotImplementedException is caught, and values read before it was thrown keep
			// their results.
			try
			{
				// strDrive is a bare drive letter because the query appends the colon. If several
				// rows match, the last one wins.
				foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID='" + strDrive + ":'").Get())
				{
					nHardDiskDriveSerial = Util1.StringHexToLong(Util1.ConvertToString(mo["VolumeSerialNumber"]));
				}
				foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT Model FROM Win32_DiskDrive").Get())
				{
					strHardDiskDriveModel = Util1.ConvertToString(mo["Model"]).Trim();
					break;
				}
				foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor").Get())
				{
					nProcessorData = Util1.StringHexToLong(Util1.ConvertToString(mo["ProcessorId"]));
					break;
				}
				foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_PhysicalMemory").Get())
				{
					strMemoryCardData += Util1.ConvertToString(mo["SerialNumber"]).Trim();
				}
			}
			catch (NotImplementedException)
			{
				// no WMI here (Mono): the disk, processor and memory stay unknown
			}
		}
	}
}
