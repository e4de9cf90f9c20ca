// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
using System.Windows.Forms;
namespace EncodeOMatic
{
    internal class ControlPanel : Panel
    {
        public ControlPanel(InputPanel input, OutputPanel output) { }
        public int PipeCount() { return 3; }
        public object GetPipe(int i) { return null; }
        public void AddPipe(int index, PipePanel panel, bool b) { }
        public void RemovePipe(int index) { }
        public int GetMinimumHeight() { return 10; }
        public event EventHandler PipesChanged;
    }
}
