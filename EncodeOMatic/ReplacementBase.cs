namespace EncodeOMatic {
    using System;
    using System.Text;
    /// <summary>
    /// Base class for inherited classes that want to just replace portions of the data.
    /// It does an expensive character by charatcer operation to find the real mapping
    /// of bytes between the input and output.
    /// </summary>
    internal abstract class ReplacementBase : IInput, IOutput, ICreated, IPipeTranslate, IDependant {
        protected IInput mSource;
        protected EventHandler mEventHandler;
        protected IPipeFactory mFactory;

        /// <summary>
        /// Determines if ConvertString needs more information.  (For example, if we don't have 2 characters, don't do the convert.)
        /// </summary>
        protected abstract bool NeedMoreString(string str, int startIdx, int length);

        /// <summary>
        /// Converts input from startIdx to startIdx+length into the resulting string.
        /// </summary>
        /// <param name="input">The string input.</param>
        /// <param name="startIdx">The index into the input string to start the conversion.</param>
        /// <param name="length">The length to use from the start index.</param>
        protected abstract string ConvertString(string input, int startIdx, int length);

        /// <summary>
        /// Subclasses supply only ConvertString; Data and every nonzero translation reconvert the
        /// entire source on each call.
        /// </summary>
        public ReplacementBase(IPipeFactory factory) {
            mEventHandler = new EventHandler(SourceChanged);
            mFactory = factory;
        }
        public IPipeFactory GetFactory() {
            return mFactory;
        }

        public bool HasSource(IInput input) {
            IDependant dependant = mSource as IDependant;
            // Follows the chain through IDependant sources; a source that does not implement
            // IDependant ends the search.
            return HasDirectSource(input) || (dependant != null && dependant.HasSource(input));
        }
        public bool HasDirectSource(IInput input) {
            return mSource == input;
        }

        public IInput Source {
            get { return mSource; }
            set {
                // Detach first so the old source stops forwarding its changes here.
                if (mSource != null) {
                    mSource.InputChanged -= mEventHandler;
                }

                mSource = value;

                if (mSource != null) {
                    mSource.InputChanged += mEventHandler;
                }

                // Raised on every assignment, even of the same source, with null event args.
                SourceChanged(this, null);
            }
        }

        public long Drain() { throw new Exception("Drain not supported in HexDecode class."); }


        // Translation functions.
        /// ************************************************************************
        /// <summary>
        /// Returns the exact output byte that would be produced by pretending the
        /// specified input byte is the last one in our stream. This differs from
        /// the linear method because 1) our output could be compressed relative to
        /// the input, and 2) the last input we received may have been only a few
        /// characters of a longer string.
        /// </summary>
        /// <param name="inputByteIndex">Index in this pipeline's Input data</param>
        /// <param name="roundUp">Optional. If true, we ensure that the
        /// returned index includes any Output bytes produced by the specified
        /// Input byte. For example, we're asking, "What the final compressed output byte that would
        /// be produced after entering inputByteIndex?"
        ///
        /// If roundUp = false, we return the output byte that would be produced by
        /// the input byte just before inputByteIndex. For example, "what is the compressed
        /// output byte just before decompressing the specified compressed input byte?"
        /// </param>
        /// <returns>Index into this pipeline's Output data</returns>
        /// ************************************************************************
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp) {
            // roundUp includes the byte at inputByteIndex: index 3 becomes a 4-byte prefix.
            if (roundUp) inputByteIndex++;

            // An empty or negative prefix maps to output 0 without reading the source.
            if (inputByteIndex <= 0) {
                return 0;
            } else {
                byte[] input = mSource.Data;
                string convert = Encoding.UTF8.GetString(input);
                string fullOutput = ConvertString(convert, 0, convert.Length);
                byte[] converted = Encoding.UTF8.GetBytes(fullOutput);

                // After any roundUp increment, inputByteIndex must not exceed the source length,
                // or GetString throws; the prefix may end inside a multi-byte character.
                string temp = Encoding.UTF8.GetString(input, 0, inputByteIndex);
                string tempOutput = ConvertString(temp, 0, temp.Length);
                byte[] tempEmbedded = Encoding.UTF8.GetBytes(tempOutput);

                // Capped by both lengths so the scan below stays inside both arrays.
                int iMatch = Math.Min(tempEmbedded.Length, converted.Length);

                // Steps back until the byte at position iMatch-1 is equal in both outputs; 0 if no
                // position matches.
                while (iMatch > 0 && converted[iMatch - 1] != tempEmbedded[iMatch-1]) {
                    iMatch--;
                }

                return iMatch;
            }
        }

        /// ************************************************************************
        /// <summary>
        /// Returns the exact input byte that would be consumed by pretending the
        /// specified output byte is the last one we have produced. For example, SlashEscapeEncode
        /// would say that outputByteIndex 10 corresponds to inputByteIndex 9. This differs from
        /// the linear method because 1) our output could be compressed relative to
        /// the input, and 2) the last input we received may have been only a few
        /// characters of a longer string.

        /// </summary>
        /// <param name="outputByteIndex">Index in this pipeline's Output data</param>
        /// <param name="roundUp">Optional. If true, we ensure that the
        /// returned index includes the source of the specified Output bytes. For example, we're
        /// asking, "What is the smallest Input index needed to produce the specified
        /// Output index?"
        ///
        /// If roundUp = false, we return the minimum input index we need to produce
        /// the specified output byte. For example, "what is the smallest compressed
        /// index needed to produce the specified decompressed input index?"
        /// </param>
        /// <returns>Index into this pipeline's Input data</returns>
        /// ************************************************************************
        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp) {
            // Output 0 maps to input 0 for either roundUp value.
            if (outputByteIndex == 0) return 0;
            else {
                byte[] encodeInput = mSource.Data;
                string temp = Encoding.UTF8.GetString(encodeInput);
                string convertTemp = ConvertString(temp, 0, temp.Length);
                byte[] encodeOutput = Encoding.UTF8.GetBytes(convertTemp);

                // outputByteIndex must not exceed the converted length, or Array.Copy throws.
                byte[] begin = new byte[outputByteIndex];
                Array.Copy(encodeOutput, begin, outputByteIndex);
                string beginStr = Encoding.UTF8.GetString(begin);

                byte[] currArray = encodeInput;
                string currStr = Encoding.UTF8.GetString(currArray);
                // If even the full input fails to match, the loop never runs and both results are
                // the source length.
                byte[] currMinimum = currArray;
                // Drops one character from the end while the conversion still starts with the
                // wanted output; currMinimum ends as the shortest match, currArray one character
                // shorter. With a converter doubling each character, "abc" gives "aabbcc"; index 3
                // wants "aab"; "abc" and "ab" match, "a" fails, so roundUp gives 2, otherwise 1.
                while (ConvertString(currStr, 0, currStr.Length).StartsWith(beginStr)) {
                    currStr = currStr.Substring(0, currStr.Length - 1);
                    currMinimum = currArray;
                    currArray = Encoding.UTF8.GetBytes(currStr);
                }

                return roundUp ? currMinimum.Length : currArray.Length;
            }
        }

        public byte[] Data {
            get {
                // The translation methods decode with Encoding.UTF8 instead of
                // StreamPipe.ConvertToUtf8.
                string utf8Str = StreamPipe.ConvertToUtf8(mSource.Data);
                string convertStr = ConvertString(utf8Str, 0, utf8Str.Length);
                return Encoding.UTF8.GetBytes(convertStr);
            }
        }

        public event EventHandler InputChanged;

        protected void SourceChanged(object o, EventArgs e) {
            if (InputChanged != null) InputChanged(this, e);
        }
    }
}
