// SKELETON: placeholder so the build compiles; replaced by the real stand-in.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace Be.Windows.Forms
{
    public class DynamicByteProvider
    {
        public DynamicByteProvider(byte[] data) { Bytes = new List<byte>(data); }
        public List<byte> Bytes { get; private set; }
        public long Length { get { return Bytes.Count; } }
        public void DeleteBytes(long index, long length) { Bytes.RemoveRange((int)index, (int)length); }
        public void InsertBytes(long index, byte[] bs) { Bytes.InsertRange((int)index, bs); }
        public void ApplyChanges() { }
        public event EventHandler Changed;
    }
    public class HexBox : Control
    {
        public DynamicByteProvider ByteProvider { get; set; }
        public bool StringViewVisible { get; set; }
        public bool LineInfoVisible { get; set; }
        public bool UseFixedBytesPerLine { get; set; }
        public int BytesPerLine { get; set; }
        public bool VScrollBarVisible { get; set; }
    }
}
