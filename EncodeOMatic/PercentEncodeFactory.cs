/*
 * Creates PercentEncode pipes under the name "percentencode". HasCreated recognizes any
 * PercentEncode by type, and CanCreate always returns true, so LoadDefaults always lists this
 * factory.
 */
using System;

namespace EncodeOMatic
{
	/// <summary>
	/// Summary description for PercentEncodeFactory.
	/// </summary>
	[Serializable]
	public class PercentEncodeFactory : IPipeFactory
	{
        public string GetName()
        {
            return "percentencode";
        }

        public string GetShortDescription()
        {
            return "Percent Encode";
        }

        public string GetDescription()
        {
            return "Percent encodes specified input characters.";
        }

        public ICreated Create()
        {
            // Each pipe keeps this factory as its GetFactory result.
            return new PercentEncode(this);
        }

        public bool HasCreated(ICreated o)
        {
            return (o is PercentEncode);
        }
        
        public bool CanCreate()
        {
            return true;
        }
    }
}
