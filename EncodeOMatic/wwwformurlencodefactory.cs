using System ;

namespace EncodeOMatic {

[Serializable]
public class WWWFormURLEncodeFactory : IPipeFactory
{
    public string GetName()
    {
        return "wwwformurlencode" ;
    }

    public string GetShortDescription()
    {
        return "URL Encode" ;
    }

    public string GetDescription()
    {
        return "Encode strings using the www-form-urlencode format." ;
    }

    public ICreated Create()
    {
	return new WWWFormURLEncode(this) ;
    }

    public bool HasCreated(ICreated o)
    {
	// Matches by type, so encoders built by WWWFormURLDecode.Invert through a new factory instance
	// also count as created here.
	return o is WWWFormURLEncode ;
    }

    public bool CanCreate()
    {
	// We use native C#. 
	// As long as the framework is there, we are too.
	return true ;
    }
}
}
