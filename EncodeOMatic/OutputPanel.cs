using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

using Be.Windows.Forms;

namespace EncodeOMatic
{
	/// <summary>
	/// Shows the end of the chain either as UTF-8 text or as raw bytes, read-only, and draws it
	/// again whenever the source changes. It is the last stage of the chain, so its translations
	/// are InputPanel's mirrored: bytes on the source side, text characters on the shown side.
	/// </summary>
	internal class OutputPanel : Panel, IOutput, IPipeTranslate
	{
		ComboBox mDisplay;
		RichTextBox mOutputText;
		HexBox mHexView;
		DynamicByteProvider mHexData;
		Label mStatus;
		IInput mSource;
		EventHandler mEventHandler;
		public OutputPanel()
		{
			// Kept in a field so the same delegate can be unsubscribed when Source changes.
			mEventHandler = new EventHandler(SourceChanged);
			FontFamily family = new FontFamily("Lucida Console");
			Font font = new Font(family, 12, FontStyle.Regular, GraphicsUnit.Pixel);
			mHexData = new DynamicByteProvider(new byte[]{});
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
			mOutputText = new RichTextBox();
			mStatus = new Label();
			mOutputText.Multiline = true;
			mOutputText.ReadOnly = true;
			mOutputText.ScrollBars = RichTextBoxScrollBars.Both;
			mOutputText.Anchor =
				(AnchorStyles.Top |AnchorStyles.Left |
				AnchorStyles.Bottom |AnchorStyles.Right);
			mOutputText.Width = this.ClientRectangle.Width;
			mOutputText.Font = font;
			mOutputText.HideSelection = false;
			mDisplay = new ComboBox();
			mDisplay.Items.Add("Output as Text (UTF-8)");
			mDisplay.Items.Add("Output as Bytes");
			// The handler is attached before SelectedIndex is set, so it runs once here; the text
			// box, status label and hex view must already exist.
			mDisplay.SelectedIndexChanged += new EventHandler(DisplayTypeChanged);
			mDisplay.SelectedIndex = 0;
			mDisplay.DropDownStyle=ComboBoxStyle.DropDownList;
			mDisplay.Height = mDisplay.PreferredHeight;
			mDisplay.Width = this.ClientRectangle.Width;
			mDisplay.Dock = DockStyle.Top;

			mStatus.Text = GenerateStatusText(mOutputText);
			mStatus.Size = new Size(mStatus.PreferredWidth, mStatus.PreferredHeight);
			mStatus.Dock = DockStyle.Bottom;
			mStatus.Height = mStatus.PreferredHeight;
			mStatus.Width = this.ClientRectangle.Width;
			mOutputText.SelectionChanged += new System.EventHandler(this.SelectionChangedHandler);

			mOutputText.Top = mHexView.Top = mDisplay.Height;
			int height	= (this.ClientRectangle.Height - (mDisplay.Height + mStatus.Height));

			mOutputText.Height = height;
			// The status label is hidden in byte mode, so the hex view also takes its height.
			mHexView.Height = (this.ClientRectangle.Height - (mDisplay.Height));

			Controls.Add(mDisplay);
			Controls.Add(mOutputText);
			Controls.Add(mHexView);
			Controls.Add(mStatus);

			BorderStyle=BorderStyle.Fixed3D;
			mOutputText.DetectUrls = false;
		}

		void DisplayTypeChanged(object sender, EventArgs e)
		{
			bool IsText = (mDisplay.SelectedIndex == 0);
			mOutputText.Visible = IsText;
			mStatus.Visible = IsText;
			mHexView.Visible = (false == IsText);
		}

		/// <summary>
		/// Reads the source's bytes once and shows them in both views. When a pipe throws, both
		/// views are emptied and the status line shows the exception's message instead.
		/// </summary>
		private void SourceChanged(object o, EventArgs e)
		{
			try
			{
				byte[] data = mSource.Data;
				mOutputText.Text = Encoding.UTF8.GetString(data);
				SetHexViewData(data);
				mStatus.Text = GenerateStatusText(mOutputText);
			}
			catch (Exception ex)
			{
				mOutputText.Text = "";
				SetHexViewData(new byte[]{});
				mStatus.Text = ex.Message;
			}
		}

		private void SetHexViewData(byte[] dataInBytes)
		{
			mHexData.DeleteBytes(0, mHexData.Length);
			mHexData.InsertBytes(0, dataInBytes);
			mHexData.ApplyChanges();
		}

		private void SelectionChangedHandler(object sender, EventArgs e)
		{
			mStatus.Text = GenerateStatusText(mOutputText);
			if (null != SelectionChanged)
			{
				SelectionChanged(this, e);
			}
		}


		/// <summary>
		/// Returns how many characters the shown bytes before the index decode to. A partial
		/// multi-byte sequence counts as one replacement character, so for 61 C3 A9, index 2 gives
		/// 2. roundUp adds one after clamping.
		/// </summary>
		public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
		{
			byte[] data = mHexData.Bytes.ToArray();
			if (inputByteIndex <= 0)
			{
				inputByteIndex = 0;
			}
			else if (inputByteIndex > data.Length)
			{
				inputByteIndex = data.Length;
			}

			return Encoding.UTF8.GetCharCount(data, 0, inputByteIndex) + (roundUp ? 1 : 0);
		}


		/// <summary>
		/// Treats the index as a character index into the shown text and returns the UTF-8 byte
		/// length of the text before it. roundUp adds one before clamping to [0, length]. For
		/// example, "aé" with index 2 gives 3.
		/// </summary>
		public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
		{
			if (roundUp)
			{
				outputByteIndex++;
			}

			string outputText = mOutputText.Text;
			if (outputByteIndex < 0)
			{
				outputByteIndex = 0;
			}
			else if (outputByteIndex > outputText.Length)
			{
				outputByteIndex = outputText.Length;
			}

			return Encoding.UTF8.GetByteCount(outputText.Substring(0, outputByteIndex));
		}


		#region IOutput Members
		/// <summary>
		/// Every assignment draws the output again, including null and the same source again.
		/// </summary>
		public IInput Source
		{
			get { return mSource; }
			set
			{
				if (mSource != null)
				{
					mSource.InputChanged -= mEventHandler;
				}

				mSource = value;

				if (mSource != null)
				{
					mSource.InputChanged += mEventHandler;
				}

				SourceChanged(this, null);
			}
		}

		public bool HasSource(IInput input)
		{
			IDependant dependant = mSource as IDependant;
			return HasDirectSource(input) || (dependant != null && dependant.HasSource(input));
		}

		public bool HasDirectSource(IInput input)
		{
			return mSource == input;
		}

		/// <summary>
		/// Draining isn't supported; the output is drawn from Data whenever the source changes.
		/// </summary>
		public long Drain()
		{
			throw new Exception("Drain not supported in OutputPanel class.");
		}
		#endregion

		public int SelectionStart
		{
			get	{ return mOutputText.SelectionStart; }
			set	{ mOutputText.SelectionStart = value; }
		}

		public int SelectionLength
		{
			get { return mOutputText.SelectionLength; }
			set { mOutputText.SelectionLength = value; }
		}

		public string GetText()
		{
			return mOutputText.Text;
		}

		/// <summary>
		/// The source's bytes as they are now, read again rather than taken from the views, so an
		/// exception from a pipe reaches the caller.
		/// </summary>
		public byte[] GetBytes()
		{
			return mSource.Data;
		}

		public event EventHandler SelectionChanged;

		#region helpers

		/// <summary>
		/// Counts are UTF-16 units and the end is exclusive: start 2 with length 3 shows "[2, 5]
		/// (3)". An empty selection shows only the total.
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
