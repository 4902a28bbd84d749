/*
 * Drives the Util1 form helpers, MyMessages and SecondThreadDialog against real WinForms controls.
 * Each test gets a new shown form with two text boxes, focus on the second box, and
 * MyValues.m_formParent cleared; Dispose clears it again and disposes the form. MessageBoxCloser
 * catches message boxes, so checks that refuse input can be asserted by their text and by where
 * focus lands.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MyUtilSpace;
using Xunit;

namespace MyUtil.Tests
{
	// The form helpers on real controls and forms under Xvfb.
	public class FormTests : IDisposable
	{
		private Form m_form = new Form();
		private TextBox m_textBox = new TextBox();
		private TextBox m_otherBox = new TextBox();

		/// <summary>
		/// The form must be shown for Focus and ActiveControl to take effect.
		/// </summary>
		public FormTests()
		{
			m_form.Controls.Add(m_textBox);
			m_form.Controls.Add(m_otherBox);
			m_form.Show();
			m_otherBox.Focus();
			// m_formParent is static, and tests below set it, so each test starts with no parent.
			MyValues.m_formParent = null;
		}

		public void Dispose()
		{
			MyValues.m_formParent = null;
			m_form.Dispose();
		}

		/// <summary>
		/// Checks the failing case: focus starts on the other box, so the final assertion proves
		/// the check moved focus to the bad control; exactly one message must appear and contain
		/// strMessage.
		/// </summary>
		private void AssertRefused(Func<Control, bool> check, string strText, string strMessage)
		{
			m_otherBox.Focus();
			Assert.Same(m_otherBox, m_form.ActiveControl);
			m_textBox.Text = strText;
			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				Assert.False(check(m_textBox));
				Assert.Single(closer.m_arrTexts);
				Assert.Contains(strMessage, closer.m_arrTexts[0]);
			}
			Assert.Same(m_textBox, m_form.ActiveControl);
		}

		[Fact]
		public void CheckControls_GoodInputAndTheMistakes()
		{
			m_textBox.Text = "x";
			Assert.True(Util1.CheckEmptyControl(m_textBox));
			// Text of only spaces counts as empty.
			AssertRefused(Util1.CheckEmptyControl, "   ", "can not be Empty");

			m_textBox.Text = "42";
			Assert.True(Util1.CheckNumberControl(m_textBox, false));
			m_textBox.Text = "  ";
			// With true, blank text is accepted and replaced by "0"; "4.5" is refused with a
			// format message.
			Assert.True(Util1.CheckNumberControl(m_textBox, true));
			Assert.Equal("0", m_textBox.Text);
			AssertRefused(c => Util1.CheckNumberControl(c, true), "4.5", "format");

			m_textBox.Text = "4.50";
			Assert.True(Util1.CheckCurrencyControl(m_textBox, false));
			m_textBox.Text = "";
			// With false, empty text passes and stays empty; with true, "4,50 EUR" is refused.
			Assert.True(Util1.CheckCurrencyControl(m_textBox, false));
			Assert.Equal("", m_textBox.Text);
			AssertRefused(c => Util1.CheckCurrencyControl(c, true), "4,50 EUR", "format");

			// With a parent form set, CheckCurrencyControl2 fills an empty box with the given
			// default "1.00" and refuses text that is not an amount.
			MyValues.m_formParent = m_form;
			m_textBox.Text = "";
			Assert.True(Util1.CheckCurrencyControl2(m_textBox, "1.00"));
			Assert.Equal("1.00", m_textBox.Text);
			AssertRefused(c => Util1.CheckCurrencyControl2(c, "1.00"), "cheap", "format");
		}

		[Fact]
		public void CenterOnParent_MiddleOfTheOwner_NeverNegative()
		{
			using (Form dlg = new Form())
			{
				m_form.Bounds = new Rectangle(100, 50, 600, 400);
				dlg.Size = new Size(200, 100);
				// The dialog is centred on the parent: x = 100 + (600 − 200) / 2 = 300 and y = 50
				// + (400 − 100) / 2 = 200.
				Util1.CenterOnParent(m_form, dlg);
				Assert.Equal(new Point(300, 200), dlg.Location);

				m_form.Bounds = new Rectangle(-50, 0, 100, 100);
				dlg.Owner = m_form;
				// The one-argument overload uses dlg.Owner; x = −50 + (100 − 200) / 2 = −100 is
				// expected as 0, and y = 0 + (100 − 100) / 2 = 0.
				Util1.CenterOnParent(dlg);
				Assert.Equal(new Point(0, 0), dlg.Location);
			}
		}

		/// <summary>
		/// Builds a "Top" item with one child per text; a "-" child is a separator.
		/// </summary>
		private static MenuItem Menu(params string[] arrTexts)
		{
			MenuItem mi = new MenuItem("Top");
			foreach (string str in arrTexts)
			{
				mi.MenuItems.Add(str);
			}
			return mi;
		}

		[Fact]
		public void MenuItem_UpdateVisible_HidesSeparatorsAndEmptyParents()
		{
			// The leading and trailing separators are hidden, and of the two adjacent separators
			// only the first stays; the call returns true because visible items remain.
			MenuItem mi = Menu("-", "Open", "-", "-", "Save", "-");
			Assert.True(Util1.MenuItem_UpdateVisible(mi));
			bool[] arrVisible = new bool[6];
			for (int i = 0; i < 6; i++)
			{
				arrVisible[i] = mi.MenuItems[i].Visible;
			}
			Assert.Equal(new bool[] { false, true, true, false, true, false }, arrVisible);

			// A submenu holding only a separator and a submenu of only a separator has nothing to
			// show, so it is hidden itself.
			MenuItem miEmpty = Menu("-");
			miEmpty.MenuItems.Add(Menu("-"));
			mi.MenuItems.Add(miEmpty);
			Assert.True(Util1.MenuItem_UpdateVisible(mi));
			Assert.False(miEmpty.Visible);
			// When every child is already hidden, the result is false.
			MenuItem miHidden = Menu("Open");
			miHidden.MenuItems[0].Visible = false;
			Assert.False(Util1.MenuItem_UpdateVisible(miHidden));
		}

		[Fact]
		public void MyMessages_Show_KeepsTheLastMessage()
		{
			using (MessageBoxCloser closer = new MessageBoxCloser())
			{
				// The first message has no parent and the second has m_form; both must reach
				// MessageBoxCloser in order, and m_strLastMessage keeps the later one.
				MyMessages.Show("first");
				MyValues.m_formParent = m_form;
				MyMessages.Show("second");
				Assert.Equal(new string[] { "first", "second" }, closer.m_arrTexts.ToArray());
			}
			Assert.Equal("second", MyMessages.m_strLastMessage);
		}

		private static Form FindConnectDlg()
		{
			foreach (Form form in Application.OpenForms)
			{
				if (form.Text == "Connecting ...")
				{
					return form;
				}
			}
			return null;
		}

		[Fact]
		public void SecondThreadDialog_UpHiddenClosed_ThreadEnded()
		{
			// The constructor shows a form titled "Connecting ...", which is found through
			// Application.OpenForms.
			SecondThreadDialog dlg = new SecondThreadDialog();
			Form form = FindConnectDlg();
			Assert.True(form.Visible);
			// Invoke runs the lambda on the form's own thread, which must differ from the test
			// thread.
			Thread thread = (Thread)form.Invoke(new Func<Thread>(() => Thread.CurrentThread));
			Assert.NotEqual(Thread.CurrentThread, thread);
			dlg.HideConnectDlg();
			Assert.False(form.Visible);
			// Hiding an already hidden dialog a second time must not throw.
			dlg.HideConnectDlg();
			// After the end, the form is gone from OpenForms and its thread is no longer alive.
			dlg.EndConnectDlg();
			Assert.Null(FindConnectDlg());
			Assert.False(thread.IsAlive);
			// Calls made after the end must not throw either.
			dlg.HideConnectDlg();
			dlg.EndConnectDlg();
		}
	}
}
