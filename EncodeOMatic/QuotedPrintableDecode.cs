/*
 * Decodes quoted-printable text: an "=XX" hex escape becomes one byte, a soft line break is
 * removed, and everything else is copied. A soft line break is '=' followed by CR and LF in either
 * order, or by a lone CR or LF. A configurable expression limits which decoded characters are
 * unescaped; an escape whose character does not match stays as literal text. Each read decodes the
 * whole source in non-strict mode, and the index translators measure decoded prefixes of the
 * source.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace EncodeOMatic
{
	/// <summary>
	/// QuotedPrintableDecode pipe.
	/// </summary>
	class QuotedPrintableDecode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible, IPipeTranslate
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
        /// Follows the source chain only while sources implement IDependant.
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
            // Unsubscribes the old source first; InputChanged fires even for null.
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
            throw new Exception("Drain not supported in QuotedPrintableDecode class.");
        }

        public byte[] Data
        {
            get
            {
				// Non-strict, so a stray '=' survives.
				return Translate(mSource.Data, false);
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
            // Only "decode" is accepted; an invalid pattern fails when Translate builds its Regex.
            switch (name)
            {
                case "decode":
                    mMatcherString = val;
                    SourceChanged(this, null);
                    break;
                default:
                    throw new Exception("QuotedPrintableDecode: Invalid name \"" + name + "\".");
            }
        }

        public string GetValue(string name)
        {
            switch (name)
            {
                case "decode":
                    return mMatcherString;
                default:
                    throw new Exception ("QuotedPrintableDecode: Invalid name \"" + name + "\".");
            }
        }

        public string GetDescription(string name)
        {
            switch (name)
            {
                case "decode":
                    return "A regular expression that is applied on a character by character basis.  Those characters which match the regular expression are decoded.";
                default:
                    throw new Exception ("QuotedPrintableDecode: Invalid name \"" + name + "\".");
            }
        }

        public string GetDefaultValue(string name)
        {
            switch (name)
            {
                case "decode":
                    // Matches every character, so every escape is decoded.
                    return ".*";
                default:
                    throw new Exception ("QuotedPrintableDecode: Invalid name \"" + name + "\".");
            }
        }

        public IList GetAvailableValues()
        {
            ArrayList arr = new ArrayList();

            arr.Add("decode");

            return arr;
        }

        //
        // IInvertible
        //
        public IInvertible Invert()
        {
            // The encoder gets this pipe's source and its expression as "encode".
            QuotedPrintableEncode enc = (QuotedPrintableEncode) new QuotedPrintableEncodeFactory().Create();
            enc.Source = Source;
            enc.SetValue("encode", GetValue("decode"));

            return enc;
        }

        //
        // IPipeTranslate
        //
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
			// The base is the decoded length of the first inputByteIndex bytes. With roundUp,
			// longer prefixes are decoded until one gives more output, and that length is
			// returned. Without roundUp, prefixes are shortened until the length drops below the
			// base, and the length just before the drop is returned. If no change is found, the
			// last length computed is returned.
			byte[] srcData = mSource.Data;

			if (inputByteIndex > srcData.Length)
				inputByteIndex = srcData.Length;

			int startIdx = Translate(srcData, 0, inputByteIndex, false).Length;
			int ret = startIdx;

			if (roundUp)
			{
				for (int i = inputByteIndex; i < mSource.Data.Length; i++)
				{
					ret = Translate(srcData, 0, i, false).Length;

					if (ret > startIdx)
						return ret;
				}
			}
			else
			{
				int prev = ret;

				for (int i = inputByteIndex; i > 0; i--)
				{
					ret = Translate(srcData, 0, i, false).Length;

					if (ret < startIdx)
						return prev;

					prev = ret;
				}
			}

			return ret;
        }

        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
			// Without roundUp, returns the shortest prefix length whose decoded length reaches
			// outputByteIndex. With roundUp, it scans down from the full length and returns one
			// past the first prefix whose decoded length is at most the index. It falls back to
			// the source length.
			byte[] srcData = mSource.Data;

			if (!roundUp)
			{
				for (int i = 0; i < srcData.Length; i++)
				{
					byte[] tmp = Translate (srcData, 0, i, false);

					if (tmp.Length >= outputByteIndex)
						return i;
				}
			}
			else
			{
				for (int i = srcData.Length; i > 0; i--)
				{
					byte[] tmp = Translate (srcData, 0, i, false);

					if (tmp.Length <= outputByteIndex)
						return i + 1;
				}
			}

			return srcData.Length;
        }

		private byte[] Translate(byte[] input, bool strict)
		{
			return Translate (input, 0, input.Length, strict);
		}
	
		private byte[] Translate(byte[] input, int startIdx, int endIdx, bool strict)
		{
			// An empty or reversed range yields an empty array.
			if (endIdx > startIdx)
			{
				// Read as ISO-8859-1, one char for each byte, so a range may end anywhere.
				string data = Encoding.GetEncoding("iso-8859-1").GetString(input, startIdx, endIdx - startIdx);
				string str = "";
				int i = 0;
				Regex mat = new Regex(mMatcherString);

				while (i < data.Length)
				{
					if (data[i] == '=')
					{
						// Soft breaks are tested before escapes. "=\r\n" consumes 3 chars, but
						// "=\n\n" consumes only 2 and leaves the second LF as text.
						if (IsQuotedPrintableSoftNewline(data, i))
						{
							i += GetQuotedPrintableSoftNewlineLength(data, i);
						}
						else if (IsQuotedPrintableEncodedCharacter(data, i))
						{
							// The decoded character is tested as a one-character string.
							if (mat.IsMatch("" + StringToChar(data, i)))
							{
								// Values 0x80-0xFF become chars U+0080-U+00FF and then that one
								// byte: "=E9" gives E9.
								str += StringToChar(data, i);
								i += "=XX".Length;
							}
							else
							{
								// Only the '=' is copied here; the two hex digits are copied as
								// plain chars on later passes.
								str += data[i];
								i++;
							}
						}
						else if (strict)
							i++;
						else
						{
							str += data[i];
							i++;
						}
					}
					else
					{
						str += data[i];
						i++;
					}
				}

				// All chars are at most U+00FF, so each maps back to one byte.
				return Encoding.GetEncoding("iso-8859-1").GetBytes(str);
			}
			else
				return new byte[0];
		}

        private void SourceChanged(object o, EventArgs e)
        {
            if (InputChanged != null)
                InputChanged(this, e);
        }

		/// <summary>
		/// The first form needs two different line-end chars after '=', CRLF or LFCR; the second
		/// takes a single CR or LF.
		/// </summary>
		private bool IsQuotedPrintableSoftNewline(string str, int idx)
		{
			if (str.Length - idx >= "=\r\n".Length &&
				str[idx] == '=' &&
				(str[1 + idx] == '\r' || str[1 + idx] == '\n') &&
				(str[2 + idx] == '\n' || str[2 + idx] == '\r') &&
				str[1 + idx] != str[2 + idx])
				return true;
			else if (str.Length - idx >= "=\r".Length &&
				str[idx] == '=' &&
				(str[1 + idx] == '\r' || str[1 + idx] == '\n'))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Mirrors IsQuotedPrintableSoftNewline; callers check that first, so -1 is not reached
		/// from Translate.
		/// </summary>
		private int GetQuotedPrintableSoftNewlineLength(string str, int idx)
		{
			if (str.Length - idx >= "=\r\n".Length &&
				str[idx] == '=' &&
				(str[1 + idx] == '\r' || str[1 + idx] == '\n') &&
				(str[2 + idx] == '\n' || str[2 + idx] == '\r') &&
				str[1 + idx] != str[2 + idx])
				return "=\r\n".Length;
			else if (str.Length - idx >= "=\r".Length &&
				str[idx] == '=' &&
				(str[1 + idx] == '\r' || str[1 + idx] == '\n'))
				return "=\r".Length;
			else
				return -1;
		}

		/// <summary>
		/// Hex digits of either case count: "=e9" is an escape.
		/// </summary>
		private bool IsQuotedPrintableEncodedCharacter(string str, int idx)
		{
			if (str.Length - idx >= "=XX".Length &&
				str[idx] == '=' &&
				HexCharToInt(str[1 + idx]) != -1 &&
				HexCharToInt(str[2 + idx]) != -1)
				return true;
			else
				return false;
		}

		private char StringToChar(string str, int idx)
		{
			// "=E9" gives 14 * 16 + 9 = 233, U+00E9; only valid after
			// IsQuotedPrintableEncodedCharacter returned true.
			return (char) (HexCharToInt(str[1 + idx]) * 16 + HexCharToInt(str[2 + idx]));
		}

		/// <summary>
		/// -1 marks a non-hex char.
		/// </summary>
		private int HexCharToInt(char chr)
		{
			if (chr >= 'a' && chr <= 'f')
				return chr - 'a' + 0xA;
			else if (chr >= 'A' && chr <= 'F')
				return chr - 'A' + 0xA;
			else if (chr >= '0' && chr <= '9')
				return chr - '0';
			else
				return -1;
		}

        private string mMatcherString;
        /// <summary>
        /// Kept so the Source setter removes the same handler it added.
        /// </summary>
        private EventHandler mEventHandler;
        private IPipeFactory mFactory;

		public QuotedPrintableDecode(IPipeFactory factory)
		{
            // The factory given here is what GetFactory returns.
            mMatcherString = GetDefaultValue("decode");
            mEventHandler = new EventHandler(SourceChanged);
            mFactory = factory;
		}
	}
}
