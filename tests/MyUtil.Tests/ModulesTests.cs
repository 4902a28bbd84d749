/*
 * Checks that ModulesBitArray turns module numbers into a hex text field and back, and into name
 * strings, against a static name table that the constructor fills before each test.
 */
using System.Collections;
using MyUtilSpace;
using Xunit;

namespace MyUtil.Tests
{
	public class ModulesTests
	{
		public ModulesTests()
		{
			// The name table is static, so these entries stay visible to other tests; only indexes
			// 0, 1, 5 and 130 get names here.
			ModulesBitArray.m_ModuleNames[0] = "ABCGenerator";
			ModulesBitArray.m_ModuleNames[1] = "Designer";
			ModulesBitArray.m_ModuleNames[5] = "Reports";
			ModulesBitArray.m_ModuleNames[130] = "Cloud";
		}

		[Fact]
		public void ModuleList_ToFieldAndBack()
		{
			ArrayList arrModules = new ArrayList(new int[] { 1, 5, 130 });
			string strField = ModulesBitArray.MakeModulesField(ref arrModules);
			Assert.Equal(48, strField.Length);
			ArrayList arrBack = new ArrayList();
			string strNames = ModulesBitArray.MakeModulesListFromField(strField, ref arrBack);
			Assert.Equal(new object[] { 1, 5, 130 }, arrBack.ToArray());
			Assert.Equal("Designer, Reports, Cloud, ", strNames);
			// Module 250 has no name set, so it adds nothing, and this form joins names with a
			// bare comma.
			Assert.Equal("Designer,Cloud", ModulesBitArray.MakeModulesListFromField2("1,130,250"));
		}

		[Fact]
		public void ABCGenerator_IsModule20_AndComesFirst()
		{
			ArrayList arrModules = new ArrayList(new int[] { 5, 0 });
			string strField = ModulesBitArray.MakeModulesField(ref arrModules);
			ArrayList arrBack = new ArrayList();
			string strNames = ModulesBitArray.MakeModulesListFromField(strField, ref arrBack);
			Assert.Equal(new object[] { 0, 5 }, arrBack.ToArray());
			Assert.Equal("ABCGenerator, Reports, ", strNames);
			// By these asserts each hex digit k holds modules 4k+1 to 4k+4, the lowest as value 1:
			// Reports (5) gives the 1 in digit 1, and module 0 takes the bit of module 20, the 8
			// in digit 4.
			Assert.Equal("01008", strField.Substring(0, 5));
		}

		[Fact]
		public void Field_ReadsLowerCaseHexDigits()
		{
			ArrayList arrBack = new ArrayList();
			ModulesBitArray.MakeModulesListFromField("0f", ref arrBack);
			// Lower-case f sets all four bits of digit 1, giving modules 5 to 8.
			Assert.Equal(new object[] { 5, 6, 7, 8 }, arrBack.ToArray());
		}

		[Fact]
		public void BitArray_SetGetDescription()
		{
			ModulesBitArray mba = new ModulesBitArray();
			mba.Set(1, true);
			mba.Set(5, true);
			Assert.True(mba.Get(5));
			Assert.False(mba.Get(2));
			Assert.Equal("Designer,Reports", mba.ToString());
		}
	}
}
