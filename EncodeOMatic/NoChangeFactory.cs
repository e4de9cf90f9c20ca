using System;

namespace EncodeOMatic
{
    /// <summary>
    /// A factory to create instances of the NoChange class.
    /// </summary>
    [Serializable]
    public class NoChangeFactory : IPipeFactory
    {            
        /// <summary>
        /// Gets the name of this factory.
        /// </summary>
        /// <returns>The name of this factory.</returns>
        public string GetName()
        {
            // Lowercase identifier of this stage, kept apart from the display text returned by
            // GetShortDescription.
            return "nochange";
        }
        
        /// <summary>
        /// Gets a short description of this factory.
        /// </summary>
        /// <returns>A short description of this factory.</returns>
        public string GetShortDescription()
        {
            return "Apply No Change";
        }
        
        /// <summary>
        /// Gets a longer description of this factory.
        /// </summary>
        /// <returns>A longer description of this factory.</returns>
        public string GetDescription()
        {
            return "Apply no change to the data.";
        }
        
        /// <summary>
        /// Creates and returns an instance of the NoChange class.
        /// </summary>
        public ICreated Create()
        {
            // The instance keeps this factory, which NoChange.Invert also uses to build the
            // inverse.
            return new NoChange(this);
        }
        
        /// <summary>
        /// Determines if a class was created by this factory.
        /// </summary>
        /// <param name="o">The class to check.</param>
        /// <returns>True if this class was created by this factory, false otherwise.</returns>
        public bool HasCreated(ICreated o)
        {
            // Matches by type, so any NoChange counts, including one made by NoChange.Invert.
            return o is NoChange;
        }
        
        /// <summary>
        /// Determines if this factory can create a class.
        /// </summary>
        /// <returns>True if this factory can create a class.</returns>
        public bool CanCreate()
        {
            // Always creatable; no platform check is made.
            return true;
        }
    }
}
