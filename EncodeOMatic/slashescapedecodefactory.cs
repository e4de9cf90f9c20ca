/*
 * Registers the backslash-escape decoder as "slashescapedecode", builds SlashEscapeDecode
 * instances that hold this factory, and recognizes them by type; CanCreate returns true
 * unconditionally.
 */
using System;

namespace EncodeOMatic {

[Serializable]
public class SlashEscapeDecodeFactory : IPipeFactory
{
    public string GetName()
    {
        return "slashescapedecode" ;
    }

    public string GetShortDescription()
    {
        return "Slash Escape Decode" ;
    }

    public string GetDescription()
    {
        return "Decode specified characters using Backslash Escape style encoding." ;
    }

    public ICreated Create()
    {
	return new SlashEscapeDecode(this) ;
    }

    public bool HasCreated(ICreated o)
    {
	return o is SlashEscapeDecode ;
    }

    public bool CanCreate()
    {
	return true ;
    }
}
}
