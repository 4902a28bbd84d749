/*
 * Covers SN_data's licence work. Licence files are written through CoderDecoderClass and read
 * back, install and uninstall request maps are built, an activation is refused by a local
 * PaServer, and registry records, serial-number checks and type texts and flags are tested. Files
 * go to folders from TestDb.MakeDir, except psim.lic in the working folder, which its test deletes
 * in finally. The activation test routes the static UtilWeb proxy through the local server and
 * turns the proxy off afterwards, and the registry test removes its value before and after.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using MyUtilSpace;
using PaServerStub;
using Xunit;

namespace MyUtil.Tests
{
	// SN_data's licence jobs, with the licence check in force: no licence file or registry record written
	// here holds a serial number that IsValidSN accepts, and the licence server stand-in always refuses.
	public class LicenceTests
	{
		/// <summary>
		/// The full path used with Registry.GetValue and SetValue; DeleteRecord opens the same key
		/// by its path under HKEY_CURRENT_USER.
		/// </summary>
		private const string REG_KEY = @"HKEY_CURRENT_USER\Software\RALRORIX\PSIM\STANDARD OPTIONS";
		/// <summary>
		/// Made with the first flag true and the counter 1500, which GetCounterFromSerialNumber
		/// still reads back.
		/// </summary>
		private uint m_nRefusedSN = new SoftkeySerialNumber().GenerateNewSerialNumber(true, 1500, 0); // DSIM: SN_data refuses it

		/// <summary>
		/// Takes key/value pairs in order, so arrKeyValues needs an even length; the map is coded
		/// as a Type1 stream and written as ASCII directly after strHeader.
		/// </summary>
		private static void WriteLicenceFile(string strPath, string strHeader, params string[] arrKeyValues)
		{
			StringToStringDictionary map = new StringToStringDictionary();
			for (int i = 0; i < arrKeyValues.Length; i += 2)
			{
				map[arrKeyValues[i]] = arrKeyValues[i + 1];
			}
			char[] arrStream = null;
			int nLen = 0;
			new CoderDecoderClass().make_stream(ref map, ref arrStream, ref nLen, true, CodeType.Type1, null, null);
			File.WriteAllText(strPath, strHeader + new string(arrStream, 0, nLen), Encoding.ASCII);
		}

		/// <summary>
		/// Record values are named "JI" plus the serial number in upper-case hex; a missing key or
		/// value is not an error.
		/// </summary>
		private static void DeleteRecord(uint nSN)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\RALRORIX\PSIM\STANDARD OPTIONS", true);
			if (key != null)
			{
				key.DeleteValue("JI" + nSN.ToString("X"), false);
				key.Close();
			}
		}

		[Fact]
		public void GetLicenseInfo_MissingFile_SaysWhyAndIsEmpty()
		{
			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				// A missing file gives "" and one message that starts with the missing-or-invalid
				// notice.
				Assert.Equal("", SN_data.GetLicenseInfo(Path.Combine(TestDb.MakeDir(), "psim.lic")));
				Assert.StartsWith("License file is missing or invalid.", closer.m_arrTexts[0]);
			}
		}

		[Fact]
		public void GetLicenseInfo_ShowsNumberAndType_AndNoActivation()
		{
			string strPath = Path.Combine(TestDb.MakeDir(), "psim.lic");
			WriteLicenceFile(strPath, SN_data.FILE_SN_VERSION, "SN", m_nRefusedSN.ToString(), "VT", "2", "DB", "DemoDb1");
			// VT "2" shows as "Softkey-Trial"; the text holds only the number line and the type
			// line, each ending in "\r\n".
			Assert.Equal(string.Format("License#: {0}\r\nLicense type: Softkey-Trial\r\n", m_nRefusedSN), SN_data.GetLicenseInfo(strPath));
		}

		[Fact]
		public void LoadFromLicenseFile_NoPath_ReadsPsimLicInTheWorkingFolder_AndTheMachine()
		{
			// With a null path, LoadFromLicenseFile reads psim.lic from the current directory; the
			// app path fields are cleared first so the test can see that the load fills them.
			string strPath = Path.Combine(Directory.GetCurrentDirectory(), "psim.lic");
			WriteLicenceFile(strPath, SN_data.FILE_SN_VERSION, "SN", m_nRefusedSN.ToString(), "VT", "1", "DB", "MainDb1");
			UtilThisApp.m_strAppPath = null;
			UtilThisApp.m_strAppDir = null;
			SN_data sn = new SN_data();
			try
			{
				Assert.True(sn.LoadFromLicenseFile(null));
			}
			finally
			{
				// The file is deleted in finally even if loading throws; the assertions after it
				// check only what was loaded.
				File.Delete(strPath);
			}
			Assert.Equal(m_nRefusedSN, sn.m_nSN);
			// VT "1" in the file makes the licence regular.
			Assert.True(sn.IsRegular());
			Assert.Equal("MainDb1", sn.m_strDbName);
			Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, UtilThisApp.m_strAppPath);
			Assert.NotNull(UtilThisApp.m_strAppDir);
			int nError = 0;
			// The machine fields come from this computer, not from the file: a valid MAC and the
			// current user and machine names.
			Assert.True(Util1.VerifyMAC(sn.m_strMAC, ref nError));
			Assert.Equal(Environment.UserName, sn.m_strUserName);
			Assert.Equal(Environment.MachineName, sn.m_strComputerName);
		}

		[Fact]
		public void LicenceFile_Refusals()
		{
			string strDir = TestDb.MakeDir();
			StringToStringDictionary map = null;
			int nSN = 0;
			// 4000000000 is beyond Int32, so nSN holds it as a negative int and is cast back to
			// uint for the comparison.
			WriteLicenceFile(strDir + "good.lic", SN_data.FILE_SN_VERSION, "SN", "4000000000", "VT", "2");
			Assert.True(PSIMLicenseFile.ReadFile(strDir + "good.lic", ref map, ref nSN));
			Assert.Equal(4000000000u, (uint)nSN);
			Assert.Equal("2", map["VT"]);
			// ReadFile refuses a stream behind the FILE_SN2_VERSION header, and also a file with
			// no "SN" entry.
			WriteLicenceFile(strDir + "header.lic", SN_data.FILE_SN2_VERSION, "SN", "1234");
			Assert.False(PSIMLicenseFile.ReadFile(strDir + "header.lic", ref map, ref nSN));
			WriteLicenceFile(strDir + "nosn.lic", SN_data.FILE_SN_VERSION, "VT", "1");
			Assert.False(PSIMLicenseFile.ReadFile(strDir + "nosn.lic", ref map, ref nSN));
			// A missing file is refused, and nSN ends as 0 rather than keeping the value from the
			// good file.
			Assert.False(PSIMLicenseFile.ReadFile(strDir + "missing.lic", ref map, ref nSN));
			Assert.Equal(0, nSN);
		}

		[Fact]
		public void InstallAndUninstallMaps()
		{
			SN_data snLocal = new SN_data();
			snLocal.m_nSN = m_nRefusedSN;
			snLocal.m_strDbName = "DemoDb1";
			snLocal.m_strMAC = "02FC00000001";
			StringToStringDictionary map = new StringToStringDictionary();
			// 77 goes into "SSN", Install is "1", the MAC goes into "MID1", and AppVersion is
			// compared with a fixed value.
			Assert.True(SN_data.CreateSoftkeyInstallMap(77, ref snLocal, ref map));
			Assert.Equal(new string[] { m_nRefusedSN.ToString(), "1", "77", "DemoDb1", "02FC00000001", "720897" },
				new string[] { map["SN"], map["Install"], map["SSN"], map["DB"], map["MID1"], map["AppVersion"] });

			SN_data snReg = new SN_data();
			snReg.m_nVT = SN_data.VT_Trial;
			snReg.m_strInstallIndex = "3";
			snReg.m_dwSN_Options = SN_data.SERVER_2;
			map = new StringToStringDictionary();
			// A trial uninstall takes DB from the local data, sets Install to "0", writes the
			// options as SNOp and the install index as II, and adds no SSN entry.
			Assert.True(SN_data.CreateSoftkeyUninstallMap(ref snLocal, ref snReg, ref map));
			Assert.Equal(new string[] { "DemoDb1", "0", "10000", "3" }, new string[] { map["DB"], map["Install"], map["SNOp"], map["II"] });
			Assert.False(map.Contains("SSN"));
			// The same map is reused; a regular licence with no DB name gets "MainDb1", and a name
			// set on snReg takes precedence over both.
			snReg.m_nVT = SN_data.VT_Regular;
			Assert.True(SN_data.CreateSoftkeyUninstallMap(ref snLocal, ref snReg, ref map));
			Assert.Equal("MainDb1", map["DB"]);
			snReg.m_strDbName = "Named";
			Assert.True(SN_data.CreateSoftkeyUninstallMap(ref snLocal, ref snReg, ref map));
			Assert.Equal("Named", map["DB"]);
		}

		[Fact]
		public void Activation_TheLicenceServerRefuses()
		{
			PaServer server = new PaServer(TestDb.MakeDir());
			UtilWeb.m_nProxyPort = server.Start(0);
			UtilWeb.m_bUseProxy = true;
			UtilWeb.m_strProxyAddress = "127.0.0.1";
			try
			{
				SN_data snLocal = new SN_data();
				snLocal.m_nSN = m_nRefusedSN;
				snLocal.m_strDbName = "MainDb1";
				StringToStringDictionary mapIn = new StringToStringDictionary();
				SN_data.CreateSoftkeyInstallMap(0, ref snLocal, ref mapIn);
				StringToStringDictionary mapOut = new StringToStringDictionary();
				int nErrorCode = 0;
				string strError = "";
				// The call itself succeeds; the refusal is in the reply's "status" entry.
				Assert.True(UtilWeb.InternetCall_Function_Direct(true, UtilWeb.GetBaseUrl(), UtilWeb.GetAspx(), ref mapIn, ref mapOut, "installnet", ref nErrorCode, ref strError));
				Assert.Equal("REJECTED", mapOut["status"]);
				SN_data snWrite = new SN_data();
				// Loading a rejected reply fails and leaves snWrite with status SN_NONE and serial
				// number 0.
				Assert.False(SN_data.LoadSoftkeyServerResponse(ref snLocal, ref snWrite, ref mapOut));
				Assert.Equal(SN_data.SN_FILE_STATUS.SN_NONE, snWrite.m_snStatus);
				Assert.Equal(0u, snWrite.m_nSN);
			}
			finally
			{
				// Only the proxy switch is reset; the port and address stay set.
				server.Stop();
				UtilWeb.m_bUseProxy = false;
			}
		}

		[Fact]
		public void Registry_RefusedSN_WritesNothing_AndNoOrBadRecordReadsNothing()
		{
			SN_data sn = new SN_data();
			sn.m_nSN = m_nRefusedSN;
			sn.m_snStatus = SN_data.SN_FILE_STATUS.SN_ACTIVE;
			StringToStringDictionary map = new StringToStringDictionary();
			// Even with status SN_ACTIVE, the refused number gives false and leaves the map empty.
			Assert.False(sn.SN_to_Map(ref map));
			Assert.Empty(map);
			// Any leftover value is removed first, so the null check below proves that this call
			// wrote nothing.
			DeleteRecord(m_nRefusedSN);
			Assert.False(sn.MakeSN9Text_CopyToRegistry());
			Assert.Null(Registry.GetValue(REG_KEY, "JI" + m_nRefusedSN.ToString("X"), null));

			SN_data snRead = new SN_data();
			// With no record present, reading fails.
			Assert.False(snRead.ReadSN9Text_FromRegistry(ref sn));
			// A short binary value that is not a valid record must be refused too, leaving the
			// status at SN_NONE; finally removes the value again.
			Registry.SetValue(REG_KEY, "JI" + m_nRefusedSN.ToString("X"), new byte[] { 0, 1, 2, 3, 254, 255, 0 }, RegistryValueKind.Binary);
			try
			{
				Assert.False(snRead.ReadSN9Text_FromRegistry(ref sn));
				Assert.Equal(SN_data.SN_FILE_STATUS.SN_NONE, snRead.m_snStatus);
			}
			finally
			{
				DeleteRecord(m_nRefusedSN);
			}
		}

		[Fact]
		public void SerialNumbers_DSIMRefused_DJalderioAccepted()
		{
			SoftkeySerialNumber sk = new SoftkeySerialNumber();
			SN_data sn = new SN_data();
			// With the first flag false, counter 4321 is accepted and reads back, while counter
			// 999 with the same other arguments is refused, so the counter alone can decide.
			uint nDJalderio = sk.GenerateNewSerialNumber(false, 4321, 0);
			Assert.True(sn.IsValidSN(nDJalderio));
			Assert.Equal(4321, sn.GetCounterFromSerialNumber(nDJalderio));
			Assert.False(sn.IsValidSN(m_nRefusedSN));
			Assert.Equal(1500, sn.GetCounterFromSerialNumber(m_nRefusedSN));
			Assert.False(sn.IsValidSN(sk.GenerateNewSerialNumber(false, 999, 0)));
		}

		[Fact]
		public void Texts_Flags_CopyFrom()
		{
			Assert.Equal("NetHasp", SN_data.Text_VT(SN_data.VT_HASPNET));
			Assert.Equal("Softkey-Isolated", SN_data.Text_VT(SN_data.VT_Isolated));
			// VT_Demo has no text of its own and shows "Unknown"; PT_Unknown gives "".
			Assert.Equal("Unknown", SN_data.Text_VT(SN_data.VT_Demo));
			Assert.Equal("KV3x Starter", SN_data.Text_PT(SN_data.PT_FS_Starter));
			Assert.Equal("", SN_data.Text_PT(SN_data.PT_Unknown));
			Assert.True(SN_data.IsLocalServer(4));
			Assert.False(SN_data.IsHASP(12));

			SN_data src = new SN_data();
			src.m_nVT = SN_data.VT_HASP;
			src.m_nGroupPack = 3;
			// SERVER_2 with bit 1 added.
			src.m_dwSN_Options = SN_data.SERVER_2 | 1;
			src.m_strMAC = "02FC00000001";
			SN_data sn = new SN_data();
			// CopyFrom carries over the type, group pack, option bits and MAC, which the checks
			// after it read back.
			sn.CopyFrom(ref src);
			Assert.True(sn.IsHASP());
			Assert.False(sn.IsTrial());
			Assert.True(sn.IsGroupPack());
			Assert.True(sn.IsSoftkeyNetwork());
			// The network check with argument 1 is expected to be false for these options.
			Assert.False(sn.IsSoftkeyNetwork(1));
			Assert.True(sn.IsServer2());
			Assert.Equal("02FC00000001", sn.m_strMAC);
		}
	}
}
