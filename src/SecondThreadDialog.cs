/*
 * Shows a small "Connecting ..." window on a background STA thread with its own message loop. The
 * constructor starts that thread and blocks on m_eventShown until the window is first shown, or
 * until the thread fails. HideConnectDlg and EndConnectDlg marshal their work onto the window
 * thread through Invoke. Closing the form ends Application.Run, and EndConnectDlg then joins the
 * thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace MyUtilSpace
{
	// The "Connecting ..." window that each web call shows while it waits for the server.
	// It runs on a thread of its own, so the caller goes on with its request.
	public class SecondThreadDialog
	{
		private Form m_formConnect = null;
		private Thread m_threadConnect = null;
		private ManualResetEvent m_eventShown = new ManualResetEvent(false);

		public SecondThreadDialog()
		{
			m_threadConnect = new Thread(new ThreadStart(RunConnectDlg));
			m_threadConnect.SetApartmentState(ApartmentState.STA);
			m_threadConnect.IsBackground = true;
			m_threadConnect.Start();
			// Waiting until Shown means the later Hide and Close calls find a window whose handle
			// exists.
			m_eventShown.WaitOne();
		}

		private void RunConnectDlg()
		{
			try
			{
				m_formConnect = new Form();
				m_formConnect.Text = "Connecting ...";
				m_formConnect.FormBorderStyle = FormBorderStyle.FixedDialog;
				m_formConnect.ControlBox = false;
				m_formConnect.ShowInTaskbar = false;
				m_formConnect.StartPosition = FormStartPosition.CenterScreen;
				m_formConnect.ClientSize = new Size(240, 60);
				Label label = new Label();
				label.Text = "Connecting ...";
				label.Dock = DockStyle.Fill;
				label.TextAlign = ContentAlignment.MiddleCenter;
				m_formConnect.Controls.Add(label);
				m_formConnect.Shown += new EventHandler(OnConnectDlgShown);
				Application.Run(m_formConnect);
			}
			catch (Exception)
			{
				m_formConnect = null;
			}
			finally
			{
				// Setting the event in finally also releases the constructor when building or
				// running the window throws, so it is not left waiting.
				m_eventShown.Set();
			}
		}

		private void OnConnectDlgShown(object sender, EventArgs e)
		{
			m_eventShown.Set();
		}

		private void DoOnConnectDlg(MethodInvoker action)
		{
			Form form = m_formConnect;
			try
			{
				// A window that never got a handle or is already disposed is skipped, since Invoke
				// needs a live handle.
				if (form != null && form.IsHandleCreated && !form.IsDisposed)
				{
					form.Invoke(action);
				}
			}
			catch (Exception)
			{
				// the window was closed meanwhile
			}
		}

		public void HideConnectDlg()
		{
			DoOnConnectDlg(delegate { m_formConnect.Hide(); });
		}

		public void EndConnectDlg()
		{
			DoOnConnectDlg(delegate { m_formConnect.Close(); });
			m_threadConnect.Join();
		}
	}
}
