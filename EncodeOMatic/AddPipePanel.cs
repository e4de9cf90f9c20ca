using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace EncodeOMatic
{
	/// <summary>
	/// The row under the pipe rows: a choice of pipe factory and a button that appends a new pipe
	/// of that kind to the end of the chain. It is not a pipe, so it translates no indexes.
	/// </summary>
	internal class AddPipePanel : Panel
	{
		ControlPanel mOwner;
		/// <summary>
		/// The factories in the order of the drop-down's items, read once when the row is made.
		/// </summary>
		IList mFactories;
		ComboBox mFactory;
		Button mAdd;
		public AddPipePanel(ControlPanel owner)
		{
			mOwner = owner;
			mFactories = PipeFactoryList.GetList().GetFactories();
			mFactory = new ComboBox();
			mFactory.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (IPipeFactory factory in mFactories)
			{
				mFactory.Items.Add(factory.GetShortDescription());
			}
			mFactory.SelectedIndex = 0;
			mFactory.SetBounds(3, 3, 200, mFactory.PreferredHeight);

			mAdd = new Button();
			mAdd.Text = "Add";
			mAdd.Location = new Point(mFactory.Right + 3, 3);
			mAdd.Click += new EventHandler(AddPressed);

			Controls.Add(mFactory);
			Controls.Add(mAdd);
			Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			Height = mAdd.Bottom + 3;
		}

		/// <summary>
		/// The new pipe goes just before this row, which sits second to last in the owner.
		/// </summary>
		private void AddPressed(object sender, EventArgs e)
		{
			IPipeFactory factory = (IPipeFactory)mFactories[mFactory.SelectedIndex];
			mOwner.AddPipe(mOwner.PipeCount() - 2, new PipePanel(factory.Create(), mOwner), true);
		}
	}
}
