/*
 * Runs conversion chains through a container pipe fed by a string: base64, conversion between
 * digit alphabets, character set transcoding and full-width conversion. Each test checks the
 * output, and checks that the inverted chain turns that output back into the input. Bad input
 * throws only when the data is read, while bad settings are refused as soon as the description is
 * set. The last test checks that guessing picks a two-step decode chain.
 */
using System;
using System.Text;
using Xunit;

namespace EncodeOMatic.Tests
{
    /// <summary>Base64, base conversion, character set and character width pipes.</summary>
    public class ConversionPipeTests
    {
        /// <summary>
        /// Reads binary digits and writes hex digits.
        /// </summary>
        const string BinToHex = "[ baseconversion { from-alphabet = 01 , to-alphabet = 0123456789ABCDEF } ]";

        /// <summary>Joins the chain as the program does, fed by a StringInput.</summary>
        static ContainerPipe Chain(string chain, string input)
        {
            ContainerPipe pipe = (ContainerPipe)new ContainerPipeFactory().Create();
            pipe.Source = new StringInput(input);
            // The description holds the whole chain text; setting it builds the inner pipes.
            pipe.SetValue("description", chain);
            return pipe;
        }

        static string Text(IInput pipe)
        {
            // Pipe output is read back as UTF-8 for comparison.
            return Encoding.UTF8.GetString(pipe.Data);
        }

        [Theory]
        [InlineData("[ base64encode ]", "AB", "QUI=")]
        [InlineData("[ base64encode base64decode ]", "Hi, you!", "Hi, you!")]
        [InlineData(BinToHex, "01000001 01000010", "41 42")]
        [InlineData("[ charactersettranscode { to = iso-8859-1 } hexencode ]", "\u00E9", "E9 ")]
        [InlineData("[ characterwidthconversion ]", "A b~", "\uFF21\u3000\uFF42\uFF5E")]
        public void ChainGivesOutputAndItsInverseGivesTheInputBack(string chain, string input, string output)
        {
            Assert.Equal(output, Text(Chain(chain, input)));

            // A fresh chain is inverted so the inverse starts from the same settings, and it is
            // then fed the expected output.
            ContainerPipe inverse = (ContainerPipe)Chain(chain, input).Invert();
            inverse.Source = new StringInput(output);
            Assert.Equal(input, Text(inverse));
        }

        [Fact]
        public void BaseConversionPadsToTheDigitsTheFromDigitsCanNeed()
        {
            // Eight binary digits can reach 255, which needs two hex digits, so "00001010" becomes
            // "0A"; the lone "1" gives "1" and the tab passes through.
            Assert.Equal("0A\t1", Text(Chain(BinToHex, "00001010\t1")));
        }

        [Theory]
        [InlineData("[ base64decode ]", "not base64!")]
        [InlineData(BinToHex, "0102")]
        public void DecodingRejectsInputOutsideTheAlphabet(string chain, string input)
        {
            // Errors surface only when Data is read inside the lambda; "0102" holds a "2", which
            // is outside the binary alphabet.
            Assert.ThrowsAny<Exception>(() => Chain(chain, input).Data);
        }

        [Theory]
        [InlineData("[ charactersettranscode { from = no-such-charset } ]")]
        [InlineData("[ characterwidthconversion { width = wide } ]")]
        [InlineData("[ baseconversion { to-alphabet = 1 } ]")]
        public void BadSettingIsRefused(string chain)
        {
            // The refusal happens at SetValue inside Chain, before any data is read, so empty
            // input is enough.
            Assert.Throws<ConfigurableSyntaxException>(() => Chain(chain, ""));
        }

        [Fact]
        public void GuessChoosesBase64DecodeThenPercentDecode()
        {
            // Base64 of "%68%65%6c%6c%6f".
            IOutput guess = PipeExplorer.GuessEncodings(Encoding.UTF8.GetBytes("JTY4JTY1JTZjJTZjJTZm"));

            // The guess is the last pipe of the chain, and its source is the first.
            Assert.Equal("percentdecode", ((ICreated)guess).GetFactory().GetName());
            Assert.Equal("base64decode", ((ICreated)guess.Source).GetFactory().GetName());
            Assert.Equal("hello", Text((IInput)guess));
        }
    }
}
