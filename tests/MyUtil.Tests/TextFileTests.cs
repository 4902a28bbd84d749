/*
 * Checks Util1's write, append and read helpers on a temporary file, and that each helper, on
 * failure, shows a message box and returns false.
 */
using System.IO;
using MyUtilSpace;
using Xunit;

namespace MyUtil.Tests
{
	public class TextFileTests
	{
		[Fact]
		public void WriteAppendRead()
		{
			string strPath = Path.Combine(Path.GetTempPath(), "myutil_text_" + System.Guid.NewGuid() + ".txt");
			Assert.True(Util1.WriteStringToFile("first line, café\r\n", strPath));
			Assert.True(Util1.AppendStringToFile("second line", strPath));
			string strText = null;
			Assert.True(Util1.ReadTextFileToString(ref strText, strPath));
			// Append adds a line break after its text, and the non-ASCII character survives the
			// round trip.
			Assert.Equal("first line, café\r\nsecond line" + System.Environment.NewLine, strText);
			File.Delete(strPath);
		}

		[Fact]
		public void WriteOrReadInMissingFolder_SaysWhyAndFails()
		{
			string strPath = Path.Combine(Path.GetTempPath(), "myutil_no_such_folder", "a.txt");
			// The closer starts before the calls because each error box is modal; three failing
			// calls give three texts, the first naming the path.
			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				Assert.False(Util1.WriteStringToFile("x", strPath));
				Assert.False(Util1.AppendStringToFile("x", strPath));
				string strText = null;
				Assert.False(Util1.ReadTextFileToString(ref strText, strPath));
				Assert.Equal(3, closer.m_arrTexts.Count);
				Assert.Contains("myutil_no_such_folder", closer.m_arrTexts[0]);
			}
		}
	}
}
