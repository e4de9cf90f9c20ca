using System;

namespace EncodeOMatic
{
    /// <summary>
    /// A factory to create instances of the ContainerPipe class.
    /// </summary>
    [Serializable]
    public class ContainerPipeFactory : IPipeFactory
    {
        /// <summary>
        /// Gets the name of this factory.
        /// </summary>
        /// <returns>The name of this factory.</returns>
        public string GetName()
        {
            return "container";
        }

        /// <summary>
        /// Gets a short description of this factory.
        /// </summary>
        /// <returns>A short description of this factory.</returns>
        public string GetShortDescription()
        {
            return "Container";
        }

        /// <summary>
        /// Gets a longer description of this factory.
        /// </summary>
        /// <returns>A longer description of this factory.</returns>
        public string GetDescription()
        {
            return "Runs the input through a chain of pipes.";
        }

        /// <summary>
        /// Creates and returns an instance of the ContainerPipe class.
        /// </summary>
        public ICreated Create()
        {
            return new ContainerPipe(this);
        }

        /// <summary>
        /// Determines if a class was created by this factory.
        /// </summary>
        /// <param name="o">The class to check.</param>
        /// <returns>True if this class was created by this factory, false otherwise.</returns>
        public bool HasCreated(ICreated o)
        {
            return o is ContainerPipe;
        }

        /// <summary>
        /// Determines if this factory can create a class.
        /// </summary>
        /// <returns>True if this factory can create a class.</returns>
        public bool CanCreate()
        {
            return true;
        }
    }
}
