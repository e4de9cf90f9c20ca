/*
 * Percent-encodes each source byte whose one-character string matches a configurable regular
 * expression, writing it as '%' and two uppercase hex digits and copying other bytes unchanged.
 * Nothing is cached: each read of Data re-encodes the whole current source. Changing Source or the
 * "encode" setting raises InputChanged, and a subscription forwards the source's own change
 * events, so downstream pipes know to re-read. The index translators map positions by encoding
 * prefixes of the source and measuring their length.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace EncodeOMatic
{
	/// <summary>
	/// PercentEncode pipe.
	/// </summary>
	class PercentEncode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible, IPipeTranslate
	{
        //
        // IInput
        //
        IInput mSource;

        public IPipeFactory GetFactory()
        {
            return mFactory;
        }

        /// <summary>
        /// True if input is the direct source or sits further upstream; the search follows sources
        /// only while they implement IDependant.
        /// </summary>
        public bool HasSource(IInput input)
        {
            if (HasDirectSource(input))
                return true;
            IDependant dep = mSource as IDependant;
            return dep != null && dep.HasSource(input);
        }

        public bool HasDirectSource(IInput input)
        {
            return (mSource == input);
        }

        public IInput Source
        {
            get
            {
                return mSource;
            }
            // The old source is unsubscribed before replacement so it stops notifying this pipe;
            // InputChanged fires even when the new value is null or unchanged.
            set
            {
                if (mSource != null)
                {
                    mSource.InputChanged -= mEventHandler;
                }

                mSource = value;

                if (mSource != null)
                {
                    mSource.InputChanged += mEventHandler;
                }

                SourceChanged(this, null);
            }
        }

        public long Drain()
        {
            throw new Exception("Drain not supported in PercentEncode class.");
        }

        public byte[] Data
        {
            get
            {
                // Needs a source set first.
                return Translate(mSource.Data);
            }
        }
        
        //
        // IOutput
        //
        public event EventHandler InputChanged;

        //
        // IConfigurable
        //
        public void SetValue(string name, string val)
        {
            // Only "encode" is accepted; the pattern is not checked here, so an invalid expression
            // fails later, when Translate builds its Regex.
            switch (name)
            {
                case "encode":
                    mMatcherString = val;
                    SourceChanged(this, null);
                    break;
                default:
                    throw new Exception("PercentEncode: Invalid name \"" + name + "\".");
            }
        }

        public string GetValue(string name)
        {
            switch (name)
            {
                case "encode":
                    return mMatcherString;
                default:
                    throw new Exception ("PercentEncode: Invalid name \"" + name + "\".");
            }
        }

        public string GetDescription(string name)
        {
            switch (name)
            {
                case "encode":
                    return "A regular expression that is applied on a character by character basis.  Those characters which match the regular expression are encoded.";
                default:
                    throw new Exception ("PercentEncode: Invalid name \"" + name + "\".");
            }
        }

        public string GetDefaultValue(string name)
        {
            switch (name)
            {
                case "encode":
                    // ".*" matches any string, even an empty one, so by default every byte is
                    // encoded: "A1" becomes "%41%31".
                    return ".*";
                default:
                    throw new Exception ("PercentEncode: Invalid name \"" + name + "\".");
            }
        }

        public IList GetAvailableValues()
        {
            ArrayList arr = new ArrayList();

            arr.Add("encode");

            return arr;
        }

        //
        // IInvertible
        //
        public IInvertible Invert()
        {
            // The decoder gets this pipe's source and its expression under the name "decode"; this
            // pipe keeps its own wiring.
            PercentDecode dec = (PercentDecode) new PercentDecodeFactory().Create();
            dec.Source = Source;
            dec.SetValue("decode", GetValue("encode"));

            return dec;
        }

        //
        // IPipeTranslate
        //
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
			// The result is the encoded length of the first inputByteIndex bytes; roundUp adds one
			// more byte, pointing past its output. Default expression, index 2: 6, or 9 with
			// roundUp.
			byte[] srcData = mSource.Data;

			if (roundUp)
				inputByteIndex++;

			if (inputByteIndex > srcData.Length)
				inputByteIndex = srcData.Length;

			return Translate(srcData, 0, inputByteIndex).Length;
        }

        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
			// Finds the shortest prefix whose encoding passes outputByteIndex; that prefix ends in
			// the byte holding the index, returned as i - 1, or i with roundUp. Starting at index
			// / 3 + 1 skips prefixes too short to pass, since a byte gives at most 3 output bytes.
			// The cap of index + 3 holds because each byte gives at least one. With every byte
			// encoded and index 4, i = 2 gives 6 > 4, so the result is 1, or 2 with roundUp.
			byte[] srcData = mSource.Data;
			int maxIdx = Data.Length;

			if (outputByteIndex + 3 < maxIdx)
				maxIdx = outputByteIndex + 3;

			if (outputByteIndex > maxIdx)
				outputByteIndex = maxIdx;

			for (int i = outputByteIndex / 3 + 1; i < maxIdx; i++)
			{
				byte[] tmp = Translate (srcData, 0, i);

				if (tmp.Length > outputByteIndex)
					return i - (roundUp ? 0 : 1);
			}

			// No prefix passes an index at or past the end, which falls in the last input byte.
			return srcData.Length - (roundUp ? 0 : 1);
        }

		private byte[] Translate(byte[] data)
		{
			return Translate (data, 0, data.Length);
		}
	
		private byte[] Translate(byte[] data, int startIdx, int endIdx)
		{
			string str = "";
			// Built on each call from the current expression; an empty or out-of-range span yields
			// an empty array.
			Regex mat = new Regex(mMatcherString);

			for (int i = startIdx; i < endIdx && i < data.Length; i++)
			{
				// The byte is cast to the char with the same code, so the expression sees U+0000
				// to U+00FF.
				if (mat.IsMatch("" + (char) data[i]))
					str += PercentEncodeCharacter(data[i]);
				else
					str += (char) data[i];
			}

			// Each char stands for one byte, so ISO-8859-1 gives unencoded bytes 0x80-0xFF back as
			// they were.
			return Encoding.GetEncoding("iso-8859-1").GetBytes(str);
		}

		private string PercentEncodeCharacter(byte chr)
		{
            if (chr < 0 || chr > 0xFF)
                throw new Exception("PercentEncode.PercentEncodeCharacter: chr must be in the range [0x00, 0xFF]");

            // High nibble first: 0xE9 gives 14 and 9, so "%E9".
            return "%" + IntToHexChar(chr / 16) + IntToHexChar(chr % 16);
		}

        private char IntToHexChar(int val)
        {
            if (val >= 0x0 && val <= 0x9)
                return (char) (val + '0');
            else if (val >= 0xA && val <= 0xF)
                return (char) (val - 0xA + 'A');

            throw new Exception("PercentEncode.IntToHexChar: val must be in [0x00, 0x10)");
        }

        /// <summary>
        /// Forwards changes with this pipe as sender; e is null when called directly.
        /// </summary>
        private void SourceChanged(object o, EventArgs e)
        {
            if (InputChanged != null)
                InputChanged(this, e);
        }

        private string mMatcherString;
        /// <summary>
        /// One delegate instance is kept so the Source setter removes the same handler it added.
        /// </summary>
        private EventHandler mEventHandler;
        private IPipeFactory mFactory;

		public PercentEncode(IPipeFactory factory)
		{
            // The factory given here is what GetFactory returns.
            mMatcherString = GetDefaultValue("encode");
            mEventHandler = new EventHandler(SourceChanged);
            mFactory = factory;
		}
	}
}
