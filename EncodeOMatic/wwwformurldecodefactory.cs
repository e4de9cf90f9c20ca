using System ;

namespace EncodeOMatic {

[Serializable]
public class WWWFormURLDecodeFactory : IPipeFactory
{
    public string GetName()
    {
        return "wwwformurldecode" ;
    }

    public string GetShortDescription()
    {
        return "URL Decode" ;
    }

    public string GetDescription()
    {
        return "Decode www-form-urlencoded strings." ;
    }

    public ICreated Create()
    {
	return new WWWFormURLDecode(this) ;
    }

    public bool HasCreated(ICreated o)
    {
	// Matches by type, so decoders built by WWWFormURLEncode.Invert from a fresh factory also
	// count.
	return o is WWWFormURLDecode ;
    }

    public bool CanCreate()
    {
	// We use native C#. 
	// As long as the framework is there, we are too.
	return true ;
    }
}
}
