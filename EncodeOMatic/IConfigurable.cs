using System;
using System.Collections;

namespace EncodeOMatic
{
  /// <summary>
  /// An object that we can configure via standardized interface.  
  /// Not to be confused with a configurable factory, which are standard pipe 
  /// elements.
  /// </summary>
  public interface IConfigurable
    {
    /// <summary>Set a value in the configuration.</summary>
    /// <param name="name">Item to set.</param>
    /// <param name="val">New value of the item.</param>
    void SetValue(string name, string val);

    /// <summary>Get a value in the configuration.</summary>
    /// <param name="name">Item to retrieve.</param>
    /// <returns>Current configuration value.</returns>
		string GetValue(string name);

    /// <summary>Get a description for a value in the configuration.</summary>
    /// <param name="name">Item to describe.</param>
    /// <returns>Description of the item.</returns>
		string GetDescription(string name);

    /// <summary>Get the default value in the configuration.</summary>
    /// <param name="name">Item to retrieve.</param>
    /// <returns>Default configuration value.</returns>
		string GetDefaultValue(string name);

    /// <summary>Get the list of available configuration objects.</summary>
    /// <returns><see cref="IList"/> of configurable item names.</returns>
		IList GetAvailableValues();
    }

  /// <summary>
  /// Provides a mechanism for extracting the current factory which built this output pipe.
  /// </summary>
  public interface ICreated
    {
    /// <summary>Retrieve the pipe factory that built this item.</summary>
		/// <returns>Pipe factory of this item.</returns>
    IPipeFactory GetFactory();
    }

  /// <summary>An interface for defining pipe dependencies.</summary>
  public interface IDependant
    {
    /// <summary>Determine whether the given pipe is a source of this pipe.</summary>
    bool HasSource(IInput input);

    /// <summary>Determine whether the given pipe is the direct source of this pipe.</summary>
    bool HasDirectSource(IInput input);
    }

  /// <summary>Standard interface for an input pipe.  Defines basic
  /// content/data retrieval for an input pipe and events that may be 
  /// called.</summary>
  public interface IInput
    {
    /// <summary>Retrieve the data in this pipe.</summary>
    byte[] Data
      {
      // Reading Data on a pipe in PipeParser returns the transformed bytes of its Source, which is
      // how it encodes and decodes single tokens.
      get;
      }

    /// <summary>Register an event handler to be called when the underlying 
    /// data of this pipe changes.</summary>
    event System.EventHandler InputChanged;
    }

  /// <summary>An interface for pipes whose operation can be inverted.</summary>
  public interface IInvertible
    {
    /// <summary>Invert the operation of this pipe.</summary>
    IInvertible Invert();
    }

  /// <summary>
  /// Interface for an output pipe.  These pipes bind themselves to an event 
  /// handler on an input pipe and do some transformation on its data.
  /// </summary>
  public interface IOutput : IDependant
    {
    /// <summary>The source pipe for the operation performed by this pipe.</summary>
    IInput Source
      {
      // PipeParser reassigns Source to feed each new string through the same pipe rather than
      // creating a fresh pipe per token.
      get;
      set;
      }

    /// <summary>Push data from the upstream (<see cref="Source"/>) pipe through 
    /// this pipe.</summary>
    long Drain();
    }
  
  /// <summary>Defines a basic external interface for an output pipe factory.
  /// Each pipe has a factory which builds it.</summary>
  public interface IPipeFactory
    {
    /// <summary>Get the name of the encoding pipe.</summary>
    string GetName();

    /// <summary>Get a very short description of the encoding pipe.</summary>
    string GetShortDescription();

    /// <summary>Get a longer description of the encoding pipe.</summary>
    string GetDescription();

    /// <summary>Create an encoding pipe that this pipe factory produces.</summary>
    ICreated Create();

    /// <summary>Determine whether this pipe factory created the given object / 
    /// input pipe.</summary>
    bool HasCreated(ICreated o);

    /// <summary>Determine whether this pipe factory can create a new encoding 
    /// pipe.</summary>
    bool CanCreate ();
    }

  /// <summary>
  /// Defines an interface for translation of an object.
  /// </summary>
  public interface IPipeTranslate
    {
    /// <summary>Translate a location within the input on the upstream pipe 
    /// into a location on the downstream pipe.
    /// </summary>
    /// <param name="inputByteIndex">Byte index of the input (upstream).  Zero 
    /// based.</param>
    /// <param name="roundUp">True to round up, false to round down.</param>
    /// <returns>The byte index on the output (downstream).  Zero based.</returns>
    int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp);

    /// <summary>Translate a location within the output on the downstream 
    /// pipe into a location on the upstream pipe.
    /// </summary>
    /// <param name="outputByteIndex">Byte index on the output (downstream).  
    /// Zero based.</param>
    /// <param name="roundUp">True to round up, false to round down.</param>
    /// <returns>The byte index of the input (upstream).  Zero based.</returns>
    int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp);
    }
  }
