using System;
using System.Collections;
using System.Windows.Forms;
using System.Text;

namespace EncodeOMatic
{
	/// <summary>
	/// Lists the code pages under which the data decodes to text that encodes back to the very
	/// same bytes. InitList runs in the base constructor, before mData is set, so it only adds
	/// the columns; FillList adds the rows.
	/// </summary>
	class ListPossibleCodePagesWindow : ListWindowBase
	{
		byte[] mData;

		public ListPossibleCodePagesWindow(byte[] data)
			: base("Possible Code Pages")
		{
			mData = data;
		}

		/// <summary>
		/// Shows the window modally when at least one code page fits, else says that none does.
		/// </summary>
		public void MaybeDisplay()
		{
			FillList();
			if (0 < mListView.Items.Count)
			{
				ShowDialog();
			}
			else
			{
				MessageBox.Show("No code page decodes the output and encodes it back to the same bytes.", mTitle);
			}
		}

		/// <summary>
		/// Adds a row for each code page of the shared list that gives back the same bytes. The
		/// list is scanned first when no window has filled it yet, as ListCodePagesWindow scans
		/// it, but here on this thread and without a progress window.
		/// </summary>
		internal void FillList()
		{
			if (0 == sAllEncodings.Count)
			{
				for (int i = 0; i <= ushort.MaxValue; i++)
				{
					try
					{
						sAllEncodings.Add(System.Text.Encoding.GetEncoding(i));
					}
					catch (Exception)
					{
					}
				}
			}

			IEnumerator encodingEnumerator = sAllEncodings.GetEnumerator();
			while (encodingEnumerator.MoveNext())
			{
				Encoding currentEncoding = (Encoding)encodingEnumerator.Current;
				// Bytes that are invalid under the code page decode to a replacement character,
				// which does not encode back to them.
				byte[] roundTrip = currentEncoding.GetBytes(currentEncoding.GetString(mData));
				bool same = (roundTrip.Length == mData.Length);
				for (int i = 0; same && i < mData.Length; i++)
				{
					same = (roundTrip[i] == mData[i]);
				}
				if (same)
				{
					ListViewItem item = new ListViewItem(currentEncoding.EncodingName ?? "", 0);
					item.SubItems.Add(currentEncoding.CodePage + "");
					item.SubItems.Add(currentEncoding.WindowsCodePage + "");
					item.SubItems.Add(currentEncoding.BodyName ?? "");
					item.SubItems.Add(currentEncoding.WebName ?? "");
					mListView.Items.Add(item);
				}
			}
		}

		protected override void InitList()
		{
			mListView.Columns.Add("Encoding Name", -2, HorizontalAlignment.Left);
			mListView.Columns.Add("Code Page", -2, HorizontalAlignment.Right);
			mListView.Columns.Add("Windows Code Page", -2, HorizontalAlignment.Right);
			mListView.Columns.Add("Body Name", -2, HorizontalAlignment.Left);
			mListView.Columns.Add("Web Name", -2, HorizontalAlignment.Left);
		}
	}
}
