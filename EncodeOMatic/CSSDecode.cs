using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;

namespace EncodeOMatic
{
	[Serializable]
	public class CSSDecodeFactory : IPipeFactory
	{
		/////////////////////////////////////////////////////////////////////////
		// Public Methods
        public string GetName() { return "cssdecode"; }
        public string GetShortDescription() { return "CSS Decode"; }
        public string GetDescription() { return "CSS decodes css-encoded characters."; }
        public ICreated Create() { return new CSSDecode(this); }
		public bool HasCreated(ICreated o) { return (o is CSSDecode); }
		public bool CanCreate() { return true; }
	};

	/// <summary>
	/// Escapes each character that matches a configurable regular expression as a CSS escape and
	/// passes the others through unchanged. Data is recomputed from the source on every read.
	/// </summary>
	internal class CSSEncode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible, IPipeTranslate
	{
		IInput mSource;
		string mMatcherString;
		EventHandler mEventHandler;
		IPipeFactory mFactory;

		/////////////////////////////////////////////////////////////////////////
		// Constructor/deconstructor
        public CSSEncode(IPipeFactory factory)
		{
            mMatcherString = GetDefaultValue("encode");
			mEventHandler = new EventHandler(SourceChanged);
			mFactory = factory;
		}

		/////////////////////////////////////////////////////////////////////////
		// Public Methods
		public IPipeFactory GetFactory() { return mFactory; }
		public bool HasSource(IInput input) 
		{ 
			IDependant d = mSource as IDependant;
			return (HasDirectSource(input) || (d != null && d.HasSource(input)));
		}
		public bool HasDirectSource(IInput input) { return (mSource == input); }
		public IInput Source 
		{
			get { return mSource; }
			// The old source is unhooked first so that, once replaced, it can no longer raise this
			// pipe's InputChanged.
			set 
			{ 
				// Remove event handler if it exists.
				if (mSource != null)
				{
					mSource.InputChanged -= mEventHandler;
				}

				mSource = value;

				// Add event handler if it exists.
				if (mSource != null)
				{
					mSource.InputChanged += mEventHandler;
				}

				// Call event manually since we just changed it.
				SourceChanged(this, null);
			} 
		}
		public long Drain() { throw new Exception("Drain not supported in CSSEncode class."); }
		public byte[] Data { get { return Translate(mSource.Data); } }
		public event EventHandler InputChanged;

		/////////////////////////////////////////////////////////////////////////
		// Configurable Implementation
		public void SetValue(string name, string val)
		{
			switch (name)
			{
                case "encode":
					mMatcherString = val;
					// A new pattern changes the output, so dependents are told, just as when the
					// source changes.
					SourceChanged(this, null);
					break;
				default: throw new Exception("CSSEncode: Invalid name \"" + name + "\".");
			}
		}
		public string GetValue(string name)
		{
			switch (name)
			{
                case "encode": return mMatcherString;
				default: throw new Exception("CSSEncode: Invalid name \"" + name + "\".");
			}
		}
		public string GetDescription(string name)
		{
			switch (name)
			{
                case "encode": return "A regular expression that is applied on a character by character basis.  Those characters which match the regular expression are encoded.";
				default: throw new Exception("CSSEncode: Invalid name \"" + name + "\".");
			}
		}
		public string GetDefaultValue(string name)
		{
			switch (name)
			{
                // Leaves letters, digits, space, tab, CR, LF and ' ( ) + , - . / : ? as they are,
                // and escapes every other character.
                case "encode": return "[^a-zA-Z0-9 \\t\\n\\r\\'\\(\\)\\+\\,\\-\\.\\/\\:\\?]";
				default: throw new Exception("CSSEncode: Invalid name \"" + name + "\".");
			}
		}
		public IList GetAvailableValues()
		{
			ArrayList arr = new ArrayList();
            arr.Add("encode");
			return arr;
		}

		/////////////////////////////////////////////////////////////////////////
		// IInvertible Implementation
		public IInvertible Invert()
		{
			// The decoder reads the same source and takes this pattern as its "decode" value.
			CSSDecode output = (CSSDecode)(new CSSDecodeFactory().Create());
			output.Source = Source;
			output.SetValue("decode", GetValue("encode"));
			return output;
		}

		/////////////////////////////////////////////////////////////////////////
		// IPipeTranslate Implementation
		public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
		{
			byte[] data = mSource.Data;
			if (roundUp) inputByteIndex++;

			if (inputByteIndex > data.Length)
				inputByteIndex = data.Length;

			// The output position is the encoded length of the characters in the first
			// inputByteIndex bytes; a character cut by the index counts only when rounding up.
			// With the default pattern, "a$" encodes to "a\000024", so index 2 maps to 8.
			return Translate(data, 0, System.Text.Encoding.UTF8.GetDecoder().GetCharCount(data, 0, inputByteIndex, roundUp)).Length;
		}

		public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
		{
			byte[] data = mSource.Data;
			int dataLength = Data.Length;

			if (outputByteIndex + 3 < dataLength)
				dataLength = outputByteIndex + 3;

			if (outputByteIndex > dataLength)
				outputByteIndex = dataLength;

			// A character CSS encodes to at most 7 bytes, so no window of outputByteIndex/7 bytes passes it
			// dataLength is the largest window size
			for (int inputByteSize = (outputByteIndex/7) + 1; inputByteSize < dataLength; ++inputByteSize)
			{
				// Each pass re-encodes a longer prefix from the start. The first prefix whose
				// encoding reaches past outputByteIndex is the one that holds that output byte.
				// A character cut by the prefix counts only when rounding down, so rounding down
				// finds its first byte and rounding up the byte after its last.
				byte[] result = Translate(data, 0, System.Text.Encoding.UTF8.GetDecoder().GetCharCount(data, 0, Math.Min(inputByteSize, data.Length), !roundUp));
				if (result.Length > outputByteIndex)
					return inputByteSize - (roundUp ? 0 : 1);
			}

			// No prefix passes an index at or past the end, which falls in the last input byte.
			return data.Length - (roundUp ? 0 : 1);
		}

		/////////////////////////////////////////////////////////////////////////
		// Private Methods
		private byte[] Translate(byte[] data)
		{
			return Translate(data, 0, data.Length);
		}
		private byte[] Translate(byte[] byteData, int startIdx, int endIdx)
		{
			// The whole buffer is decoded even when only a prefix is wanted. After that, startIdx
			// and endIdx count characters of the decoded string.
			string data = System.Text.Encoding.UTF8.GetString(byteData);
			string outputStr = "";
			// The regex is built on each call, so a changed pattern takes effect on the next read.
			Regex matcher = new Regex(mMatcherString);
			for (int i = startIdx; i < endIdx && i < data.Length; i++)
			{
                // Matching a one-character string tests each character on its own, so the pattern
                // has to describe a single character.
                if (matcher.IsMatch("" + data[i]))
                    outputStr += CSSEncodeCharacter(data[i]);
                else
                    outputStr += data[i];
			}

			return System.Text.Encoding.UTF8.GetBytes(outputStr);
		}
		private string CSSEncodeCharacter(char chr)
		{
            if (chr < 0 || chr > 0xFFFF)
                throw new Exception("CSSEncode.CSSEncodeCharacter: chr must be in the range [0x0, 0xFFFFFF]");

            // Always six hex digits, since a full-length CSS escape ends by itself and a following
            // hex-looking character is not absorbed into it. For example, 'é' (0xE9) gives
            // "\0000E9".
            return "\\" + IntToString(chr, 6);
		}
        private string IntToString(int val, int max)
        {
            string output = "";
            if (val < 0 || val > 0xFFFFFF)
                throw new Exception("CSSEncode.CSSEncodeCharacter: chr must be in the range [0x0, 0xFFFFFF]");
            
            // Pads with leading zeros up to max digits. With max 6, 0x2F becomes "00002F".
            while (output.Length < max)
            {
                output = IntToHexChar(val%16) + output;
                val /= 16;
            }
            return output == "" ? "\\000000" : output;
        }
        private char IntToHexChar(int val)
        {
            // 11 yields 'B', so hex digits come out upper case.
            if (val >= 0 && val <= 9)
                return (char)(val + '0');
            else if (val >= 10 && val <= 15)
                return (char)(val - 10 + 'A');
            else
                throw new Exception("CSSEncode.IntToHexChar: val must be in [0x00, 0x10)");
        }
		/// <summary>
		/// Re-raises the event with this pipe as sender, so the change reaches the next stage down
		/// the chain.
		/// </summary>
		private void SourceChanged(object o, EventArgs e) { if (InputChanged != null) InputChanged(this, e); }
	};

	[Serializable]
	public class CSSEncodeFactory : IPipeFactory
	{
		/////////////////////////////////////////////////////////////////////////
		// Public Methods
        public string GetName() { return "cssencode"; }
        public string GetShortDescription() { return "CSS Encode"; }
        public string GetDescription() { return "CSS encodes specified input characters."; }
        public ICreated Create() { return new CSSEncode(this); }
        public bool HasCreated(ICreated o) { return (o is CSSEncode); }
		public bool CanCreate() { return true; }
	};
}

namespace EncodeOMatic
{
	/// <summary>
	/// Turns each CSS escape (a backslash, one to six hex digits and, after fewer than six, one
	/// following whitespace character, if any) back into its character where that character
	/// matches a configurable regular expression. All other text passes through unchanged. Data is recomputed from the
	/// source on every read.
	/// </summary>
	internal class CSSDecode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible, IPipeTranslate
	{
		IInput mSource;
		string mMatcherString;
		EventHandler mEventHandler;
		IPipeFactory mFactory;

		/////////////////////////////////////////////////////////////////////////
		// Constructor/deconstructor
        public CSSDecode(IPipeFactory factory)
		{
            mMatcherString = GetDefaultValue("decode");
			mEventHandler = new EventHandler(SourceChanged);
			mFactory = factory;
		}

		/////////////////////////////////////////////////////////////////////////
		// Public Methods
		public IPipeFactory GetFactory() { return mFactory; }
		public bool HasSource(IInput input) 
		{ 
			IDependant d = mSource as IDependant;
			return (HasDirectSource(input) || (d != null && d.HasSource(input)));
		}
		public bool HasDirectSource(IInput input) { return (mSource == input); }
		public IInput Source 
		{
			get { return mSource; }
			// The old source is unhooked first so that, once replaced, it can no longer raise this
			// pipe's InputChanged.
			set 
			{ 
				// Remove event handler if it exists.
				if (mSource != null)
				{
					mSource.InputChanged -= mEventHandler;
				}

				mSource = value;

				// Add event handler if it exists.
				if (mSource != null)
				{
					mSource.InputChanged += mEventHandler;
				}

				// Call event manually since we just changed it.
				SourceChanged(this, null);
			} 
		}
		public long Drain() { throw new Exception("Drain not supported in CSSDecode class."); }
		public byte[] Data { get { return Translate(mSource.Data); } }
		public event EventHandler InputChanged;

		/////////////////////////////////////////////////////////////////////////
		// Configurable Implementation
		public void SetValue(string name, string val)
		{
			switch (name)
			{
                case "decode":
					mMatcherString = val;
					// A new pattern changes the output, so dependents are told, just as when the
					// source changes.
					SourceChanged(this, null);
					break;
				default: throw new Exception("CSSDecode: Invalid name \"" + name + "\".");
			}
		}
		public string GetValue(string name)
		{
			switch (name)
			{
                case "decode": return mMatcherString;
				default: throw new Exception("CSSDecode: Invalid name \"" + name + "\".");
			}
		}
		public string GetDescription(string name)
		{
			switch (name)
			{
                case "decode": return "A regular expression that is applied on a character by character basis.  Those characters which match the regular expression are decoded.";
				default: throw new Exception("CSSDecode: Invalid name \"" + name + "\".");
			}
		}
		public string GetDefaultValue(string name)
		{
			switch (name)
			{
                // Matches every character, so every escape is decoded.
                case "decode": return ".*";
				default: throw new Exception("CSSDecode: Invalid name \"" + name + "\".");
			}
		}
		public IList GetAvailableValues()
		{
			ArrayList arr = new ArrayList();
            arr.Add("decode");
			return arr;
		}

		/////////////////////////////////////////////////////////////////////////
		// IInvertible Implementation
		public IInvertible Invert()
		{
			// The encoder reads the same source and takes this pattern as its "encode" value.
			CSSEncode output = (CSSEncode)(new CSSEncodeFactory().Create());
			output.Source = Source;
			output.SetValue("encode", GetValue("decode"));
			return output;
		}

		/////////////////////////////////////////////////////////////////////////
		// IPipeTranslate Implementation
		public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
		{
			byte[] data = mSource.Data;
			if (inputByteIndex > data.Length)
				inputByteIndex = data.Length;

			// Decoded length does not grow with every byte of the prefix: "a\", "a\0" and
			// "a\000024" all decode to 2 bytes, hence the scans below.
			int result = Translate(data, inputByteIndex).Length;
			int current = result;
			if (roundUp)
			{
				// The decoded length of the first longer prefix whose output exceeds result.
				for (int i = inputByteIndex; i < data.Length; i++)
				{
					current = Translate(data, i).Length;
					if (current > result) return current;
				}
			}
			else
			{
				// Walks back from the index while the decoded length stays at least result.
				int previous = current;
				for (int i = inputByteIndex; i > 0; i--)
				{
					current = Translate(data, i).Length;
					if (current < result) return previous;
					previous = current;
				}
			}
			return current;
		}

		public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
		{
			byte[] data = mSource.Data;
			if (!roundUp)
			{
				// The shortest prefix whose decoded length reaches the target.
				for (int i = 0; i < data.Length; i++)
				{
					if (Translate(data, i).Length >= outputByteIndex) return i;
				}
			}
			else
			{
				// The longest prefix whose decoded length is at most the target, plus one.
				for (int i = data.Length; i > 0; i--)
				{
					if (Translate(data, i).Length <= outputByteIndex) return i + 1;
				}
			}
			return data.Length;
		}

		/////////////////////////////////////////////////////////////////////////
		// Private Methods
		private byte[] Translate(byte[] data)
		{
			return Translate(data, data.Length);
		}
		private byte[] Translate(byte[] byteData, int length)
		{
			// Decodes the first length bytes; the translations pass prefixes of the source.
			string data = System.Text.Encoding.UTF8.GetString(byteData, 0, length);
			string outputStr = "";
			// The regex is built on each call, so a changed pattern takes effect on the next read.
			Regex matcher = new Regex(mMatcherString);
			int i = 0;
			while (i < data.Length)
			{
				int digits = 0;
				int val = 0;
				while (data[i] == '\\' && digits < 6 && i + 1 + digits < data.Length && HexCharToInt(data[i + 1 + digits]) != -1)
				{
					val = val * 16 + HexCharToInt(data[i + 1 + digits]);
					digits++;
				}

				// A value beyond the last code point stands for no character and stays as text.
				if (digits == 0 || val > 0x10FFFF)
				{
					outputStr += data[i];
					i++;
					continue;
				}

				// One whitespace character after a short escape belongs to it, so "\41 B" gives
				// "AB". A six-digit escape ends by itself, as CSSEncode writes it, so the space
				// in "\0000E9 B" stays.
				int escapeLength = 1 + digits;
				if (digits < 6 && i + escapeLength < data.Length && " \t\n\r\f".IndexOf(data[i + escapeLength]) != -1)
					escapeLength++;

				// Values up to 0xFFFF give one UTF-16 unit, so the surrogate halves that CSSEncode
				// escapes one at a time join up again.
				string chr = (val <= 0xFFFF) ? "" + (char)val : Char.ConvertFromUtf32(val);
				// Matching the decoded character alone; an escape left undecoded is copied whole.
				if (matcher.IsMatch(chr))
					outputStr += chr;
				else
					outputStr += data.Substring(i, escapeLength);
				i += escapeLength;
			}

			return System.Text.Encoding.UTF8.GetBytes(outputStr);
		}
        private int HexCharToInt(char chr)
        {
            // Accepts both letter cases; -1 marks a character that is not a hex digit.
            if (chr >= '0' && chr <= '9')
                return chr - '0';
            else if (chr >= 'a' && chr <= 'f')
                return chr - 'a' + 10;
            else if (chr >= 'A' && chr <= 'F')
                return chr - 'A' + 10;
            else
                return -1;
        }
		/// <summary>
		/// Re-raises the event with this pipe as sender, so the change reaches the next stage down
		/// the chain.
		/// </summary>
		private void SourceChanged(object o, EventArgs e) { if (InputChanged != null) InputChanged(this, e); }
	};
}
