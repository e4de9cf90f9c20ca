/*
 * Shows editable input as UTF-8 text or as bytes in a hex editor, keeps the two views in step, and
 * exposes the data and text selection through IInput. The combo box picks which view is visible,
 * while both stay filled. Typing updates the status line and replaces the hex bytes; editing bytes
 * decodes them back into the text box. The shared mUpdating flag stops each view's update from
 * echoing back into the other. The IPipeTranslate methods map positions between text characters
 * and UTF-8 byte offsets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

using Be.Windows.Forms;

namespace EncodeOMatic
{
	internal class InputPanel : Panel, IInput, IPipeTranslate
	{
		ComboBox mDisplay;
		RichTextBox mInputText;
		HexBox mHexView;
		DynamicByteProvider mHexData;
		Label mStatus;
		/// <summary>
		/// Set while one view is being written from the other, so the change event that write
		/// raises is ignored instead of bouncing back.
		/// </summary>
		bool mUpdating = false;
		public InputPanel()
		{
			FontFamily family = new FontFamily("Lucida Console");
			Font font = new Font(family, 12, FontStyle.Regular, GraphicsUnit.Pixel);
			mHexData = new DynamicByteProvider(new byte[]{});
			mHexData.Changed += new EventHandler(HexViewDataChanged);
			mHexView = new HexBox();
			mHexView.StringViewVisible = true;
			mHexView.LineInfoVisible = true;
			mHexView.Anchor =
				(AnchorStyles.Top |AnchorStyles.Left |
				AnchorStyles.Bottom |AnchorStyles.Right);
			mHexView.Width = this.ClientRectangle.Width;
			mHexView.Visible = false;
			mHexView.ByteProvider = mHexData;
			mHexView.UseFixedBytesPerLine = true;
			mHexView.BytesPerLine = 8;
			mHexView.VScrollBarVisible = true;
			mInputText = new RichTextBox();
			mStatus = new Label();
			mInputText.Multiline = true;
			mInputText.ScrollBars = RichTextBoxScrollBars.Both;
			mInputText.Anchor =
				(AnchorStyles.Top |AnchorStyles.Left |
				AnchorStyles.Bottom |AnchorStyles.Right);
			mInputText.Width = this.ClientRectangle.Width;
			mInputText.Font = font;
			mInputText.HideSelection = false;
			mDisplay = new ComboBox();
			mDisplay.Items.Add("Input as Text (UTF-8)");
			mDisplay.Items.Add("Input as Bytes");
			mDisplay.SelectedIndexChanged += new EventHandler(DisplayTypeChanged);
			// Setting the index here already raises DisplayTypeChanged, so the panel starts in
			// text view with the hex box hidden.
			mDisplay.SelectedIndex = 0;
			mDisplay.DropDownStyle=ComboBoxStyle.DropDownList;
			mDisplay.Height = mDisplay.PreferredHeight;
			mDisplay.Width = this.ClientRectangle.Width;
			mDisplay.Dock = DockStyle.Top;

			mStatus.Text = GenerateStatusText(mInputText);
			mStatus.Size = new Size(mStatus.PreferredWidth, mStatus.PreferredHeight);
			mStatus.Dock = DockStyle.Bottom;
			mStatus.Height = mStatus.PreferredHeight;
			mStatus.Width = this.ClientRectangle.Width;
			mInputText.TextChanged += new System.EventHandler(this.TextChangedHandler);
			mInputText.SelectionChanged += new System.EventHandler(this.SelectionChangedHandler);

			mInputText.Top = mHexView.Top = mDisplay.Height;
			// Only the text box leaves room for the status label, since the label is hidden
			// whenever the hex box is shown.
			int height	= (this.ClientRectangle.Height - (mDisplay.Height + mStatus.Height));

			mInputText.Height = height;
			mHexView.Height = (this.ClientRectangle.Height - (mDisplay.Height));

			Controls.Add(mDisplay);
			Controls.Add(mInputText);
			Controls.Add(mHexView);
			Controls.Add(mStatus);

			BorderStyle=BorderStyle.Fixed3D;
			mInputText.DetectUrls = false;
		}

		void DisplayTypeChanged(object sender, EventArgs e)
		{
			// Index 0 is the text entry; any other index shows the hex box.
			bool IsText = (mDisplay.SelectedIndex == 0);
			mInputText.Visible = IsText;
			mStatus.Visible = IsText;
			mHexView.Visible = (false == IsText);
		}

		private void HexViewDataChanged(object sender, EventArgs e)
		{
			if (!mUpdating)
			{
				mUpdating = true;
				// Byte sequences that are not valid UTF-8 come out as replacement characters in
				// the text box, but the hex provider keeps the original bytes.
				mInputText.Text = Encoding.UTF8.GetString(mHexData.Bytes.ToArray());
				mUpdating = false;
			}
		}

		/// <summary>
		/// When dataInBytes is null, the bytes are the UTF-8 encoding of dataInText; the provider's
		/// contents are replaced in full rather than patched.
		/// </summary>
		private void SetHexViewData(byte[] dataInBytes, string dataInText)
		{
			if (null == dataInBytes)
			{
				dataInBytes = System.Text.Encoding.UTF8.GetBytes(dataInText);
			}
			if (!mUpdating)
			{
				mUpdating = true;
				mHexData.DeleteBytes(0, mHexData.Length);
				mHexData.InsertBytes(0, dataInBytes);
				mHexData.ApplyChanges();
				mUpdating = false;
			}
		}

		private void TextChangedHandler(object sender, EventArgs e)
		{
			// Raises the panel's own TextChanged before updating the status, hex bytes and
			// InputChanged listeners.
			OnTextChanged(e);
			mStatus.Text = GenerateStatusText(mInputText);
			SetHexViewData(null, mInputText.Text);
			if (null != InputChanged)
			{
				InputChanged(this, e);
			}
		}

		private void SelectionChangedHandler(object sender, EventArgs e)
		{
			mStatus.Text = GenerateStatusText(mInputText);
			if (null != SelectionChanged)
			{
				SelectionChanged(this, e);
			}
		}


		/// <summary>
		/// The index is treated as a character count in the text and turned into the UTF-8 length
		/// of that prefix, clamped to 0 through the text length. For "aé", 2 (or 1 with roundUp)
		/// gives 3, since é takes two bytes.
		/// </summary>
		public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
		{
			if (roundUp)
			{
				inputByteIndex++;
			}

			string inputText = mInputText.Text;
			if (inputByteIndex < 0)
			{
				inputByteIndex = 0;
			}
			else if (inputByteIndex > inputText.Length)
			{
				inputByteIndex = inputText.Length;
			}

			string truncated = inputText.Substring(0, inputByteIndex);
			return Encoding.UTF8.GetBytes(truncated).Length;
		}


		/// <summary>
		/// Counts the characters that decode from the first outputByteIndex bytes of Data, clamped
		/// to 0 through its length, adding 1 when roundUp is set. For the 3 UTF-8 bytes of "aé", 3
		/// gives 2, or 3 with roundUp.
		/// </summary>
		public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
		{
			byte[] data = Data;
			if (outputByteIndex <= 0)
			{
				outputByteIndex = 0;
			}
			else if (outputByteIndex > data.Length)
			{
				outputByteIndex = data.Length;
			}

			return Encoding.UTF8.GetCharCount(data, 0, outputByteIndex) + (roundUp ? 1 : 0);
		}


		#region IInput Members
		/// <summary>
		/// Returns a fresh array of the hex provider's bytes, which may differ from the text's
		/// encoding after SetBytes.
		/// </summary>
		public byte[] Data
		{
			get	{ return mHexData.Bytes.ToArray();}
		}

		public int SelectionStart
		{
			get	{ return mInputText.SelectionStart; }
			set	{ mInputText.SelectionStart = value; }
		}

		public int SelectionLength
		{
			get { return mInputText.SelectionLength; }
			set { mInputText.SelectionLength = value; }
		}

		public string GetText()
		{
			return mInputText.Text;
		}

		public void SetText(string text)
		{
			mInputText.Text = text;
			SetHexViewData(null, text);
		}

		public void SetBytes(byte[] bytes)
		{
			// Setting the text box raises TextChanged, which already writes re-encoded bytes and
			// raises InputChanged; the next call then puts back the exact bytes given.
			SetText(System.Text.Encoding.UTF8.GetString(bytes));
			SetHexViewData(bytes, null);
			if (null != InputChanged)
			{
				InputChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler InputChanged;
		public event EventHandler SelectionChanged;
		#endregion

		#region helpers

		/// <summary>
		/// For 10 characters with a selection starting at 2 of length 3, this gives "Characters
		/// Total 10, Selected [2, 5] (3)"; with no selection, only the total.
		/// </summary>
		private string GenerateStatusText(RichTextBox textBox)
		{
			int totalChars	= textBox.Text.Length;
			int startChar	= textBox.SelectionStart;
			int selectChars	= textBox.SelectionLength;
			int endChar		= startChar + selectChars;

			if  ( (startChar < 0) || (endChar <= startChar) )
			{
				return ("Characters Total " + totalChars);
			}
			else
			{
				return ("Characters Total " + totalChars + ", Selected [" + startChar + ", " + endChar + "] (" + selectChars + ")");
			}
		}
		#endregion


	}
}
