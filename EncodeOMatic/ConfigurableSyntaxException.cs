using System;

namespace EncodeOMatic
{
  /// <summary>
  /// Exception for a configuration value that a pipe refuses.  It is a 
  /// command line syntax error, so chains parsed from text report it as one.
  /// </summary>
  public class ConfigurableSyntaxException : CommandLineSyntaxException
    {
    /// <summary>Create a new exception for the value <paramref name="val"/> of 
    /// the item <paramref name="name"/>.</summary>
    /// <param name="name">Item whose value was refused.</param>
    /// <param name="val">The refused value.</param>
    /// <param name="message">Why the value was refused.</param>
    public ConfigurableSyntaxException (String name, String val, String message)
      : base("Invalid value \"" + val + "\" for \"" + name + "\": " + message) // Constructor
      {
      }
    }
}
