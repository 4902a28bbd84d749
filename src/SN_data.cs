/*
 * Holds one license record in memory and moves it between a license file, a keyed string map, an
 * encoded binary registry value and the install and uninstall request maps. LoadFromLicenseFile
 * fills the serial number, license type and this machine's identity. CreateSoftkeyInstallMap or
 * CreateSoftkeyUninstallMap turn a record into a request map. LoadSoftkeyServerResponse turns an
 * accepted reply into an active record. SN_to_Map with MakeSN9Text_CopyToRegistry saves a record,
 * and ReadSN9Text_FromRegistry with Map_to_SN loads it back only when the stored machine identity
 * matches the one given.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MyUtilSpace
{
    /// <summary>
    /// Plain mutable record with public fields; static helpers build request maps and read server
    /// replies, while instance methods validate, serialize and persist the record under a registry
    /// value named from its own serial number.
    /// </summary>
    public class SN_data
    {
        /// <summary>
        /// Selects which fields SN_to_Map writes and Map_to_SN reads: NEW and INACTIVE carry only
        /// the base fields, the ACTIVE-like states also carry machine and timing fields.
        /// </summary>
        public SN_FILE_STATUS m_snStatus;
        public string m_strDbName;
        /// <summary>
        /// Must pass IsValidSN before the record can be turned into a map or accepted from one; it
        /// is also written in hex as the registry value suffix.
        /// </summary>
        public uint m_nSN;
        public uint m_nSSN;
        public uint m_nVersion;
        public String m_strPassword;
        /// <summary>
        /// License type, compared against the VT_ constants below; note that
        /// LoadSoftkeyServerResponse stores the server's type in m_nPT and keeps the caller's value
        /// here.
        /// </summary>
        public int m_nVT;
        /// <summary>
        /// Bit flags tested with GP_Multiple_SSN (bit 1) and GP_SoftkeyNetwork (bit 2).
        /// </summary>
        public int m_nGroupPack;
        /// <summary>
        /// Written to the map only for NEW or INACTIVE records, and only when non-empty.
        /// </summary>
        public string m_strPriorityMAC;
        /// <summary>
        /// Together with m_dwProcessor and m_strMAC this forms the machine identity that Map_to_SN
        /// requires to match exactly.
        /// </summary>
        public uint m_nHD_id;
        public uint m_dwProcessor;
        public string m_strMAC;
        public string m_strUserName;
        public string m_strComputerName;
        /// <summary>
        /// Written and read only for the ACTIVE-like statuses; GetLicenseInfo does not use it.
        /// </summary>
        public int m_nPT;
        public string m_strModuleList;
        public string m_strAllModules;
        /// <summary>
        /// Length of the license in seconds, taken from a reply's day count times
        /// DATE_time_t_Factor; GetLicenseInfo adds it to m_timeStartLicensePC to get the expiry
        /// moment.
        /// </summary>
        public int m_nTotalActivationSeconds;
        /// <summary>
        /// The time fields hold whole seconds since 1970-01-01 UTC, filled from DateTime.UtcNow
        /// when a reply is accepted.
        /// </summary>
        public long m_timeLastActivationTime;
        public int m_nElapseTimePrevSessions;
        public int m_nElapseTimeCurrent;
        public long m_timeStartLicenseServer;
        public long m_timeStartLicensePC;
        public long m_timeLastPC;
        /// <summary>
        /// 0 makes Map_to_SN reject an active record, 1 additionally requires the stored user name
        /// to match, other values skip the user check.
        /// </summary>
        public int m_nCheckoutType;
        public string m_strInstallIndex;
        public string m_szIPAddress;
        public int m_nPortNumber;
        public int m_nMaxUser;
        /// <summary>
        /// Hex-formatted in maps; the SERVER_2 bit is tested by IsServer2. A freshly accepted reply
        /// always resets it to 0.
        /// </summary>
        public uint m_dwSN_Options;
        /// <summary>
        /// Extra parameters kept from the server reply; SN_to_Map copies them first, so its own
        /// fixed keys take precedence on a clash.
        /// </summary>
        public StringToStringDictionary m_mapParamToValue;
        /// <summary>
        /// Seconds in one day, used to turn a day count into seconds: 30 days gives 30 * 86400 =
        /// 2,592,000.
        /// </summary>
        public static double DATE_time_t_Factor = 24 * 3600;

        /// <summary>
        /// Each version tag is six visible characters plus a terminating zero, which is why the
        /// matching size is 7.
        /// </summary>
        public static String FILE_MList_VERSION = "M06.00\0";
        public static int FILE_MList_VERSION_SIZE = 7;
        public static String FILE_SN_VERSION = "V06.00\0";
        public static int FILE_SN_VERSION_SIZE = 7;
        public static String FILE_SN2_VERSION = "E06.00\0";
        public static int FILE_SN2_VERSION_SIZE = SN_data.FILE_SN_VERSION_SIZE;
        /// <summary>
        /// Printf-style name patterns where %X stands for a hex number; the registry methods below
        /// build their "JI" value name with String.Format instead.
        /// </summary>
        public static String REGISTRY_SN2_HKEY = "HKEY_CURRENT_USER";
        public static String REGISTRY_SN2_REGNAME = "EI%X";
        public static String REGISTRY_SN2_SSNREG = "SSN%X";
        public static String FILE_SN8_VERSION = "E08.00\0";
        public static int FILE_SN8_VERSION_SIZE = SN_data.FILE_SN_VERSION_SIZE;
        public static String REGISTRY_SN8_REGNAME = "FI%X";
        public static String REGISTRY_SN8_SSNREG = "SSM%X";
        public static String REGISTRY_SN8_SSN_P_REG = "SSP%X";
        public static String REGISTRY_SN8_SSN_T_REG = "SST%X";
        public static String REGISTRY_SN92_REGNAME = "JI%X";
        public static String REGISTRY_SN_EXE_VERSION = "EV%X";
        /// <summary>
        /// Bit masks applied to m_nGroupPack by IsGroupPack and IsSoftkeyNetwork.
        /// </summary>
        public static uint GP_Multiple_SSN = 1;
        public static uint GP_SoftkeyNetwork = 2;
        public static String IDLE_STATE_CHECK_EVENT = "EventIdleState";

        /// <summary>
        /// Values are persisted as integers under map key "00"; 0 (SN_NONE) makes Map_to_SN reject
        /// the record.
        /// </summary>
        public enum SN_FILE_STATUS
        {
            SN_NONE = 0,
            SN_NEW = 1,
            SN_ACTIVE = 2,
            SN_INACTIVE = 3,
            SN_RUNNING = 20,
            SN_ONHOLD = 31,
            SN_IDLE = 32,
            SN_DROPPED = 33,
        };

        /// <summary>
        /// License-type codes matched by the IsX helpers and by Text_VT; any other value, including
        /// VT_Demo, is reported as "Unknown".
        /// </summary>
        public static int VT_Demo = -2;
        public static int VT_Regular = 1;
        public static int VT_Trial = 2;
        public static int VT_Isolated = 3;
        public static int VT_LocalServer = 4;
        public static int VT_HASP = 11;
        public static int VT_HASPNET = 12;    //12

        /// <summary>
        /// Product-type codes named by Text_PT; PT_Unknown and any other value give an empty
        /// string.
        /// </summary>
        public static int PT_Unknown = 0;
        public static int PT_Professional = 1;
        public static int PT_Standard = 2;
        public static int PT_FS_Starter = 22;
        public static int PT_FS_Standard = 23;

        /// <summary>
        /// Bit 16 of m_dwSN_Options, tested by IsServer2.
        /// </summary>
        public static uint SERVER_2 = 65536;

        /// <summary>
        /// Sets all numbers to zero and all strings to empty so the map writers and length checks
        /// never see null, except m_strDbName, which stays null until a license file supplies a DB
        /// entry.
        /// </summary>
        public SN_data()
        {
            m_snStatus = SN_FILE_STATUS.SN_NONE;
            m_nSN = 0;
            m_nSSN = 0;
            m_nVersion = 0;
            m_nPT = 0;
            m_nVT = 0;
            m_nHD_id = 0;
            m_dwProcessor = 0;
            m_nGroupPack = 0;
            m_nTotalActivationSeconds = 0;
            m_timeLastActivationTime = 0;
            m_nElapseTimePrevSessions = 0;
            m_nElapseTimeCurrent = 0;
            m_timeStartLicenseServer = 0;
            m_timeStartLicensePC = 0;
            m_timeLastPC = 0;
            m_nCheckoutType = 0;
            m_dwSN_Options = 0;
            m_nMaxUser = 0;
            m_nPortNumber = 0;
            m_strPassword = "";
            m_strPriorityMAC = "";
            m_strMAC = "";
            m_strUserName = "";
            m_strComputerName = "";
            m_strModuleList = "";
            m_strAllModules = "";
            m_strInstallIndex = "";
            m_szIPAddress = "";
            m_mapParamToValue = new StringToStringDictionary();

        }

        /// <summary>
        /// Field-by-field copy; m_strDbName and m_mapParamToValue are not copied and keep this
        /// object's current values.
        /// </summary>
        public void CopyFrom(ref SN_data src)
        {
            m_snStatus = src.m_snStatus;
            m_nSN = src.m_nSN;
            m_nSSN = src.m_nSSN;
            m_nVersion = src.m_nVersion;
            m_strPassword = src.m_strPassword;
            m_nPT = src.m_nPT;
            m_nVT = src.m_nVT;
            m_nHD_id = src.m_nHD_id;
            m_dwProcessor = src.m_dwProcessor;
            m_strModuleList = src.m_strModuleList;
            m_strAllModules = src.m_strAllModules;
            m_nGroupPack = src.m_nGroupPack;
            m_nTotalActivationSeconds = src.m_nTotalActivationSeconds;
            m_timeLastActivationTime = src.m_timeLastActivationTime;
            m_nElapseTimePrevSessions = src.m_nElapseTimePrevSessions;
            m_nElapseTimeCurrent = src.m_nElapseTimeCurrent;
            m_timeStartLicenseServer = src.m_timeStartLicenseServer;
            m_timeStartLicensePC = src.m_timeStartLicensePC;
            m_timeLastPC = src.m_timeLastPC;
            m_strPriorityMAC = src.m_strPriorityMAC;
            m_strMAC = src.m_strMAC;
            m_strUserName = src.m_strUserName;
            m_strComputerName = src.m_strComputerName;
            m_nCheckoutType = src.m_nCheckoutType;
            m_strInstallIndex = src.m_strInstallIndex;
            m_szIPAddress = src.m_szIPAddress;
            m_nPortNumber = src.m_nPortNumber;
            m_dwSN_Options = src.m_dwSN_Options;
            m_nMaxUser = src.m_nMaxUser;
        }

        public bool IsTrial() { return (m_nVT == VT_Trial); }	// TRIAL version
        public bool IsRegular() { return (m_nVT == VT_Regular); }
        public bool IsIsolated() { return (m_nVT == VT_Isolated); }
        public bool IsLocalServer() { return (m_nVT == VT_LocalServer); }
        public bool IsHASP() { return (m_nVT == VT_HASP); }
        public bool IsHASPNET() { return (m_nVT == VT_HASPNET); }
        /// <summary>
        /// True only when every bit of SERVER_2 is set in the options, for example options 0x10001
        /// gives true and 0x1 gives false.
        /// </summary>
        public bool IsServer2() { return ((m_dwSN_Options & SERVER_2) == SERVER_2); }

        /// <summary>
        /// Static overloads test a raw type code without needing a record.
        /// </summary>
        public static bool IsTrial(int nVT) { return (nVT == VT_Trial); }	// TRIAL version
        public static bool IsRegular(int nVT) { return (nVT == VT_Regular); }
        public static bool IsIsolated(int nVT) { return (nVT == VT_Isolated); }
        public static bool IsLocalServer(int nVT) { return (nVT == VT_LocalServer); }
        public static bool IsHASP(int nVT) { return (nVT == VT_HASP); }
        public static bool IsHASPNET(int nVT) { return (nVT == VT_HASPNET); }
        /// <summary>
        /// Checks bit 1 of the stored group-pack flags: a value of 3 gives true here and in
        /// IsSoftkeyNetwork, a value of 2 only in IsSoftkeyNetwork.
        /// </summary>
        public bool IsGroupPack()
        {
            return ((m_nGroupPack & (int)GP_Multiple_SSN) == GP_Multiple_SSN);
        }
        public bool IsSoftkeyNetwork()
        {
            return ((m_nGroupPack & (int)GP_SoftkeyNetwork) == GP_SoftkeyNetwork);
        }
        /// <summary>
        /// Maps a type code to display text; unmatched codes fall through to "Unknown".
        /// </summary>
        public static string Text_VT(int nVT)
        {
            if (nVT == VT_HASPNET) return "NetHasp";
            else if (nVT == VT_HASP) return "Hasp";
            else if (nVT == VT_LocalServer) return "Softkey-LocalServer";
            else if (nVT == VT_Isolated) return "Softkey-Isolated";
            else if (nVT == VT_Trial) return "Softkey-Trial";
            else if (nVT == VT_Regular) return "Softkey-Regular";
            else return "Unknown";
        }
        /// <summary>
        /// Maps a product code to display text, empty for any code not listed.
        /// </summary>
        public static string Text_PT(int nPT)
        {
            if (nPT == PT_Professional) return "Professional";
            else if (nPT == PT_Standard) return "Standard";
            else if (nPT == PT_FS_Starter) return "KV3x Starter";
            else if (nPT == PT_FS_Standard) return "KV3x Standard";
            else return "";
        }

        /// <summary>
        /// Same bit test as the parameterless version, applied to a caller-supplied value instead
        /// of the field.
        /// </summary>
        public bool IsGroupPack(int nGroupPack)
        {
            return ((nGroupPack & (int)GP_Multiple_SSN) == GP_Multiple_SSN);
        }
        public bool IsSoftkeyNetwork(int nGroupPack)
        {
            return ((nGroupPack & (int)GP_SoftkeyNetwork) == GP_SoftkeyNetwork);
        }
        /// <summary>
        /// Builds a multi-line report for a license file; returns an empty string when the file
        /// cannot be loaded, and only the first two lines when no matching registry record is
        /// found.
        /// </summary>
        public static string GetLicenseInfo(string strLicenseFilePath)
        {
            StringToStringDictionary mapParamToValue = new StringToStringDictionary();
            string lpszStr = "";
            SN_data snFile = new SN_data();
            SN_data snLocal = new SN_data();
            // Read file
            if (snFile.LoadFromLicenseFile(strLicenseFilePath))
            {
                // The license number and type come from the file, while the serial, status and
                // expiry below come from the decoded registry record.
                lpszStr += String.Format("License#: {0}\r\n", snFile.m_nSN);
                lpszStr += String.Format("License type: {0}\r\n", Text_VT((int)snFile.m_nVT));
                // The record loaded from the file supplies both the serial for the registry value
                // name and the machine identity that the stored record must match.
                if (snLocal.ReadSN9Text_FromRegistry(ref snFile))
                {
                    // A zero serial is treated as not set and is left out of the report.
                    if (snLocal.m_nSSN != 0)
                    {
                        lpszStr += String.Format("Serial #: {0}\r\n", snLocal.m_nSSN);
                    }
                    // Every status other than INACTIVE, including NEW, is reported as active.
                    if (snLocal.m_snStatus == SN_FILE_STATUS.SN_INACTIVE)
                    {
                        lpszStr += "License is not Active\r\n";
                    }
                    else
                    {
                        lpszStr += "License is Active\r\n";
                        DateTime tCur = DateTime.UtcNow;
                        Int64 timestamp = (Int64)Math.Floor((tCur - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
                        // Expiry is start time plus duration in seconds since 1970 UTC; for a
                        // start of 1,000,000 and a duration of 86,400 the end is 1,086,400 seconds
                        // after the epoch, then shown in local time.
                        DateTime tEnd = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(snLocal.m_timeStartLicensePC + snLocal.m_nTotalActivationSeconds);
                        DateTime tLocalEnd = tEnd.ToLocalTime();
                        // Compared in UTC on both sides, so local time zone settings only affect
                        // the displayed text.
                        if (tCur > tEnd)
                        {
                            lpszStr += String.Format("License was expired on {0}\r\n",
                                tLocalEnd.ToString("dd MMM yyyy  HH:mm"));
                        }
                        else
                        {
                            lpszStr += String.Format("License expires on {0}\r\n",
                                tLocalEnd.ToString("dd MMM yyyy  HH:mm"));
                        }
                    }
                }
            }
            return lpszStr;
        }

        /// <summary>
        /// Fills the serial number, license type, database name and this machine's identity; on
        /// failure it shows a message box and returns false.
        /// </summary>
        public bool LoadFromLicenseFile(string strLicenseFilePath)
        {
            // Open File
            if ((strLicenseFilePath == null) || (strLicenseFilePath.Length == 0))
            {
                // With no path given, the executable's path and folder are stored in shared
                // application state and a fixed default file name is used instead.
                UtilThisApp.m_strAppPath = Util1.GetThisModuleFileName();
                int n1 = UtilThisApp.m_strAppPath.LastIndexOfAny("\\".ToCharArray());
                UtilThisApp.m_strAppDir = UtilThisApp.m_strAppPath.Substring(0, n1 + 1);
                strLicenseFilePath = UtilThisApp.m_strAppDir;
                strLicenseFilePath = "psim.lic";
            }
            StringToStringDictionary mapParamToValue = null;
            int nSN = 0;
            // ReadFile supplies both the parameter map and the serial number; only after it
            // succeeds is the hardware identity collected.
            if (PSIMLicenseFile.ReadFile(strLicenseFilePath, ref mapParamToValue, ref nSN))
            {
                string strMemoryCardData = "";
                string pMacAdress = "";
                long pHardDiskDriveSerial = 0;
                long pProcessorData = 0;
                string pHardDiskDriveModel = "";

                // Reads the MAC address, drive serial and processor data; the memory card data and
                // drive model come back but are not kept.
                MachineInfo.GetInfo.GetComputerID(ref strMemoryCardData, ref pMacAdress, "C",
                    ref pHardDiskDriveSerial, ref pProcessorData, ref pHardDiskDriveModel);

                // VT and DB are optional in the file; when missing, the fields keep their current
                // values.
                if (mapParamToValue.Contains("VT"))
                {
                    m_nVT = Util1.ConvertToInt32(mapParamToValue["VT"]);
                }
                if (mapParamToValue.Contains("DB"))
                {
                    m_strDbName = mapParamToValue["DB"];
                }
                // Drive serial and processor data arrive as long and are truncated to 32 bits, the
                // same width Map_to_SN later compares against.
                m_nSN = (uint)nSN;
                m_strComputerName = Environment.MachineName;
                m_strUserName = Environment.UserName;
                m_nHD_id = (uint)pHardDiskDriveSerial;
                m_dwProcessor = (uint)pProcessorData;
                m_strMAC = pMacAdress;
                return true;
            }

            // Reached both when the file is missing and when ReadFile rejects it.
            MessageBox.Show(String.Format("License file is missing or invalid.\r\n{0}", strLicenseFilePath));
            return false;
        }
        /// <summary>
        /// Fills the caller's map with the install request fields for snLocal's serial and machine;
        /// existing keys are overwritten, others are kept, and the result is always true.
        /// </summary>
        public static bool CreateSoftkeyInstallMap(int nSSN, ref SN_data snLocal, ref StringToStringDictionary strMapIn)
        {
            uint dwAppVersion = 0x000B0001;
            string szPSIMVersion = "11.1.0.0";

            // Numbers are written in decimal here, unlike SN_to_Map, which writes the serial in
            // hex.
            strMapIn["SN"] = snLocal.m_nSN.ToString();
            strMapIn["Install"] = "1";
            strMapIn["HDid"] = snLocal.m_nHD_id.ToString();
            strMapIn["Processor"] = snLocal.m_dwProcessor.ToString();
            strMapIn["user1"] = snLocal.m_strUserName;
            strMapIn["MID1"] = snLocal.m_strMAC;
            strMapIn["MName"] = snLocal.m_strComputerName;
            // A zero serial leaves any SSN already in the map untouched.
            if (nSSN != 0)
            {
                strMapIn["SSN"] = nSSN.ToString();
            }
            strMapIn["SPassword"] = "";
            strMapIn["AppVersion"] = dwAppVersion.ToString();
            strMapIn["HasAdmin"] = "0";
            strMapIn["COT"] = "0";
            strMapIn["PSIMVersion"] = szPSIMVersion;
            strMapIn["R1"] = "1234";

            // May be null when the license file had no DB entry.
            strMapIn["DB"] = snLocal.m_strDbName;

            strMapIn["WIN"] = "64";
            return true;
        }
        /// <summary>
        /// Builds an uninstall request that takes the license details from the stored record snReg
        /// and the machine identity from snLocal; always returns true.
        /// </summary>
        public static bool CreateSoftkeyUninstallMap(ref SN_data snLocal, ref SN_data snReg, ref StringToStringDictionary strMapIn)
        {
            string szPSIMVersion = "11.1.0.0";

            strMapIn["SN"] = snReg.m_nSN.ToString();
            // The stored database name is used when present; otherwise Regular and Trial licenses
            // get a default, and any other type leaves DB as it was in the map.
            if ((snReg.m_strDbName != null) && (snReg.m_strDbName.Length > 0))
            {
                strMapIn["DB"] = snReg.m_strDbName;
            }
            else if (snReg.m_nVT == VT_Regular)
            {
                strMapIn["DB"] = "MainDb1";
            }
            else if (snReg.m_nVT == VT_Trial)
            {
                strMapIn["DB"] = "DemoDb1";
            }
            // "0" marks this as an uninstall, where the install map writes "1".
            strMapIn["Install"] = "0";
            strMapIn["HDid"] = snLocal.m_nHD_id.ToString();
            strMapIn["Processor"] = snLocal.m_dwProcessor.ToString();
            strMapIn["user1"] = snLocal.m_strUserName;
            strMapIn["MID1"] = snLocal.m_strMAC;
            strMapIn["MName"] = snLocal.m_strComputerName;
            strMapIn["AppVersion"] = snReg.m_nVersion.ToString();

            strMapIn["PSIMVersion"] = szPSIMVersion;
            if (snReg.m_nSSN != 0)
            {
                strMapIn["SSN"] = snReg.m_nSSN.ToString();
            }
            // Checkout type, install index and options are taken from the stored record so the
            // request matches what was accepted earlier.
            strMapIn["COT"] = snReg.m_nCheckoutType.ToString();
            strMapIn["II"] = snReg.m_strInstallIndex;
            // Options go out in hex, for example 65536 becomes "10000".
            strMapIn["SNOp"] = snReg.m_dwSN_Options.ToString("X");

            strMapIn["WIN"] = "64";
            return true;
        }
        /// <summary>
        /// Turns an accepted server reply into a fresh active record in snDWrite, keeping snInput's
        /// serial, type and machine identity; returns false without touching snDWrite when status
        /// is not "ACCEPTED".
        /// </summary>
        public static bool LoadSoftkeyServerResponse(ref SN_data snInput, ref SN_data snDWrite, ref StringToStringDictionary mapParamToValueReturn)
        {
            if (mapParamToValueReturn["status"] == "ACCEPTED")
            {
                string strAllowedModules = mapParamToValueReturn["AllowedModules"];
                string strAllMod = mapParamToValueReturn["AllMod"];
                int nVType = Util1.ConvertToInt32(mapParamToValueReturn["VType"]);
                // Types 0, Trial and Isolated all become Trial; for example a reply with VType 3
                // is stored as 2.
                if ((nVType == 0) || (nVType == VT_Trial) || (nVType == VT_Isolated))
                {
                    nVType = VT_Trial;
                }
                // TimeLimit is a day count and may be fractional; a negative value is replaced by
                // one day.
                double fTimeLimit = Util1.ConvertToDouble(mapParamToValueReturn["TimeLimit"]);
                if (fTimeLimit < 0)
                {
                    fTimeLimit = 1;
                }
                Int32 nExpireTime = Util1.ConvertToInt32(mapParamToValueReturn["ExpireTime"]);
                Int32 nServerTime = Util1.ConvertToInt32(mapParamToValueReturn["ServerTime"]);
                int nGroupPack = Util1.ConvertToInt32(mapParamToValueReturn["GroupPack"]);
                UInt32 dwAppVersion = Util1.ConvertToUInt32(mapParamToValueReturn["dbVersion"]);
                int COT = Util1.ConvertToInt32(mapParamToValueReturn["COT"]);
                string II = mapParamToValueReturn["II"];
                string SNOp = mapParamToValueReturn["SNOp"];
                string LN = mapParamToValueReturn["LN"];
                // The reply's LN, ExpireTime, H9 and K9 values are read but the record's serial
                // comes from the caller's input.
                UInt32 dwSN = snInput.m_nSN;
                UInt64 dwSN64 = dwSN;
                UInt64 qwH9 = Util1.ConvertToUInt64(mapParamToValueReturn["H9"]);
                UInt64 qwK9 = Util1.ConvertToUInt64(mapParamToValueReturn["K9"]);
                DateTime tCur = DateTime.UtcNow;
                // Current UTC time in whole seconds since 1970, used as the activation, PC-start
                // and last-PC time of the new record.
                Int32 timestamp = (Int32)Math.Floor((tCur - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);


                snDWrite.m_snStatus = SN_FILE_STATUS.SN_ACTIVE;
                snDWrite.m_nSN = dwSN;
                snDWrite.m_nVersion = dwAppVersion;
                snDWrite.m_strPassword = "";
                snDWrite.m_nPT = nVType;
                snDWrite.m_strModuleList = strAllowedModules;
                snDWrite.m_strAllModules = strAllMod;
                snDWrite.m_nGroupPack = nGroupPack;
                snDWrite.m_nHD_id = snInput.m_nHD_id;
                snDWrite.m_dwProcessor = snInput.m_dwProcessor;
                snDWrite.m_strMAC = snInput.m_strMAC;
                snDWrite.m_strUserName = snInput.m_strUserName;
                snDWrite.m_strComputerName = snInput.m_strComputerName;
                snDWrite.m_nSSN = snInput.m_nSSN;
                // Day count to whole seconds, rounded down: 0.5 days gives 43,200 and 1.75 days
                // gives 151,200.
                snDWrite.m_nTotalActivationSeconds = (Int32)Math.Floor(fTimeLimit * DATE_time_t_Factor);
                snDWrite.m_timeLastActivationTime = (Int32)timestamp;
                snDWrite.m_nElapseTimePrevSessions = 0;
                snDWrite.m_nElapseTimeCurrent = 0;
                // Server start time is kept separately from the local PC start time so both clocks
                // are recorded.
                snDWrite.m_timeStartLicenseServer = (Int32)nServerTime;
                snDWrite.m_timeStartLicensePC = (Int32)timestamp;
                snDWrite.m_timeLastPC = (Int32)timestamp;
                snDWrite.m_nCheckoutType = COT;
                snDWrite.m_dwSN_Options = 0;
                snDWrite.m_strInstallIndex = II;
                snDWrite.m_nVT = snInput.m_nVT;
                // The whole reply map is kept with the record so SN_to_Map can write its extra
                // keys back out.
                StringToStringDictionary.CopyTo(ref mapParamToValueReturn, ref snDWrite.m_mapParamToValue);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Gathers 16 chosen bits of the serial into a 16-bit value, each tested bit adding its own
        /// power of two; for example 0x10000004 sets the bits for 1 and 256 and yields 257.
        /// </summary>
        public int GetCounterFromSerialNumber(uint nSN)
        {
            int nCnt = 0;
            // The order of these lines fixes which serial bit lands on which counter bit, so
            // reordering them changes the result for every serial.
            nCnt += ((nSN & (uint)0x10000000) != 0x00000000) ? (1 << 0) : 0;
            nCnt += ((nSN & (uint)0x04000000) != 0x00000000) ? (1 << 1) : 0;
            nCnt += ((nSN & (uint)0x00100000) != 0x00000000) ? (1 << 2) : 0;
            nCnt += ((nSN & (uint)0x00040000) != 0x00000000) ? (1 << 3) : 0;
            nCnt += ((nSN & (uint)0x00008000) != 0x00000000) ? (1 << 4) : 0;
            nCnt += ((nSN & (uint)0x00001000) != 0x00000000) ? (1 << 5) : 0;
            nCnt += ((nSN & (uint)0x00000400) != 0x00000000) ? (1 << 6) : 0;
            nCnt += ((nSN & (uint)0x00000010) != 0x00000000) ? (1 << 7) : 0;
            nCnt += ((nSN & (uint)0x00000004) != 0x00000000) ? (1 << 8) : 0;
            nCnt += ((nSN & (uint)0x00000200) != 0x00000000) ? (1 << 9) : 0;
            nCnt += ((nSN & (uint)0x00000800) != 0x00000000) ? (1 << 10) : 0;
            nCnt += ((nSN & (uint)0x00002000) != 0x00000000) ? (1 << 11) : 0;
            nCnt += ((nSN & (uint)0x00010000) != 0x00000000) ? (1 << 12) : 0;
            nCnt += ((nSN & (uint)0x00080000) != 0x00000000) ? (1 << 13) : 0;
            nCnt += ((nSN & (uint)0x02000000) != 0x00000000) ? (1 << 14) : 0;
            nCnt += ((nSN & (uint)0x08000000) != 0x00000000) ? (1 << 15) : 0;
            return nCnt;
        }
        /// <summary>
        /// A serial is accepted only when its gathered counter lies in 1000..32000 and its masked
        /// bits equal a fixed pattern; both checks must pass.
        /// </summary>
        public bool IsValidSN(uint nSN)
        {
            int nSignature = GetCounterFromSerialNumber(nSN);
            // The counter range is checked first; the bit pattern test is reached only for
            // counters in range.
            if ((1000 <= nSignature) && (nSignature <= 32000))
            {
                // Bits outside the mask are ignored, so many serials share the same pattern
                // result.
                if ((nSN & 0xC0C000CA) == 0x408000C8)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Serializes the record into the caller's map for storage; refuses with false when the
        /// serial fails IsValidSN, before anything is written.
        /// </summary>
        public bool SN_to_Map(ref StringToStringDictionary mapParamToValue)
        {
            if (!IsValidSN(m_nSN))
            {
                return false;
            }
            // Stored extra parameters go in first so the fixed keys that follow always overwrite
            // any duplicates.
            StringToStringDictionary.CopyTo(ref m_mapParamToValue, ref mapParamToValue);
            // The status is written as its integer value, for example SN_ACTIVE becomes "2".
            mapParamToValue["00"] = ((int)m_snStatus).ToString();
            // Serial and version are hex-encoded here and read back by Map_to_SN with a hex
            // parser.
            mapParamToValue["LN"] = m_nSN.ToString("X");
            mapParamToValue["VT"] = m_nVT.ToString();
            mapParamToValue["Ver"] = m_nVersion.ToString("X");
            mapParamToValue["PP"] = Util1.STR(m_strPassword);
            mapParamToValue["gp"] = m_nGroupPack.ToString();
            mapParamToValue["COT"] = m_nCheckoutType.ToString();
            mapParamToValue["SNOp"] = m_dwSN_Options.ToString("X");
            // NEW and INACTIVE records carry no machine or timing data; only a non-empty priority
            // MAC is added.
            if ((m_snStatus == SN_FILE_STATUS.SN_NEW)
                || (m_snStatus == SN_FILE_STATUS.SN_INACTIVE))
            {
                if ((m_strPriorityMAC != null) && (m_strPriorityMAC.Length > 0))
                {
                    mapParamToValue["PrMAC"] = Util1.STR(m_strPriorityMAC);
                }
            }
            else if ((m_snStatus == SN_FILE_STATUS.SN_ACTIVE)
                || (m_snStatus == SN_FILE_STATUS.SN_RUNNING)
                || (m_snStatus == SN_FILE_STATUS.SN_ONHOLD)
                || (m_snStatus == SN_FILE_STATUS.SN_IDLE)
                || (m_snStatus == SN_FILE_STATUS.SN_DROPPED))
            {
                // ACTIVE-like records carry the full machine identity and timing fields that
                // Map_to_SN reads back and checks.
                mapParamToValue["hID"] = m_nHD_id.ToString();
                mapParamToValue["proc"] = m_dwProcessor.ToString();
                mapParamToValue["MAC"] = Util1.STR(m_strMAC);
                mapParamToValue["un"] = Util1.STR(m_strUserName);
                mapParamToValue["MName"] = Util1.STR(m_strComputerName);
                mapParamToValue["PT"] = m_nPT.ToString();
                mapParamToValue["mod"] = Util1.STR(m_strModuleList);
                mapParamToValue["AllMod"] = Util1.STR(m_strAllModules);
                mapParamToValue["SSN"] = m_nSSN.ToString();
                mapParamToValue["Tas"] = m_nTotalActivationSeconds.ToString();
                mapParamToValue["Tlat"] = m_timeLastActivationTime.ToString();
                mapParamToValue["Teps"] = m_nElapseTimePrevSessions.ToString();
                mapParamToValue["Tetc"] = m_nElapseTimeCurrent.ToString();
                mapParamToValue["Tsls"] = m_timeStartLicenseServer.ToString();
                mapParamToValue["TstPC"] = m_timeStartLicensePC.ToString();
                mapParamToValue["TlPC"] = m_timeLastPC.ToString();
                mapParamToValue["II"] = Util1.STR(m_strInstallIndex);
                // Port number is written only together with a non-empty IP address, matching
                // Map_to_SN, which reads it only in that case.
                if ((m_szIPAddress != null) && (m_szIPAddress.Length > 0))
                {
                    mapParamToValue["IP"] = Util1.STR(m_szIPAddress);
                    mapParamToValue["PortNum"] = m_nPortNumber.ToString();
                }
            }
            return true;
        }
        /// <summary>
        /// Encodes this record and stores it as a binary value named "JI" plus the hex serial, for
        /// example serial 255 gives "JIFF"; returns false when the serial is invalid or encoding
        /// fails.
        /// </summary>
        public bool MakeSN9Text_CopyToRegistry()
        {
            StringToStringDictionary mapParamToValue = new StringToStringDictionary();
            // SN_to_Map fails for an invalid serial, in which case nothing is written to the
            // registry.
            if (SN_to_Map(ref mapParamToValue))
            {
                char[] lpszStr = null;
                int nLenStr = 0;
                CoderDecoderClass cd = new CoderDecoderClass();
                // The encoder returns a character array and its length; Type1 must match the one
                // used by ReadSN9Text_FromRegistry.
                if (cd.make_stream(ref mapParamToValue,
                    ref lpszStr, ref nLenStr,
                    true, CodeType.Type1, null, null))
                {
                    // Each character is cut to its low byte and a zero byte is appended, so the
                    // stored value is one byte longer than the encoded text.
                    byte[] byteStr = new byte[nLenStr + 1];
                    for (int i = 0; i < nLenStr; ++i)
                    {
                        byteStr[i] = (byte)lpszStr[i];
                    }
                    byteStr[nLenStr] = 0;
                    // The write goes to the current user's hive, so each Windows user has their
                    // own stored record.
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\RALRORIX\PSIM\STANDARD OPTIONS", String.Format("JI{0}", m_nSN.ToString("X")), byteStr, RegistryValueKind.Binary);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Fills this record from a decoded map and returns false on any missing status, invalid
        /// serial, machine mismatch or unknown status; fields set before a failure stay changed.
        /// </summary>
        private bool Map_to_SN(ref SN_data snLocal, ref StringToStringDictionary mapParamToValue)
        {
            // Without the status key the map is not a record at all.
            if (!mapParamToValue.Contains("00"))
            {
                return false;
            }
            // Any integer is cast into the enum; values outside the listed statuses reach the
            // final else branch and are rejected.
            m_snStatus = (SN_FILE_STATUS)Util1.ConvertToInt32(mapParamToValue["00"]);
            if (m_snStatus == SN_FILE_STATUS.SN_NONE)
            {
                return false;
            }
            // Hex text back to a number, the reverse of SN_to_Map's hex output.
            m_nSN = (uint)(Util1.StringHexToLong(mapParamToValue["LN"]));
            if (!IsValidSN(m_nSN))
            {
                return false;
            }
            m_nVT = Util1.ConvertToInt32(mapParamToValue["VT"]);
            m_nVersion = (uint)(Util1.StringHexToLong(mapParamToValue["Ver"]));
            // Get is used for text values, the indexer for numeric ones.
            m_strPassword = mapParamToValue.Get("PP");
            m_nGroupPack = Util1.ConvertToInt32(mapParamToValue["gp"]);
            m_nCheckoutType = Util1.ConvertToInt32(mapParamToValue["COT"]);
            m_dwSN_Options = (uint)(Util1.StringHexToLong(mapParamToValue["SNOp"]));
            // NEW and INACTIVE records need nothing beyond the base fields read above.
            if ((m_snStatus == SN_FILE_STATUS.SN_NEW)
                || (m_snStatus == SN_FILE_STATUS.SN_INACTIVE))
            {
            }
            else if ((m_snStatus == SN_FILE_STATUS.SN_ACTIVE)
                || (m_snStatus == SN_FILE_STATUS.SN_RUNNING)
                || (m_snStatus == SN_FILE_STATUS.SN_ONHOLD)
                || (m_snStatus == SN_FILE_STATUS.SN_IDLE)
                || (m_snStatus == SN_FILE_STATUS.SN_DROPPED))
            {
                // Machine identity must be read before the comparisons below.
                m_nHD_id = Util1.ConvertToUInt32(mapParamToValue["hID"]);
                m_dwProcessor = Util1.ConvertToUInt32(mapParamToValue["proc"]);
                m_strMAC = mapParamToValue.Get("MAC");
                m_strUserName = mapParamToValue.Get("un");
                m_strComputerName = mapParamToValue.Get("MName");

                // Drive serial, processor data and MAC must all match the given record exactly, so
                // a record copied to another machine fails to load.
                if (snLocal.m_nHD_id != m_nHD_id)
                {
                    return false;
                }
                if (snLocal.m_dwProcessor != m_dwProcessor)
                {
                    return false;
                }
                if (snLocal.m_strMAC != m_strMAC)
                {
                    return false;
                }
                // Checkout type 0 rejects the record; type 1 also ties it to the user name; any
                // other value skips the user check.
                if (m_nCheckoutType == 0)
                {
                    return false;
                }
                else if (m_nCheckoutType == 1)
                {
                    if (m_strUserName != snLocal.m_strUserName)
                    {
                        return false;
                    }
                }
                // Remaining fields are read only after every identity check has passed.
                m_nPT = Util1.ConvertToInt32(mapParamToValue["PT"]);
                m_strModuleList = mapParamToValue.Get("mod");
                m_strAllModules = mapParamToValue.Get("AllMod");
                // When no full module list was stored, the allowed list stands in for it.
                if (m_strAllModules.Length == 0)
                {
                    m_strAllModules = m_strModuleList;
                }
                m_nSSN = Util1.ConvertToUInt32(mapParamToValue["SSN"]);
                m_nTotalActivationSeconds = Util1.ConvertToInt32(mapParamToValue["Tas"]);
                m_timeLastActivationTime = Util1.ConvertToInt32(mapParamToValue["Tlat"]);
                m_nElapseTimePrevSessions = Util1.ConvertToInt32(mapParamToValue["Teps"]);
                m_nElapseTimeCurrent = Util1.ConvertToInt32(mapParamToValue["Tetc"]);
                m_timeStartLicenseServer = Util1.ConvertToInt32(mapParamToValue["Tsls"]);
                m_timeStartLicensePC = Util1.ConvertToInt32(mapParamToValue["TstPC"]);
                m_timeLastPC = Util1.ConvertToInt32(mapParamToValue["TlPC"]);
                m_strInstallIndex = mapParamToValue.Get("II");
                m_szIPAddress = mapParamToValue.Get("IP");
                // Port is read only when an IP was stored, otherwise reset to 0, mirroring
                // SN_to_Map.
                if (m_szIPAddress.Length > 0)
                {
                    m_nPortNumber = Util1.ConvertToInt32(mapParamToValue["PortNum"]);
                }
                else
                {
                    m_nPortNumber = 0;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Loads the record named by snLocal's serial into this object, checking it against
        /// snLocal's machine identity; false if the value is absent, cannot be decoded or fails
        /// Map_to_SN.
        /// </summary>
        public bool ReadSN9Text_FromRegistry(ref SN_data snLocal)
        {
            // The value name is built the same way as in MakeSN9Text_CopyToRegistry; null is
            // returned when the key or value does not exist.
            object val = Registry.GetValue(@"HKEY_CURRENT_USER\Software\RALRORIX\PSIM\STANDARD OPTIONS"
              , String.Format("JI{0}", snLocal.m_nSN.ToString("X")), null);
            if (val != null)
            {
                // Each byte is widened back to a character, and the length includes the trailing
                // zero byte added on save.
                byte[] lpszRead = (byte[])val;
                int nLen = lpszRead.Length;
                char[] szRead = new char[nLen];
                for (int i = 0; i < nLen; ++i)
                {
                    szRead[i] = (char)lpszRead[i];
                }
                CoderDecoderClass cd = new CoderDecoderClass();
                StringToStringDictionary mapParamToValue = new StringToStringDictionary();
                // Decoding must use the same Type1 mode as the encoder on save.
                if (cd.parse_stream(szRead, nLen, ref mapParamToValue, true, CodeType.Type1, null))
                {
                    // Even a well-formed value is rejected when its serial, status or machine
                    // identity does not pass Map_to_SN.
                    if (Map_to_SN(ref snLocal, ref mapParamToValue))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
