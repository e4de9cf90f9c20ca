/*
 * Reverses the source's data byte by byte, by UTF-16 character of the UTF-8 decoded text, or by
 * the pieces a regular expression splits that text into. Output is recomputed from the source on
 * every Data read. Changing the source or a setting raises InputChanged for downstream stages.
 */
namespace EncodeOMatic {
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Collections;
    using System.Web;

    internal class Reverse : IInput, IOutput, ICreated, IDependant, IInvertible, IConfigurable {
        private const string sDelimiterString = "delimiter";
        /// <summary>
        /// The whole pattern is one capture group, so Regex.Split keeps each delimiter as its own
        /// piece and reversal puts them back between the words.
        /// </summary>
        private const string sDelimiterStringDefault = "([ \\n\\r\\!\\?\\.])";

        private const string sSplitOnString = "reverse-on";
        private const string sSplitOnStringDefault = "byte";

        private const string sSplitOnByte  = "byte";
        private const string sSplitOnChar  = "char";
        private const string sSplitOnWord  = "delimiter";

        /// <summary>
        /// Read on every Data access, so it must be set before Data is read.
        /// </summary>
        IInput mSource;
        EventHandler mEventHandler;
        IPipeFactory mFactory;

        string mDelimiterString = sDelimiterStringDefault;
        string mSplitOnString = sSplitOnStringDefault;

        public Reverse(IPipeFactory factory) {
            mEventHandler = new EventHandler(SourceChanged);
            mFactory = factory;
        }
        public IPipeFactory GetFactory() {
            return mFactory;
        }

        public IInvertible Invert() {
            // Copies both settings onto a fresh stage over the same source; reversing bytes twice
            // restores their order, so in byte mode the copy undoes this stage.
            Reverse reverse = (Reverse)new ReverseFactory().Create();

            reverse.Source = Source;
            reverse.SetValue(sDelimiterString, GetValue(sDelimiterString));
            reverse.SetValue(sSplitOnString, GetValue(sSplitOnString));

            return reverse;
        }

        /// <summary>
        /// Recurses up the source chain, so any upstream stage counts, not only the direct one.
        /// </summary>
        public bool HasSource(IInput input) {
            IDependant dependant = mSource as IDependant;
            return HasDirectSource(input) || (dependant != null && dependant.HasSource(input));
        }
        public bool HasDirectSource(IInput input) {
            return mSource == input;
        }

        public IInput Source {
            get { return mSource; }
            set {
                // Unhook first so a replaced source no longer notifies this stage.
                if (mSource != null) {
                    mSource.InputChanged -= mEventHandler;
                }

                mSource = value;

                if (mSource != null) {
                    mSource.InputChanged += mEventHandler;
                }

                SourceChanged(this, null);
            }
        }

        public long Drain() { throw new Exception("Drain not supported in Reverse class."); }

        public byte[] Data {
            get {
                switch (mSplitOnString) {
                    case sSplitOnByte: {
                            // Cloned so Array.Reverse does not reorder the source's array in
                            // place.
                            byte[] bytes = (byte[])mSource.Data.Clone();
                            Array.Reverse(bytes);
                            return bytes;
                        }
                    case sSplitOnChar: {
                            // Reversing decoded characters rather than bytes keeps each multi-byte
                            // UTF-8 character's bytes in their original order.
                            char[] chars = Encoding.UTF8.GetString(mSource.Data).ToCharArray();
                            Array.Reverse(chars);
                            return Encoding.UTF8.GetBytes(new string(chars));
                        }
                    case sSplitOnWord: {
                            string orig = Encoding.UTF8.GetString(mSource.Data);
                            // With the default pattern, "Hi there." splits into "Hi", " ",
                            // "there", ".", "" and reversed joins to ".there Hi". A malformed
                            // pattern is only rejected here, as SetValue stores it unchecked.
                            string[] parts = Regex.Split(orig, mDelimiterString);
                            string result = "";
                            Array.Reverse(parts);
                            for (int i = 0; i < parts.Length; i++) {
                                result = result + parts[i];
                            }

                            return Encoding.UTF8.GetBytes(result);
                        }
                }

                // Reached only if mSplitOnString is none of the three modes, which SetValue never
                // stores.
                throw new Exception("Reverse: Invalid reverse-on value: " + mSplitOnString);
            }
        }

        public event EventHandler InputChanged;

        /// <summary>
        /// Each accepted change raises InputChanged. A reverse-on value other than byte, char or
        /// delimiter throws without changing the mode; an unknown setting name also throws.
        /// </summary>
        public void SetValue(string name, string val) {
            switch (name) {
                case sDelimiterString:
                    mDelimiterString = val;
                    SourceChanged(this, null);
                    return;
                case sSplitOnString:
                    if (val == sSplitOnByte || val == sSplitOnChar || val == sSplitOnWord) {
                        mSplitOnString = val;
                        SourceChanged(this, null);
                    } else {
                        throw new Exception("The setting " + sSplitOnString + " must be one of " +
                            sSplitOnByte + ", " + sSplitOnChar + ", or " + sSplitOnWord + ".");
                    }
                    return;
            }

            throw new Exception("SlashEscapeDecode: Invalid name \"" + name + "\".");
        }
        public string GetValue(string name) {
            switch (name) {
                case sDelimiterString:
                    return mDelimiterString;
                case sSplitOnString:
                    return mSplitOnString;
            }

            throw new Exception("SlashEscapeDecode: Invalid name \"" + name + "\".");
        }

        public string GetDescription(string name) {
            switch (name) {
                case sDelimiterString:
                    return "A regular expression that is used to identify delimiters for " +
                        "splitting when " + sSplitOnString + " is set to the value \"" +
                        sSplitOnWord + "\".";
                case sSplitOnString:
                    return "Select the kind of reversal to apply.  Valid values are \"" +
                        sSplitOnByte + "\" for reversing byte by byte, \"" +
                        sSplitOnChar + "\" for reversing character by character, and \"" +
                        sSplitOnWord + "\" for reversing words split by the value of the " +
                        sDelimiterString + ".";
            }

            throw new Exception("SlashEscapeDecode: Invalid name \"" + name + "\".");
        }
        public string GetDefaultValue(string name) {
            switch (name) {
                case sDelimiterString:
                    return sDelimiterStringDefault;
                case sSplitOnString:
                    return sSplitOnByte;
            }

            throw new Exception("SlashEscapeDecode: Invalid name \"" + name + "\".");
        }
        /// <summary>
        /// Returns the setting names that GetValue, SetValue, GetDescription and GetDefaultValue
        /// accept.
        /// </summary>
        public IList GetAvailableValues() {
            ArrayList result = new ArrayList();
            result.Add(sDelimiterString);
            result.Add(sSplitOnString);

            return result;
        }

        /// <summary>
        /// Re-raises with this stage as sender, for both source changes and local setting changes.
        /// </summary>
        private void SourceChanged(object o, EventArgs e) {
            if (InputChanged != null) InputChanged(this, e);
        }
    }
}
