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
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(string.Join("\n", lines) + "\nexit\n"));
                Console.SetOut(output);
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
    }
}
