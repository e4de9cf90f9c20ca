using System;
using System.Text;

namespace EncodeOMatic
{
    /// <summary>
    /// Encodes the bytes of the input as Base64 text.
    /// </summary>
    class Base64Encode : IInput, IOutput, ICreated, IInvertible, IPipeTranslate, IDependant
    {
        private IInput mSource;
        private EventHandler mEventHandler;

        private IPipeFactory mFactory;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public Base64Encode( IPipeFactory factory )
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
        /// Determines if a class has a source either directly or through other dependant classes.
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
        /// Invert this class
        /// </summary>
        /// <returns>An inverted class.</returns>
        public IInvertible Invert()
        {
            Base64Decode result = (Base64Decode) new Base64DecodeFactory().Create();
            result.Source = Source;

            return result;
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

                // Raised on every assignment, including null, so listeners always recompute.
                SourceChanged(this, null);
            }
        }

        /// <summary>
        /// Draining isn't supported when translation returns 4 characters for each 3 input bytes.
        /// </summary>
        public long Drain()
        {
            throw new Exception("Drain not supported in Base64Encode class.");
        }

        /// <summary>
        /// Translates an input byte index to an output byte index.
        /// </summary>
        /// <param name="inputByteIndex">An index in the input buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
            // Each group of three bytes gives four characters. Byte index 4 is in the second
            // group, so it maps to 4, or 8 with roundUp.
            return (inputByteIndex / 3) * 4 + (roundUp ? 4 : 0);
        }

        /// <summary>
        /// Translates an output byte index to an input byte index.
        /// </summary>
        /// <param name="outputByteIndex">An index in the output buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
            // Character index 5 is in the second group of four, so it maps to 3, or 6 with
            // roundUp.
            return (outputByteIndex / 4) * 3 + (roundUp ? 3 : 0);
        }

        /// <summary>
        /// Encodes the source bytes as Base64 text on one line, padded with '=' to whole groups of
        /// four characters.
        /// </summary>
        public byte[] Data
        {
            get
            {
                // "AB" gives "QUI="; empty input gives an empty array.
                return Encoding.UTF8.GetBytes(Convert.ToBase64String(mSource.Data));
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
