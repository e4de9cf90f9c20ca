/*
 * Registers the backslash-escape encoder as "slashescapeencode", builds SlashEscapeEncode
 * instances that hold this factory, and recognizes them by type; CanCreate returns true
 * unconditionally.
 */
using System ;

namespace EncodeOMatic {

[Serializable]
public class SlashEscapeEncodeFactory : IPipeFactory
{
    public string GetName()
    {
        return "slashescapeencode" ;
    }

    public string GetShortDescription()
    {
        return "Slash Escape Encode" ;
    }

    public string GetDescription()
    {
        return "Encode specified characters using Backslash Escape style encoding." ;
    }

    public ICreated Create()
    {
	return new SlashEscapeEncode(this) ;
    }

    public bool HasCreated(ICreated o)
    {
	return o is SlashEscapeEncode ;
    }

    public bool CanCreate()
    {
	return true ;
    }
}
}
