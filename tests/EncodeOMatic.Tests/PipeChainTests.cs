/*
 * Checks how pipes behave once chained. Every registered factory's pipe must find its source two
 * links up by identity. Decoders and encoders must keep multi-byte characters and code points
 * whole, and hex encoding must count line ends when translating indexes. Encoders must map an
 * index at the output's end to the last input byte. Cloning must keep values such as an empty
 * string or a closing brace. A command-line part holding several tokens must split the same way as
 * separate parts.
 */
using System.Text;
using Xunit;

namespace EncodeOMatic.Tests
{
    /// <summary>How each pipe stands in a chain: its sources, the bytes it passes and its indexes.</summary>
    public class PipeChainTests
    {
        [Fact]
        public void EveryPipeFindsASourceTwoStagesUp()
        {
            foreach (IPipeFactory factory in PipeFactoryList.GetList().GetFactories())
            {
                StringInput input = new StringInput("41");
                // Two pipes from the same factory give a two-stage chain for every factory.
                IOutput first = (IOutput)factory.Create();
                IOutput second = (IOutput)factory.Create();
                first.Source = input;
                second.Source = (IInput)first;

                Assert.True(second.HasSource(input), factory.GetName());
                // A different input with the same text must not match, so HasSource compares
                // instances, not content.
                Assert.False(second.HasSource(new StringInput("41")), factory.GetName());
            }
        }

        [Theory]
        [InlineData("[ percentdecode ]", "caf%C3%A9", "caf\u00e9")]
        [InlineData("[ quotedprintabledecode ]", "caf=C3=A9", "caf\u00e9")]
        [InlineData("[ percentencode { encode = a } ]", "caf\u00e9", "c%61f\u00e9")]
        [InlineData("[ quotedprintableencode { encode = a } ]", "caf\u00e9", "c=61f\u00e9")]
        [InlineData("[ sgmldecode ]", "&#128512;&#x1F600;&#1114112;", "\U0001F600\U0001F600&#1114112;")]
        public void BytesAndCodePointsComeThroughWhole(string chain, string text, string expected)
        {
            // Both sgml references name U+1F600 and decode to it, while 1114112 is past U+10FFFF
            // and stays as written; the encoders escape only the listed "a" and let é pass.
            Assert.Equal(expected, Encoding.UTF8.GetString(DecoderPipeTests.Chain(chain, text).Data));
        }

        [Fact]
        public void HexEncodeIndexesCountTheLineEnds()
        {
            ContainerPipe pipe = DecoderPipeTests.Chain("[ hexencode ]", "ABCDEFGHIJ");
            // Byte 8 starts the second line, after eight "XX " groups and the CR LF.
            Assert.Equal(25, pipe.TranslateInputByteIndexToOutputByteIndex(8, false));
            // With true, byte 7 maps to the same place as byte 8, the start of the next line.
            Assert.Equal(25, pipe.TranslateInputByteIndexToOutputByteIndex(7, true));
            // Index 24, just before the second line, maps back to byte 7; index 28 lies in the
            // second line's second group, which is byte 9.
            Assert.Equal(7, pipe.TranslateOutputByteIndexToInputByteIndex(24, false));
            Assert.Equal(9, pipe.TranslateOutputByteIndexToInputByteIndex(28, false));
        }

        [Theory]
        [InlineData("[ sgmlencode ]", "<", 4)]
        [InlineData("[ percentencode ]", "AB", 6)]
        [InlineData("[ cssencode ]", "$", 7)]
        [InlineData("[ quotedprintableencode ]", "==", 6)]
        public void EncoderMapsAnOutputIndexAtTheEndToTheLastInputByte(string chain, string text, int end)
        {
            // Each end value is the index just past the encoded text, and it maps to the last
            // input byte, text.Length - 1.
            Assert.Equal(text.Length - 1, DecoderPipeTests.Chain(chain, text).TranslateOutputByteIndexToInputByteIndex(end, false));
        }

        [Theory]
        [InlineData("")]
        [InlineData("}")]
        public void ClonedPipeKeepsAValueThatReadsAsAToken(string value)
        {
            // Written bare, an empty value or a lone "}" would read as part of the description
            // syntax; the clone must still give them back unchanged.
            IConfigurable pipe = (IConfigurable)new PercentEncodeFactory().Create();
            pipe.SetValue("encode", value);
            Assert.Equal(value, ((IConfigurable)PipeParser.ClonePipe(pipe)).GetValue("encode"));
        }

        [Fact]
        public void EveryCommandLinePartIsSplitAlike()
        {
            System.Collections.ArrayList pipes = new System.Collections.ArrayList();
            // One argument after "gui" holds the whole chain and must split into the same two
            // pipes that separate arguments would give.
            PipeParser.FromCommandLine(new string[] { "gui", "[ percentencode { encode = a } hexencode ]" }, pipes);
            Assert.Equal(2, pipes.Count);
            Assert.Equal("a", ((IConfigurable)pipes[0]).GetValue("encode"));
        }
    }
}
