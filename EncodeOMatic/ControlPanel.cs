using System;
using System.Collections;
using System.Windows.Forms;

namespace EncodeOMatic
{
	/// <summary>
	/// The strip of pipe rows above the two text panes. Its entries run in chain order: the input
	/// panel, one PipePanel for each user pipe, the AddPipePanel and the output panel. Only the rows
	/// between the two panes are shown in the strip.
	/// </summary>
	internal class ControlPanel : Panel
	{
		InputPanel mInput;
		OutputPanel mOutput;
		ArrayList mEntries;
		public ControlPanel(InputPanel input, OutputPanel output)
		{
			mInput = input;
			mOutput = output;
			AddPipePanel addPipe = new AddPipePanel(this);
			mEntries = new ArrayList();
			mEntries.Add(mInput);
			mEntries.Add(addPipe);
			mEntries.Add(mOutput);
			Controls.Add(addPipe);
			// With no user pipes yet, this links the output panel straight to the input panel.
			Relink();
			LayoutRows();
		}

		public int PipeCount()
		{
			return mEntries.Count;
		}

		/// <summary>
		/// A user pipe is returned as the pipe object its row shows, not as the row; the input
		/// panel, the AddPipePanel and the output panel are returned as themselves.
		/// </summary>
		public object GetPipe(int i)
		{
			if (mEntries[i] is PipePanel)
			{
				return ((PipePanel)mEntries[i]).GetPipe();
			}
			return mEntries[i];
		}

		/// <summary>
		/// Inserts the row before the entry now at index. Only with relink set is the chain
		/// relinked, the strip laid out again and PipesChanged raised; every caller sets it.
		/// </summary>
		public void AddPipe(int index, PipePanel panel, bool relink)
		{
			mEntries.Insert(index, panel);
			Controls.Add(panel);
			if (relink)
			{
				Relink();
				LayoutRows();
				OnPipesChanged();
			}
		}

		/// <summary>
		/// The removed pipe is unhooked from its source only after the chain is relinked, so the
		/// pipe that followed it never reads a pipe with no source. Mono leaves the keyboard focus
		/// on a removed control, so a focused row first hands it to the row after it.
		/// </summary>
		public void RemovePipe(int index)
		{
			PipePanel panel = (PipePanel)mEntries[index];
			if (panel.ContainsFocus)
			{
				((Control)mEntries[index + 1]).SelectNextControl(null, true, true, true, false);
			}
			mEntries.RemoveAt(index);
			Controls.Remove(panel);
			Relink();
			((IOutput)panel.GetPipe()).Source = null;
			LayoutRows();
			OnPipesChanged();
		}

		/// <summary>
		/// The height that shows every row: the rows stacked, plus the border.
		/// </summary>
		public int GetMinimumHeight()
		{
			int height = Height - ClientSize.Height;
			for (int i = 1; i < mEntries.Count - 1; i++)
			{
				height += ((Control)mEntries[i]).Height;
			}
			return height;
		}

		public event EventHandler PipesChanged;

		/// <summary>
		/// Each user pipe's Source becomes the entry before it, so the first reads the input panel;
		/// the output panel reads the last user pipe, or the input panel when there is none.
		/// </summary>
		private void Relink()
		{
			for (int i = 1; i < mEntries.Count - 2; i++)
			{
				((IOutput)GetPipe(i)).Source = (IInput)GetPipe(i - 1);
			}
			mOutput.Source = (IInput)GetPipe(mEntries.Count - 3);
		}

		/// <summary>
		/// Stacks the rows from the top in entry order, each the full width of the strip.
		/// </summary>
		private void LayoutRows()
		{
			int top = 0;
			for (int i = 1; i < mEntries.Count - 1; i++)
			{
				Control row = (Control)mEntries[i];
				row.SetBounds(0, top, ClientSize.Width, row.Height);
				top += row.Height;
			}
		}

		private void OnPipesChanged()
		{
			if (null != PipesChanged)
			{
				PipesChanged(this, EventArgs.Empty);
			}
		}
	}
}
