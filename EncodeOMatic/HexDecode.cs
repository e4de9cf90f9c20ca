using System;
using System.Collections;
using System.Text;

namespace EncodeOMatic
{
    /// <summary>
    /// Decodes hex digits in hex to the corresponding bytes.
    /// </summary>
    class HexDecode : IInput, IOutput, IConfigurable, ICreated, IPipeTranslate, IDependant, IInvertible
    {
        /// <summary>
        /// Key for the only setting of this stage; every switch below and GetAvailableValues must
        /// use this same constant.
        /// </summary>
        public const string sStrict = "strict";

        private IInput mSource;
        private EventHandler mEventHandler;
        private IPipeFactory mFactory;
        private bool mStrict;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public HexDecode( IPipeFactory factory )
        {
            // Kept in a field so the very same delegate can be unsubscribed from the old source
            // when Source is reassigned.
            mEventHandler = new EventHandler(SourceChanged);

            // Starts from the default that GetDefaultValue reports, parsed the same way SetValue
            // parses it, so a new stage is lenient.
            mStrict = Boolean.Parse(this.GetDefaultValue(sStrict));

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
            // The inverse reads from the same source as this stage. HexEncode has no settings, so
            // the strict flag is not carried over.
            HexEncode result = (HexEncode) new HexEncodeFactory().Create();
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

                // Raised on every assignment, including null and the same source again, so
                // listeners always recompute.
                SourceChanged(this, null);
            }
        }

        /// <summary>
        /// Draining isn't supported when translation returning only one byte for 3 converted bytes.
        /// </summary>
        public long Drain()
        {
            // Always throws; callers must read Data instead.
            throw new Exception("Drain not supported in HexDecode class.");
        }

        /// <summary>
        /// Translates an input byte index to an output byte index.
        /// </summary>
        /// <param name="inputByteIndex">An index in the input buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
            // Counts three input characters per decoded byte: two hex digits and a separator, as
            // HexEncode writes them. Index 7 gives 2, or (7 + 3) / 3 = 3 with roundUp.
            return (inputByteIndex + (roundUp ? 3 : 0)) / 3;
        }

        /// <summary>
        /// Translates an output byte index to an input byte index.
        /// </summary>
        /// <param name="outputByteIndex">An index in the output buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
            // Output byte 2 maps to input index 6, or 9 with roundUp.
            return (outputByteIndex * 3) + (roundUp ? 3 : 0);
        }

        /// <summary>
        /// In strict mode, whitespace is the only character allowed outside a hex pair.
        /// </summary>
        private bool isAllowedCharacter(char c)
        {
            return Char.IsWhiteSpace(c);
        }

        /// <summary>
        /// Returns the source with all of the hex digits converted to bytes.
        /// </summary>
        public byte[] Data
        {
            get
            {
                string drainedInput = Encoding.UTF8.GetString( mSource.Data );
                // Each decoded byte uses two characters, so Length / 2 is an upper bound. The
                // array is trimmed after the loop.
                byte[] result = new byte[drainedInput.Length / 2];
                int resultOffsetIndex = 0;

                for (int offsetIndex = 0; offsetIndex < drainedInput.Length; )
                {
                    // A pair is taken only when both characters are hex digits; anything else
                    // advances by one character.
                    if ( CanConvert( drainedInput, offsetIndex ) )
                    {
                        result[resultOffsetIndex++] = StringToByte(drainedInput, offsetIndex);
                        // Pairs are matched greedily with no alignment. "ABC" yields 0xAB, and the
                        // lone 'C' is then skipped, or throws in strict mode because it is not
                        // whitespace.
                        offsetIndex += "XX".Length;
                    }
                    else
                    {
                        if ( mStrict && !isAllowedCharacter( drainedInput[offsetIndex] ) )
                        {
                            throw new Exception("Input must consist of only hex digits and whitespace.");
                        }

                        offsetIndex++;
                    }
                }

                // Copies only the bytes actually written; empty or hex-free input returns an empty
                // array.
                byte[] tmp = result;
                result = new byte[resultOffsetIndex];
                for ( int i = 0; i < result.Length; i++ ) result[i] = tmp[i];

                return result;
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
        
        /// <summary>
        /// Sets a named value.
        /// </summary>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="val">The value to set.</param>
        /// <remarks>Valid names are specified by GetAvailableValues().</remarks>
        public void SetValue(string name, string val)
        {
            switch (name)
            {
                case sStrict:
                    try
                    {
                        // A value that fails to parse leaves mStrict unchanged and raises no
                        // change event.
                        mStrict = Boolean.Parse(val);
                        SourceChanged(this, null);
                    }
                    catch (Exception)
                    {
                        throw new ConfigurableSyntaxException(name, val, "The value of " + name + " must be either \"true\" or \"false\".");
                    }
                    break;
                default:
                    // Unknown names throw a plain Exception, not ConfigurableSyntaxException.
                    throw new Exception("HexDecode: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets a name value pair.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The value of name.</returns>
        /// <remarks>Valid names are specified by GetAvailableValues().</remarks>
        public string GetValue(string name)
        {
            switch (name)
            {
                case sStrict:
                    return mStrict == true ? "true" : "false";
                default:
                    throw new Exception("HexDecode: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets a description of a name.
        /// </summary>
        /// <param name="name">The name of the value to describe.</param>
        /// <returns>The description of name.</returns>
        public string GetDescription(string name)
        {
            switch( name )
            {
                case sStrict:
                    return "If this is set to true, then the input must consist of only hex encoded bytes and whitespace.  Otherwise, other characters are allowed and ignored.";
                default:
                    throw new Exception("HexDecode: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets the default value of a name.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The default value of name.</returns>
        public string GetDefaultValue(string name)
        {
            switch (name)
            {
                case sStrict:
                    return "false";
                default:
                    throw new Exception("HexDecode: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets all names available for get and set.
        /// </summary>
        /// <returns>All names.</returns>
        public IList GetAvailableValues()
        {
            ArrayList result = new ArrayList();

            result.Add(sStrict);

            return result;
        }

        private bool CanConvert( string str, int idx )
        {
            // The length check comes first, so str[1 + idx] is never read past the end of the
            // string.
            return ( str.Length - idx > 1 ) && ( HexCharToInt( str[idx    ] ) != -1 ) &&
                                               ( HexCharToInt( str[1 + idx] ) != -1 );
        }

        private byte StringToByte( string str, int idx )
        {
            // High digit first: "3f" gives 3 * 16 + 15 = 63.
            return (byte) (HexCharToInt( str[idx] ) * 16 + HexCharToInt( str[1 + idx] ));
        }

        private int HexCharToInt( char chr )
        {
            // Accepts both letter cases and returns -1 for any other character; CanConvert checks
            // for -1 before StringToByte runs.
            if ( chr >= 'a' && chr <= 'f' )
                return chr - 'a' + 10;
            else if ( chr >= 'A' && chr <= 'F' )
                return chr - 'A' + 10;
            else if ( chr >= '0' && chr <= '9' )
                return chr - '0';
            else
                return -1;
        }

        private void SourceChanged(object o, System.EventArgs e)
        {
            if ( InputChangedEvent != null )
            {
                // Sent with this stage as sender, so downstream listeners see this stage rather
                // than the upstream source.
                InputChangedEvent(this, e);
            }
        }
    }
}
