using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace MyUtil.Tests
{
	// Closes the modal message boxes that the library shows on its error paths, and keeps their texts.
	// Started before the call: its timer ticks inside the message box's modal loop.
	public class MessageBoxCloser : IDisposable
	{
		public List<string> m_arrTexts = new List<string>();
		private Timer m_timer = new Timer();

		public MessageBoxCloser()
		{
			m_timer.Interval = 50;
			m_timer.Tick += OnTick;
			// Mono keeps a timer only on a thread that has its message queue already
			Application.DoEvents();
			m_timer.Start();
		}

		private void OnTick(object sender, EventArgs e)
		{
			// Works on a copy, because closing a form changes Application.OpenForms while it is
			// being enumerated.
			foreach (Form form in CopyOpenForms())
			{
				if (form.GetType().Name.Contains("MessageBox"))
				{
					// The text comes from the private msgbox_text field when the form type has
					// one; otherwise the caption is kept.
					FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					m_arrTexts.Add(field == null ? form.Text : (string)field.GetValue(form));
					form.Close();
				}
			}
		}

		private static List<Form> CopyOpenForms()
		{
			List<Form> arrForms = new List<Form>();
			foreach (Form form in Application.OpenForms)
			{
				arrForms.Add(form);
			}
			return arrForms;
		}

		public void Dispose()
		{
			m_timer.Stop();
			m_timer.Dispose();
		}
	}
}
