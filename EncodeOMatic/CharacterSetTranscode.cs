using System;
using System.Collections;
using System.Text;

namespace EncodeOMatic
{
    /// <summary>
    /// Converts the bytes of the input from one character set to another.
    /// </summary>
    class CharacterSetTranscode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible
    {
        /// <summary>
        /// Keys of the two settings: code page names that Encoding.GetEncoding accepts. Invert
        /// swaps them.
        /// </summary>
        public const string sFrom = "from";
        public const string sTo = "to";

        private IInput mSource;
        private EventHandler mEventHandler;
        private IPipeFactory mFactory;
        private string mFrom;
        private string mTo;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public CharacterSetTranscode( IPipeFactory factory )
        {
            // Kept in a field so the same delegate can be unsubscribed when Source changes.
            mEventHandler = new EventHandler(SourceChanged);

            // The very strings GetDefaultValue returns, so ToCommandLine leaves defaults out.
            mFrom = GetDefaultValue(sFrom);
            mTo = GetDefaultValue(sTo);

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
            // The inverse reads the same source with the two code pages swapped.
            CharacterSetTranscode result = (CharacterSetTranscode) new CharacterSetTranscodeFactory().Create();
            result.Source = Source;
            result.SetValue(sFrom, GetValue(sTo));
            result.SetValue(sTo, GetValue(sFrom));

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
            throw new Exception("Drain not supported in CharacterSetTranscode class.");
        }

        /// <summary>
        /// Returns the source bytes converted from the "from" code page to the "to" code page.
        /// </summary>
        public byte[] Data
        {
            get
            {
                // No byte order mark is written. Characters the "to" code page lacks become its
                // replacement character, as Encoding.Convert does by default.
                return Encoding.Convert( Encoding.GetEncoding( mFrom ), Encoding.GetEncoding( mTo ), mSource.Data );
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
                case sFrom:
                    mFrom = CheckCodePage(name, val);
                    SourceChanged(this, null);
                    break;
                case sTo:
                    mTo = CheckCodePage(name, val);
                    SourceChanged(this, null);
                    break;
                default:
                    throw new Exception("CharacterSetTranscode: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// A name that Encoding.GetEncoding refuses leaves the setting unchanged.
        /// </summary>
        private string CheckCodePage(string name, string val)
        {
            try
            {
                Encoding.GetEncoding(val);
            }
            catch (Exception)
            {
                throw new ConfigurableSyntaxException(name, val, "The value of " + name + " must be a code page name, such as \"utf-8\" or \"iso-8859-1\".");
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
                case sFrom:
                    return mFrom;
                case sTo:
                    return mTo;
                default:
                    throw new Exception("CharacterSetTranscode: Invalid name \"" + name + "\".");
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
                case sFrom:
                    return "The name of the code page the input is written in, such as \"utf-8\".";
                case sTo:
                    return "The name of the code page the output is written in, such as \"utf-16\".";
                default:
                    throw new Exception("CharacterSetTranscode: Invalid name \"" + name + "\".");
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
                case sFrom:
                    return "utf-8";
                case sTo:
                    return "utf-16";
                default:
                    throw new Exception("CharacterSetTranscode: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets all names available for get and set.
        /// </summary>
        /// <returns>All names.</returns>
        public IList GetAvailableValues()
        {
            ArrayList result = new ArrayList();

            result.Add(sFrom);
            result.Add(sTo);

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
