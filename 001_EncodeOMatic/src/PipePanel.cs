// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
using System.Windows.Forms;
namespace EncodeOMatic
{
    internal class PipePanel : Panel
    {
        public PipePanel(object pipe, ControlPanel owner) { }
    }
}
