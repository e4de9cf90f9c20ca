// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
using System.Windows.Forms;
namespace EncodeOMatic
{
    class ListPossibleCodePagesWindow : ListWindowBase
    {
        public ListPossibleCodePagesWindow(byte[] data) : base("Possible Code Pages") { }
        protected override void InitList() { }
        public void MaybeDisplay() { }
    }
}
