using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EncodeOMatic.Tests
{
    /// <summary>Needs a display (xvfb-run): the window is built and filled, never shown.</summary>
    public class CodePageTests
    {
        [Theory]
        [InlineData(new byte[] { 0x61, 0x62, 0x63 }, "utf-8,windows-1252,iso-8859-1", "utf-16")]
        [InlineData(new byte[] { 0xC3, 0x28 }, "iso-8859-1,windows-1252", "utf-8,us-ascii")]
        public void PossibleCodePagesAreThoseThatGiveBackTheSameBytes(byte[] data, string fits, string misfits)
        {
            // The window class is internal; reflection reaches it whether or not the program
            // assembly grants its internals to this one.
            Type type = typeof(Window).Assembly.GetType("EncodeOMatic.ListPossibleCodePagesWindow");
            List<string> webNames = new List<string>();
            using (Form window = (Form)Activator.CreateInstance(type, new object[] { data }))
            {
                type.GetMethod("FillList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
                foreach (ListViewItem item in ((ListView)window.Controls[0]).Items)
                    webNames.Add(item.SubItems[4].Text.ToLowerInvariant());
            }

            foreach (string name in fits.Split(','))
                Assert.Contains(name, webNames);
            foreach (string name in misfits.Split(','))
                Assert.DoesNotContain(name, webNames);
        }

        [Fact]
        public void DlltestConvertsTheTextToUtf7()
        {
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetOut(output);
                MainChooser.Main(new string[] { "dlltest" });
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            // 37 bytes written: the 34 characters with each '+' written as "+-".
            Assert.Contains("37, System.Byte[], testing,testing.1+ACo-2+ACM-3+ACQ-", output.ToString());
        }
    }
}
