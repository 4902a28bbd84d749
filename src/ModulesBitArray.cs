/*
 * Tracks a set of up to 200 numbered modules and converts module lists between integer lists, a
 * 48-character hexadecimal bit field and readable name strings. Every name lookup uses the shared
 * static m_ModuleNames table. LoadModulesNames fills that table from the ProductTable query,
 * indexed by ModuleNumber, so it should run before any description or list is built.
 * MakeModulesField and MakeModulesListFromField are inverses over modules 1 to 192, with module 0
 * stored in module 20's bit and restored at the head of the list.
 */
using System.Collections;

namespace MyUtilSpace
{
	public class ModulesBitArray 
	{
		public BitArray m_a = new BitArray(200);
		public string m_strDescription;
		/// <summary>
		/// Shared by every instance and static method; entries stay null until LoadModulesNames
		/// assigns them.
		/// </summary>
		public static string [] m_ModuleNames = new string[200];

		
		public ModulesBitArray()
		{
		}

		/// <summary>
		/// Appends the module's name only when the bit changes from clear to set, so setting it
		/// again adds no duplicate, and clearing a bit leaves its name in the description.
		/// </summary>
		public void Set(int nIndex, bool bVal)
		{
			bool bWasSet = m_a[nIndex];
			m_a[nIndex] = bVal;
			if (!bVal || bWasSet)
			{
				return;
			}
			if (m_strDescription == null)
			{
				m_strDescription = m_ModuleNames[nIndex];
			}
			else
			{
				m_strDescription += ","+m_ModuleNames[nIndex];
			}
		}
		public bool Get(int nIndex)
		{
			return m_a[nIndex];
		}
		/// <summary>
		/// Returns null if Set has never turned a bit on.
		/// </summary>
		public override string ToString()
		{
			return m_strDescription;
		}


		// Convert the module list selected (int types) into the field inside the dongle
		public static string MakeModulesField(ref ArrayList arrGetModules)
		{
			int nModule = 0;
			ulong ul1 = 0;
			ulong ul2 = 0;
			ulong ul3 = 0;
			ulong ul4 = 0;

			// Modules 1-64, 65-128 and 129-192 map to bits 0-63 of ul2, ul3 and ul4; any other
			// number is ignored.
			for (int i=0; i<arrGetModules.Count; i++)
			{
				nModule = (int)arrGetModules[i];
                // Module 0 has no bit of its own and shares bit 19 of ul2, the bit for module 20.
                if (nModule == 0)
                {
                    nModule = 20; // ABCGenerator
                }
		
				if (nModule >= 1 && nModule <= 64)
				{
					ul1 = 1;
					ul1 <<= (nModule-1);
					ul2 |= ul1;
				}
				else if (nModule >= 65 && nModule <= 128)
				{
					nModule -= 64;
					ul1 = 1;
					ul1 <<= (nModule-1);
					ul3 |= ul1;
				}
				else if (nModule >= 129 && nModule <= 192)
				{
					nModule -= 128;
					ul1 = 1;
					ul1 <<= (nModule-1);
					ul4 |= ul1;
				}
			}
			// Each word becomes 16 zero-padded hex digits, and reversing all 48 characters puts
			// the lowest modules first: for modules 1 and 66, ul2 is 1 and ul3 is 2, so the result
			// starts with "1" and character 16 is "2".
			char [] chs = (ul4.ToString("X").PadLeft(16).Replace(' ', '0') + ul3.ToString("X").PadLeft(16).Replace(' ', '0') +ul2.ToString("X").PadLeft(16).Replace(' ', '0')).ToCharArray();
			System.Array.Reverse(chs);
			
			return new string(chs);
		}

		// Opposite of preceding - input parameter is the TextBox string containing the list of selected
		// modules (take that from Serial # and Softkey # response form SERVER for initialization
		public static string MakeModulesListFromField(string strModulesField, ref ArrayList arrGetModules)
		{
			int nModules = strModulesField.Length;
			int nn = 0;

			string str1 = "";
			uint uval = 0;


			// Character i covers modules 4i+1 to 4i+4, lowest bit first; characters that are not
			// hex digits count as zero.
			for (int i=0; i<nModules; i++)
			{
				char chval = strModulesField[i];
				uval = 0;
				if (chval >= '0' && chval <= '9')
				{
					uval = (uint)(chval - '0');
				}
				else if (chval >= 'A' && chval <= 'F')
				{
					uval = (uint)(chval - 'A' + 10);
				}
				else if (chval >= 'a' && chval <= 'f')
				{
					uval = (uint)(chval - 'a' + 10);
				}
				if ((uval & 1) == 1) 
				{
					arrGetModules.Add(nn+1);
					str1 += Util1.ConvertToString(m_ModuleNames[nn+1]) + ", ";
				}
				if ((uval & 2) == 2) 
				{
					arrGetModules.Add(nn+2);
					str1 += Util1.ConvertToString(m_ModuleNames[nn+2]) + ", ";
				}
				if ((uval & 4) == 4) 
				{
					arrGetModules.Add(nn+3);
					str1 += Util1.ConvertToString(m_ModuleNames[nn+3]) + ", ";
				}
				if ((uval & 8) == 8) 
				{
					// At character 4 this bit is module 20's position, which is read back as
					// module 0 and placed first in both the list and the text.
					if (nn+4 == 20)
					{
						// It's the ABCGenerator - should be fist on the list
						arrGetModules.Insert(0, 0);
						str1 = Util1.ConvertToString(m_ModuleNames[0]) + ", " + str1;
					}
					else
					{
						arrGetModules.Add(nn+4);
						str1 += Util1.ConvertToString(m_ModuleNames[nn+4]) + ", ";
					}
				}

				nn += 4;
			}

			// Each name is followed by ", ", so a non-empty result ends with that separator;
			// arrGetModules is appended to, not cleared.
			return str1;
		}
		// Opposite of preceding - input parameter is the string containing the list of selected
		// modules (take that from Serial # and Softkey # response form SERVER for initialization
		public static string MakeModulesListFromField2(string strModulesField)
		{
			// Expects comma-separated module numbers; values outside 0-199 are skipped, and names
			// are joined with "," and no spaces.
			string [] arrFields = strModulesField.Split(',');
			int nModule = 0;
			string str1 = "";


			foreach (string s in arrFields)
			{
				nModule = Util1.ConvertToInt32(s);
				if (nModule >= 0 && nModule < 200)
				{
					if (str1.Length > 0)
					{
						str1 += ",";
					}
					str1 += Util1.ConvertToString(m_ModuleNames[nModule]);

				}
			}

			return str1;
		}

		public static bool LoadModulesNames(bool bServerDB, string strDbName, string strDbPassword)
		{
			string[] arrCommands = new string[] {" SELECT ProductID, ProductName, ProductVersion, PType, ModuleNumber FROM ProductTable order by ModuleNumber; "};
			int nErrorCode = 0;
			string strErrorMsg = "";
			object[] arrReturnSqlResults = null;
			long nRecordsAffected = 0;
			ArrayList [] ArrArrArrRes = null;
			object[] ArrArrTitles = null;
			bool bShowSecondThreadDlg = false;
			// Returns false without touching the names table when the query fails.
			if (UtilThisApp.DoCommandsGeneral(bShowSecondThreadDlg, (strDbName == null || strDbName.Length == 0), bServerDB, strDbName, strDbPassword, ref nErrorCode, ref strErrorMsg, null, null, ref arrReturnSqlResults, ref nRecordsAffected, arrCommands, ref ArrArrArrRes, ref ArrArrTitles) == false)
			{
				return false;
			}

			ArrayList arrRes = ArrArrArrRes[0];
			int nRows = arrRes.Count;
			int nModuleNumber;
			bool bNeedImagePathsFix = false;

			for (int k=0; k<nRows; k++)
			{
				int nPType = Util1.ConvertToInt32(((object[])arrRes[k])[3]);
				nModuleNumber = Util1.ConvertToInt32(((object[])arrRes[k])[4]);

				if (!bNeedImagePathsFix && nModuleNumber == 0)
				{
					string [] strParts = ((object[])arrRes[k])[2].ToString().Split('.');
					if (strParts.Length >= 2)
					{
						string strVersion = strParts[0] + "." + strParts[1];
						bNeedImagePathsFix = true;
					}
				}

				if (nModuleNumber == 160)
				{
					string [] strParts = ((object[])arrRes[k])[2].ToString().Split('.');
					if (strParts.Length >= 2)
					{
						string strVersion = strParts[0] + "." + strParts[1];
					}
				}

				// Stores each row's ProductName under its ModuleNumber; negative numbers are
				// skipped, and a later row with the same number overwrites an earlier one.
				if (nModuleNumber >= 0)
				{
					m_ModuleNames[nModuleNumber] = ((object[])arrRes[k])[1].ToString();
				}
			}

			return true;
		}
	}
}
