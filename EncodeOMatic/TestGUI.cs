/*
 * Shows a modal form holding one list in details view, with three checkable rows of three
 * sub-values each. Images are loaded from fixed local paths into a small image list, and each
 * item's constructor selects image 0 or 1 from it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace EncodeOMatic
{
  class TestGUI
  {
    public static void Main(String[] args)
    {
      Form form = new Form();

      // Layout is suspended while the list is added and resumed afterwards.
      form.SuspendLayout();
      form.Controls.Add(MakeList());
      form.ResumeLayout();

      // ShowDialog blocks until the form closes, so Main returns only then.
      form.ShowDialog();
    }

    public static Control MakeList()
    {
      ListView lst = new ListView();

      lst.Bounds = new Rectangle(new Point(10, 10), new Size(300, 200));
      lst.View = View.Details;
      lst.LabelEdit = true;
      lst.AllowColumnReorder = true;
      lst.CheckBoxes = true;
      lst.FullRowSelect = true;
      lst.GridLines = true;
      // Ascending sorting orders the rows by item text.
      lst.Sorting = SortOrder.Ascending;

      //Add item to the list
      ListViewItem item1 = new ListViewItem("item1", 0);
      item1.Checked = true;

      item1.SubItems.Add("1");
      item1.SubItems.Add("2");
      item1.SubItems.Add("3");

      // item2 is left unchecked and uses image index 1.
      ListViewItem item2 = new ListViewItem("item2", 1);
      item2.SubItems.Add("4");
      item2.SubItems.Add("5");
      item2.SubItems.Add("6");

      ListViewItem item3 = new ListViewItem("item3", 0);
      item3.Checked = true;

      item3.SubItems.Add("7");
      item3.SubItems.Add("8");
      item3.SubItems.Add("9");

      //Create columns for the items and subitems.
      //Width of -2 indicates auto-size.
      lst.Columns.Add("Item Column", -2, HorizontalAlignment.Left);
      lst.Columns.Add("Column 2", -2, HorizontalAlignment.Left);
      lst.Columns.Add("Column 3", -2, HorizontalAlignment.Left);
      lst.Columns.Add("Column 4", -2, HorizontalAlignment.Center);

      // The three items are added in a single call after the columns exist.
      lst.Items.AddRange(new ListViewItem[] { item1, item2, item3 });

      ImageList cImageList = new ImageList();
      ImageList cImageListLarge = new ImageList();

      // Image.FromFile throws if a file is absent, so MakeList fails on a machine without these
      // files.
      cImageList.Images.Add(Image.FromFile("C:\\Documents and Settings\\Welvavel\\My Documents\\documents\\images\\no babies in the dumpster.jpg"));
      cImageList.Images.Add(Image.FromFile("C:\\Documents and Settings\\Welvavel\\My Documents\\documents\\images\\stop-hammertime.jpg"));
      cImageList.Images.Add(Image.FromFile("C:\\Documents and Settings\\Welvavel\\My Documents\\documents\\images\\no babies in the dumpster.jpg"));
      cImageList.Images.Add(Image.FromFile("C:\\Documents and Settings\\Welvavel\\My Documents\\documents\\images\\stop-hammertime.jpg"));

      // The large image list stays empty. The details view draws from the small image list.
      lst.LargeImageList = cImageListLarge;
      lst.SmallImageList = cImageList;

      return lst;
    }
  }
}
