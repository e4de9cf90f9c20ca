/*
 * Drives the pipe strip built on a shared input panel and output panel. It checks that text typed
 * into the input flows through each added pipe to the output, and that removing, replacing or
 * failing pipes updates the output. The Strip helper builds a fresh strip on the two panels and
 * inserts each named pipe just before the add row. A strip therefore always holds the input at
 * index 0, then the pipes, then the add row, then the output last. The last tests open a window
 * from command-line arguments and watch the code page scan through a timer on the test thread.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EncodeOMatic.Tests
{
    public class ControlPanelTests
    {
        /// <summary>
        /// Every strip a test builds shares these panels; xUnit makes a new class instance per
        /// test, so each test starts with fresh ones.
        /// </summary>
        InputPanel mInput = new InputPanel();
        OutputPanel mOutput = new OutputPanel();

        /// <summary>Adds the pipes as the add row does, then types the text into the input.</summary>
        ControlPanel Strip(string text, params string[] pipes)
        {
            ControlPanel strip = new ControlPanel(mInput, mOutput);
            // PipeCount() - 2 is the add row's index, so each pipe lands after the earlier ones;
            // with two pipes the strip grows from 3 entries to 5.
            foreach (string name in pipes)
                strip.AddPipe(strip.PipeCount() - 2,
                    new PipePanel(PipeFactoryList.GetList().GetFactory(name).Create(), strip), true);
            // The text is set only after every pipe is linked, so the output already reflects the
            // whole chain.
            mInput.SetText(text);
            return strip;
        }

        [Fact]
        public void InputRunsThroughTheAddedPipesToTheOutput()
        {
            ControlPanel strip = Strip("AB", "hexencode", "reverse");
            // "AB" hex-encodes to "41 42 ", and reversing those six characters gives " 24 14".
            Assert.Equal(" 24 14", mOutput.GetText());
            Assert.Equal(5, strip.PipeCount());
            Assert.Same(mInput, strip.GetPipe(0));
            Assert.IsType<AddPipePanel>(strip.GetPipe(3));
            Assert.Same(mOutput, strip.GetPipe(4));
        }

        [Fact]
        public void RemovePipeRelinksTheRestAndTheOutputFallsBackToTheInput()
        {
            ControlPanel strip = Strip("AB", "hexencode", "reverse");
            int changes = 0;
            strip.PipesChanged += delegate { changes++; };
            // Removing index 1 drops hexencode and leaves reverse alone, so "AB" becomes "BA"; the
            // second removal leaves no pipe, and the output then follows the input directly.
            strip.RemovePipe(1);
            Assert.Equal("BA", mOutput.GetText());
            strip.RemovePipe(1);
            mInput.SetText("ABC");
            Assert.Equal("ABC", mOutput.GetText());
            // The two removals give exactly two PipesChanged events; the later SetText adds none.
            Assert.Equal(2, changes);
            Assert.IsType<AddPipePanel>(strip.GetPipe(1));
        }

        [Fact]
        public void APipeErrorIsShownInTheStatusLineInPlaceOfTheOutput()
        {
            ControlPanel strip = Strip("41 zz", "hexdecode");
            ((IConfigurable)strip.GetPipe(1)).SetValue("strict", "true");
            Assert.Equal("", mOutput.GetText());
            Assert.Equal("Input must consist of only hex digits and whitespace.",
                mOutput.Controls.OfType<Label>().Single().Text);
        }

        /// <summary>
        /// Finds the row whose pipe is the one at the given index, so a test can work that row's
        /// own combo box and button.
        /// </summary>
        PipePanel Row(ControlPanel strip, int index)
        {
            return strip.Controls.OfType<PipePanel>().Single(row => row.GetPipe() == strip.GetPipe(index));
        }

        [Fact]
        public void ARowReplacesItsPipeInPlaceAndRemovesItself()
        {
            ControlPanel strip = Strip("AB", "hexencode", "nochange");
            // Choosing "Reverse" in the row's combo box swaps the pipe at index 1 in place,
            // without changing the count.
            Row(strip, 1).Controls.OfType<ComboBox>().Single().SelectedItem = "Reverse";
            Assert.IsType<Reverse>(strip.GetPipe(1));
            Assert.Equal("BA", mOutput.GetText());
            Assert.Equal(5, strip.PipeCount());
            // Index 2 holds nochange; clicking its row's only button removes it, leaving input,
            // reverse, add row and output.
            Row(strip, 2).Controls.OfType<Button>().Single().PerformClick();
            Assert.Equal(4, strip.PipeCount());
            Assert.IsType<Reverse>(strip.GetPipe(1));
        }

        [Fact]
        public void OutputIndexesMapBytesToShownCharactersAndBack()
        {
            // With no pipes the output shows the input unchanged; "é" takes UTF-8 bytes 1 and 2
            // after "a" at byte 0.
            Strip("a\u00e9");
            // Byte 2 lies inside "é": with false the index stays at 2, and with true it moves to
            // 3, past the end of the character.
            Assert.Equal(2, mOutput.TranslateInputByteIndexToOutputByteIndex(2, false));
            Assert.Equal(3, mOutput.TranslateInputByteIndexToOutputByteIndex(3, true));
            Assert.Equal(3, mOutput.TranslateOutputByteIndexToInputByteIndex(1, true));
        }

        [Fact]
        public void WindowStartsWithTheChainFromItsArguments()
        {
            // Favorites is one list for the whole process, so loading the defaults first gives the
            // window a known state.
            Favorites.GetList().LoadDefaults();
            using (Window window = new Window())
            {
                // The chain tokens follow "gui" as separate arguments, and ToCommandLine writes
                // them back as one spaced string.
                window.FromCommandLine(new string[] { "gui", "[", "hexencode", "]" });
                Assert.Equal("[ hexencode ]", window.ToCommandLine());
            }
        }

        [Fact]
        public void CodePageScanClosesItsDialogAndFillsTheListOnTheWindowsThread()
        {
            // With nothing cached, opening the window scans on a worker thread, as the first time.
            ArrayList cache = (ArrayList)typeof(ListWindowBase)
                .GetField("sAllEncodings", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Clearing the private static cache through reflection forces a fresh scan.
            cache.Clear();
            bool hooked = false;
            int closedOn = 0, rowsShown = -1;
            // A Forms timer ticks on this thread only while its message loop runs, which lets the
            // test see forms opened during the constructor below.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 10;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The hooked flag stops the close handler from being added again on every tick
                    // while the loading dialog stays open.
                    if (form.Text == "Loading Code Pages..." && !hooked)
                    {
                        hooked = true;
                        form.FormClosed += delegate { closedOn = Thread.CurrentThread.ManagedThreadId; };
                    }
                    else if (form.Text == "Available Code Pages" && form.Visible)
                    {
                        // Records how many rows the list shows, then closes the list form.
                        rowsShown = ((ListView)form.Controls[0]).Items.Count;
                        form.Close();
                    }
                }
            };
            timer.Start();
            new ListCodePagesWindow().Dispose();
            timer.Dispose();

            // The loading dialog must have closed on the test thread, not on the scanning worker.
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, closedOn);
            // The list must show one row per encoding the scan put into the cache.
            Assert.Equal(cache.Count, rowsShown);
        }
    }
}
