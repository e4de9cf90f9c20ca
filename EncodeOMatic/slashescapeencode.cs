/*
 * Backslash-escapes each input character that matches a configurable regular expression, in one of
 * several language styles. It overrides ReplacementBase's NeedMoreString and ConvertString hooks.
 * The settings "encode" (pattern, default ".*") and "style" (default "c") go through the
 * IConfigurable methods, and each change raises SourceChanged. SlashEscapeEncodeCharacter writes a
 * named escape where the style has one, otherwise a hex escape. Invert builds a SlashEscapeDecode
 * with the same source, pattern and style.
 */
using System.Collections ;
using System.Text.RegularExpressions ;

namespace EncodeOMatic {

class SlashEscapeEncode : ReplacementBase, IInput, IOutput, ICreated, IPipeTranslate, IDependant, IConfigurable, IInvertible
{
    const string sMatcherString = "encode" ;
    const string sMatcherStringDefault = ".*" ;
    const string sStyleString   = "style" ;
    const string sStyleStringDefault = "c" ;

    string mMatcherString ;
    string mStyleString ;

    /// <summary>
    /// Both settings start from their defaults, so a fresh instance escapes every character in c
    /// style.
    /// </summary>
    public SlashEscapeEncode(IPipeFactory factory) : base(factory)
    {
	mMatcherString = GetDefaultValue(sMatcherString) ;
	mStyleString   = GetDefaultValue(sStyleString) ;
    }

    public IInvertible Invert()
    {
	// The decoder calls its pattern setting "decode", so the pattern is copied under that key,
	// while style keeps its own key.
	SlashEscapeDecode invert = (SlashEscapeDecode) new SlashEscapeDecodeFactory().Create() ;
	invert.Source = Source ;
	invert.SetValue("decode", GetValue(sMatcherString)) ;
	invert.SetValue(sStyleString, GetValue(sStyleString)) ;

	return invert ;
    }

    /// <summary>
    /// Only the two setting names are accepted. Values are stored unchecked: a bad pattern fails
    /// only when ConvertString builds its Regex, and an unrecognized style falls through to the \x
    /// numeric form.
    /// </summary>
    public void SetValue(string name, string val)
    {
	switch (name)
	{
	case sMatcherString:
	    mMatcherString = val ;
	    SourceChanged(this, null) ;
	    break ;

	case sStyleString:
	    mStyleString = val ;
	    SourceChanged(this, null) ;
	    break ;

	default:
	    throw new System.Exception("SlashEscapeEncode: Invalid name \"" + name + "\".") ;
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

	throw new System.Exception("SlashEscapeEncode: Invalid name \"" + name + "\".") ;
    }

    public string GetDescription(string name)
    {
	switch (name)
	{
	case sMatcherString:
	    return "A regular expression that is applied on a character by character basis.  Those characters which match the regular expression are encoded." ;

	case sStyleString:
	    return "A supported style of backslash escaping.  Valid values are \"c\", \"java\", \"c#\", or \"mix\".  \"mix\" is a mixture of all escaping styles.  Otherwise the name corresponds to the escaping style used in that language." ;
	}

	throw new System.Exception("SlashEscapeEncode: Invalid name \"" + name + "\".") ;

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

	throw new System.Exception("SlashEscapeEncode: Invalid name \"" + name + "\".") ;

    }
    public IList GetAvailableValues()
    {
	IList list = new ArrayList() ;
	list.Add(sMatcherString) ;
	list.Add(sStyleString) ;
	return list ;
    }

    /// <summary>
    /// Returns true only for an empty span, so any non-empty span is converted in a single call.
    /// </summary>
    protected override bool NeedMoreString(string str, int startIdx, int length)
    {
	// Always unconditionally process the string.
	return (length <= 0) ;
    }

    protected override string ConvertString(string input, int startIdx, int length)
    {
	string buffer = "" ;

	// Built on each call from the current pattern; the default ".*" matches any one-character
	// string, so every character gets escaped.
	Regex reg = new Regex(mMatcherString) ;

	// Copy all the other characters.
	for (int i = startIdx; i < startIdx + length; ++i)
	{
	    if (reg.IsMatch(input[i] + ""))
		buffer += SlashEscapeEncodeCharacter(input[i]) ;
	    else
		buffer += input[i] ;
	}

	return buffer ;
    }

    private string SlashEscapeEncodeCharacter(char chr)
    {
	string buffer = "" ;
	bool flagIsUnicode = false ;

	// \b, \f, \n, \r, \t, \', \" and \\ keep their named form in every style; \a and \v turn
	// numeric in java; ? stays \? only in c and mix; \0 stays named only in c# and mix.
	switch (chr)
	{
	case '\a':	
	    {
		buffer = "\\a" ;
		flagIsUnicode = mStyleString.Equals("java") ;
	    }
	    break ;

	case '\b':
	    {
		buffer = "\\b" ;
	    }
	    break ;

	case '\f':
	    {
		buffer = "\\f" ;
	    }
	    break ;

	case '\n':
	    {
		buffer = "\\n" ;
	    }
	    break ;

	case '\r':
	    {
		buffer = "\\r" ;
	    }
	    break ;

	case '\t':
	    {
		buffer = "\\t" ;
	    }
	    break ;

	case '\v':
	    {
		buffer = "\\v" ;
		flagIsUnicode = mStyleString.Equals("java") ;
	    }
	    break ;

	case '\'':
	    {
		buffer = "\\\'" ;
	    }
	    break ;

	case '\"':
	    {
		buffer = "\\\"" ;
	    }
	    break ;

	case '\\':
	    {
		buffer = "\\\\" ;
	    }
	    break ;
		
	case '?':
	    {
		buffer = "\\?" ;
		flagIsUnicode = !mStyleString.Equals("c") && !mStyleString.Equals("mix") ;
	    }
	    break ;

	case '\0':
	    {
		buffer = "\\0" ;
		flagIsUnicode = !mStyleString.Equals("c#") && !mStyleString.Equals("mix") ;
	    }
	    break ;

	default:
	    {
		flagIsUnicode = true ;
	    }
	    break ;
	}

	if (flagIsUnicode)
	{
	    string numberstring = "" ;

	    int numCharsInNumber = -1 ;
	    switch (mStyleString)
	    {
	    case "java":
		buffer = "\\u" ;
		numCharsInNumber = 4 ;
		break ;

	    case "c#":
		if (chr > 0xFFFF)
		{
		    buffer = "\\U" ;
		    numCharsInNumber = 6 ;
		}
		else
		{
		    buffer = "\\u" ;
		    numCharsInNumber = 4 ;
		}
		break ;

	    default:
		buffer = "\\x" ;
		break ;
	    }

	    if (chr == 0)
	    {
		numberstring += '0' ;
	    }
	    else
	    {
		// Parse the numbers
		char val = chr ;
		string valstr = "" ;
		while (val != 0)
		{
		    valstr += IntToHexChar(val % 16) ;
		    val = (char) (val / 16) ;
		}

		for (int i = valstr.Length ; i > 0 ; --i)
		{
		    numberstring += valstr[i-1] ;
		}
	    }

	    while (numberstring.Length < numCharsInNumber)
		numberstring = "0" + numberstring ;

	    buffer += numberstring ;
	}

	return buffer ;
    }

    /// <summary>
    /// Maps 0 to 15 onto uppercase hex digits; callers pass only val % 16, which stays in that
    /// range.
    /// </summary>
    private char IntToHexChar(int val)
    {
	if (val >= 0x0 && val <= 0x9)
	    return (char) (val + '0') ;
	else if (val >= 0xA && val <= 0xF)
	    return (char) ((val - 0xA) + 'A') ;

	throw new System.Exception("SlashEscapeEncode.IntToHexChar: val must be in [0x00, 0x10)") ;
    }
}
}
