// Stands in for the HexBox hex editor control of the Be.Windows.Forms library (outside code no
// registry here serves); own code with only the members this program calls, drawn as a
// monospaced multi-line TextBox laid out from the bytes.
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Be.Windows.Forms
{
	/// <summary>
	/// Shows the ByteProvider's bytes as hex, BytesPerLine to a line: the offset at the left when
	/// LineInfoVisible, the bytes as characters at the right when StringViewVisible (printable ASCII,
	/// others as '.'). Typing a hex digit overwrites the digit at the caret and writes the byte back
	/// into the provider; no other edits are taken.
	/// </summary>
	public class HexBox : Control
	{
		TextBox mView;
		DynamicByteProvider mByteProvider;
		bool mStringViewVisible = false;
		bool mLineInfoVisible = false;
		bool mUseFixedBytesPerLine = false;
		int mBytesPerLine = 16;
		/// <summary>
		/// Set when the bytes or layout changed while the control was hidden; the text is laid out
		/// again when it is shown.
		/// </summary>
		bool mLayoutPending = false;
		int mRightGap = 0;
		int mBottomGap = 0;

		public HexBox()
		{
			mView = new TextBox();
			mView.Multiline = true;
			mView.WordWrap = false;
			// Read-only so the text only changes through ViewKeyPress; keep the colour of an
			// editable box.
			mView.ReadOnly = true;
			mView.BackColor = SystemColors.Window;
			mView.HideSelection = false;
			mView.Font = new Font(FontFamily.GenericMonospace, 9f);
			mView.Dock = DockStyle.Fill;
			mView.KeyPress += new KeyPressEventHandler(ViewKeyPress);
			Controls.Add(mView);
		}

		public DynamicByteProvider ByteProvider
		{
			get { return mByteProvider; }
			set
			{
				if (null != mByteProvider)
				{
					mByteProvider.Changed -= new EventHandler(ByteProviderChanged);
				}
				mByteProvider = value;
				if (null != mByteProvider)
				{
					mByteProvider.Changed += new EventHandler(ByteProviderChanged);
				}
				LayOut();
			}
		}

		public bool StringViewVisible
		{
			get { return mStringViewVisible; }
			set { mStringViewVisible = value; LayOut(); }
		}

		public bool LineInfoVisible
		{
			get { return mLineInfoVisible; }
			set { mLineInfoVisible = value; LayOut(); }
		}

		/// <summary>
		/// Kept for the callers; the stand-in always lays out BytesPerLine bytes to a line.
		/// </summary>
		public bool UseFixedBytesPerLine
		{
			get { return mUseFixedBytesPerLine; }
			set { mUseFixedBytesPerLine = value; }
		}

		public int BytesPerLine
		{
			get { return mBytesPerLine; }
			set { mBytesPerLine = value; LayOut(); }
		}

		public bool VScrollBarVisible
		{
			get { return (ScrollBars.Vertical == mView.ScrollBars); }
			set { mView.ScrollBars = (value ? ScrollBars.Vertical : ScrollBars.None); }
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (null != Parent)
			{
				mRightGap = Parent.ClientSize.Width - Right;
				mBottomGap = Parent.ClientSize.Height - Bottom;
			}
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Mono leaves hidden controls out of anchoring, so the gaps to the parent's right and
			// bottom edges, as they were when the control was added, are applied again once it is
			// shown.
			if (Visible && null != Parent)
			{
				if (0 != (Anchor & AnchorStyles.Right))
				{
					Width = Parent.ClientSize.Width - mRightGap - Left;
				}
				if (0 != (Anchor & AnchorStyles.Bottom))
				{
					Height = Parent.ClientSize.Height - mBottomGap - Top;
				}
			}
			if (Visible && mLayoutPending)
			{
				LayOut();
			}
		}

		private void ByteProviderChanged(object sender, EventArgs e)
		{
			LayOut();
		}

		/// <summary>
		/// Columns before the first hex digit of a line: the 8-digit offset and two spaces.
		/// </summary>
		private int HexColumn
		{
			get { return (mLineInfoVisible ? 10 : 0); }
		}

		/// <summary>
		/// Writes the text from the bytes, e.g. "00000000  41 42 ...  AB" for 41 42.
		/// </summary>
		private void LayOut()
		{
			if (!Visible)
			{
				mLayoutPending = true;
				return;
			}
			mLayoutPending = false;
			byte[] bytes = ((null == mByteProvider) ? new byte[0] : mByteProvider.Bytes.ToArray());
			StringBuilder text = new StringBuilder();
			for (int start = 0; start < bytes.Length; start += mBytesPerLine)
			{
				if (start > 0)
				{
					text.Append("\r\n");
				}
				if (mLineInfoVisible)
				{
					text.Append(start.ToString("X8")).Append("  ");
				}
				for (int i = start; i < start + mBytesPerLine; i++)
				{
					if (i > start)
					{
						text.Append(' ');
					}
					text.Append((i < bytes.Length) ? bytes[i].ToString("X2") : "  ");
				}
				if (mStringViewVisible)
				{
					text.Append("  ");
					for (int i = start; (i < start + mBytesPerLine) && (i < bytes.Length); i++)
					{
						text.Append(((bytes[i] >= 0x20) && (bytes[i] < 0x7F)) ? (char)bytes[i] : '.');
					}
				}
			}
			mView.Text = text.ToString();
		}

		/// <summary>
		/// Characters from the start of one line to the start of the next, "\r\n" included; the
		/// last line is shorter only at its end.
		/// </summary>
		private int LineLength
		{
			get { return HexColumn + (mBytesPerLine * 3) - 1 + (mStringViewVisible ? (2 + mBytesPerLine) : 0) + 2; }
		}

		/// <summary>
		/// Text index of a digit (0 or 1) of a byte; 2 is just after the byte.
		/// </summary>
		private int TextIndexOf(int byteIndex, int digit)
		{
			return ((byteIndex / mBytesPerLine) * LineLength) + HexColumn + ((byteIndex % mBytesPerLine) * 3) + digit;
		}

		/// <summary>
		/// Overwrites the hex digit at the caret (the offset column counts as the line's first
		/// digit, a gap between bytes as the next byte's first digit), writes the byte back into
		/// the provider and moves the caret to the next digit. Every other key press is dropped.
		/// </summary>
		private void ViewKeyPress(object sender, KeyPressEventArgs e)
		{
			e.Handled = true;
			if ((null == mByteProvider) || !Uri.IsHexDigit(e.KeyChar))
			{
				return;
			}
			int line = mView.SelectionStart / LineLength;
			int column = Math.Max(0, (mView.SelectionStart % LineLength) - HexColumn);
			if (2 == (column % 3))
			{
				column++;
			}
			int byteIndex = (line * mBytesPerLine) + (column / 3);
			int digit = column % 3;
			if ((column >= (mBytesPerLine * 3)) || (byteIndex >= mByteProvider.Length))
			{
				return;
			}
			int value = Uri.FromHex(e.KeyChar);
			byte old = mByteProvider.Bytes[byteIndex];
			byte[] edited = new byte[] { (byte)((0 == digit) ? ((value << 4) | (old & 0x0F)) : ((old & 0xF0) | value)) };
			mByteProvider.DeleteBytes(byteIndex, 1);
			mByteProvider.InsertBytes(byteIndex, edited);
			if ((1 == digit) && (byteIndex + 1 < mByteProvider.Length))
			{
				mView.SelectionStart = TextIndexOf(byteIndex + 1, 0);
			}
			else
			{
				mView.SelectionStart = TextIndexOf(byteIndex, digit + 1);
			}
			mView.ScrollToCaret();
		}
	}
}
