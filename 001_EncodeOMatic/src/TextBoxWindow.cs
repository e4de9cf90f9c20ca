// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
using System.Windows.Forms;
namespace EncodeOMatic
{
    class TextBoxWindow : Form
    {
        public TextBoxWindow(string title, string label, string text, bool editable, bool singleLine) { }
    }
}
