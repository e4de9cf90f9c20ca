// Stands in for DynamicByteProvider of the Be.Windows.Forms HexBox hex editor control library
// (outside code no registry here serves); own code with only the members this program calls.
using System;
using System.Collections.Generic;

namespace Be.Windows.Forms
{
	/// <summary>
	/// Holds the bytes a HexBox shows, in memory. Every delete or insert raises Changed at once.
	/// </summary>
	public class DynamicByteProvider
	{
		List<byte> mBytes;

		public DynamicByteProvider(byte[] data)
		{
			mBytes = new List<byte>(data);
		}

		public List<byte> Bytes
		{
			get { return mBytes; }
		}

		public long Length
		{
			get { return mBytes.Count; }
		}

		public void DeleteBytes(long index, long length)
		{
			mBytes.RemoveRange((int)index, (int)length);
			OnChanged();
		}

		public void InsertBytes(long index, byte[] bs)
		{
			mBytes.InsertRange((int)index, bs);
			OnChanged();
		}

		/// <summary>
		/// The bytes live only in memory and each change is already in place (and announced), so
		/// there is nothing left to write out.
		/// </summary>
		public void ApplyChanges()
		{
		}

		public event EventHandler Changed;

		void OnChanged()
		{
			if (null != Changed)
			{
				Changed(this, EventArgs.Empty);
			}
		}
	}
}
