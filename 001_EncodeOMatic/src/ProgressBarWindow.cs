// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
using System.Windows.Forms;
namespace EncodeOMatic
{
    class ProgressBarWindow : Form
    {
        public ProgressBar Progress = new ProgressBar();
        public ProgressBarWindow(string title) { }
    }
}
