using System;
using System.Text;

namespace EncodeOMatic
{
    /// <summary>
    /// Encodes the bytes of the input as text.
    /// </summary>
    class HexEncode : IInput, IOutput, ICreated, IInvertible, IPipeTranslate, IDependant
    {
        private IInput mSource;
        private EventHandler mEventHandler;

        private IPipeFactory mFactory;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public HexEncode( IPipeFactory factory )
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
            // The inverse starts with strict off, so the spaces and line breaks that Data writes
            // are skipped when decoding.
            HexDecode result = (HexDecode) new HexDecodeFactory().Create();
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
        /// Draining isn't supported when translation returns 3 characters for each input byte.
        /// </summary>
        public long Drain()
        {
            throw new Exception("Drain not supported in HexEncode class.");
        }

        /// <summary>
        /// Translates an input byte index to an output byte index.
        /// </summary>
        /// <param name="inputByteIndex">An index in the input buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
            // Counts three characters per byte, and one more for the CR LF after every eighth byte.
            // Byte index 2 maps to 6, or 9 with roundUp; byte index 8 maps to 25.
            return (inputByteIndex * 3) + (roundUp ? 3 : 0) + (inputByteIndex + (roundUp ? 1 : 0)) / 8;
        }

        /// <summary>
        /// Translates an output byte index to an input byte index.
        /// </summary>
        /// <param name="outputByteIndex">An index in the output buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
            // Each line of eight bytes holds 25 characters, its CR LF counted as one character more
            // than a space. Character index 7 maps to byte 2, or (7 + 3) / 3 = 3 with roundUp.
            outputByteIndex -= (outputByteIndex + 1) / 25;
            return (outputByteIndex + (roundUp ? 3 : 0)) / 3;
        }

        /// <summary>
        /// Encodes each source byte as two hex digits, eight bytes per line.
        /// </summary>
        public byte[] Data
        {
            get
            {
                byte[] source = mSource.Data;
                string result = "";

                // Each byte gives two uppercase hex digits and a space, except every eighth byte,
                // which is followed by CR LF. Nine bytes give 7 * 3 + 4 + 3 = 28 characters. Empty
                // input gives an empty array.
                for ( int i = 0; i < source.Length; i++ )
                    result += HexEncodeByte( source[i] ) + ( i % 8 == 7 ? "\r\n" : " " );

                return Encoding.UTF8.GetBytes(result);
            }
        }

        private string HexEncodeByte(byte b)
        {
            // High nibble first: 0x3F gives '3' then 'F'.
            return IntToHexChar(b/16).ToString() + IntToHexChar(b%16);
        }

        /// <summary>
        /// b / 16 and b % 16 of a byte are always 0 to 15, so the throw is never reached from
        /// HexEncodeByte.
        /// </summary>
        private char IntToHexChar(int val)
        {
            if ( val >= 0 && val <= 9 )
                return (char)('0' + val);
            else if ( val >= 10 && val <= 15 )
                return (char)('A' + val - 10);
            else
                throw new Exception("HexEncode.IntToHexChar: val must be in [0x00, 0x10)");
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
