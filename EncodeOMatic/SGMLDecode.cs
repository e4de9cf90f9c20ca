/*
 * Decodes SGML character references in a pipeline stage. Reading Data pulls the source's bytes,
 * walks the text and replaces each named reference ("&lt;") or numeric reference ("&#60;",
 * "&#x3C;") whose character passes the configurable regular expression, then returns the result as
 * UTF-8. IsEncodedCharacter decides whether a complete reference starts at a position,
 * StringToChar produces its text, and StringLiteralToChar holds the named table. No output is
 * cached, so every read of Data recomputes from the source. Changes to the source or the pattern
 * are re-raised as this stage's InputChanged, and Invert builds the matching SGMLEncode stage.
 */
namespace EncodeOMatic {
 using System;
 using System.IO;
 using System.Collections;
 using System.Diagnostics;
 using System.Runtime.CompilerServices;
 using System.Text.RegularExpressions;
 using System.Text;
 
 /// <summary>
 /// The only state is one upstream IInput and one pattern, and all output is derived from them on
 /// demand.
 /// </summary>
 internal class SGMLDecode : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible {
  /// <summary>
  /// Upstream stage whose Data is decoded. Assign it through Source so that the event subscription
  /// moves with it.
  /// </summary>
  private IInput      mSource;
  /// <summary>
  /// Regular expression tested against each decoded character. It starts as ".*", which matches any
  /// string, so by default every recognized reference is decoded.
  /// </summary>
  private string      mMatcherString;
  
  /// <summary>
  /// Delegate bound to SourceChanged and attached to the current source's InputChanged, so that an
  /// upstream change is raised again from this stage.
  /// </summary>
  private EventHandler mEventHandler;
  private IPipeFactory     mFactory;
  
  /// <summary>
  /// Sets the default pattern. No source is attached yet, so Source must be assigned before Data is
  /// read.
  /// </summary>
  public SGMLDecode(IPipeFactory factory) {
   mMatcherString = GetDefaultValue("decode");
   mEventHandler = new EventHandler(SourceChanged);
   mFactory   = factory;
  }
  public IPipeFactory GetFactory() {
   return mFactory;
  }
  /// <summary>
  /// True when input is the direct source or appears further up the chain, found by asking each
  /// IDependant source in turn. For a chain A → B → this, HasSource(A) is true through
  /// B.HasSource(A). The walk stops at the first source that is not IDependant.
  /// </summary>
  public bool HasSource(IInput input) {
   return HasDirectSource(input) ||
    mSource is IDependant && ((IDependant)mSource).HasSource(input);
  }
  public bool HasDirectSource(IInput input) {
   return mSource == input;
  }
  /// <summary>
  /// Builds an SGMLEncode on the same source with the same pattern, so both select the same
  /// characters. With "[&lt;&gt;]", '&lt;' round-trips as "&amp;lt;", while '&amp;' and "&amp;amp;"
  /// pass through both ways unchanged.
  /// </summary>
  public IInvertible Invert() {
   SGMLEncode inverter = (SGMLEncode)new SGMLEncodeFactory().Create();
   inverter.Source = this.Source;
   inverter.SetValue("encode", this.GetValue("decode"));
   return inverter;
  }

  public IInput Source {
   get { return mSource; }
   // Detaches from the old source before replacing it, so the old source stops notifying this
   // stage, and then attaches to the new one. InputChanged is raised even when the new value is
   // null or the same object, with null event arguments.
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
  
  
  /// <summary>
  /// Always throws. Output is only available through Data.
  /// </summary>
  public long Drain() {
   throw new Exception("Drain not supported in SGMLDecode class.");
  }
  
  /// <summary>
  /// Rebuilds the whole output from the source's current Data on every read. The Regex is built
  /// here, so an invalid pattern throws when Data is read and not in SetValue.
  /// </summary>
  public byte[] Data {
   get {
    string translated = "";
    string input = StreamPipe.ConvertToUtf8(mSource.Data);
    int idx = 0;
    // IsMatch is unanchored: it succeeds if the pattern matches anywhere in the one- or two-char
    // decoded text. So "[<>]" selects just those two characters, and ".*" selects all of them.
    Regex rx = new Regex(mMatcherString);
    // Text that is not a complete reference, such as a lone '&', is copied one char at a time, and
    // so is a reference whose character fails the pattern. For "&lt;x" with pattern "a", the chars
    // '&', 'l', 't', ';' and 'x' are each copied unchanged.
    while(idx < input.Length) {
     // The pattern is tested against the decoded character, not the reference text, so "&amp;" is
     // decoded only if the pattern matches "&". StringToChar cannot throw here, because
     // IsEncodedCharacter has already accepted this position and the && short-circuits.
     if(IsEncodedCharacter(input, idx) && rx.IsMatch(""+StringToChar(input, idx))) {
      // StringToChar parses the same reference again here, so it returns the same text that was
      // just tested.
      translated += StringToChar(input, idx);
      // IsEncodedCharacter guarantees a ';' after the '&', so this jumps to just past the
      // reference: for "&lt;b" at 0 the next index is 4.
      idx = input.IndexOf(';', idx+1)+1;
     } else {
      translated += input[idx++];
     }
    }
    // Encoding back to UTF-8 turns a surrogate pair, from one numeric reference past U+FFFF or
    // from two adjacent surrogate references, into one four-byte sequence.
    return Encoding.UTF8.GetBytes(translated);
   }
  }

  /// <summary>
  /// Backing delegate for InputChanged. It is null while nobody listens, which SourceChanged
  /// checks.
  /// </summary>
  private event EventHandler mInputChanged;
  /// <summary>
  /// The add and remove accessors are Synchronized, so they lock on this instance and concurrent
  /// subscriptions don't lose each other's handlers.
  /// </summary>
  public event EventHandler InputChanged {
   [MethodImpl(MethodImplOptions.Synchronized)]
   add { mInputChanged += value; }
   [MethodImpl(MethodImplOptions.Synchronized)]
   remove { mInputChanged -= value; }
  }
  
  /// <summary>
  /// Only the "decode" key is known, and any other name throws. The value is stored unchecked. A
  /// new pattern changes the output, so listeners are notified at once.
  /// </summary>
  public void SetValue(string name, string val) {
   switch(name) {
   case "decode":
    mMatcherString = val;
    SourceChanged(this, null);
    break;
    
   default:
    throw new Exception("SGMLDecode: Invalid name \"" + name + "\".");
   }
  }
  
  /// <summary>
  /// Accepts the same single key as SetValue and throws for any other.
  /// </summary>
  public string GetValue(string name) {
   switch(name) {
   case "decode":
    return mMatcherString;
    
   default:
    throw new Exception("SGMLDecode: Invalid name \"" + name + "\".");
   }
  }

  public string GetDescription(string name) {
   switch(name) {
   case "decode":
    return "A regular expression that is applied on a character by character basis.  Those characters which match the regular expression are decoded.";
    
   default:
    throw new Exception("SGMLDecode: Invalid name \"" + name + "\".");
   }
  }
  
  /// <summary>
  /// Also used by the constructor, so a new stage starts with ".*".
  /// </summary>
  public string GetDefaultValue(string name) {
   switch(name) {
   case "decode":
    return @".*";
    
   default:
    throw new Exception("SGMLDecode: Invalid name \"" + name + "\".");
   }
  }
  
  /// <summary>
  /// Lists the keys accepted by SetValue, GetValue, GetDescription and GetDefaultValue. A new key
  /// must be added to all five methods.
  /// </summary>
  public IList GetAvailableValues() {
   ArrayList ary = new ArrayList();
   ary.Add("decode");
   return ary;
  }

  /// <summary>
  /// Decides, without throwing, whether a complete reference starts at idx, so that Data can call
  /// StringToChar afterwards. At least three chars must remain ('&amp;' plus two), which also keeps
  /// str[idx+2] in range. A '#' form is accepted only if its number parses and converts, and any
  /// other form defers to the named table.
  /// </summary>
  private bool IsEncodedCharacter(string str, int idx) {
   bool result = false;
   if(str.Length-idx > 2 && str[idx] == '&') {
    if(str[idx+1] == '#') {
     // The search starts just after the '&'. Since str[idx+1] is '#', any ';' found lies at idx+2
     // or later, so the substring lengths below are never negative.
     int i = str.IndexOf(';', idx+1);
     if(i != -1) {
      try {
       // Parse failures are caught below. "&#;" and "&#x;" give an empty number, and text such as
       // "&#12 ab;" holds non-digits, so all of these are rejected rather than thrown.
       // NumberStyles.None allows digits only, with no sign or spaces.
       // A value past the last code point throws in CodePointToString, so it is rejected too.
       if(str[idx+2] == 'x' || str[idx+2] == 'X')
        CodePointToString(int.Parse(str.Substring(idx+3,i-(idx+3)), System.Globalization.NumberStyles.AllowHexSpecifier));
       else
        CodePointToString(int.Parse(str.Substring(idx+2,i-(idx+2)), System.Globalization.NumberStyles.None));
       // Reached only when both the parse and the conversion succeeded. Their results are
       // discarded here and computed again by StringToChar.
       result = true;
      } catch(Exception) {
      }
     }
    } else {
     // The named table returns '\0' for an unknown name, so '\0' doubles as the reject signal.
     result = StringLiteralToChar(str, idx) != '\0';
    }
   }
   return result;
  }
  
  /// <summary>
  /// Returns the text of the reference at idx: one char, or two for a numeric code point past
  /// U+FFFF. It throws instead of returning a marker, so callers first check IsEncodedCharacter, as
  /// Data does.
  /// </summary>
  private string StringToChar(string str, int idx) {
   if(str[idx] != '&') {
    throw new Exception("SGMLDecode: Not a SGML encoded character.");
   }
   if(str[idx+1] == '#') {
    // Searching from idx+2 finds the same ';' that IsEncodedCharacter found from idx+1, because
    // str[idx+1] is '#'.
    int i = str.IndexOf(';', idx+2);
    if(i == -1)
     throw new Exception("SGMLDecode: Not a SGML encoded character.");
    // For example, "&#x3C;" gives the substring "3C", the value 60 and the text "<", and the
    // decimal form "&#60;" gives the same.
    if(str[idx+2] == 'x' || str[idx+2] == 'X')
     return CodePointToString(int.Parse(str.Substring(idx+3,i-(idx+3)), System.Globalization.NumberStyles.AllowHexSpecifier));
    else
     return CodePointToString(int.Parse(str.Substring(idx+2,i-(idx+2)), System.Globalization.NumberStyles.None));
   } else {
    // A named reference always decodes to exactly one UTF-16 char.
    char c = StringLiteralToChar(str, idx);
    if(c == '\0')
     throw new Exception("SGMLDecode: Not a SGML encoded character.");
    return c.ToString();
   }
  }

  /// <summary>
  /// A code point past U+FFFF gives its surrogate pair. Lower values give one char, surrogates
  /// included, so the two references SGMLEncode writes for a pair join again.
  /// </summary>
  private static string CodePointToString(int value) {
   return value > 0xFFFF ? char.ConvertFromUtf32(value) : ((char)value).ToString();
  }
  
  /// <summary>
  /// Looks up the named reference at idx and returns its char, or '\0' for text that is not a known
  /// name. Names are matched case-sensitively, so "&amp;Sigma;" and "&amp;sigma;" give different
  /// letters. Each tested name includes its ';', so no name is a prefix of another ("&amp;sigmaf;"
  /// never matches "&amp;sigma;"), and the order of the tests does not change the result.
  /// </summary>
  private char StringLiteralToChar(string input, int idx) {
   // The largest literal string is "&thetasym;", so
   // if we have a index at the beginning we don't skim as deep.
   const   string shortest = "&Mu;";
   const   string longest = "&thetasym;";
   // Taking the text from idx lets each StartsWith test compare the name at the reference
   // position.
   string depth = input.Substring(idx);
   
   // In long text minLen is 10, and the ';' of "&thetasym;" at index 9 is still found. Near the
   // end the window is cut to what remains, for example 5 for "&lt;x".
   int minLen = longest.Length>depth.Length?depth.Length:longest.Length;
   
   // Finds the first ';' within that window. A reference whose ';' lies further on is rejected
   // before the table is searched.
   int semiCol = depth.IndexOf(';', 0, minLen);
   
   // Rejects early when the ';' makes the reference shorter than "&Mu;", which has four
   // characters, the length of the shortest names such as "&lt;". For "&a;", semiCol is 2 and 2+1
   // < 4.
   if(depth[0] != '&' || semiCol == -1 || semiCol+1 < shortest.Length || semiCol+1 > minLen) {
    return '\0';
    
   } else if(depth.StartsWith("&nbsp;")) return '\u00A0';
   else if(depth.StartsWith("&iexcl;")) return '\u00A1';
   else if(depth.StartsWith("&cent;")) return '\u00A2';
   else if(depth.StartsWith("&pound;")) return '\u00A3';
   else if(depth.StartsWith("&curren;")) return '\u00A4';
   else if(depth.StartsWith("&yen;")) return '\u00A5';
   else if(depth.StartsWith("&brvbar;")) return '\u00A6';
   else if(depth.StartsWith("&sect;")) return '\u00A7';
   else if(depth.StartsWith("&uml;")) return '\u00A8';
   else if(depth.StartsWith("&copy;")) return '\u00A9';
   else if(depth.StartsWith("&ordf;")) return '\u00AA';
   else if(depth.StartsWith("&laquo;")) return '\u00AB';
   else if(depth.StartsWith("&not;")) return '\u00AC';
   else if(depth.StartsWith("&shy;")) return '\u00AD';
   else if(depth.StartsWith("&reg;")) return '\u00AE';
   else if(depth.StartsWith("&macr;")) return '\u00AF';
   else if(depth.StartsWith("&deg;")) return '\u00B0';
   else if(depth.StartsWith("&plusmn;")) return '\u00B1';
   else if(depth.StartsWith("&sup2;")) return '\u00B2';
   else if(depth.StartsWith("&sup3;")) return '\u00B3';
   else if(depth.StartsWith("&acute;")) return '\u00B4';
   else if(depth.StartsWith("&micro;")) return '\u00B5';
   else if(depth.StartsWith("&para;")) return '\u00B6';
   else if(depth.StartsWith("&middot;")) return '\u00B7';
   else if(depth.StartsWith("&cedil;")) return '\u00B8';
   else if(depth.StartsWith("&sup1;")) return '\u00B9';
   else if(depth.StartsWith("&ordm;")) return '\u00BA';
   else if(depth.StartsWith("&raquo;")) return '\u00BB';
   else if(depth.StartsWith("&frac14;")) return '\u00BC';
   else if(depth.StartsWith("&frac12;")) return '\u00BD';
   else if(depth.StartsWith("&frac34;")) return '\u00BE';
   else if(depth.StartsWith("&iquest;")) return '\u00BF';
   else if(depth.StartsWith("&Agrave;")) return '\u00C0';
   else if(depth.StartsWith("&Aacute;")) return '\u00C1';
   else if(depth.StartsWith("&Acirc;")) return '\u00C2';
   else if(depth.StartsWith("&Atilde;")) return '\u00C3';
   else if(depth.StartsWith("&Auml;")) return '\u00C4';
   else if(depth.StartsWith("&Aring;")) return '\u00C5';
   else if(depth.StartsWith("&AElig;")) return '\u00C6';
   else if(depth.StartsWith("&Ccedil;")) return '\u00C7';
   else if(depth.StartsWith("&Egrave;")) return '\u00C8';
   else if(depth.StartsWith("&Eacute;")) return '\u00C9';
   else if(depth.StartsWith("&Ecirc;")) return '\u00CA';
   else if(depth.StartsWith("&Euml;")) return '\u00CB';
   else if(depth.StartsWith("&Igrave;")) return '\u00CC';
   else if(depth.StartsWith("&Iacute;")) return '\u00CD';
   else if(depth.StartsWith("&Icirc;")) return '\u00CE';
   else if(depth.StartsWith("&Iuml;")) return '\u00CF';
   else if(depth.StartsWith("&ETH;")) return  '\u00D0';
   else if(depth.StartsWith("&Ntilde;")) return '\u00D1';
   else if(depth.StartsWith("&Ograve;")) return '\u00D2';
   else if(depth.StartsWith("&Oacute;")) return '\u00D3';
   else if(depth.StartsWith("&Ocirc;")) return '\u00D4';
   else if(depth.StartsWith("&Otilde;")) return '\u00D5';
   else if(depth.StartsWith("&Ouml;")) return '\u00D6';
   else if(depth.StartsWith("&times;")) return '\u00D7';
   else if(depth.StartsWith("&Oslash;")) return '\u00D8';
   else if(depth.StartsWith("&Ugrave;")) return '\u00D9';
   else if(depth.StartsWith("&Uacute;")) return '\u00DA';
   else if(depth.StartsWith("&Ucirc;")) return '\u00DB';
   else if(depth.StartsWith("&Uuml;")) return '\u00DC';
   else if(depth.StartsWith("&Yacute;")) return '\u00DD';
   else if(depth.StartsWith("&THORN;")) return '\u00DE';
   else if(depth.StartsWith("&szlig;")) return '\u00DF';
   else if(depth.StartsWith("&agrave;")) return '\u00E0';
   else if(depth.StartsWith("&aacute;")) return '\u00E1';
   else if(depth.StartsWith("&acirc;")) return '\u00E2';
   else if(depth.StartsWith("&atilde;")) return '\u00E3';
   else if(depth.StartsWith("&auml;")) return '\u00E4';
   else if(depth.StartsWith("&aring;")) return '\u00E5';
   else if(depth.StartsWith("&aelig;")) return '\u00E6';
   else if(depth.StartsWith("&ccedil;")) return '\u00E7';
   else if(depth.StartsWith("&egrave;")) return '\u00E8';
   else if(depth.StartsWith("&eacute;")) return '\u00E9';
   else if(depth.StartsWith("&ecirc;")) return '\u00EA';
   else if(depth.StartsWith("&euml;")) return '\u00EB';
   else if(depth.StartsWith("&igrave;")) return '\u00EC';
   else if(depth.StartsWith("&iacute;")) return '\u00ED';
   else if(depth.StartsWith("&icirc;")) return '\u00EE';
   else if(depth.StartsWith("&iuml;")) return '\u00EF';
   else if(depth.StartsWith("&eth;")) return '\u00F0';
   else if(depth.StartsWith("&ntilde;")) return '\u00F1';
   else if(depth.StartsWith("&ograve;")) return '\u00F2';
   else if(depth.StartsWith("&oacute;")) return '\u00F3';
   else if(depth.StartsWith("&ocirc;")) return '\u00F4';
   else if(depth.StartsWith("&otilde;")) return '\u00F5';
   else if(depth.StartsWith("&ouml;")) return '\u00F6';
   else if(depth.StartsWith("&divide;")) return '\u00F7';
   else if(depth.StartsWith("&oslash;")) return '\u00F8';
   else if(depth.StartsWith("&ugrave;")) return '\u00F9';
   else if(depth.StartsWith("&uacute;")) return '\u00FA';
   else if(depth.StartsWith("&ucirc;")) return '\u00FB';
   else if(depth.StartsWith("&uuml;")) return '\u00FC';
   else if(depth.StartsWith("&yacute;")) return '\u00FD';
   else if(depth.StartsWith("&thorn;")) return '\u00FE';
   else if(depth.StartsWith("&yuml;")) return '\u00FF';
   else if(depth.StartsWith("&fnof;")) return '\u0192';
   else if(depth.StartsWith("&Alpha;")) return '\u0391';
   else if(depth.StartsWith("&Beta;")) return '\u0392';
   else if(depth.StartsWith("&Gamma;")) return '\u0393';
   else if(depth.StartsWith("&Delta;")) return '\u0394';
   else if(depth.StartsWith("&Epsilon;")) return '\u0395';
   else if(depth.StartsWith("&Zeta;")) return '\u0396';
   else if(depth.StartsWith("&Eta;")) return '\u0397';
   else if(depth.StartsWith("&Theta;")) return '\u0398';
   else if(depth.StartsWith("&Iota;")) return '\u0399';
   else if(depth.StartsWith("&Kappa;")) return '\u039A';
   else if(depth.StartsWith("&Lambda;")) return '\u039B';
   else if(depth.StartsWith("&Mu;")) return '\u039C';
   else if(depth.StartsWith("&Nu;")) return '\u039D';
   else if(depth.StartsWith("&Xi;")) return '\u039E';
   else if(depth.StartsWith("&Omicron;")) return '\u039F';
   else if(depth.StartsWith("&Pi;")) return '\u03A0';
   else if(depth.StartsWith("&Rho;")) return '\u03A1';
   else if(depth.StartsWith("&Sigma;")) return '\u03A3';
   else if(depth.StartsWith("&Tau;")) return '\u03A4';
   else if(depth.StartsWith("&Upsilon;")) return '\u03A5';
   else if(depth.StartsWith("&Phi;")) return '\u03A6';
   else if(depth.StartsWith("&Chi;")) return '\u03A7';
   else if(depth.StartsWith("&Psi;")) return '\u03A8';
   else if(depth.StartsWith("&Omega;")) return '\u03A9';
   else if(depth.StartsWith("&alpha;")) return '\u03B1';
   else if(depth.StartsWith("&beta;")) return '\u03B2';
   else if(depth.StartsWith("&gamma;")) return '\u03B3';
   else if(depth.StartsWith("&delta;")) return '\u03B4';
   else if(depth.StartsWith("&epsilon;")) return '\u03B5';
   else if(depth.StartsWith("&zeta;")) return '\u03B6';
   else if(depth.StartsWith("&eta;")) return '\u03B7';
   else if(depth.StartsWith("&theta;")) return '\u03B8';
   else if(depth.StartsWith("&iota;")) return '\u03B9';
   else if(depth.StartsWith("&kappa;")) return '\u03BA';
   else if(depth.StartsWith("&lambda;")) return '\u03BB';
   else if(depth.StartsWith("&mu;")) return '\u03BC';
   else if(depth.StartsWith("&nu;")) return '\u03BD';
   else if(depth.StartsWith("&xi;")) return '\u03BE';
   else if(depth.StartsWith("&omicron;")) return '\u03BF';
   else if(depth.StartsWith("&pi;")) return '\u03C0';
   else if(depth.StartsWith("&rho;")) return '\u03C1';
   else if(depth.StartsWith("&sigmaf;")) return '\u03C2';
   else if(depth.StartsWith("&sigma;")) return '\u03C3';
   else if(depth.StartsWith("&tau;")) return '\u03C4';
   else if(depth.StartsWith("&upsilon;")) return '\u03C5';
   else if(depth.StartsWith("&phi;")) return '\u03C6';
   else if(depth.StartsWith("&chi;")) return '\u03C7';
   else if(depth.StartsWith("&psi;")) return '\u03C8';
   else if(depth.StartsWith("&omega;")) return '\u03C9';
   else if(depth.StartsWith("&thetasym;"))return '\u03D1';
   else if(depth.StartsWith("&upsih;")) return '\u03D2';
   else if(depth.StartsWith("&piv;")) return '\u03D6';
   else if(depth.StartsWith("&bull;")) return '\u2022';
   else if(depth.StartsWith("&hellip;")) return '\u2026';
   else if(depth.StartsWith("&prime;")) return '\u2032';
   else if(depth.StartsWith("&Prime;")) return '\u2033';
   else if(depth.StartsWith("&oline;")) return '\u203E';
   else if(depth.StartsWith("&frasl;")) return '\u2044';
   else if(depth.StartsWith("&weierp;")) return '\u2118';
   else if(depth.StartsWith("&image;")) return '\u2111';
   else if(depth.StartsWith("&real;")) return '\u211C';
   else if(depth.StartsWith("&trade;")) return '\u2122';
   else if(depth.StartsWith("&alefsym;")) return '\u2135';
   else if(depth.StartsWith("&larr;")) return '\u2190';
   else if(depth.StartsWith("&uarr;")) return '\u2191';
   else if(depth.StartsWith("&rarr;")) return '\u2192';
   else if(depth.StartsWith("&darr;")) return '\u2193';
   else if(depth.StartsWith("&harr;")) return '\u2194';
   else if(depth.StartsWith("&crarr;")) return '\u21B5';
   else if(depth.StartsWith("&lArr;")) return '\u21D0';
   else if(depth.StartsWith("&uArr;")) return '\u21D1';
   else if(depth.StartsWith("&rArr;")) return '\u21D2';
   else if(depth.StartsWith("&dArr;")) return '\u21D3';
   else if(depth.StartsWith("&hArr;")) return '\u21D4';
   else if(depth.StartsWith("&forall;")) return '\u2200';
   else if(depth.StartsWith("&part;")) return '\u2202';
   else if(depth.StartsWith("&exist;")) return '\u2203';
   else if(depth.StartsWith("&empty;")) return '\u2205';
   else if(depth.StartsWith("&nabla;")) return '\u2207';
   else if(depth.StartsWith("&isin;")) return '\u2208';
   else if(depth.StartsWith("&notin;")) return '\u2209';
   else if(depth.StartsWith("&ni;")) return '\u220B';
   else if(depth.StartsWith("&prod;")) return '\u220F';
   else if(depth.StartsWith("&sum;")) return '\u2211';
   else if(depth.StartsWith("&minus;")) return '\u2212';
   else if(depth.StartsWith("&lowast;"))return '\u2217';
   else if(depth.StartsWith("&radic;")) return '\u221A';
   else if(depth.StartsWith("&prop;")) return '\u221D';
   else if(depth.StartsWith("&infin;")) return '\u221E';
   else if(depth.StartsWith("&ang;")) return '\u2220';
   else if(depth.StartsWith("&and;")) return '\u2227';
   else if(depth.StartsWith("&or;")) return '\u2228';
   else if(depth.StartsWith("&cap;")) return '\u2229';
   else if(depth.StartsWith("&cup;")) return '\u222A';
   else if(depth.StartsWith("&int;")) return '\u222B';
   else if(depth.StartsWith("&there4;")) return '\u2234';
   else if(depth.StartsWith("&sim;")) return '\u223C';
   else if(depth.StartsWith("&cong;")) return '\u2245';
   else if(depth.StartsWith("&asymp;")) return '\u2248';
   else if(depth.StartsWith("&ne;")) return '\u2260';
   else if(depth.StartsWith("&equiv;")) return '\u2261';
   else if(depth.StartsWith("&le;")) return '\u2264';
   else if(depth.StartsWith("&ge;")) return '\u2265';
   else if(depth.StartsWith("&sub;")) return '\u2282';
   else if(depth.StartsWith("&sup;")) return '\u2283';
   else if(depth.StartsWith("&nsub;")) return '\u2284';
   else if(depth.StartsWith("&sube;")) return '\u2286';
   else if(depth.StartsWith("&supe;")) return '\u2287';
   else if(depth.StartsWith("&oplus;")) return '\u2295';
   else if(depth.StartsWith("&otimes;"))return '\u2297';
   else if(depth.StartsWith("&perp;")) return '\u22A5';
   else if(depth.StartsWith("&sdot;")) return '\u22C5';
   else if(depth.StartsWith("&lceil;")) return '\u2308';
   else if(depth.StartsWith("&rceil;")) return '\u2309';
   else if(depth.StartsWith("&lfloor;"))return '\u230A';
   else if(depth.StartsWith("&rfloor;"))return '\u230B';
   else if(depth.StartsWith("&lang;")) return '\u2329';
   else if(depth.StartsWith("&rang;")) return '\u232A';
   else if(depth.StartsWith("&loz;")) return '\u25CA';
   else if(depth.StartsWith("&spades;")) return '\u2660';
   else if(depth.StartsWith("&clubs;")) return '\u2663';
   else if(depth.StartsWith("&hearts;")) return '\u2665';
   else if(depth.StartsWith("&diams;")) return '\u2666';
   else if(depth.StartsWith("&quot;")) return '\u0022';
   else if(depth.StartsWith("&amp;")) return '\u0026';
   else if(depth.StartsWith("&lt;")) return '\u003C';
   else if(depth.StartsWith("&gt;")) return '\u003E';
   else if(depth.StartsWith("&OElig;")) return '\u0152';
   else if(depth.StartsWith("&oelig;")) return '\u0153';
   else if(depth.StartsWith("&Scaron;"))return '\u0160';
   else if(depth.StartsWith("&scaron;"))return '\u0161';
   else if(depth.StartsWith("&Yuml;")) return '\u0178';
   else if(depth.StartsWith("&circ;")) return '\u02C6';
   else if(depth.StartsWith("&tilde;")) return '\u02DC';
   else if(depth.StartsWith("&ensp;")) return '\u2002';
   else if(depth.StartsWith("&emsp;")) return '\u2003';
   else if(depth.StartsWith("&thinsp;")) return '\u2009';
   else if(depth.StartsWith("&zwnj;")) return '\u200C';
   else if(depth.StartsWith("&zwj;")) return '\u200D';
   else if(depth.StartsWith("&lrm;")) return '\u200E';
   else if(depth.StartsWith("&rlm;")) return '\u200F';
   else if(depth.StartsWith("&ndash;")) return '\u2013';
   else if(depth.StartsWith("&mdash;")) return '\u2014';
   else if(depth.StartsWith("&lsquo;")) return '\u2018';
   else if(depth.StartsWith("&rsquo;")) return '\u2019';
   else if(depth.StartsWith("&sbquo;")) return '\u201A';
   else if(depth.StartsWith("&ldquo;")) return '\u201C';
   else if(depth.StartsWith("&rdquo;")) return '\u201D';
   else if(depth.StartsWith("&bdquo;")) return '\u201E';
   else if(depth.StartsWith("&dagger;")) return '\u2020';
   else if(depth.StartsWith("&Dagger;")) return '\u2021';
   else if(depth.StartsWith("&permil;")) return '\u2030';
   else if(depth.StartsWith("&lsaquo;")) return '\u2039';
   else if(depth.StartsWith("&rsaquo;")) return '\u203A';
   else if(depth.StartsWith("&euro;")) return '\u20AC';
   else if(depth.StartsWith("&apos;")) return '\'';
   else return '\0';
  }

  /// <summary>
  /// Raises the event again with this stage as sender and the incoming arguments, which are null
  /// when the call comes from Source or SetValue. The null check skips raising when there are no
  /// listeners.
  /// </summary>
  private void SourceChanged(object o, System.EventArgs e) {
   if(mInputChanged != null) mInputChanged(this, e);
  }

 }
}
