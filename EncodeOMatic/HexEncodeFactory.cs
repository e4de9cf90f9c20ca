using System;

namespace EncodeOMatic
{
    /// <summary>
    /// A factory to create instances of the HexEncode class.
    /// </summary>
    [Serializable]
    public class HexEncodeFactory : IPipeFactory
    {            
        /// <summary>
        /// Gets the name of this factory.
        /// </summary>
        /// <returns>The name of this factory.</returns>
        public string GetName()
        {
            // Lowercase identifier of this stage, kept apart from the display text returned by
            // GetShortDescription.
            return "hexencode";
        }
        
        /// <summary>
        /// Gets a short description of this factory.
        /// </summary>
        /// <returns>A short description of this factory.</returns>
        public string GetShortDescription()
        {
            return "Hex Encode";
        }
        
        /// <summary>
        /// Gets a longer description of this factory.
        /// </summary>
        /// <returns>A longer description of this factory.</returns>
        public string GetDescription()
        {
            return "Encodes the bytes of the input as text.";
        }
        
        /// <summary>
        /// Creates and returns an instance of the HexEncode class.
        /// </summary>
        public ICreated Create()
        {
            // The instance keeps this factory, and its GetFactory returns it.
            return new HexEncode(this);
        }
        
        /// <summary>
        /// Determines if a class was created by this factory.
        /// </summary>
        /// <param name="o">The class to check.</param>
        /// <returns>True if this class was created by this factory, false otherwise.</returns>
        public bool HasCreated(ICreated o)
        {
            // Matches by type, so a HexEncode made through HexDecode.Invert also counts.
            return o is HexEncode;
        }
        
        /// <summary>
        /// Determines if this factory can create a class.
        /// </summary>
        /// <returns>True if this factory can create a class.</returns>
        public bool CanCreate()
        {
            // Always creatable; no platform check is made, unlike the IDN factories.
            return true;
        }
    }
}
