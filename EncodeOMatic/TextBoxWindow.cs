using System;
using System.Windows.Forms;
using System.Drawing;

namespace EncodeOMatic
{
	/// <summary>
	/// A label over a text box and an OK button. Shown modally from the constructor, so
	/// constructing the window blocks until it closes; GetText then reads the text back.
	/// </summary>
	class TextBoxWindow : Form
	{
		TextBox mTextBox;

		public TextBoxWindow(string title, string label, string text, bool editable, bool singleLine)
		{
			FontFamily family = new FontFamily("Lucida Console");
			Font font = new Font(family, 12, FontStyle.Regular, GraphicsUnit.Pixel);

			SuspendLayout();

			Width = Width*2;

			Label labelControl = new Label();
			labelControl.Text = label;
			labelControl.Dock = DockStyle.Top;
			labelControl.Height = labelControl.PreferredHeight;

			// Read-only still lets the text be selected and copied.
			mTextBox = new TextBox();
			mTextBox.Font = font;
			mTextBox.ReadOnly = !editable;
			mTextBox.Multiline = !singleLine;
			if (!singleLine)
			{
				mTextBox.ScrollBars = ScrollBars.Both;
				mTextBox.WordWrap = false;
			}
			mTextBox.Text = text;
			mTextBox.Dock = singleLine ? DockStyle.Top : DockStyle.Fill;

			Button okButton = new Button();
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Dock = DockStyle.Bottom;

			// Docking runs from the end of the collection backward, so the label and the button
			// take their edges before the text box.
			Controls.Add(mTextBox);
			Controls.Add(okButton);
			Controls.Add(labelControl);
			AcceptButton = okButton;

			if (singleLine)
			{
				ClientSize = new Size(ClientSize.Width, labelControl.Height + mTextBox.Height + okButton.Height);
			}

			Text = title;
			StartPosition = FormStartPosition.CenterScreen;

			ControlBox = true;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;

			FormBorderStyle = singleLine ? FormBorderStyle.FixedToolWindow : FormBorderStyle.SizableToolWindow;

			ResumeLayout(false);
			PerformLayout();

			ShowDialog();
		}

		/// <summary>
		/// The text as the window closed with it, edited or not.
		/// </summary>
		public string GetText()
		{
			return mTextBox.Text;
		}
	}
}
