using System;

namespace EncodeOMatic
{
  /// <summary>
  /// Exception relating to command line syntax.
  /// </summary>
  public class CommandLineSyntaxException : System.Exception
    {
    /// <summary>Create a new exception object with the provided <paramref name="msg"/>.</summary>
    /// <param name="msg">Message to report in this exception.</param>
    public CommandLineSyntaxException (String msg) : base(msg) // Constructor
      {
      }   
    }
}
