/*
 * Two modal dialogs list installed locales and available code pages in a sortable details
 * ListView. The base constructor builds the list view and calls the abstract InitList before the
 * subclass constructor shows the dialog. The code page window caches Encoding objects in the
 * static sAllEncodings. When that cache is empty, it scans code page numbers on a worker thread
 * behind a progress dialog, then fills its list on the window thread. If the scan is cancelled,
 * the cache is cleared and no list is shown.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;

namespace EncodeOMatic
{
	abstract class ListWindowBase : Form
	{
		protected string mTitle;
		protected ListView mListView;

		public ListWindowBase(string title)
		{
			mTitle = title;
			FontFamily family = new FontFamily("Lucida Console");
			Font font = new Font(family, 12, FontStyle.Regular, GraphicsUnit.Pixel);

			SuspendLayout();

			// Doubles the form's default width; the list view then fills the client area through
			// DockStyle.Fill.
			Width = Width*2;
			mListView= new ListView();
			mListView.Dock = DockStyle.Fill;
			mListView.Size = this.ClientRectangle.Size;
			mListView.Width = mListView.Width - (this.Width - this.ClientRectangle.Width);
			mListView.Location = this.ClientRectangle.Location;
			mListView.AllowColumnReorder = true;
			mListView.GridLines = true;
			mListView.FullRowSelect = true;
			mListView.View = System.Windows.Forms.View.Details;
			mListView.Sorting = System.Windows.Forms.SortOrder.Ascending; 

			Controls.Add(mListView);
			// Runs before any subclass constructor body, so InitList may only rely on what the
			// base has set up and what it assigns itself.
			InitList();
			
			Text = mTitle;
			StartPosition = FormStartPosition.CenterScreen;

			ControlBox = true;
			MaximizeBox = false;
			MinimizeBox = false;

			FormBorderStyle = FormBorderStyle.SizableToolWindow;

			ResumeLayout(false);
			PerformLayout();
		}

		protected abstract void InitList();

		/// <summary>
		/// Static, so one filled cache serves every later code page window; an empty cache triggers
		/// a new scan.
		/// </summary>
		static protected ArrayList sAllEncodings = new ArrayList();
	}

	class ListLocalesWindow : ListWindowBase
	{
		public ListLocalesWindow()
			: base("Installed Locales")
		{
			ShowDialog();
		}

		protected override void InitList()
		{
			// A width of -2 sizes each column to its header text.
			mListView.Columns.Add("Locale Name", -2, HorizontalAlignment.Left);
			mListView.Columns.Add("Scripts", -2, HorizontalAlignment.Left);
			mListView.Columns.Add("LCID", -2, HorizontalAlignment.Right);
			mListView.Columns.Add("English Name", -2, HorizontalAlignment.Left);
			mListView.Columns.Add("Native Name", -2, HorizontalAlignment.Left);

			CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures);
			for (int i = 0; i < cultures.Length; i++)
			{
				CultureInfo ci = cultures[i];
				string language;
				
				try
				{
					// If the script lookup throws, the exception message is shown in the Scripts
					// column instead, so one bad locale does not stop the listing.
					language =  NationalLanguageSupportUtilities.GetLocaleScripts(ci.Name);
				}
				catch (Exception e)
				{
					language = e.Message;
				}
				ListViewItem item = new ListViewItem(ci.Name ?? "", 0);
				item.SubItems.Add(language ?? "");
				item.SubItems.Add(ci.LCID + "");
				item.SubItems.Add(ci.EnglishName ?? "");
				item.SubItems.Add(ci.NativeName ?? "");
				mListView.Items.Add(item);
			}
		}
	}

	class ListCodePagesWindow : ListWindowBase
	{
		ProgressBarWindow mProgressBarWindow;
		/// <summary>
		/// Runs work on the thread the windows were made on; the dialog's own handle is gone once it
		/// is closed.
		/// </summary>
		SynchronizationContext mWindowThread;

		public ListCodePagesWindow()
			: base("Available Code Pages")
		{
			// mProgressBarWindow is only set when InitList started a scan. The list is shown
			// unless the progress dialog was cancelled before the bar reached its maximum.
			if (null != mProgressBarWindow)
			{
				if
					(
					(mProgressBarWindow.ShowDialog() != DialogResult.Cancel)
					||
					(mProgressBarWindow.Progress.Value >= mProgressBarWindow.Progress.Maximum)
					)
				{
					ShowDialog();
				}
			}
			else
			{
			ShowDialog();
			}
		}

		private void FillList()
		{
			if (0 == sAllEncodings.Count)
			{
				// Tries every number from 0 to 65535 inclusive; numbers that GetEncoding rejects
				// throw and are skipped.
				int toCount = ushort.MaxValue;
				ProgressBar progressBar = mProgressBarWindow.Progress;
				bool wasVisible	= mProgressBarWindow.Visible;
				progressBar.Minimum = 0;
				progressBar.Maximum = toCount;
				int i;
				for (i = 0; i <= toCount; i++)
				{
					try
					{
						sAllEncodings.Add(System.Text.Encoding.GetEncoding(i));
					}
					catch (Exception)
					{
					}
					progressBar.PerformStep();
					
					// The progress window may not be up yet when the scan starts. Once it has been
					// seen visible and then disappears, the user has closed it, and the scan
					// stops.
					if (false == wasVisible)
					{
						if (mProgressBarWindow.Visible)
						{
							wasVisible = true;
						}
					}
					else if (wasVisible && (!mProgressBarWindow.Visible))
					{
						if (DialogResult.Cancel == mProgressBarWindow.DialogResult)
						{
							// Clearing makes the next window start a fresh scan instead of showing
							// a partial list.
							sAllEncodings.Clear();
						}
						break;
					}
				}
				// The rest runs on the windows' own thread, in one go, so the rows are in before
				// the constructor's waiting ShowDialog returns and shows the list.
				mWindowThread.Send(delegate {
				if (mProgressBarWindow.Visible)
				{
					mProgressBarWindow.DialogResult = DialogResult.OK;
					mProgressBarWindow.Close();
					mProgressBarWindow.DialogResult = DialogResult.OK;
				}
				// The loop only ends with i above toCount when it was not broken off, so a stopped
				// scan never builds the list.
				if (i >= toCount)
				{
					InitList();
				}				
				}, null);
			}
		}


		protected override void InitList()
		{
			// With nothing cached, this starts the scan and returns without columns; FillList
			// has the window's thread call back here once the scan completes.
			if (0 == sAllEncodings.Count)
			{
				mProgressBarWindow = new ProgressBarWindow("Loading Code Pages...");
				mWindowThread = SynchronizationContext.Current;
				new Thread(new ThreadStart(FillList)).Start();
			}
			else
			{
				mListView.Columns.Add("Encoding Name", -2, HorizontalAlignment.Left);
				mListView.Columns.Add("Code Page", -2, HorizontalAlignment.Right);
				mListView.Columns.Add("Windows Code Page", -2, HorizontalAlignment.Right);
				mListView.Columns.Add("Body Name", -2, HorizontalAlignment.Left);
				mListView.Columns.Add("Web Name", -2, HorizontalAlignment.Left);

				IEnumerator encodingEnumerator = sAllEncodings.GetEnumerator();
				// Rows are added in cache order (ascending code page number); the ListView's
				// ascending sort then orders them by encoding name.
				while (encodingEnumerator.MoveNext())
				{
					Encoding currentEncoding = (Encoding)encodingEnumerator.Current;
					ListViewItem item = new ListViewItem(currentEncoding.EncodingName ?? "", 0);
					item.SubItems.Add(currentEncoding.CodePage + "");
					item.SubItems.Add(currentEncoding.WindowsCodePage + "");
					item.SubItems.Add(currentEncoding.BodyName ?? "");
					item.SubItems.Add(currentEncoding.WebName ?? "");
					mListView.Items.Add(item);
				}
			}
		}
	}
}
