/*
 * Checks that the input panel keeps raw bytes exactly, even bytes that aren't valid UTF-8, raises
 * InputChanged once they are stored, and encodes typed text as UTF-8.
 */
using System;
using Xunit;

namespace EncodeOMatic.Tests
{
    public class InputPanelTests
    {
        [Fact]
        public void DataKeepsExactBytesAndFollowsTypedText()
        {
            using (InputPanel panel = new InputPanel())
            {
                // 0xC3 starts a two-byte UTF-8 sequence, but 0x28 can't continue it.
                byte[] invalidUtf8 = new byte[] { 0x41, 0xC3, 0x28 };
                byte[] seen = null;
                panel.InputChanged += delegate { seen = panel.Data; };
                panel.SetBytes(invalidUtf8);
                Assert.Equal(invalidUtf8, panel.Data);
                Assert.Equal(invalidUtf8, seen);

                panel.SetText("é€");
                // In UTF-8, "é" is C3 A9 and "€" is E2 82 AC.
                Assert.Equal(new byte[] { 0xC3, 0xA9, 0xE2, 0x82, 0xAC }, panel.Data);
            }
        }
    }
}
