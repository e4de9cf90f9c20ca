using System;

namespace EncodeOMatic
{
    /// <summary>
    /// Passes the input through unchanged.
    /// </summary>
    class NoChange : IInput, IOutput, ICreated, IPipeTranslate, IInvertible, IDependant
    {
        private IInput mSource;
        private EventHandler mEventHandler;

        private IPipeFactory mFactory;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public NoChange( IPipeFactory factory )
        {
            // Kept in a field so the same delegate can be unsubscribed when Source changes.
            mEventHandler = new EventHandler(SourceChanged);
            mFactory = factory;
        }

        /// <summary>
        /// Get the factory that created this class.
        /// </summary>
        public IPipeFactory GetFactory()
        {
            return mFactory;
        }

        /// <summary>
        /// Invert this class
        /// </summary>
        /// <returns>An inverted class.</returns>
        /// <remarks>Returns a new instance from its own factory, since the identity function is its own inverse.</remarks>
        public IInvertible Invert()
        {
            return (IInvertible) mFactory.Create();
        }

        /// <summary>
        /// Determines if a class has a source either directly or through other dependent classes.
        /// </summary>
        /// <param name="input">The other class to check for dependancy.</param>
        public bool HasSource(IInput input)
        {
            IDependant idInput = mSource as IDependant;
            return HasDirectSource(input) || (idInput != null && idInput.HasSource(input));
        }
        
        /// <summary>
        /// Determines if a class has another class as a direct source.
        /// </summary>
        /// <param name="input">The class to check whether or not it is a direct source.</param>
        public bool HasDirectSource(IInput input)
        {
            return mSource == input;
        }

        /// <summary>
        /// The input source.
        /// </summary>
        /// <remarks>Setting the source to null will disconnect the pipe.</remarks>
        public IInput Source
        {
            get { return mSource; }
            set
            {
                if ( mSource != null )
                {
                    mSource.InputChanged -= mEventHandler;
                }

                mSource = value;

                if ( mSource != null )
                {
                    mSource.InputChanged += mEventHandler;
                }

                // Raised on every assignment, including null and the same source again, so
                // listeners always recompute.
                SourceChanged(this, null);
            }
        }

        /// <summary>
        /// Draining isn't supported.
        /// </summary>
        public long Drain()
        {
            // Always throws; callers must read Data instead.
            throw new Exception("Drain not supported in NoChange class.");
        }

        /// <summary>
        /// With a 1 to 1 mapping, indexes don't change.
        /// </summary>
        /// <param name="inputByteIndex">An index in the input buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
            // The mapping is exact, yet roundUp still adds one: index 5 gives 5, or 6 with
            // roundUp.
            return inputByteIndex + (roundUp ? 1 : 0);
        }

        /// <summary>
        /// With a 1 to 1 mapping, indexes don't change.
        /// </summary>
        /// <param name="outputByteIndex">An index in the output buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
            // Same rule in reverse: index 5 gives 5, or 6 with roundUp.
            return outputByteIndex + (roundUp ? 1 : 0);
        }

        /// <summary>
        /// Returns the source data unchanged.
        /// </summary>
        public byte[] Data
        {
            get
            {
                // Hands on whatever array the source returns; this stage makes no copy of its own.
                return mSource.Data;
            }
        }

        private event EventHandler InputChangedEvent;
        
        /// <summary>
        /// Event thrown when the source changes.
        /// </summary>
        public event EventHandler InputChanged
        {
            // Synchronized locks the instance for add and remove, so concurrent subscriptions do
            // not lose handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                InputChangedEvent += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                InputChangedEvent -= value;
            }
        }

        private void SourceChanged(object o, System.EventArgs e)
        {
            if ( InputChangedEvent != null )
            {
                // Sent with this stage as sender rather than the upstream source.
                InputChangedEvent(this, e);
            }
        }
    }
}
