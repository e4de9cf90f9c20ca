/*
 * Runs an interactive console prompt. Each line read is resolved against a list of registered
 * commands by exact name or by a unique prefix, and the resolved command is executed, until the
 * exit command is chosen or the input ends. The base prompt owns the command list and registers
 * exit and help. The derived prompt adds the pipe commands and holds one pipe, with one string
 * input attached as its source. Commands receive the prompt in Execute and reach the shared list,
 * pipe and input through it. A false return or an exception prints a message, and the loop carries
 * on.
 */
using EncodeOMatic;
using System;
using System.Collections;
using System.Text;

namespace EncodeOMatic
{
  public class DebugPrompt
  {
    /// <summary>
    /// Registered commands in lookup order. Prompt scans them front to back and help lists them in
    /// this order. Derived prompts append to the list in their constructors, after exit and help.
    /// </summary>
    protected ArrayList mCommands;
    /// <summary>
    /// Kept so Loop can recognise exit by reference rather than by name.
    /// </summary>
    private Command mTerminateCommand;

    public DebugPrompt()
    {
      mCommands = new ArrayList();

      // Exit is registered first and remembered. Its Execute is never called, because Loop stops
      // as soon as Prompt returns this instance.
      mCommands.Add(mTerminateCommand = new ExitCommand());
      mCommands.Add(new HelpCommand());
    }

    public void Loop()
    {
      Command command = null;

      // The assignment inside the condition fetches the next command on each pass. The loop ends
      // on the exit command, or on null, which Prompt returns at the end of the input.
      while (mTerminateCommand != (command = this.Prompt()) && null != command)
      {
        try
        {
          // A false return means the command failed without throwing. The user sees its help text
          // and the prompt continues.
          if (!command.Execute(this))
          {
            System.Console.WriteLine("Error executing \"" + command.Name() + "\".\n" + command.Name() + " help: " + command.Help() + "\n");
          }
        }
        catch (Exception e)
        {
          // Exceptions are reported and swallowed so that one failing command does not end the
          // session.
          System.Console.WriteLine("Exception from \"" + command.Name() + "\": " + e);
          System.Console.WriteLine(e.StackTrace);
        }
      }
    }

    /// <summary>
    /// Repeats until one command is resolved; unknown or ambiguous input prints a message and asks
    /// again. At the end of the input it returns null.
    /// </summary>
    private Command Prompt()
    {
      Command retval = null;

      while (null == retval)
      {
        // An IOException while reading is swallowed and, with retval still null, the prompt is
        // simply shown again.
        try
        {
          String ln = null;
          int commandCount = 0;

          System.Console.Write("? ");

          // The input is trimmed and lowercased, and names are lowercased before comparing, so
          // matching ignores case and surrounding spaces.
          ln = System.Console.ReadLine()?.Trim().ToLower();
          // The end of the input gives no line and no command, which ends Loop.
          if (null == ln) break;

          if (null != ln)
          {
            // An exact name wins at once with a count of 1. Otherwise each prefix match raises the
            // count. For example, with only exit and help, "h" matches help alone (count 1) and is
            // returned. An empty line is a prefix of every name, so it reaches count 2 and is
            // ambiguous.
            foreach (Command command in mCommands)
            {
              if (command.Name().ToLower() == ln)
              {
                retval = command;
                commandCount = 1;
                break;
              }
              else if (command.MatchName(ln))
              {
                retval = command;
                // Post-increment: the first prefix match moves the count from 0 to 1 and the scan
                // continues. The second sees 1, moves it to 2 and stops the scan, leaving 2 for
                // the switch.
                if (commandCount++ > 0) break;
              }
            }
          }

          // A count of 1 leaves retval set, so the outer loop ends. Counts of 0 and 2 leave it
          // null, so the user is asked again.
          switch (commandCount)
          {
            case 0:
              System.Console.WriteLine("Unknown command \"" + ln + "\".");
              break;

            case 2:
              System.Console.WriteLine("Ambiguous command \"" + ln + "\".");
              // retval still holds the last prefix match, so it must be cleared here or the
              // ambiguous input would still resolve to a command.
              retval = null;
              break;
          }
        }
        catch (System.IO.IOException)
        {
        }
      }

      return retval;
    }

    /// <summary>
    /// Base for prompt commands, which override Name, Description and Execute. The defaults give an
    /// empty name and an Execute that reports failure, and Help appends a newline to Description.
    /// </summary>
    public class Command
    {
      public virtual string Description()
      {
        return "";
      }

      public virtual string Help()
      {
        return Description() + "\n";
      }

      public virtual String Name()
      {
        return "";
      }

      /// <summary>
      /// Case-insensitive prefix test that Prompt uses for abbreviations. Every name matches an
      /// empty string.
      /// </summary>
      public bool MatchName(String partialName)
      {
        return Name().ToLower().StartsWith(partialName.ToLower());
      }

      /// <summary>
      /// Receives the running prompt so a command can reach its list and the derived prompt's
      /// state. Returning false makes Loop print the help text.
      /// </summary>
      public virtual bool Execute(DebugPrompt dbgPrompt)
      {
        return false;
      }
    }

    /// <summary>
    /// Registered so that help lists it and Prompt can resolve it. Loop stops when it sees this
    /// instance, so the inherited Execute never runs.
    /// </summary>
    public class ExitCommand : Command
    {
      public override String Description()
      {
        return "Terminate the debug prompt.";
      }

      public override String Name()
      {
        return "exit";
      }
    }

    public class HelpCommand : Command
    {
      public override String Description()
      {
        return "List all available commands.";
      }

      public override String Help()
      {
        return Description() + "\n";
      }

      public override String Name()
      {
        return "help";
      }

      /// <summary>
      /// Reads the protected list through the prompt passed in, so the listing includes commands
      /// added by derived prompts.
      /// </summary>
      public override bool Execute(DebugPrompt dbgPrompt)
      {
        System.Console.WriteLine("Available Commands (" + dbgPrompt.mCommands.Count + ")");

        foreach (Command command in dbgPrompt.mCommands)
        {
          System.Console.WriteLine("  " + command.Name() + ":\t" + command.Description());
        }

        System.Console.WriteLine();

        return true;
      }
    }
  };
}

namespace EncodeOMatic
{
  using System.Collections;
  using System.IO;

  /// <summary>
  /// Adds the pipe commands and the shared state they work on: one container pipe whose source is
  /// one string input.
  /// </summary>
  public class EncodeOMaticDebugPrompt : DebugPrompt
  {
    /// <summary>
    /// Holds the text that setinput writes. It is attached as the pipe's source at construction.
    /// </summary>
    protected StringInput mInput;
    /// <summary>
    /// The current pipeline. setpipe reconfigures it, invertpipe replaces it, and the other
    /// commands read its data and its index translations.
    /// </summary>
    protected ContainerPipe mPipe;

    public static void Main(String[] args)
    {
      EncodeOMaticDebugPrompt dbgMain = new EncodeOMaticDebugPrompt();

      dbgMain.Loop();
    }

    public EncodeOMaticDebugPrompt()
      : base()
    {
      // The returned list is discarded here. The call runs before the pipe factory below is used.
      PipeFactoryList.GetList();
      mCommands.Add(new SetPipeCommand());
      mCommands.Add(new ListPipeCommand());
      mCommands.Add(new PipeHelpCommand());
      mCommands.Add(new EncodeCommand());
      mCommands.Add(new TranslateByteIndexCommand());
      mCommands.Add(new InvertPipeCommand());
      mCommands.Add(new TestPipeCommand());

      // The pipe is created first, then given an empty string input as its source.
      mPipe = (ContainerPipe)new ContainerPipeFactory().Create();

      mInput = new StringInput("");
      mPipe.Source = mInput;
    }

    public class InvertPipeCommand : DebugPrompt.Command
    {
      public override String Description()
      {
        return "Invert the pipe created with 'setpipe'.";
      }
      public override String Help()
      {
        return Description() + "\n";
      }

      public override String Name()
      {
        return "invertpipe";
      }
      public override bool Execute(DebugPrompt p)
      {
        EncodeOMaticDebugPrompt dbgPrompt = p as EncodeOMaticDebugPrompt;
        ContainerPipe oldPipe = dbgPrompt.mPipe;

        try
        {
          // The inverted pipe replaces the current one. The old pipe's source is cleared only
          // after inversion succeeds, so a failed inversion leaves the old pipe untouched for the
          // catch to restore.
          dbgPrompt.mPipe = (ContainerPipe)dbgPrompt.mPipe.Invert();
          oldPipe.Source = null;
        }
        catch (Exception e)
        {
          dbgPrompt.mPipe = oldPipe;
          System.Console.WriteLine("Error: " + e);
          return false;
        }

        return true;
      }
    }

    public class TestPipeCommand : DebugPrompt.Command
    {
      public override String Description()
      {
        return "Test the pipe created with 'setpipe'.";
      }
      public override String Help()
      {
        return Description() + "\n";
      }

      public override String Name()
      {
        return "testpipe";
      }
      /// <summary>
      /// Walks every input index and then every output index, checking that the translations agree
      /// within groups. At the start of a group it takes the round-down and round-up images, maps
      /// them back to find where the group ends, and requires both ranges to be non-empty. Later
      /// indices in the group must give the same range. Example: if each input byte becomes two
      /// output bytes, input 0 gives out [0,2), which maps back to in [0,1), so index 1 starts the
      /// next group.
      /// </summary>
      public override bool Execute(DebugPrompt p)
      {
        EncodeOMaticDebugPrompt dbgPrompt = p as EncodeOMaticDebugPrompt;

        try
        {
          byte[] inputBytes = dbgPrompt.mInput.Data;
          byte[] outputBytes = dbgPrompt.mPipe.Data;

          int lastMaxIn = 0;

          int outMin = 0;
          int outMaxRoundUp = 0;
          int inMin = 0;
          int inMaxRoundUp = 0;

          for (int inByteIdx = 0; inByteIdx < inputBytes.Length; ++inByteIdx)
          {
            // lastMaxIn marks where the current group ends. Reaching it starts a new group.
            if (inByteIdx == lastMaxIn)
            {
              outMin = dbgPrompt.mPipe.TranslateInputByteIndexToOutputByteIndex(inByteIdx, false);
              outMaxRoundUp = dbgPrompt.mPipe.TranslateInputByteIndexToOutputByteIndex(inByteIdx, true);

              inMin = dbgPrompt.mPipe.TranslateOutputByteIndexToInputByteIndex(outMin, false);
              // Both back-translations round down, so the group spans from the image of outMin to
              // the image of outMaxRoundUp.
              inMaxRoundUp = dbgPrompt.mPipe.TranslateOutputByteIndexToInputByteIndex(outMaxRoundUp, false);

              lastMaxIn = inMaxRoundUp;

              // If the range is empty, the group end does not lie past this index, so later
              // indices would never start a new group. The scan stops here instead.
              if (!(outMin < outMaxRoundUp && inMin < inMaxRoundUp))
              {
                System.Console.WriteLine("Invalid mappings from input index " + inByteIdx + " -> in [" + inMin + ", " + inMaxRoundUp + "), out [" + outMin + ", " + outMaxRoundUp + ")");

                break;
              }
            }
            else
            {
              int outMinCheck1 = dbgPrompt.mPipe.TranslateInputByteIndexToOutputByteIndex(inByteIdx, false);
              int outMaxCheck1 = dbgPrompt.mPipe.TranslateInputByteIndexToOutputByteIndex(inByteIdx, true);

              // A mismatch is reported, but the scan goes on.
              if (!(outMinCheck1 == outMin && outMaxCheck1 == outMaxRoundUp))
              {
                System.Console.WriteLine("Input index " + inByteIdx + " maps to out range [" + outMinCheck1 + ", " + outMaxCheck1 + ") != [" + outMin + ", " + outMaxRoundUp + ")");
              }
            }
          }

          // Resets the group end for the output pass. In this pass it tracks output indices.
          lastMaxIn = 0;

          // Mirrors the input pass with the two translations swapped.
          for (int outByteIdx = 0; outByteIdx < outputBytes.Length; ++outByteIdx)
          {
            if (outByteIdx == lastMaxIn)
            {
              inMin = dbgPrompt.mPipe.TranslateOutputByteIndexToInputByteIndex(outByteIdx, false);
              inMaxRoundUp = dbgPrompt.mPipe.TranslateOutputByteIndexToInputByteIndex(outByteIdx, true);

              outMin = dbgPrompt.mPipe.TranslateInputByteIndexToOutputByteIndex(inMin, false);
              outMaxRoundUp = dbgPrompt.mPipe.TranslateInputByteIndexToOutputByteIndex(inMaxRoundUp, false);

              lastMaxIn = outMaxRoundUp;

              if (!(outMin < outMaxRoundUp && inMin < inMaxRoundUp))
              {
                System.Console.WriteLine("Invalid mappings from output index " + outByteIdx + " -> in [" + inMin + ", " + inMaxRoundUp + "), out [" + outMin + ", " + outMaxRoundUp + ")");

                break;
              }
            }
            else
            {
              int inMinCheck1 = dbgPrompt.mPipe.TranslateOutputByteIndexToInputByteIndex(outByteIdx, false);
              int inMaxCheck1 = dbgPrompt.mPipe.TranslateOutputByteIndexToInputByteIndex(outByteIdx, true);

              if (!(inMinCheck1 == inMin && inMaxCheck1 == inMaxRoundUp))
              {
                System.Console.WriteLine("Output index " + outByteIdx + " maps to in range [" + inMinCheck1 + ", " + inMaxCheck1 + ") != [" + inMin + ", " + inMaxRoundUp + ")");
              }
            }
          }
        }
        catch (Exception e)
        {
          System.Console.WriteLine("Error: " + e);
          return false;
        }

        return true;
      }
    }

    public class TranslateByteIndexCommand : DebugPrompt.Command
    {
      public override String Description()
      {
        return "Translate a byte index using the pipe set with 'setpipe'.";
      }
      public override String Help()
      {
        return Description() + "\n";
      }

      public override String Name()
      {
        return "translatebyteindex";
      }
      public override bool Execute(DebugPrompt p)
      {
        EncodeOMaticDebugPrompt dbgPrompt = p as EncodeOMaticDebugPrompt;

        try
        {
          int byteIndex = 0;

          int inIndex;
          int outIndex;

          bool roundUp = false;

          bool indexIsInput = false;

          System.Console.WriteLine("Byte Index (Int32): ");
          // int.Parse and Boolean.Parse throw on malformed text, for example "yes" for a Boolean.
          // The catch turns that into a false return.
          byteIndex = int.Parse(System.Console.ReadLine().Trim());

          System.Console.WriteLine("Round Up (Boolean): ");
          roundUp = Boolean.Parse(System.Console.ReadLine().Trim());

          System.Console.WriteLine("Index is input byte index (Boolean): ");
          indexIsInput = Boolean.Parse(System.Console.ReadLine().Trim());

          if (indexIsInput)
          {
            inIndex = byteIndex;
            outIndex = dbgPrompt.mPipe.TranslateInputByteIndexToOutputByteIndex(inIndex, roundUp);
          }
          else
          {
            outIndex = byteIndex;
            inIndex = dbgPrompt.mPipe.TranslateOutputByteIndexToInputByteIndex(outIndex, roundUp);
          }

          // Only the index on the other side is printed. The typed index is echoed in the lines
          // below.
          System.Console.WriteLine("Translated Index: " + (indexIsInput ? outIndex : inIndex));

          byte[] inputBytes = dbgPrompt.mInput.Data;
          // The split sizes come from the two indices. An index outside 0 to the data length makes
          // an array size negative and throws, which the catch reports.
          byte[] bytesLeftOfIn = new byte[inIndex];
          byte[] bytesRightOfIn = new byte[inputBytes.Length - inIndex];

          byte[] outputBytes = dbgPrompt.mPipe.Data;
          byte[] bytesLeftOfOut = new byte[outIndex];
          byte[] bytesRightOfOut = new byte[outputBytes.Length - outIndex];

          // Bytes before the index go to the left array and the rest go to the right array. The
          // output loop below does the same.
          for(int byteIdx = 0; byteIdx < inputBytes.Length; ++byteIdx)
          {
            if(byteIdx < bytesLeftOfIn.Length)
              bytesLeftOfIn[byteIdx] = inputBytes[byteIdx];
            else
              bytesRightOfIn[byteIdx - bytesLeftOfIn.Length] = inputBytes[byteIdx];
          }

          for(int byteIdx = 0; byteIdx < outputBytes.Length; ++byteIdx)
          {
            if(byteIdx < bytesLeftOfOut.Length)
              bytesLeftOfOut[byteIdx] = outputBytes[byteIdx];
            else
              bytesRightOfOut[byteIdx - bytesLeftOfOut.Length] = outputBytes[byteIdx];
          }

          System.Console.WriteLine("Input (" + inIndex + " of " + inputBytes.Length + ")");
          // Each side is decoded on its own, so a split inside a multi-byte UTF-8 character shows
          // as replacement characters on both sides of the bar.
          System.Console.WriteLine(new String(Encoding.UTF8.GetChars(bytesLeftOfIn)) + "|" + new String(Encoding.UTF8.GetChars(bytesRightOfIn)));
          System.Console.WriteLine("Output (" + outIndex + " of " + outputBytes.Length + ")");
          System.Console.WriteLine(new String(Encoding.UTF8.GetChars(bytesLeftOfOut)) + "|" + new String(Encoding.UTF8.GetChars(bytesRightOfOut)));

        }
        catch (Exception e)
        {
          System.Console.WriteLine("Error: " + e);
          return false;
        }

        return true;
      }
    }

    public class EncodeCommand : DebugPrompt.Command
    {
      public override String Description()
      {
        return "Encode the input string using the pipe created with 'setpipe'.";
      }
      public override String Help()
      {
        return Description() + "\n";
      }

      public override String Name()
      {
        return "setinput";
      }
      /// <summary>
      /// Runs under the name setinput. It replaces the input text, then prints the pipe's data
      /// decoded as UTF-8.
      /// </summary>
      public override bool Execute(DebugPrompt p)
      {
        EncodeOMaticDebugPrompt dbgPrompt = p as EncodeOMaticDebugPrompt;

        try
        {
          System.Console.WriteLine("Decoded String: ");
          dbgPrompt.mInput.SetStringInput(System.Console.ReadLine());

          System.Console.WriteLine("Encoded String: ");
          // The char-array overload prints the characters themselves.
          System.Console.WriteLine(Encoding.UTF8.GetChars(dbgPrompt.mPipe.Data));
        }
        catch (Exception e)
        {
          System.Console.WriteLine("Error: " + e);
          return false;
        }

        return true;
      }
    }

    public class PipeHelpCommand : DebugPrompt.Command
    {
      public override String Description()
      {
        return "List available pipes and their properties.";
      }

      public override String Help()
      {
        return Description() + "\n";
      }

      public override String Name()
      {
        return "pipeshelp";
      }

      public override bool Execute(DebugPrompt debugPrompt)
      {
        foreach (IPipeFactory factory in PipeFactoryList.GetList().GetFactories())
        {
          System.Console.WriteLine(factory.GetName() + ": " + factory.GetShortDescription() + "\n  Description: " + factory.GetDescription());

          // A fresh instance is created from each factory only to list its configuration options,
          // and it is not kept.
          ICreated created = factory.Create();

          if (created is IConfigurable)
          {
            IConfigurable configurable = created as IConfigurable;

            System.Console.WriteLine("  Config Options:");

            foreach (String valueName in configurable.GetAvailableValues())
            {
              System.Console.WriteLine("    " + valueName);
              System.Console.WriteLine("      Default: \"" + configurable.GetDefaultValue(valueName) + "\"");
              System.Console.WriteLine("      Description: " + configurable.GetDescription(valueName));
            }
          }

          System.Console.WriteLine();
        }

        return true;
      }
    }

    public class ListPipeCommand : DebugPrompt.Command
    {
      public override String Description()
      {
        return "List the pipes.";
      }
      public override String Help()
      {
        return Description() + "\n";
      }

      public override String Name()
      {
        return "listpipe";
      }
      public override bool Execute(DebugPrompt dbgPrompt)
      {
        EncodeOMaticDebugPrompt dbgMain = dbgPrompt as EncodeOMaticDebugPrompt;

        // Only syntax exceptions are handled here. Any other exception reaches Loop, which reports
        // it.
        try
        {
          // The pipeline is shown by reading its "description" value, the same key that setpipe
          // writes.
          System.Console.WriteLine("Current Pipeline:\n  " + dbgMain.mPipe.GetValue("description"));
        }
        catch (CommandLineSyntaxException e)
        {
          System.Console.WriteLine("Syntax Exception: " + e);
          return false;
        }

        return true;
      }
    }

    public class SetPipeCommand : DebugPrompt.Command
    {
      public override String Description()
      {
        return "Setup the pipes.";
      }
      public override String Help()
      {
        return Description() + "\n";
      }

      public override String Name()
      {
        return "setpipe";
      }
      public override bool Execute(DebugPrompt dbgPrompt)
      {
        EncodeOMaticDebugPrompt dbgMain = dbgPrompt as EncodeOMaticDebugPrompt;

        try
        {
          System.Console.Write("setpipe ? ");

          // The whole trimmed line becomes the pipe's description. If setting it throws
          // CommandLineSyntaxException, the message is printed and the false return makes Loop
          // print the help.
          dbgMain.mPipe.SetValue("description", System.Console.ReadLine().Trim());
        }
        catch (CommandLineSyntaxException e)
        {
          System.Console.WriteLine("Syntax Exception: " + e);
          return false;
        }

        return true;
      }
    }
  };
}
