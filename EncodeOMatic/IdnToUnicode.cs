using System;
using System.Collections;
using System.Text;

namespace EncodeOMatic
{
    /// <summary>
    /// Perform the ToUnicode operation specified by the IDN specification.
    /// </summary>
    class IdnToUnicode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible
    {
        /// <summary>
        /// These names match the ones in IdnToAscii. Invert copies both settings across by name, so
        /// renaming one side alone makes SetValue on the inverse throw. This stage does not
        /// implement IPipeTranslate, so it offers no index mapping.
        /// </summary>
        private const string sAllowUnassigned = "allow-unassigned";
        private const string sUseStd3ASCIIRules = "use-std3-ascii-rules";

        private IInput mSource;
        private EventHandler mEventHandler;

        private bool mAllowUnassigned;
        private bool mUseStd3ASCIIRules;

        private IPipeFactory mFactory;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public IdnToUnicode(IPipeFactory factory)
        {
            // Kept in a field so the same delegate can be unsubscribed when Source changes.
            mEventHandler = new EventHandler(SourceChanged);

            // Defaults: unassigned code points are rejected and STD3 rules are applied, the same
            // as in IdnToAscii.
            mAllowUnassigned = Boolean.Parse(this.GetDefaultValue(sAllowUnassigned));
            mUseStd3ASCIIRules = Boolean.Parse(this.GetDefaultValue(sUseStd3ASCIIRules));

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
            // The inverse reads the same source and receives both settings as strings. Each
            // SetValue on it raises its change event.
            IdnToAscii result = (IdnToAscii) new IdnToAsciiFactory().Create();

            result.Source = Source;
            result.SetValue(sAllowUnassigned, this.GetValue(sAllowUnassigned));
            result.SetValue(sUseStd3ASCIIRules, this.GetValue(sUseStd3ASCIIRules));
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
            // Always throws; callers must read Data instead.
            throw new Exception("Drain not supported in IdnToUnicode class.");
        }

        /// <summary>
        /// Applies the IDN ToUnicode operation to the source text.
        /// </summary>
        public byte[] Data
        {
            get
            {
                // The whole source is read as UTF-8, converted, and written back as UTF-8 on every
                // read. Both flags set give UseStd3AsciiRules | AllowUnassigned; neither set gives
                // None.
                return Encoding.UTF8.GetBytes(NationalLanguageSupportUtilities.IdnToUnicode(Encoding.UTF8.GetString(mSource.Data), (mUseStd3ASCIIRules ? IdnOptions.IdnUseStd3AsciiRules : IdnOptions.None) | (mAllowUnassigned ? IdnOptions.IdnAllowUnassigned : IdnOptions.None)));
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
                case sAllowUnassigned:
                    try
                    {
                        // A value that fails to parse leaves the setting unchanged and raises no
                        // change event.
                        mAllowUnassigned = Boolean.Parse(val);
                        SourceChanged(this, null);
                    }
                    catch (Exception)
                    {
                        throw new ConfigurableSyntaxException(name, val, "The value of " + name + " must be either \"true\" or \"false\".");
                    }
                    break;
                case sUseStd3ASCIIRules:
                    try
                    {
                        // As above, a bad value leaves this setting unchanged and raises no event.
                        mUseStd3ASCIIRules = Boolean.Parse(val);
                        SourceChanged(this, null);
                    }
                    catch (Exception)
                    {
                        throw new ConfigurableSyntaxException(name, val, "The value of " + name + " must be either \"true\" or \"false\".");
                    }
                    break;
                default:
                    // Unknown names throw a plain Exception, not ConfigurableSyntaxException.
                    throw new Exception("IdnToUnicode: Invalid name \"" + name + "\".");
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
                case sAllowUnassigned:
                    return mAllowUnassigned ? "true" : "false";
                case sUseStd3ASCIIRules:
                    return mUseStd3ASCIIRules ? "true" : "false";
                default:
                    throw new Exception("IdnToUnicode: Invalid name \"" + name + "\".");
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
                case sAllowUnassigned:
                    return "If this is set to true, then the input may contain unassigned code points.";
                case sUseStd3ASCIIRules:
                    return "If this is set to true, then the function filters out ASCII characters that are not allowed in STD3 names.";
                default:
                    throw new Exception("IdnToUnicode: Invalid name \"" + name + "\".");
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
                case sAllowUnassigned:
                    return "false";
                case sUseStd3ASCIIRules:
                    // STD3 rules are on unless turned off, while allow-unassigned starts off.
                    return "true";
                default:
                    throw new Exception("IdnToUnicode: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets all names available for get and set.
        /// </summary>
        /// <returns>All names.</returns>
        public IList GetAvailableValues()
        {
            ArrayList result = new ArrayList();

            result.Add(sAllowUnassigned);
            result.Add(sUseStd3ASCIIRules);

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
