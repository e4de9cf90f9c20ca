using System.Collections ;
using System.Text.RegularExpressions ;

namespace EncodeOMatic {

/// <summary>
/// Turns the backslash escapes that SlashEscapeEncode writes in the configured style back into
/// their characters, where the decoded character matches the configured regex; "mix" reads the
/// escapes of every style. All other text passes unchanged.
/// </summary>
class SlashEscapeDecode : ReplacementBase, IInput, IOutput, ICreated, IPipeTranslate, IDependant, IConfigurable, IInvertible
{
    const string sMatcherString = "decode" ;
    const string sMatcherStringDefault = ".*" ;
    const string sStyleString   = "style" ;
    const string sStyleStringDefault = "c" ;

    // The letters that may follow a backslash as a named escape, and the characters they stand
    // for, in the same order.
    const string sNamedEscapes    = "abfnrtv\'\"\\?0" ;
    const string sNamedCharacters = "\a\b\f\n\r\t\v\'\"\\?\0" ;

    string mMatcherString ;
    string mStyleString ;

    public SlashEscapeDecode(IPipeFactory factory) : base(factory)
    {
	mMatcherString = GetDefaultValue(sMatcherString) ;
	mStyleString   = GetDefaultValue(sStyleString) ;
    }

    public IInvertible Invert()
    {
	// The inverse reads from the same source and copies both settings, but the encoder's matcher
	// setting is named "encode" rather than "decode".
	SlashEscapeEncode invert = (SlashEscapeEncode) new SlashEscapeEncodeFactory().Create() ;
	invert.Source = Source ;
	invert.SetValue("encode", GetValue(sMatcherString)) ;
	invert.SetValue(sStyleString, GetValue(sStyleString)) ;

	return invert ;
    }

    public void SetValue(string name, string val)
    {
	switch (name)
	{
	case sMatcherString:
	    mMatcherString = val ;
	    // Every setting change goes through SourceChanged, the same path as a source change.
	    SourceChanged(this, null) ;
	    break ;

	case sStyleString:
	    mStyleString = val ;
	    SourceChanged(this, null) ;
	    break ;

	default:
	    throw new System.Exception("SlashEscapeDecode: Invalid name \"" + name + "\".") ;
	}
    }

    public string GetValue(string name)
    {
	switch (name)
	{
	case sMatcherString:
	    return mMatcherString ;

	case sStyleString:
	    return mStyleString ;
	}

	throw new System.Exception("SlashEscapeDecode: Invalid name \"" + name + "\".") ;
    }

    public string GetDescription(string name)
    {
	switch (name)
	{
	case sMatcherString:
	    return "A regular expression that is applied on a character by character basis.  Those characters which match the regular expression are decoded." ;

	case sStyleString:
	    return "A supported style of backslash escaping.  Valid values are \"c\", \"java\", \"c#\", or \"mix\".  \"mix\" is a mixture of all escaping styles.  Otherwise the name corresponds to the escaping style used in that language." ;
	}

	throw new System.Exception("SlashEscapeDecode: Invalid name \"" + name + "\".") ;

    }
    public string GetDefaultValue(string name)
    {
	switch (name)
	{
	case sMatcherString:
	    return sMatcherStringDefault ;

	case sStyleString:
	    return sStyleStringDefault ;
	}

	throw new System.Exception("SlashEscapeDecode: Invalid name \"" + name + "\".") ;

    }
    public IList GetAvailableValues()
    {
	IList list = new ArrayList() ;
	list.Add(sMatcherString) ;
	list.Add(sStyleString) ;
	return list ;
    }

    protected override bool NeedMoreString(string str, int startIdx, int length)
    {
	if (length <= 0)
	    return true ;

	// Walks the escapes from the start, since only that tells whether a backslash near the end
	// begins an escape or ends one, as in "\\".
	int end = startIdx + length ;
	int i = startIdx ;
	while (i < end)
	{
	    string decoded ;
	    bool partial ;
	    int escapeLength = ReadEscape(str, i, end, out decoded, out partial) ;

	    if (partial)
		return true ;

	    i += (escapeLength == 0) ? 1 : escapeLength ;
	}

	return false ;
    }

    protected override string ConvertString(string input, int startIdx, int length)
    {
	string buffer = "" ;

	// The pattern is tested against the decoded character alone. With the default ".*" every
	// escape is decoded; "[^a-z]" would leave "\x61" as it is.
	Regex reg = new Regex(mMatcherString) ;

	int end = startIdx + length ;
	int i = startIdx ;
	while (i < end)
	{
	    string decoded ;
	    bool partial ;
	    int escapeLength = ReadEscape(input, i, end, out decoded, out partial) ;

	    if (escapeLength == 0)
	    {
		buffer += input[i] ;
		++i ;
	    }
	    else
	    {
		// An escape left undecoded is copied whole, so the second backslash of "\\" can not
		// start another escape.
		if (reg.IsMatch(decoded))
		    buffer += decoded ;
		else
		    buffer += input.Substring(i, escapeLength) ;

		i += escapeLength ;
	    }
	}

	return buffer ;
    }

    /// <summary>
    /// Reads the escape at idx, using only the text before end. Returns its length and sets decoded
    /// to the character it stands for, or returns 0 when the style has no such escape there.
    /// partial is set when the escape runs into end, so more text could finish or lengthen it.
    /// </summary>
    private int ReadEscape(string input, int idx, int end, out string decoded, out bool partial)
    {
	decoded = null ;
	partial = false ;

	if (input[idx] != '\\')
	    return 0 ;

	if (idx + 1 >= end)
	{
	    partial = true ;
	    return 0 ;
	}

	bool isJava   = mStyleString.Equals("java") ;
	bool isCSharp = mStyleString.Equals("c#") ;
	bool isMix    = mStyleString.Equals("mix") ;
	char kind = input[idx + 1] ;

	int named = sNamedEscapes.IndexOf(kind) ;
	if (named != -1)
	{
	    // The encoder writes \a and \v in all styles but java, \? only in c and mix, and \0 only
	    // in c# and mix; other styles write these characters as numbers.
	    if ((isJava && (kind == 'a' || kind == 'v')) ||
		(kind == '?' && (isJava || isCSharp)) ||
		(kind == '0' && !isCSharp && !isMix))
		return 0 ;

	    decoded = "" + sNamedCharacters[named] ;
	    return 2 ;
	}

	// \x takes one to four hex digits in c and mix (and any other style, as in the encoder); \u
	// takes four in java, c# and mix; \U takes six in c# and mix.
	int numCharsInNumber = 0 ;
	if (kind == 'x' && !isJava && !isCSharp)
	    numCharsInNumber = 4 ;
	else if (kind == 'u' && (isJava || isCSharp || isMix))
	    numCharsInNumber = 4 ;
	else if (kind == 'U' && (isCSharp || isMix))
	    numCharsInNumber = 6 ;
	else
	    return 0 ;

	int val = 0 ;
	int digits = 0 ;
	while (digits < numCharsInNumber && idx + 2 + digits < end && HexCharToInt(input[idx + 2 + digits]) != -1)
	{
	    val = val * 16 + HexCharToInt(input[idx + 2 + digits]) ;
	    ++digits ;
	}

	partial = (digits < numCharsInNumber && idx + 2 + digits >= end) ;

	// Only \x may have fewer digits than its full count. A \U beyond the last code point is no
	// character, so it is left as text.
	if (digits == 0 || (kind != 'x' && digits < numCharsInNumber) || val > 0x10FFFF)
	    return 0 ;

	// Values up to 0xFFFF become one UTF-16 unit, so the surrogate halves that the encoder writes
	// one at a time join up again.
	decoded = (val <= 0xFFFF) ? "" + (char) val : System.Char.ConvertFromUtf32(val) ;
	return 2 + digits ;
    }

    /// <summary>
    /// Accepts both letter cases; returns -1 for a character that is not a hex digit.
    /// </summary>
    private int HexCharToInt(char chr)
    {
	if (chr >= '0' && chr <= '9')
	    return chr - '0' ;
	else if (chr >= 'a' && chr <= 'f')
	    return chr - 'a' + 0xA ;
	else if (chr >= 'A' && chr <= 'F')
	    return chr - 'A' + 0xA ;

	return -1 ;
    }
}
}
