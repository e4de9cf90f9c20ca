/*
 * Feeds scripted lines to the debug prompt's cmd mode by swapping the console's standard input and
 * output, then checks the printed text. The scripts cover encoding through a set chain, listing
 * and inverting that chain, splitting at translated byte indexes and keeping the old chain after a
 * syntax error. The assembly attribute turns off parallel test runs, because this console swap and
 * the process-wide lists are shared by all test classes. The last test drives a container pipe
 * directly, checking its change events and its index translation through several inner pipes.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EncodeOMatic.Tests
{
    public class DebugPromptTests
    {
        /// <summary>Types the lines into the cmd mode's prompt and returns what it printed.</summary>
        internal static string RunPrompt(params string[] lines)
        {
            // The trailing exit line ends the prompt loop, so Main returns.
            return RunInput(string.Join("\n", lines) + "\nexit\n");
        }

        /// <summary>Gives the cmd mode this whole standard input and returns what it printed.</summary>
        static string RunInput(string input)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            // The finally block puts the real console streams back even if Main throws, so later
            // tests are not left writing into this buffer.
            try
            {
                Console.SetIn(new StringReader(input));
                Console.SetOut(output);
                // The "cmd" argument selects the text prompt mode.
                EncodeOMaticDebugPrompt.Main(new string[] { "cmd" });
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        [Fact]
        public void CmdModeEncodesInputThroughTheChain()
        {
            string output = RunPrompt("setpipe", "[ hexencode ]", "setinput", "AB");
            Assert.Contains("41 42", output);
        }

        [Fact]
        public void EndOfInputWithoutExitEndsThePrompt()
        {
            string output = RunInput("setpipe\n[ hexencode ]\nsetinput\nAB\n");
            // Main still returns at the end of input without exit; the output then ends with the
            // last result followed by a fresh "? " prompt.
            Assert.EndsWith("41 42 \n? ", output.Replace("\r", ""));
        }

        [Fact]
        public void ListpipeAndInvertpipeWorkOnTheChain()
        {
            // listpipe prints the chain before and after inverting it, and the input "41 42" then
            // decodes to "AB".
            string output = RunPrompt("setpipe", "[ hexencode ]", "listpipe", "invertpipe", "listpipe", "setinput", "41 42");
            Assert.Contains("Current Pipeline:\n  [ hexencode ]", output.Replace("\r", ""));
            Assert.Contains("Current Pipeline:\n  [ hexdecode ]", output.Replace("\r", ""));
            Assert.EndsWith("Encoded String: \nAB\n? ", output.Replace("\r", ""));
        }

        [Fact]
        public void TranslatebyteindexSplitsInputAndOutputAtTheMatchingPlaces()
        {
            // Index 1 is answered with both texts split at matching places: the input after "A"
            // and the output after "41 ".
            string output = RunPrompt("setpipe", "[ hexencode ]", "setinput", "AB", "translatebyteindex", "1", "false", "true");
            Assert.Contains("A|B", output);
            Assert.Contains("41 |42 ", output);
        }

        [Fact]
        public void SyntaxErrorInSetpipeKeepsTheOldChain()
        {
            // The second setpipe names an unknown factory, so the last listing must still show the
            // first chain.
            string output = RunPrompt("setpipe", "[ hexencode ]", "setpipe", "[ nosuchpipe ]", "listpipe");
            Assert.Contains("Syntax Exception", output);
            Assert.Contains("Invalid pipe factory: nosuchpipe", output);
            // Only the text after the last listing is checked, so the echo from the earlier,
            // successful setpipe doesn't count.
            Assert.Contains("[ hexencode ]", output.Substring(output.LastIndexOf("Current Pipeline")));
        }

        [Fact]
        public void ContainerRunsAndTranslatesThroughEveryPipe()
        {
            StringInput input = new StringInput("AB");
            ContainerPipe pipe = (ContainerPipe)new ContainerPipeFactory().Create();
            pipe.Source = input;
            pipe.SetValue("description", "[ hexencode reverse ]");
            Assert.Equal(" 24 14", System.Text.Encoding.UTF8.GetString(pipe.Data));
            int changes = 0;
            // One change at the inner source raises InputChanged on the container exactly once.
            pipe.InputChanged += delegate { changes++; };
            input.SetStringInput("A");
            Assert.Equal(1, changes);

            // Rounding up hands each later pipe the previous result less one.
            pipe.SetValue("description", "[ hexencode hexdecode ]");
            input.SetStringInput("AB");
            // For "AB" through hexencode then hexdecode, index 1 comes back to 1 with false, and
            // with true it comes out one further, at 2.
            Assert.Equal(1, pipe.TranslateInputByteIndexToOutputByteIndex(1, false));
            Assert.Equal(2, pipe.TranslateInputByteIndexToOutputByteIndex(1, true));
            Assert.Equal(2, pipe.TranslateOutputByteIndexToInputByteIndex(1, true));

            pipe.SetValue("description", "[ deflate ]");
            // A deflate chain throws a plain Exception when asked to translate an index.
            Assert.Throws<Exception>(() => pipe.TranslateInputByteIndexToOutputByteIndex(0, false));
        }
    }
}
