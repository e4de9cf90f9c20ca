using System;
using System.Collections;
using System.Numerics;
using System.Text;

namespace EncodeOMatic
{
    /// <summary>
    /// Rewrites each number written in the digits of one base in the digits of another.
    /// </summary>
    class BaseConversion : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible
    {
        /// <summary>
        /// Keys of the two settings: the digits of each base, lowest first. Invert swaps them.
        /// </summary>
        public const string sFromAlphabet = "from-alphabet";
        public const string sToAlphabet = "to-alphabet";

        private IInput mSource;
        private EventHandler mEventHandler;
        private IPipeFactory mFactory;
        private string mFromAlphabet;
        private string mToAlphabet;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public BaseConversion( IPipeFactory factory )
        {
            // Kept in a field so the same delegate can be unsubscribed when Source changes.
            mEventHandler = new EventHandler(SourceChanged);

            // The very strings GetDefaultValue returns, so ToCommandLine leaves defaults out.
            mFromAlphabet = GetDefaultValue(sFromAlphabet);
            mToAlphabet = GetDefaultValue(sToAlphabet);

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
            // The inverse reads the same source with the two alphabets swapped.
            BaseConversion result = (BaseConversion) new BaseConversionFactory().Create();
            result.Source = Source;
            result.SetValue(sFromAlphabet, GetValue(sToAlphabet));
            result.SetValue(sToAlphabet, GetValue(sFromAlphabet));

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
        /// Draining isn't supported.
        /// </summary>
        public long Drain()
        {
            throw new Exception("Drain not supported in BaseConversion class.");
        }

        /// <summary>
        /// Returns the source with each run of non-whitespace characters converted as one number;
        /// whitespace passes unchanged.
        /// </summary>
        public byte[] Data
        {
            get
            {
                string text = Encoding.UTF8.GetString( mSource.Data );
                StringBuilder result = new StringBuilder();

                for ( int i = 0; i < text.Length; )
                {
                    if ( Char.IsWhiteSpace( text[i] ) )
                    {
                        result.Append( text[i++] );
                    }
                    else
                    {
                        int start = i;

                        while ( i < text.Length && !Char.IsWhiteSpace( text[i] ) ) i++;

                        result.Append( ConvertNumber( text.Substring( start, i - start ) ) );
                    }
                }

                return Encoding.UTF8.GetBytes( result.ToString() );
            }
        }

        /// <summary>
        /// Writes one number in the to-alphabet, with as many digits as the largest number of the
        /// same count of from-digits needs, padded with the to-alphabet's first digit. From binary
        /// to hex, "00001010" gives "0A": eight binary digits reach 2^8 = 16^2, so two hex digits.
        /// </summary>
        private string ConvertNumber( string number )
        {
            BigInteger fromBase = mFromAlphabet.Length;
            BigInteger toBase = mToAlphabet.Length;
            BigInteger value = 0;
            // fromBase to the power of the digit count: one more than the largest such number.
            BigInteger limit = 1;

            foreach ( char c in number )
            {
                int digit = mFromAlphabet.IndexOf( c );

                if ( digit == -1 )
                {
                    throw new Exception("BaseConversion: \"" + c + "\" is not a digit of \"" + mFromAlphabet + "\".");
                }

                value = value * fromBase + digit;
                limit *= fromBase;
            }

            int width = 0;

            for ( BigInteger reach = 1; reach < limit; reach *= toBase ) width++;

            // Filled from the last digit back; the leading places left at zero give the padding.
            char[] digits = new char[width];

            for ( int i = width - 1; i >= 0; i-- )
            {
                digits[i] = mToAlphabet[(int) (value % toBase)];
                value /= toBase;
            }

            return new string( digits );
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
                case sFromAlphabet:
                    mFromAlphabet = CheckAlphabet(name, val);
                    SourceChanged(this, null);
                    break;
                case sToAlphabet:
                    mToAlphabet = CheckAlphabet(name, val);
                    SourceChanged(this, null);
                    break;
                default:
                    throw new Exception("BaseConversion: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Each alphabet is checked on its own, never against the other, since PipeExplorer sets
        /// "to-alphabet" before "from-alphabet".
        /// </summary>
        private string CheckAlphabet(string name, string val)
        {
            // Fewer than two digits is no base at all: with one to-digit, ConvertNumber could never
            // reach the limit.
            if ( val.Length < 2 )
            {
                throw new ConfigurableSyntaxException(name, val, "The value of " + name + " must hold at least two digits.");
            }

            return val;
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
                case sFromAlphabet:
                    return mFromAlphabet;
                case sToAlphabet:
                    return mToAlphabet;
                default:
                    throw new Exception("BaseConversion: Invalid name \"" + name + "\".");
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
                case sFromAlphabet:
                    return "The digits of the base the input numbers are written in, lowest first.  Each run of non-whitespace characters is one number.";
                case sToAlphabet:
                    return "The digits of the base the output numbers are written in, lowest first.  Numbers are padded with the first digit.";
                default:
                    throw new Exception("BaseConversion: Invalid name \"" + name + "\".");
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
                case sFromAlphabet:
                    return "0123456789";
                case sToAlphabet:
                    return "0123456789ABCDEF";
                default:
                    throw new Exception("BaseConversion: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets all names available for get and set.
        /// </summary>
        /// <returns>All names.</returns>
        public IList GetAvailableValues()
        {
            ArrayList result = new ArrayList();

            result.Add(sFromAlphabet);
            result.Add(sToAlphabet);

            return result;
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
