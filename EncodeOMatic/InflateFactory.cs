using System;

namespace EncodeOMatic
{
    /// <summary>
    /// A factory to create instances of the Inflate class.
    /// </summary>
    [Serializable]
    public class InflateFactory : IPipeFactory
    {
        /// <summary>
        /// Gets the name of this factory.
        /// </summary>
        /// <returns>The name of this factory.</returns>
        public string GetName()
        {
            // Lowercase identifier of this stage, kept apart from the display text returned by
            // GetShortDescription.
            return "inflate";
        }
        
        /// <summary>
        /// Gets a short description of this factory.
        /// </summary>
        /// <returns>A short description of this factory.</returns>
        public string GetShortDescription()
        {
            return "Inflate Decompression";
        }
        
        /// <summary>
        /// Gets a longer description of this factory.
        /// </summary>
        /// <returns>A longer description of this factory.</returns>
        public string GetDescription()
        {
            return "Runs the inflate decompression algorithm on the input bytes and returns the result.";
        }
        
        /// <summary>
        /// Creates and returns an instance of the Inflate class.
        /// </summary>
        public ICreated Create()
        {
            // The new Inflate receives this factory.
            return new Inflate(this);
        }
        
        /// <summary>
        /// Determines if a class was created by this factory.
        /// </summary>
        /// <param name="o">The class to check.</param>
        /// <returns>True if this class was created by this factory, false otherwise.</returns>
        public bool HasCreated(ICreated o)
        {
            // Matches by type, so any Inflate counts, wherever it was created.
            return o is Inflate;
        }
        
        /// <summary>
        /// Determines if this factory can create a class.
        /// </summary>
        /// <returns>True if this factory can create a class.</returns>
        public bool CanCreate()
        {
            // Always reported creatable; no platform check is made here.
            return true;
        }
    }
}
