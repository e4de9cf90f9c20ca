/*
 * Encodes selected characters as SGML character references in a pipeline stage. Reading Data
 * decodes the source bytes as UTF-8 and tests each UTF-16 char against the configurable regular
 * expression. Each match becomes a named reference for the five markup characters, or a hex
 * numeric reference for any other char. Nothing is cached, and the two index-translation methods
 * map byte positions by translating input prefixes and measuring the output. Source and pattern
 * changes are raised again as InputChanged, and Invert builds the matching SGMLDecode.
 */
namespace EncodeOMatic {
 using System;
 using System.IO;
 using System.Collections;
 using System.Diagnostics;
 using System.Runtime.CompilerServices;
 using System.Text.RegularExpressions;
 using System.Text;
 
 internal class SGMLEncode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible, IPipeTranslate {
  private IInput   mSource;
  private string   mMatcherString;
  
  private EventHandler mEventHandler;
  private IPipeFactory     mFactory;
  
  public SGMLEncode(IPipeFactory factory) {
   mMatcherString = GetDefaultValue("encode");
   mEventHandler = new EventHandler(SourceChanged);
   mFactory = factory;
  }
  public IPipeFactory GetFactory() {
   return mFactory;
  }
  public bool HasSource(IInput input) {
   return HasDirectSource(input) ||
    mSource is IDependant && ((IDependant)mSource).HasSource(input);
  }
  public bool HasDirectSource(IInput input) {
   return mSource == input;
  }
  /// <summary>
  /// Builds an SGMLDecode on the same source with this pattern. Because the decoder tests decoded
  /// characters, it selects the same characters that this stage encodes.
  /// </summary>
  public IInvertible Invert() {
   SGMLDecode inverter = (SGMLDecode)new SGMLDecodeFactory().Create();
   inverter.Source = this.Source;
   inverter.SetValue("decode", this.GetValue("encode"));
   return inverter;
  }

  /// <summary>
  /// Returns the output length of the input prefix that ends at inputByteIndex, which is where that
  /// input byte's output starts. With roundUp the byte itself is counted, giving where its output
  /// ends. With the default pattern on "a&lt;b", index 1 gives 6 ("&amp;#x61;"), or 10 with roundUp
  /// ("&amp;#x61;&amp;lt;"). An index past the end is clamped to the input length.
  /// </summary>
  public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp) {
   byte[] inputData = mSource.Data;
   if(roundUp)
    inputByteIndex++;
   if(inputByteIndex > inputData.Length)
    inputByteIndex = inputData.Length;
   return Translate(inputData, 0, inputByteIndex).Length;
  }
  /// <summary>
  /// Tries prefix lengths 0, 1, 2 and on until the output is longer than outputByteIndex, so the
  /// last byte of that prefix produced the output byte. For "a&lt;b" and output index 7, inside
  /// "&amp;lt;" at 6–9, lengths 1 and 2 give 6 and 10, so it returns 2 with roundUp and 1 without.
  /// Past the end it returns the input length, minus one without roundUp, which gives -1 for empty
  /// input.
  /// </summary>
  public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp) {
   byte[] inputData = mSource.Data;
   for(int cur = 0; cur <= inputData.Length; cur++) {
    byte[] outputData = Translate(inputData, 0, cur);
    if(outputData.Length > outputByteIndex)
     return cur - (roundUp?0:1);
   }
   return inputData.Length - (roundUp?0:1);
  }
  
  
  public IInput Source {
   get { return mSource; }
   // Moves the event subscription from the old source to the new one, then notifies listeners,
   // even when the new value is null.
   set {
    if(mSource != null) {
     mSource.InputChanged -= mEventHandler;
    }
    mSource = value;
    if(mSource != null) {
     mSource.InputChanged += mEventHandler;
    }
    SourceChanged(this, null);
   }
  }
  
  
  public long Drain() {
   throw new System.NotSupportedException("Drain not supported in SGMLEncode class.");
  }
  
  public byte[] Data {
   get {
    return Translate(mSource.Data);
   }
  }

  private byte[] Translate(byte[] data) {
   return Translate(data, 0, data.Length);
  }
  
  /// <summary>
  /// Decodes only the bytes from startIdx up to endIdx and tests each UTF-16 char alone, so a
  /// character past U+FFFF becomes two references, one per surrogate. The Regex is built on each
  /// call, so an invalid pattern throws here.
  /// </summary>
  private byte[] Translate(byte[] data, int startIdx, int endIdx) {
   string utf8Data = System.Text.Encoding.UTF8.GetString(data, startIdx, endIdx-startIdx);
   string translated = "";
   Regex rx = new Regex(mMatcherString);
   for(int idx = 0; idx < utf8Data.Length; idx++) {
    // IsMatch is unanchored, and the default ".*" can match empty text, so it succeeds for every
    // char, letters and line breaks included.
    if(rx.IsMatch(""+utf8Data[idx]))
     translated += SGMLEncodeCharacter(utf8Data[idx]);
    else
     translated += utf8Data[idx];
   }
   return System.Text.Encoding.UTF8.GetBytes(translated);
  }

  /// <summary>
  /// The five markup characters get named references that SGMLDecode's table also knows. Every
  /// other char becomes an uppercase hex reference, so 'A' gives "&amp;#x41;".
  /// </summary>
  private string SGMLEncodeCharacter(char chr) {
   string encoded;
   switch(chr) {
   case '"':  encoded = "&quot;";     break;
   case '&':  encoded = "&amp;";      break;
   case '<':  encoded = "&lt;";       break;
   case '>':  encoded = "&gt;";       break;
   case '\'': encoded = "&apos;";     break;
   default:
    encoded = "&#x";
    if(chr == 0)
     encoded += "0";
    else {
     char c = chr;
     string hex = "";
     // Digits come out least significant first and are reversed below, so 0x20AC yields "CA02" and
     // is written "&#x20AC;". There are no leading zeros; zero is written "&#x0;".
     while(c != 0) {
      hex += IntToHexChar(c%16);
      c = (char)(c/16);
     }
     for(int i = hex.Length; i > 0; i--)
      encoded += hex[i-1];
    }
    encoded += ';';
    break;
   }
   return encoded;
  }

  /// <summary>
  /// Maps 0–15 to '0'–'9' and 'A'–'F'. It is only called with c%16, which is always in range.
  /// </summary>
  private char IntToHexChar(int val) {
   if(val >= 0 && val <= 9)
    return (char)(val + '0');
   else if(val >= 10 && val <= 15)
    return (char)(val - 10 + 'A');
   else
    throw new System.Exception("SGMLEncode.IntToHexChar: val must be in [0x00, 0x10)");
  }

  private event EventHandler mInputChanged;
  public event EventHandler InputChanged {
   [MethodImpl(MethodImplOptions.Synchronized)]
   add { mInputChanged += value; }
   [MethodImpl(MethodImplOptions.Synchronized)]
   remove { mInputChanged -= value; }
  }
  
  /// <summary>
  /// Only "encode" is accepted. A new pattern changes the output, so listeners are notified.
  /// </summary>
  public void SetValue(string name, string val) {
   switch(name) {
   case "encode":
    mMatcherString = val;
    SourceChanged(this, null);
    break;
    
   default:
    throw new System.Exception("SGMLEncode: Invalid name \"" + name + "\".");
   }
  }
  
  public string GetValue(string name) {
   switch(name) {
   case "encode":
    return mMatcherString;
    
   default:
    throw new System.Exception("SGMLEncode: Invalid name \"" + name + "\".");
   }
  }

  public string GetDescription(string name) {
   switch(name) {
   case "encode":
    return "A regular expression that is applied on a character by character basis.  Those characters which match the regular expression are encoded.";
    
   default:
    throw new System.Exception("SGMLEncode: Invalid name \"" + name + "\".");
   }
  }
  
  public string GetDefaultValue(string name) {
   switch(name) {
   case "encode":
    return @".*";
    
   default:
    throw new System.Exception("SGMLEncode: Invalid name \"" + name + "\".");
   }
  }
  
  public IList GetAvailableValues() {
   ArrayList ary = new ArrayList();
   ary.Add("encode");
   return ary;
  }

  /// <summary>
  /// Raises source and pattern changes again with this stage as sender. The arguments are null when
  /// the call comes from Source or SetValue.
  /// </summary>
  private void SourceChanged(object o, System.EventArgs e) {
   if(mInputChanged != null) mInputChanged(this, e);
  }

 }
}
