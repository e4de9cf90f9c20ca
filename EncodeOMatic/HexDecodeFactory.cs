using System;

namespace EncodeOMatic
{
    /// <summary>
    /// A factory to create instances of the HexDecode class.
    /// </summary>
    [Serializable]
    public class HexDecodeFactory : IPipeFactory
    {            
        /// <summary>
        /// Gets the name of this factory.
        /// </summary>
        /// <returns>The name of this factory.</returns>
        public string GetName()
        {
            // Lowercase identifier of this stage, kept apart from the display text returned by
            // GetShortDescription.
            return "hexdecode";
        }
        
        /// <summary>
        /// Gets a short description of this factory.
        /// </summary>
        /// <returns>A short description of this factory.</returns>
        public string GetShortDescription()
        {
            return "Hex Decode";
        }
        
        /// <summary>
        /// Gets a longer description of this factory.
        /// </summary>
        /// <returns>A longer description of this factory.</returns>
        public string GetDescription()
        {
            return "Decode hex digits in hex to the corresponding bytes.";
        }
        
        /// <summary>
        /// Creates and returns an instance of the HexDecode class.
        /// </summary>
        public ICreated Create()
        {
            // The instance keeps this factory, and its GetFactory returns it.
            return new HexDecode(this);
        }
        
        /// <summary>
        /// Determines if a class was created by this factory.
        /// </summary>
        /// <param name="o">The class to check.</param>
        /// <returns>True if this class was created by this factory, false otherwise.</returns>
        public bool HasCreated(ICreated o)
        {
            // Matches by type, so a HexDecode made by another factory instance, such as through
            // HexEncode.Invert, also counts.
            return o is HexDecode;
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
