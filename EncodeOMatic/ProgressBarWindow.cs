using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace EncodeOMatic
{
	/// <summary>
	/// A small dialog whose progress a worker thread advances with Progress.PerformStep. Cancel
	/// closes it with DialogResult.Cancel; the worker notices that it is no longer Visible and
	/// stops.
	/// </summary>
	/// <remarks>
	/// Progress is never put on the window, so it has no window handle and the worker thread can
	/// change it without touching the windowing system, which Mono's does not allow from another
	/// thread. A timer on the window's own thread copies it to the bar that is shown.
	/// </remarks>
	class ProgressBarWindow : Form
	{
		ProgressBar mProgress;
		ProgressBar mShownProgress;
		Button mCancel;
		System.Windows.Forms.Timer mTimer;

		/// <summary>
		/// The thread the window was made on, and another thread that closed it, if one did.
		/// </summary>
		Thread mOwnThread;
		Thread mClosingThread;

		public ProgressBarWindow(string title)
		{
			mOwnThread = Thread.CurrentThread;

			SuspendLayout();

			mProgress = new ProgressBar();
			// One step per PerformStep call, so Maximum is the number of calls that fill the bar.
			mProgress.Step = 1;

			mShownProgress = new ProgressBar();
			mShownProgress.Dock = DockStyle.Top;

			mCancel = new Button();
			mCancel.Text = "Cancel";
			mCancel.DialogResult = DialogResult.Cancel;
			mCancel.Dock = DockStyle.Bottom;

			Controls.Add(mCancel);
			Controls.Add(mShownProgress);
			CancelButton = mCancel;

			ClientSize = new Size(ClientSize.Width, mShownProgress.Height + mCancel.Height + 8);
			Text = title;
			StartPosition = FormStartPosition.CenterScreen;

			ControlBox = true;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;

			FormBorderStyle = FormBorderStyle.FixedToolWindow;

			ResumeLayout(false);
			PerformLayout();

			mTimer = new System.Windows.Forms.Timer();
			mTimer.Interval = 100;
			mTimer.Tick += new EventHandler(CopyProgress);
			mTimer.Start();
			Closed += new EventHandler(StopTimer);
		}

		/// <summary>
		/// The bar the worker thread advances; the window shows a copy of it.
		/// </summary>
		public ProgressBar Progress
		{
			get { return mProgress; }
		}

		/// <summary>
		/// Shows the window modally. When a worker thread closed it, this waits for that thread to
		/// end, so what the worker does after closing, such as filling the window that is shown
		/// next, is done before the caller goes on.
		/// </summary>
		public new DialogResult ShowDialog()
		{
			DialogResult result = base.ShowDialog();
			if (null != mClosingThread)
			{
				mClosingThread.Join();
			}
			return result;
		}

		/// <summary>
		/// Closes the window, and remembers the thread that did it if that is not the window's own.
		/// </summary>
		public new void Close()
		{
			if (Thread.CurrentThread != mOwnThread)
			{
				mClosingThread = Thread.CurrentThread;
			}
			base.Close();
		}

		private void CopyProgress(object sender, EventArgs e)
		{
			// Maximum first, so the value copied after it is always in range.
			mShownProgress.Maximum = mProgress.Maximum;
			mShownProgress.Minimum = mProgress.Minimum;
			mShownProgress.Value = mProgress.Value;
		}

		private void StopTimer(object sender, EventArgs e)
		{
			mTimer.Stop();
		}
	}
}
