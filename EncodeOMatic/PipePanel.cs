using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace EncodeOMatic
{
	/// <summary>
	/// One row of the strip for one pipe: the factory that made it, a box for each of its settings
	/// and a button that removes the row. The row never changes its pipe; choosing another factory
	/// puts a new row in its place.
	/// </summary>
	internal class PipePanel : Panel
	{
		object mPipe;
		ControlPanel mOwner;
		/// <summary>
		/// The factories in the order of the drop-down's items, read once when the row is made.
		/// </summary>
		IList mFactories;
		ComboBox mFactory;
		Button mRemove;
		public PipePanel(object pipe, ControlPanel owner)
		{
			mPipe = pipe;
			mOwner = owner;
			mFactories = PipeFactoryList.GetList().GetFactories();
			mFactory = new ComboBox();
			mFactory.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (IPipeFactory factory in mFactories)
			{
				mFactory.Items.Add(factory.GetShortDescription());
				// The first factory that made the pipe is selected; a pipe made by a factory
				// outside the list, such as one from Invert, is matched by kind.
				if (mFactory.SelectedIndex < 0 && factory.HasCreated((ICreated)pipe))
				{
					mFactory.SelectedIndex = mFactory.Items.Count - 1;
				}
			}
			// Attached after the pipe's own factory is selected, so that selection replaces nothing.
			mFactory.SelectedIndexChanged += new EventHandler(FactoryChanged);
			mFactory.SetBounds(3, 3, 200, mFactory.PreferredHeight);
			Controls.Add(mFactory);

			int left = mFactory.Right + 3;
			if (pipe is IConfigurable)
			{
				IConfigurable configurable = (IConfigurable)pipe;
				foreach (string name in configurable.GetAvailableValues())
				{
					Label label = new Label();
					label.Text = name;
					label.SetBounds(left, 6, label.PreferredWidth, mFactory.Height - 3);
					left = label.Right + 3;
					TextBox value = new TextBox();
					value.Text = configurable.GetValue(name);
					value.Tag = name;
					value.SetBounds(left, 3, 120, mFactory.Height);
					value.KeyDown += new KeyEventHandler(ValueKeyDown);
					value.Leave += new EventHandler(ValueLeft);
					left = value.Right + 3;
					Controls.Add(label);
					Controls.Add(value);
				}
			}

			mRemove = new Button();
			mRemove.Text = "Remove";
			mRemove.Location = new Point(left, 3);
			mRemove.Click += new EventHandler(RemovePressed);
			Controls.Add(mRemove);

			Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			Height = mRemove.Bottom + 3;
		}

		public object GetPipe()
		{
			return mPipe;
		}

		private void FactoryChanged(object sender, EventArgs e)
		{
			IPipeFactory factory = (IPipeFactory)mFactories[mFactory.SelectedIndex];
			int index = IndexInOwner();
			mOwner.RemovePipe(index);
			mOwner.AddPipe(index, new PipePanel(factory.Create(), mOwner), true);
		}

		private void RemovePressed(object sender, EventArgs e)
		{
			mOwner.RemovePipe(IndexInOwner());
		}

		private void ValueKeyDown(object sender, KeyEventArgs e)
		{
			if (Keys.Enter == e.KeyCode)
			{
				ApplyValue((TextBox)sender);
				e.SuppressKeyPress = true;
			}
		}

		private void ValueLeft(object sender, EventArgs e)
		{
			ApplyValue((TextBox)sender);
		}

		/// <summary>
		/// Text equal to the current value is not set again, so a value left at its default keeps
		/// the default string and PipeParser.ToCommandLine still leaves it out. A refused value is
		/// put back in the box before the message is shown.
		/// </summary>
		private void ApplyValue(TextBox value)
		{
			IConfigurable configurable = (IConfigurable)mPipe;
			string name = (string)value.Tag;
			if (value.Text == configurable.GetValue(name))
			{
				return;
			}
			try
			{
				configurable.SetValue(name, value.Text);
			}
			catch (Exception ex)
			{
				value.Text = configurable.GetValue(name);
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// The owner is searched for this row's pipe from the first user pipe on.
		/// </summary>
		private int IndexInOwner()
		{
			int index = 1;
			while (mOwner.GetPipe(index) != mPipe)
			{
				index++;
			}
			return index;
		}
	}
}
