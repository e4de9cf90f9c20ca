using System.Text;
using Xunit;

namespace EncodeOMatic.Tests
{
    public class DecoderPipeTests
    {
        /// <summary>Joins the chain as the program does and returns what it makes of text.</summary>
        internal static ContainerPipe Chain(string description, string text)
        {
            ContainerPipe pipe = (ContainerPipe)new ContainerPipeFactory().Create();
            pipe.Source = new StringInput(text);
            pipe.SetValue("description", description);
            return pipe;
        }

        static string Run(string description, string text)
        {
            return Encoding.UTF8.GetString(Chain(description, text).Data);
        }

        [Theory]
        [InlineData("[ cssencode cssdecode ]", "caf\u00e9 \"a$\" \\ ?\t\U0001F600 x")]
        [InlineData("[ slashescapeencode { style = java } slashescapedecode { style = java } ]", "caf\u00e9 \"a$\" \\ ?\a\0\U0001F600 x")]
        [InlineData("[ slashescapeencode slashescapedecode ]", "caf\u00e9 \"a$\" \\ ?\a\0\U0001F600 x")]
        [InlineData("[ gzipdeflate gzipinflate ]", "caf\u00e9 \"a$\" \\ ?\t\U0001F600 x")]
        [InlineData("[ deflate inflate ]", "caf\u00e9 \"a$\" \\ ?\t\U0001F600 x")]
        [InlineData("[ quotedprintableencode quotedprintabledecode ]", "a = \"b\"\tc?")]
        public void EncoderThenDecoderGivesBackTheInput(string chain, string text)
        {
            Assert.Equal(text, Run(chain, text));
        }

        [Theory]
        [InlineData("\\0000E9", "\u00e9")]
        [InlineData("a\\000024", "a$")]
        // One whitespace after a short escape belongs to it; a six-digit escape ends by itself.
        [InlineData("\\41 B\\e9\tx\\0000E9 y", "AB\u00e9x\u00e9 y")]
        [InlineData("\\1F600", "\U0001F600")]
        // Not escapes: no hex digit after the backslash, or a value past the last code point.
        [InlineData("\\G \\110000", "\\G \\110000")]
        public void CssDecodeRules(string text, string expected)
        {
            Assert.Equal(expected, Run("[ cssdecode ]", text));
        }

        [Theory]
        // c: \x takes up to four hex digits; \? is named; \0 and \u are not c escapes.
        [InlineData("c", "\\x41\\x4142\\xE9g\\?\\0\\u0041", "A\u4142\u00e9g?\\0\\u0041")]
        // java: \u takes exactly four digits; no \x, \a or \?.
        [InlineData("java", "\\u00e9\\x41\\a\\?\\u004", "\u00e9\\x41\\a\\?\\u004")]
        [InlineData("c#", "\\0\\v\\U01F600\\x41\\?", "\0\v\U0001F600\\x41\\?")]
        [InlineData("mix", "\\0\\?\\x41\\u00e9\\U01F600\\'\\q", "\0?A\u00e9\U0001F600'\\q")]
        public void SlashEscapeDecodeTakesTheEscapesOfItsStyle(string style, string text, string expected)
        {
            Assert.Equal(expected, Run("[ slashescapedecode { style = " + style + " } ]", text));
        }

        [Theory]
        // An escape whose character fails the pattern is kept whole, with its whitespace, and
        // the second backslash of "\\" does not start "\x62".
        [InlineData("[ cssdecode { decode = [a-z] } ]", "\\41 \\61 \\000062", "\\41 ab")]
        [InlineData("[ slashescapedecode { decode = [a-z] } ]", "\\x41\\x61\\\\x62", "\\x41a\\\\x62")]
        public void EscapesOfCharactersTheDecodePatternRejectsStay(string chain, string text, string expected)
        {
            Assert.Equal(expected, Run(chain, text));
        }

        [Theory]
        // "\u00e9" takes two bytes, so input byte 2 ("$") starts at output 7, and output 14 ("x")
        // comes from input byte 3.
        [InlineData("\u00e9$x", true, 2, 7)]
        [InlineData("\u00e9$x", false, 14, 3)]
        // Each "$" encodes to seven bytes, so output 7 starts the second one.
        [InlineData("$$$$", false, 7, 1)]
        public void CssEncodeTranslatesByteIndexes(string text, bool fromInput, int index, int expected)
        {
            ContainerPipe pipe = Chain("[ cssencode ]", text);
            Assert.Equal(expected, fromInput ? pipe.TranslateInputByteIndexToOutputByteIndex(index, false)
                                             : pipe.TranslateOutputByteIndexToInputByteIndex(index, false));
        }

        [Fact]
        public void InvertingDecodersGivesEncodersWithTheirSettings()
        {
            ContainerPipe inverted = (ContainerPipe)Chain(
                "[ slashescapedecode { style = java decode = b } cssdecode { decode = a } ]", "ab").Invert();

            Assert.Equal("[ cssencode { encode = a } slashescapeencode { encode = b , style = java } ]",
                         inverted.GetValue("description"));
            Assert.Equal("\\000061\\u0062", Encoding.UTF8.GetString(inverted.Data));
        }

        [Fact]
        public void BadSettingValueIsReportedAsSyntaxErrorInCmdMode()
        {
            string output = DebugPromptTests.RunPrompt("setpipe", "[ hexdecode { strict = maybe } ]");
            Assert.Contains("Syntax Exception: EncodeOMatic.ConfigurableSyntaxException", output);
        }
    }
}
