using System;
using System.Text;

namespace EncodeOMatic
{
    /// <summary>
    /// Decodes Base64 text to the bytes it encodes.
    /// </summary>
    class Base64Decode : IInput, IOutput, ICreated, IInvertible, IPipeTranslate, IDependant
    {
        private IInput mSource;
        private EventHandler mEventHandler;

        private IPipeFactory mFactory;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public Base64Decode( IPipeFactory factory )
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
            Base64Encode result = (Base64Encode) new Base64EncodeFactory().Create();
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
        /// Draining isn't supported when translation returns 3 bytes for each 4 input characters.
        /// </summary>
        public long Drain()
        {
            throw new Exception("Drain not supported in Base64Decode class.");
        }

        /// <summary>
        /// Translates an input byte index to an output byte index.
        /// </summary>
        /// <param name="inputByteIndex">An index in the input buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
            // Each group of four Base64 characters gives three bytes; whitespace is not counted.
            // In "QUJD REVG", index 6 follows five characters, so it is in the second group and
            // maps to 3, or 6 with roundUp.
            return (CountCharacters(mSource.Data, inputByteIndex) / 4) * 3 + (roundUp ? 3 : 0);
        }

        /// <summary>
        /// Translates an output byte index to an input byte index.
        /// </summary>
        /// <param name="outputByteIndex">An index in the output buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
            // Output byte 4 is in the second group of three. In "QUJD REVG" that group starts
            // after four characters, at index 4, and ends after eight, at index 9 with roundUp.
            return SkipCharacters(mSource.Data, (outputByteIndex / 3) * 4 + (roundUp ? 4 : 0));
        }

        /// <summary>
        /// Counts the Base64 characters, that is the bytes other than whitespace, before end.
        /// </summary>
        private int CountCharacters(byte[] text, int end)
        {
            int count = 0;

            for ( int i = 0; i < end && i < text.Length; i++ )
                if ( !Char.IsWhiteSpace( (char) text[i] ) ) count++;

            return count;
        }

        /// <summary>
        /// Returns the index just after the given number of Base64 characters, so whitespace after
        /// a group belongs to the next one. Past the last character it returns the length.
        /// </summary>
        private int SkipCharacters(byte[] text, int count)
        {
            int i = 0;

            for ( ; i < text.Length && count > 0; i++ )
                if ( !Char.IsWhiteSpace( (char) text[i] ) ) count--;

            return i;
        }

        /// <summary>
        /// Decodes the source's Base64 text to bytes. Whitespace anywhere is ignored; any other
        /// text that isn't Base64 throws a FormatException, so Guess skips such data.
        /// </summary>
        public byte[] Data
        {
            get
            {
                string text = Encoding.UTF8.GetString(mSource.Data);
                StringBuilder digits = new StringBuilder();

                foreach ( char c in text )
                    if ( !Char.IsWhiteSpace(c) ) digits.Append(c);

                // "QUI=" gives the two bytes of "AB"; empty input gives an empty array.
                return Convert.FromBase64String(digits.ToString());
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
