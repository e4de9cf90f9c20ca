using System;

namespace EncodeOMatic
{
    /// <summary>
    /// A factory to create instances of the IdnToAscii class.
    /// </summary>
    [Serializable]
    public class IdnToAsciiFactory : IPipeFactory
    {            
        /// <summary>
        /// Gets the name of this factory.
        /// </summary>
        /// <returns>The name of this factory.</returns>
        public string GetName()
        {
            // Lowercase identifier of this stage, kept apart from the display text returned by
            // GetShortDescription.
            return "idntoascii";
        }
        
        /// <summary>
        /// Gets a short description of this factory.
        /// </summary>
        /// <returns>A short description of this factory.</returns>
        public string GetShortDescription()
        {
            return "IDN ToASCII";
        }
        
        /// <summary>
        /// Gets a longer description of this factory.
        /// </summary>
        /// <returns>A longer description of this factory.</returns>
        public string GetDescription()
        {
            return "Perform the ToASCII function specified by the IDN specification.";
        }
        
        /// <summary>
        /// Creates and returns an instance of the IdnToAscii class.
        /// </summary>
        public ICreated Create()
        {
            // The instance keeps this factory, and its GetFactory returns it.
            return new IdnToAscii(this);
        }
        
        /// <summary>
        /// Determines if a class was created by this factory.
        /// </summary>
        /// <param name="o">The class to check.</param>
        /// <returns>True if this class was created by this factory, false otherwise.</returns>
        public bool HasCreated(ICreated o)
        {
            // Matches by type, so an IdnToAscii made through IdnToUnicode.Invert also counts.
            return o is IdnToAscii;
        }
        
        /// <summary>
        /// Determines if this factory can create a class.
        /// </summary>
        /// <returns>True if this factory can create a class.</returns>
        public bool CanCreate()
        {
            // Creatable only when the IDN functions are reported as Available. Every other
            // FunctionAvailability value counts as unavailable.
            return NationalLanguageSupportUtilities.AreFunctionsAvailable() == FunctionAvailability.Available;
        }
    }
}
