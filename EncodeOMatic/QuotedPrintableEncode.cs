using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace EncodeOMatic
{
	/// <summary>
	/// QuotedPrintableEncode pipe.
	/// </summary>
	class QuotedPrintableEncode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible, IPipeTranslate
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
        /// True when the input is this pipe's source or sits anywhere further up the chain of
        /// sources.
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
            set
            {
                // Unhook from the old source before hooking the new one, so only the current
                // source can raise this pipe's change notification.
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
            throw new Exception("Drain not supported in QuotedPrintableEncode class.");
        }

        public byte[] Data
        {
            get
            {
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
            switch (name)
            {
                case "encode":
                    mMatcherString = val;
                    SourceChanged(this, null);
                    break;
                default:
                    throw new Exception("QuotedPrintableEncode: Invalid name \"" + name + "\".");
            }
        }

        public string GetValue(string name)
        {
            switch (name)
            {
                case "encode":
                    return mMatcherString;
                default:
                    throw new Exception ("QuotedPrintableEncode: Invalid name \"" + name + "\".");
            }
        }

        public string GetDescription(string name)
        {
            switch (name)
            {
                case "encode":
                    return "A regular expression that is applied on a character by character basis.  Those characters which match the regular expression are encoded.";
                default:
                    throw new Exception ("QuotedPrintableEncode: Invalid name \"" + name + "\".");
            }
        }

        public string GetDefaultValue(string name)
        {
            switch (name)
            {
                case "encode":
					// Avoid certain chars because they cause quotedprintable encode confusion.
                    return "[^a-zA-Z0-9 \\t\\n\\r\\'\\(\\)\\+\\,\\-\\.\\/\\:\\?]";
                default:
                    throw new Exception ("QuotedPrintableEncode: Invalid name \"" + name + "\".");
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
            // The decoder reads the same source as this pipe and takes over the same pattern.
            QuotedPrintableDecode dec = (QuotedPrintableDecode) new QuotedPrintableDecodeFactory().Create();
            dec.Source = Source;
            dec.SetValue("decode", GetValue("encode"));

            return dec;
        }

        //
        // IPipeTranslate
        //
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
			// Soft line breaks in the prefix count toward the returned length.
			byte[] srcData = mSource.Data;

			if (roundUp)
				inputByteIndex++;

			if (inputByteIndex > srcData.Length)
				inputByteIndex = srcData.Length;

			return Translate(srcData, 0, inputByteIndex).Length;
        }

        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
			// The same prefix search as in PercentEncode, bounded by index / 6 + 1 and index + 3:
			// an input byte gives at most 6 bytes, an escape and the soft line break before it.
			byte[] srcData = mSource.Data;
			int maxIdx = Data.Length;

			if (outputByteIndex + 3 < maxIdx)
				maxIdx = outputByteIndex + 3;

			if (outputByteIndex > maxIdx)
				outputByteIndex = maxIdx;

			for (int i = outputByteIndex / 6 + 1; i < maxIdx; i++)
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
			// Built from the current pattern on every call; an invalid pattern throws here.
			Regex mat = new Regex(mMatcherString);
			int lineLen = 0;
			bool isTrailingBlank = false;

			for (int i = startIdx; i < endIdx && i < data.Length; i++)
			{
				// Starts a soft line break before the current byte in two cases. One is when a CR
				// or LF follows a literal space or tab, so the blank does not end a line. The
				// other is when the line already holds more than 73 characters, or 73 before a byte
				// to encode. 25 encoded bytes reach 75 characters, so with the '=' a line holds at
				// most 76.
				if ((isTrailingBlank &&
					(data[i] == '\r' || data[i] == '\n')) ||
					lineLen > (mat.IsMatch("" + (char) data[i]) ? 72 : 73))
				{
					// Line too long.
					str += '=';
					str += '\r';
					str += '\n';
					// The break itself is not counted toward the new line.
					lineLen = 0;
				}

				if (mat.IsMatch("" + (char) data[i]))
				{
					str += QuotedPrintableEncodeCharacter(data[i]);
					lineLen += 3;
				}
				else
				{
					str += (char) data[i];
					// Updated only for literal bytes; an encoded byte leaves it as it was.
					isTrailingBlank = (data[i] == ' ' || data[i] == '\t');

					// Only a literal CR or LF restarts the count; an encoded one adds 3 like any
					// other escape.
					if (data[i] == '\n' || data[i] == '\r')
						lineLen = 0;
					else
						lineLen++;
				}
			}

			// Each char stands for one byte, so ISO-8859-1 gives literal bytes 0x80-0xFF back as
			// they were.
			return Encoding.GetEncoding("iso-8859-1").GetBytes(str);
		}

		private string QuotedPrintableEncodeCharacter(byte chr)
		{
            if (chr < 0 || chr > 0xFF)
                throw new Exception("QuotedPrintableEncode.QuotedPrintableEncodeCharacter: chr must be in the range [0x00, 0xFF]");

            // 0x3D gives "=3D", with the hex digits in uppercase.
            return "=" + IntToHexChar(chr / 16) + IntToHexChar(chr % 16);
		}

        private char IntToHexChar(int val)
        {
            if (val >= 0x0 && val <= 0x9)
                return (char) (val + '0');
            else if (val >= 0xA && val <= 0xF)
                return (char) (val - 0xA + 'A');

            throw new Exception("QuotedPrintableEncode.IntToHexChar: val must be in [0x00, 0x10)");
        }

        private void SourceChanged(object o, EventArgs e)
        {
            if (InputChanged != null)
                InputChanged(this, e);
        }

        private string mMatcherString;
        private EventHandler mEventHandler;
        private IPipeFactory mFactory;

		public QuotedPrintableEncode(IPipeFactory factory)
		{
            mMatcherString = GetDefaultValue("encode");
            mEventHandler = new EventHandler(SourceChanged);
            mFactory = factory;
		}
	}
}
