using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace EncodeOMatic
{
    /// <summary>
    /// Decodes all percent encoded characters in the input.
    /// </summary>
    class PercentDecode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible, IPipeTranslate
    {
        private IInput  mSource;
        private string  mMatcherString;
        private EventHandler mEventHandler;

        private IPipeFactory mFactory;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public PercentDecode(IPipeFactory factory)
        {
            // The default ".*" matches every string, so every valid escape is decoded until
            // another pattern is set.
            mMatcherString = GetDefaultValue("decode");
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
        /// Draining isn't supported.
        /// </summary>
        public long Drain()
        {
            throw new Exception("Drain not supported in PercentDecode class.");
        }

        /// <summary>
        /// Decodes all matching percent encoded characters in the source.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return Translate(mSource.Data, false);
            }
        }

        private event EventHandler InputChangedEvent;
        
        /// <summary>
        /// Event thrown when the source changes.
        /// </summary>
        public event EventHandler InputChanged
        {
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
                case "decode":
                    // The pattern is stored unchecked. An invalid one fails only when Translate
                    // builds the Regex, which then throws ArgumentException.
                    mMatcherString = val;
                    SourceChanged(this, null);
                    break;
                default:
                    // Unknown names throw a plain Exception.
                    throw new Exception("PercentDecode: Invalid name \"" + name + "\".");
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
                case "decode":
                    return mMatcherString;
                default:
                    throw new Exception("PercentDecode: Invalid name \"" + name + "\".");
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
                case "decode":
                    return "A regular expression that is applied on a character by character basis.  " +
                           "Those characters which match the regular expression are decoded.";
                default:
                    throw new Exception("PercentDecode: Invalid name \"" + name + "\".");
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
                case "decode":
                    return ".*";
                default:
                    throw new Exception("PercentDecode: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets all names available for get and set.
        /// </summary>
        /// <returns>All names.</returns>
        public IList GetAvailableValues()
        {
            ArrayList result = new ArrayList();
            result.Add("decode");
            return result;
        }

        /// <summary>
        /// Invert this class
        /// </summary>
        /// <returns>An inverted class.</returns>
        public IInvertible Invert()
        {
            PercentEncode result = (PercentEncode) new PercentEncodeFactory().Create();
            result.Source = Source;
            // The inverse reads the same source and receives this pattern as its "encode" setting.
            result.SetValue("encode", GetValue("decode"));
            return result;
        }
        
        /// <summary>
        /// Translates an input byte index to an output byte index.
        /// </summary>
        /// <param name="inputByteIndex">An index in the input buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
            // Maps an index by decoding prefixes of the source and measuring their output. Each
            // step decodes again from the start, so the cost grows with the square of the input
            // length.
            byte[] input = mSource.Data;
            // An index past the end is clamped to the full length.
            if (inputByteIndex > input.Length) inputByteIndex = input.Length;
            // Decoded length does not always grow with prefix length. With strict off, "%41" gives
            // 1 byte but its prefix "%4" gives 2, hence the scans below.
            int result = Translate(input, 0, inputByteIndex, false).Length;
            int current = result;
            if (roundUp)
            {
                // Round up: returns the decoded length of the first longer prefix whose output
                // exceeds result.
                for (int i = inputByteIndex; i < mSource.Data.Length; i++)
                {
                    current = Translate(input, 0, i, false).Length;
                    if (current > result) return current;
                }
            }
            else
            {
                int previous = current;
                // Round down: walks back from the index while the decoded length stays at least
                // result.
                for (int i = inputByteIndex; i > 0; i--)
                {
                    current = Translate(input, 0, i, false).Length;
                    if (current < result) return previous;
                    previous = current;
                }
            }
            return current;
        }

        /// <summary>
        /// Translates an output byte index to an input byte index.
        /// </summary>
        /// <param name="outputByteIndex">An index in the output buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
            byte[] input = mSource.Data;
            if (!roundUp)
            {
                // Round down: the shortest prefix whose decoded length reaches the target. For
                // "AB%43" and output index 2, prefix "AB" decodes to 2 bytes, so the result is 2.
                for (int i = 0; i < input.Length; i++)
                {
                    if (Translate(input, 0, i, false).Length >= outputByteIndex) return i;
                }
            }
            else
            {
                // Round up: the longest prefix whose decoded length is at most the target, plus
                // one. For "AB%43" and target 2, prefixes of 5, 4 and 3 decode to 3, 4 and 3 bytes
                // and prefix 2 decodes to 2, so the result is 3.
                for (int i = input.Length; i > 0; i--)
                {
                    if (Translate(input, 0, i, false).Length <= outputByteIndex) return i + 1;
                }
            }
            // Reached when no prefix qualifies, for example a target beyond the decoded length
            // when rounding down.
            return input.Length;
        }

        /// <summary>
        /// Data passes strict off, so a '%' not followed by two hex digits is kept as written.
        /// </summary>
        private byte[] Translate(byte[] input, bool strict)
        {
            return Translate(input, 0, input.Length, strict);
        }

        private byte[] Translate(byte[] input, int startIdx, int endIdx, bool strict)
        {
            // An empty or reversed range returns an empty array without building the Regex.
            if ( endIdx > startIdx )
            {
                // Data that is not valid UTF-8 throws here; the text is then read as ISO-8859-1, one
                // char for each byte.
                StreamPipe.ConvertToUtf8(input, startIdx, endIdx - startIdx);
                string str = Encoding.GetEncoding("iso-8859-1").GetString(input, startIdx, endIdx - startIdx);
                string result = "";
                int i = 0;
                // Built anew on every call, including once for each prefix decoded by the index
                // translations.
                Regex matcher = new Regex(mMatcherString);
                while ( i < str.Length )
                {
                    if ( str[i] == '%' )
                    {
                        if ( IsPercentEncodedCharacter(str, i) )
                        {
                            // The pattern is tested against the decoded character alone, not the
                            // escape text, so "%41" is decoded only if the pattern matches "A". A
                            // pattern that matches the empty string matches every character.
                            if ( matcher.IsMatch("" + StringToChar(str, i)) )
                            {
                                // The value 0 to 255 becomes one character, written back as that
                                // one byte: "%E9" yields the single byte E9.
                                result += StringToChar(str, i);
                                i += "%XX".Length;
                            }
                            else
                            {
                                // Only the '%' is copied here; the two hex digits follow as plain
                                // characters on the next iterations.
                                result += str[i];
                                i++;
                            }
                        }
                        else if ( strict )
                        {
                            // Strict mode drops a '%' that does not start a valid escape.
                            i++;
                        }
                        else
                        {
                            result += str[i];
                            i++;
                        }
                    }
                    else
                    {
                        result += str[i];
                        i++;
                    }
                }
                // Each character of the rebuilt string is one byte, read and written as
                // ISO-8859-1, so bytes that are not escapes pass through unchanged.
                return Encoding.GetEncoding("iso-8859-1").GetBytes(result);
            }
            else
                return new byte[0];
        }

        private void SourceChanged(object o, System.EventArgs e)
        {
            if ( InputChangedEvent != null )
            {
                // Sent with this stage as sender rather than the upstream source.
                InputChangedEvent(this, e);
            }
        }

        private bool IsPercentEncodedCharacter( string str, int idx )
        {
            // The length is checked first, so str[2 + idx] stays within the string.
            return (str.Length - idx >= "%XX".Length) && 
                   (str[idx] == '%') && 
                   (HexCharToInt( str[1 + idx] ) != -1) && 
                   (HexCharToInt( str[2 + idx] ) != -1);
        }

        private char StringToChar( string str, int idx )
        {
            // "%2F" gives 2 * 16 + 15 = 47, the character '/'.
            return (char) (HexCharToInt( str[1 + idx] ) * 16 + HexCharToInt( str[2 + idx] ));
        }


        private int HexCharToInt( char chr )
        {
            // Accepts both letter cases; -1 marks a non-hex character and is checked before
            // StringToChar runs.
            if ( chr >= 'a' && chr <= 'f' )
                return chr - 'a' + 10;
            else if ( chr >= 'A' && chr <= 'F' )
                return chr - 'A' + 10;
            else if ( chr >= '0' && chr <= '9' )
                return chr - '0';
            else
                return -1;
        }
    }
}
