/*
 * Picks which entry point to run from the first command-line argument, using the GUI when no
 * argument is given, and passes the full argument array on to it.
 */
using System;
using System.Windows.Forms;

namespace EncodeOMatic
{
  class MainChooser
  {
      /// <summary>
      /// Windows Forms needs a single-threaded apartment, and the GUI entry points are started from
      /// this thread.
      /// </summary>
      [STAThread]
      public static void Main(string[] args)
      {
        string mainType = "gui";

        Console.WriteLine("EncodeOMatic Main Chooser");

        // Only the first argument is examined. The cases are case-sensitive, so "CMD" falls to the
        // default.
        if(args.Length > 0)
          mainType = args[0];

        switch(mainType)
        {
          case "cmd":
            Console.WriteLine("Debug Prompt");
            EncodeOMaticDebugPrompt.Main(args);
            break;
          case "gui":
            Console.WriteLine("Using GUI EncodeOMatic.Window class.");
            Window.Main(args);
            break;
          case "guitest":
            Console.WriteLine("Trying GUI stuff");
            TestGUI.Main(args);
            break;
          case "dlltest":
            Console.WriteLine("Trying dlltest");
            EncodeOMatic.CharacterSetEncoding.Main(args);
            break;
          case "idntest":
            Console.WriteLine("Trying IDN functions");
            EncodeOMatic.NationalLanguageSupportUtilities.Main(args);
            break;
          // An unknown name prints a message, and the program ends without running anything.
          default:
            Console.WriteLine("Unknown main type: \"" + mainType + "\".");
            break;
        }
      }
  }
}
