using System;
using System.Collections;
using System.Text;

namespace EncodeOMatic
{
    /// <summary>
    /// Converts ASCII characters to their fullwidth forms, or fullwidth forms back to ASCII.
    /// </summary>
    class CharacterWidthConversion : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible
    {
        /// <summary>
        /// Key of the only setting, and its two values. Invert swaps the values.
        /// </summary>
        public const string sWidth = "width";
        public const string sFull = "full";
        public const string sHalf = "half";

        /// <summary>
        /// Distance from an ASCII character in U+0021 to U+007E to its fullwidth form in U+FF01 to
        /// U+FF5E.
        /// </summary>
        private const int sFullwidthOffset = 0xFF01 - 0x21;

        private IInput mSource;
        private EventHandler mEventHandler;
        private IPipeFactory mFactory;
        private bool mFull;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public CharacterWidthConversion( IPipeFactory factory )
        {
            // Kept in a field so the same delegate can be unsubscribed when Source changes.
            mEventHandler = new EventHandler(SourceChanged);

            mFull = GetDefaultValue(sWidth) == sFull;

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
            // The inverse reads the same source and converts the other way.
            CharacterWidthConversion result = (CharacterWidthConversion) new CharacterWidthConversionFactory().Create();
            result.Source = Source;
            result.SetValue(sWidth, mFull ? sHalf : sFull);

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
            throw new Exception("Drain not supported in CharacterWidthConversion class.");
        }

        /// <summary>
        /// Full width turns "A b" into U+FF21 U+3000 U+FF42; half width does the reverse. Other
        /// characters pass unchanged.
        /// </summary>
        public byte[] Data
        {
            get
            {
                char[] chars = Encoding.UTF8.GetString( mSource.Data ).ToCharArray();

                for ( int i = 0; i < chars.Length; i++ )
                {
                    char c = chars[i];

                    if ( mFull )
                    {
                        if ( c >= '\u0021' && c <= '\u007E' )
                            chars[i] = (char) (c + sFullwidthOffset);
                        else if ( c == ' ' )
                            chars[i] = '\u3000';
                    }
                    else
                    {
                        if ( c >= '\uFF01' && c <= '\uFF5E' )
                            chars[i] = (char) (c - sFullwidthOffset);
                        else if ( c == '\u3000' )
                            chars[i] = ' ';
                    }
                }

                return Encoding.UTF8.GetBytes( new string( chars ) );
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
                case sWidth:
                    if ( val != sFull && val != sHalf )
                    {
                        throw new ConfigurableSyntaxException(name, val, "The value of " + name + " must be either \"" + sFull + "\" or \"" + sHalf + "\".");
                    }

                    mFull = val == sFull;
                    SourceChanged(this, null);
                    break;
                default:
                    throw new Exception("CharacterWidthConversion: Invalid name \"" + name + "\".");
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
                case sWidth:
                    // The constants, so the default is the very string GetDefaultValue returns.
                    return mFull ? sFull : sHalf;
                default:
                    throw new Exception("CharacterWidthConversion: Invalid name \"" + name + "\".");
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
                case sWidth:
                    return "If this is \"full\", ASCII characters and space become their fullwidth forms.  If it is \"half\", fullwidth forms become ASCII again.";
                default:
                    throw new Exception("CharacterWidthConversion: Invalid name \"" + name + "\".");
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
                case sWidth:
                    return sFull;
                default:
                    throw new Exception("CharacterWidthConversion: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets all names available for get and set.
        /// </summary>
        /// <returns>All names.</returns>
        public IList GetAvailableValues()
        {
            ArrayList result = new ArrayList();

            result.Add(sWidth);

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
