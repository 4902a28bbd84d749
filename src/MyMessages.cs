/*
 * Shows a message box and stores its text in a static field before displaying it.
 */
using System.Windows.Forms;


namespace MyUtilSpace
{
	public class MyMessages
	{
		public static string m_strLastMessage = "";

		public static void Show(string strMsg)
		{
			m_strLastMessage = strMsg;
			// With no parent form set, the box has no owner window.
			if (MyValues.m_formParent == null)
				MessageBox.Show(strMsg);
			else
				MessageBox.Show(MyValues.m_formParent, strMsg);
		}
	}
}
