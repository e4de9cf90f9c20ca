// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
using System.Windows.Forms;
namespace EncodeOMatic
{
    internal class OutputPanel : Panel, IOutput, IPipeTranslate
    {
        public IInput Source { get; set; }
        public bool HasSource(IInput input) { return false; }
        public bool HasDirectSource(IInput input) { return false; }
        public long Drain() { return 0; }
        public int TranslateInputByteIndexToOutputByteIndex(int i, bool r) { return i; }
        public int TranslateOutputByteIndexToInputByteIndex(int i, bool r) { return i; }
        public string GetText() { return ""; }
        public byte[] GetBytes() { return new byte[0]; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public event EventHandler SelectionChanged;
    }
}
