/*
 * Registers the normalization pipe as "unicodenormalize", builds UnicodeNormalize instances that
 * hold this factory, and recognizes them by type. Creation is offered only when the national
 * language support functions report Available.
 */
using System ;

namespace EncodeOMatic {

[Serializable]
public class UnicodeNormalizeFactory : IPipeFactory
{
    public string GetName()
    {
        return "unicodenormalize" ;
    }

    public string GetShortDescription()
    {
        return "Unicode Normalization" ;
    }

    public string GetDescription()
    {
        return "Perform Unicode normalization on the input." ;
    }

    public ICreated Create()
    {
	return new UnicodeNormalize(this) ;
    }

    public bool HasCreated(ICreated o)
    {
	return o is UnicodeNormalize ;
    }

    public bool CanCreate()
    {
        return NationalLanguageSupportUtilities.AreFunctionsAvailable() == FunctionAvailability.Available ;
    }
}
}
