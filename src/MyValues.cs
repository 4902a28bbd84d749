using System.Windows.Forms;

namespace MyUtilSpace
{
	public class MyValues
	{
		// The owner window of the library's message boxes; the client program sets it.
		public static Form m_formParent = null;
	}
}
