/*
 * Shifts the source's data by a configurable distance, either per byte, per UTF-16 character of
 * the UTF-8 decoded text, or over ASCII letters only. Output is recomputed from the source on each
 * Data read. Changing the source or a setting raises InputChanged so downstream stages re-read.
 * Invert builds a second stage over the same source with the distance negated.
 */
namespace EncodeOMatic {
    using System;
    using System.Text;
    using System.Collections;
    using System.Web;

    internal class ROT : IInput, IOutput, ICreated, IDependant, IInvertible, IConfigurable {
        private const string sDistanceString = "distance";
        private const string sDistanceStringDefault = "13";

        private const string sRotateOnString = "rotate-on";
        private const string sRotateOnStringDefault = "alphabet";

        private const string sRotateOnByte = "byte";
        private const string sRotateOnChar = "char";
        private const string sRotateOnAlpha = "alphabet";

        /// <summary>
        /// Current upstream stage; Data reads it on every access, so it must be set before Data is
        /// read.
        /// </summary>
        IInput mSource;
        /// <summary>
        /// Kept as one delegate instance so the Source setter can unsubscribe exactly the handler
        /// it subscribed.
        /// </summary>
        EventHandler mEventHandler;
        IPipeFactory mFactory;

        /// <summary>
        /// Stored as text and parsed only when Data is read, so SetValue accepts any string for the
        /// distance.
        /// </summary>
        string mDistanceString = sDistanceStringDefault;
        string mRotateOnString = sRotateOnStringDefault;

        public ROT(IPipeFactory factory) {
            mEventHandler = new EventHandler(SourceChanged);
            mFactory = factory;
        }
        public IPipeFactory GetFactory() {
            return mFactory;
        }

        public IInvertible Invert() {
            // The copy comes from a fresh ROTFactory rather than mFactory, and it starts with the
            // default settings.
            ROT rot = (ROT)new ROTFactory().Create();

            rot.Source = Source;

            int iDist;
            // Settings are copied only when the distance parses; otherwise the copy keeps the
            // defaults 13 and alphabet. A distance of 13 becomes -13, which shifts each value
            // back.
            if (int.TryParse(GetValue(sDistanceString), out iDist)) {
                rot.SetValue(sDistanceString, (-iDist) + "");
                rot.SetValue(sRotateOnString, GetValue(sRotateOnString));
            }

            return rot;
        }

        /// <summary>
        /// Recurses up the chain of sources, so this is true when input is anywhere upstream, not
        /// only the direct source.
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
                if (mSource != null) {
                    mSource.InputChanged -= mEventHandler;
                }

                mSource = value;

                if (mSource != null) {
                    mSource.InputChanged += mEventHandler;
                }

                // Notifies listeners even when the new source is null or the same as before.
                SourceChanged(this, null);
            }
        }

        public long Drain() { throw new Exception("Drain not supported in ROT class."); }

        public byte[] Data {
            get {
                switch (mRotateOnString) {
                    case sRotateOnByte: {
                            byte[] bytes = (byte[])mSource.Data.Clone();
                            // TryParse sets dist to 0 when the distance text doesn't parse, so the
                            // bytes pass through unchanged.
                            int dist = 0; int.TryParse(GetValue(sDistanceString), out dist);
                            for (int i = 0; i < bytes.Length; i++) {
                                int temp = bytes[i];
                                // C# % keeps the sign of the dividend, so a negative sum is
                                // wrapped into 0..255 on the next line: byte 5 with distance -13
                                // gives -8, then 248.
                                temp += dist; temp %= 256;
                                if (temp < 0) temp += 256;

                                bytes[i] = (byte)temp;
                            }

                            return bytes;
                        }
                    case sRotateOnChar: {
                            // Shifts UTF-16 code units modulo 65536 and re-encodes, so the
                            // output's byte length can differ from the input's.
                            char[] chars = Encoding.UTF8.GetString(mSource.Data).ToCharArray();
                            int dist = 0; int.TryParse(GetValue(sDistanceString), out dist);
                            for (int i = 0; i < chars.Length; i++) {
                                int temp = chars[i];
                                temp += dist; temp %= 65536;
                                if (temp < 0) temp += 65536;
                                chars[i] = (char)temp;
                            }
                            return Encoding.UTF8.GetBytes(new string(chars));
                        }
                    case sRotateOnAlpha: {
                            char[] chars = Encoding.UTF8.GetString(mSource.Data).ToCharArray();
                            int dist = 1; int.TryParse(GetValue(sDistanceString), out dist);
                            for (int i = 0; i < chars.Length; i++) {
                                chars[i] = rotAlpha(chars[i], dist);
                            }
                            return Encoding.UTF8.GetBytes(new string(chars));
                        }
                }

                // Reached only if mRotateOnString holds none of the three modes, which SetValue
                // refuses to store.
                throw new Exception("ROT: Invalid rotate-on value: " + mRotateOnString);
            }
        }
        /// <summary>
        /// Only a-z and A-Z change, each wrapping within its own case; all else passes through.
        /// Example: 'y' with 13 gives (24+13)%26 = 11, 'l'; 'b' with -3 gives -2, wrapped to 24,
        /// 'y'.
        /// </summary>
        private char rotAlpha(char alpha, int dist) {
            int result = 0;
            if (alpha >= 'a' && alpha <= 'z') {
                result = ((alpha - 'a') + dist) % 26;
                if (result < 0) result += 26;
                return (char)(result + 'a');
            } else if (alpha >= 'A' && alpha <= 'Z') {
                result = ((alpha - 'A') + dist) % 26;
                if (result < 0) result += 26;
                return (char)(result + 'A');
            } else
                return alpha;
        }

        public event EventHandler InputChanged;

        /// <summary>
        /// Each accepted change raises InputChanged. A rotate-on value outside byte, char and
        /// alphabet throws and leaves the mode unchanged; an unknown name also throws.
        /// </summary>
        public void SetValue(string name, string val) {
            switch (name) {
                case sDistanceString:
                    mDistanceString = val;
                    SourceChanged(this, null);
                    return;
                case sRotateOnString:
                    if (val == sRotateOnByte || val == sRotateOnChar || val == sRotateOnAlpha) {
                        mRotateOnString = val;
                        SourceChanged(this, null);
                    } else {
                        throw new Exception("The setting " + sRotateOnString + " must be one of " +
                            sRotateOnByte + ", " + sRotateOnChar + ", or " + sRotateOnAlpha + ".");
                    }
                    return;
            }

            throw new Exception("ROT: Invalid name \"" + name + "\".");
        }
        public string GetValue(string name) {
            switch (name) {
                case sDistanceString:
                    return mDistanceString;
                case sRotateOnString:
                    return mRotateOnString;
            }

            throw new Exception("ROT: Invalid name \"" + name + "\".");
        }

        public string GetDescription(string name) {
            switch (name) {
                case sDistanceString:
                    return "A positive or negative integer to offset each value.";
                case sRotateOnString:
                    return "Select the kind of rotation to apply.  Valid values are \"" +
                        sRotateOnByte + "\" for rotating byte by byte, \"" +
                        sRotateOnChar + "\" for rotating character by character, and \"" +
                        sRotateOnAlpha + "\" for rotating over US-ASCII alphabet characters.";
            }

            throw new Exception("ROT: Invalid name \"" + name + "\".");
        }
        public string GetDefaultValue(string name) {
            switch (name) {
                case sDistanceString:
                    return sDistanceStringDefault;
                case sRotateOnString:
                    return sRotateOnAlpha;
            }

            throw new Exception("ROT: Invalid name \"" + name + "\".");
        }
        public IList GetAvailableValues() {
            ArrayList result = new ArrayList();
            result.Add(sDistanceString);
            result.Add(sRotateOnString);

            return result;
        }

        /// <summary>
        /// Forwards the event with this stage as sender, whether it came from the source or from a
        /// local setting change.
        /// </summary>
        private void SourceChanged(object o, EventArgs e) {
            if (InputChanged != null) InputChanged(this, e);
        }
    }
}
