/*
 * Checks the national language support helpers. It covers IDN conversion under each option flag,
 * the four Unicode normalization forms, and script lists for a string and for a locale. It also
 * covers the debug prompt's idntoascii pipe. It ends with encoding guessing choosing percent
 * decoding for a short escaped string.
 */
using System;
using System.Text;
using Xunit;

namespace EncodeOMatic.Tests
{
    public class NativeStandInTests
    {
        [Fact]
        public void CmdModeIdnToAsciiGivesPunycode()
        {
            // Only the first label holds non-ASCII text; the ".example" label comes through as
            // written.
            string output = DebugPromptTests.RunPrompt("setpipe", "[ idntoascii ]", "setinput", "bücher.example");
            Assert.Contains("xn--bcher-kva.example", output);
        }

        /// <summary>Flag 1 allows the unassigned U+0221, flag 2 (STD3) refuses the space; a null
        /// expectation is the failure path.</summary>
        [Theory]
        [InlineData(true, "a b", IdnOptions.None, "a b")]
        [InlineData(true, "a b", IdnOptions.IdnUseStd3AsciiRules, null)]
        [InlineData(true, "a\u0221", IdnOptions.IdnAllowUnassigned, "xn--a-4xa")]
        [InlineData(false, "xn--a-4xa", IdnOptions.None, "xn--a-4xa")]
        [InlineData(false, "xn--a-4xa", IdnOptions.IdnAllowUnassigned, "a\u0221")]
        [InlineData(false, "xn--a b-joa", IdnOptions.None, "a b\u00fc")]
        [InlineData(false, "xn--a b-joa", IdnOptions.IdnUseStd3AsciiRules, "xn--a b-joa")]
        public void IdnConversionsFollowTheFlags(bool toAscii, string input, IdnOptions flags, string expected)
        {
            // The conversion is wrapped in a delegate so the failing case can run inside
            // Assert.Throws.
            Func<string> convert = () => toAscii
                ? NationalLanguageSupportUtilities.IdnToAscii(input, flags)
                : NationalLanguageSupportUtilities.IdnToUnicode(input, flags);
            if (expected == null)
                Assert.Equal("Win32 Error: 123", Assert.Throws<Exception>(convert).Message);
            else
                Assert.Equal(expected, convert());
        }

        [Theory]
        [InlineData(NormalizeType.NormalizationC, "\ufb01\u00e9")]
        [InlineData(NormalizeType.NormalizationD, "\ufb01e\u0301")]
        [InlineData(NormalizeType.NormalizationKC, "fi\u00e9")]
        [InlineData(NormalizeType.NormalizationKD, "fie\u0301")]
        public void NormalizeStringGivesEachForm(NormalizeType form, string expected)
        {
            // The input is the "fi" ligature, then e, then a combining acute. C composes the
            // accent and D keeps it apart, while the K forms also split the ligature into f and i.
            Assert.Equal(expected, NationalLanguageSupportUtilities.NormalizeString(form, "\ufb01e\u0301"));
        }

        [Theory]
        [InlineData(0u, "Latn;Cyrl;")]
        [InlineData((uint) GetStringScriptsFlags.AllowInheritedCommon, "Latn;Zyyy;Cyrl;Zinh;")]
        public void StringScriptsLeaveOutCommonAndInheritedWithoutFlag1(uint flags, string expected)
        {
            // The text mixes Latin, a space and a digit, Cyrillic and a combining accent; with the
            // flag, Zyyy (Common) and Zinh (Inherited) join the list in the order first met.
            Assert.Equal(expected, NationalLanguageSupportUtilities.GetStringScripts(flags, "a 1\u0431\u0301b"));
        }

        [Fact]
        public void LocaleScriptsComeFromTheLocaleName()
        {
            // The scripts come from the locale name alone, with no text given.
            Assert.Equal("Kana;Hira;Hani;", NationalLanguageSupportUtilities.GetLocaleScripts("ja-JP"));
        }

        [Fact]
        public void GuessEncodingsChoosesPercentDecode()
        {
            // "%3C%3E" is made only of percent escapes, so the guess ends on percentdecode.
            IOutput guess = PipeExplorer.GuessEncodings(Encoding.UTF8.GetBytes("%3C%3E"));
            Assert.Equal("percentdecode", ((ICreated) guess).GetFactory().GetName());
        }
    }
}
