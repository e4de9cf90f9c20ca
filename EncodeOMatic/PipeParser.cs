/*
 * Converts a list of pipe objects to a bracketed command-line string and back. ToCommandLine
 * writes each pipe's factory name, followed in braces by only those configuration values that
 * differ from their defaults, percent-encoding keys and values so that characters such as spaces
 * and quotes survive. FromCommandLine splits the text on quotes and whitespace, percent-decodes
 * each item, and runs a three-state parser that builds pipes through the factory list and applies
 * key/value settings. ClonePipe chains the two to copy a pipe through its text form.
 */
using System;
using System.Collections;

namespace EncodeOMatic
{
  /// <summary>
  /// Converts lists of pipes to and from their command line form.
  /// </summary>
  public class PipeParser
  {
    /// <summary>
    /// Copies a pipe by writing it to text and parsing that text back, so the copy has the same
    /// factory and the same non-default settings; the result is the first parsed pipe, so an object
    /// that is not ICreated produces "[ ]", no parsed pipe, and list[0] throws.
    /// </summary>
    static public object ClonePipe(object pipeObj)
    {
      ArrayList list = new ArrayList();
      list.Add(pipeObj);
      string line = ToCommandLine(list);
      list.Clear();
      PipeParser.FromCommandLine(new string[]{line}, list);
      return list[0];
    }

    static public void FromCommandLine(string[] commandLineParts, ArrayList list)
    {
      bool unquotedPartNext = true;
      ParseState state = ParseState.TopLevel;
      object pipe = null;
      bool endPipe = false; 
      string lastString = null;
      // A single decoding pipe is reused for every item: its StringInput source is reset to each
      // item and the decoded bytes are read back as UTF-8.
      ICreated prePipe = (new PercentDecodeFactory()).Create();
      ((IConfigurable)prePipe).SetValue("decode", ".*");
      ((IOutput)prePipe).Source = new StringInput("");

      foreach(String line in commandLineParts)
        {
        // Splitting on the quote character alternates unquoted and quoted parts, so for a "b c" d
        // the parts are "a ", "b c" and " d"; only unquoted parts are split further on whitespace.
        foreach(String part in line.Split(new char[]{'\"'}))
          {
          String[] items;
          if (unquotedPartNext)
            items = part.Split(new char[]{' ', '\n', '\r', '\t'});
          else
            items = new string[] {part};
          unquotedPartNext = !unquotedPartNext;
          foreach(String item in items)
            {
            ((StringInput)(((IOutput)prePipe).Source)).SetStringInput(item);
            string itemString = System.Text.Encoding.UTF8.GetString(((IInput)prePipe).Data);

            switch(state)
              {
              case ParseState.TopLevel:
                switch(itemString)
                  {
                  case "gui":
                  case "":
                    break; // Do nothing.
                  case "[":
                    state = ParseState.PipeLine;
                    break;
                  default:
                    throw new CommandLineSyntaxException("Parse error.  Invalid toplevel command: \""
                                                         +itemString +"\".");
                  }
                break;
                
              case ParseState.PipeLine:
                switch(itemString)
                  {
                  case "":
                    break;
                  case "]":
                    state = ParseState.TopLevel;
                    endPipe = true;
                    break;
                  case "{":
                    state = ParseState.PipeConfigure;
                    break;
                  case ",":
                    if (pipe == null)
                      throw new CommandLineSyntaxException("Parse error.  Comma with no pipe.");
                    endPipe = true;
                    break;
                  // A new factory name first stores any pipe still pending, so "[ x y ]" yields
                  // two pipes without a comma.
                  default:
                    if (pipe != null)
                      {
                      endPipe = false;
                      list.Add(pipe);
                      pipe = null;
                      }

                    IPipeFactory pfact = PipeFactoryList.GetList().GetFactory(itemString);
                    if(pfact == null)
                      throw new CommandLineSyntaxException("Parse error.  Invalid pipe factory: " + itemString);
                    pipe = pfact.Create ();
                    break;
                  }
                break;
                
              case ParseState.PipeConfigure:
                // Quoted text is always a key or value, even when empty or such a token as "}".
                switch(unquotedPartNext ? null : itemString)
                  {
                  case "":
                  case "=":
                  case ",":
                    break;
                  case "}":
                    state = ParseState.PipeLine;
                    endPipe = true;
                    break;
                  default:
                    // Items inside braces alternate between key and value: with "{ a = b }" the
                    // "a" is held here, then "b" arrives and SetValue("a", "b") is called.
                    if (lastString == null)
                      {
                      lastString = itemString;
                      break;
                      }

                    if (pipe == null)
                      throw new CommandLineSyntaxException("Parse error.  No pipe to which to apply configuration.");

                    if (!(pipe is IConfigurable))
                      throw new CommandLineSyntaxException("Parse error.  Pipe is not configurable.");

                    IConfigurable configPipe = (IConfigurable)pipe;
                    configPipe.SetValue(lastString, itemString);
                    lastString = null;
                    break;
                  }
                break;
              default:
                throw new CommandLineSyntaxException("Severe Error: Invalid parse type");
              }
            
            // Only "]", "," or "}" set endPipe, and the pending pipe is stored at most once before
            // pipe is cleared.
            if (endPipe && pipe != null)
              {
              list.Add(pipe);
              endPipe = false;
              pipe = null;
              }
            }
          }
        // The end of a line is no quote, so the flip after its last part is undone.
        unquotedPartNext = !unquotedPartNext;
        }
    }

    /// <summary>
    /// The output takes the form "[ name { key = value, key2 = value2 } other ]", which
    /// FromCommandLine reads back.
    /// </summary>
    static public string ToCommandLine(ArrayList list)
    {
      string line = "[ ";
      ICreated post = (new PercentEncodeFactory()).Create();
      ((IConfigurable)post).SetValue("encode", "[\\%\\\" \\\n\\\r\\\t\\\\\\/]");
      foreach(object o in list)
        {
        if (o is ICreated)
          {
          ICreated pipe = (ICreated)o;
          line += pipe.GetFactory().GetName() + " ";
          if (pipe is IConfigurable)
            {
            IConfigurable cpipe = (IConfigurable)pipe;
            string config = "{ ";
            bool first = true;
            foreach(string key in cpipe.GetAvailableValues())
              {
              // Both sides are strings, so != compares their contents; values equal to the default
              // are left out and take the default again when parsed.
              if (cpipe.GetValue(key) != cpipe.GetDefaultValue(key))
                {
                string skey = null;
                string sval = null;
                if (first)
                  first = false;
                else
                  config += ", ";

                ((IOutput)post).Source = new StringInput(key);
                skey = System.Text.Encoding.UTF8.GetString(((IInput)post).Data);
                ((IOutput)post).Source = new StringInput(cpipe.GetValue(key));
                sval = System.Text.Encoding.UTF8.GetString(((IInput)post).Data);
                // A value that would read as nothing or as a token of the braces is quoted.
                if (Array.IndexOf(new string[] {"", "=", ",", "}"}, sval) >= 0)
                  sval = "\"" + sval + "\"";
                
                config += skey + " = " + sval + " ";
                }
              }
            config += "} ";
            // When no value differs from its default, the empty "{ }" is dropped and the pipe
            // appears as its name alone.
            if (!first)
              line += config;
            }
          }
        }
      return line + "]";
    }
  }
}
