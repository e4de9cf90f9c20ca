/*
 * Creates QuotedPrintableEncode pipes under the name "quotedprintableencode". HasCreated
 * recognizes any QuotedPrintableEncode by type, and CanCreate always returns true.
 */
using System;

namespace EncodeOMatic
{
	/// <summary>
	/// Summary description for QuotedPrintableEncodeFactory.
	/// </summary>
	[Serializable]
	public class QuotedPrintableEncodeFactory : IPipeFactory
	{
        public string GetName()
        {
            return "quotedprintableencode";
        }

        public string GetShortDescription()
        {
            return "QuotedPrintable Encode";
        }

        public string GetDescription()
        {
            return "QuotedPrintable encodes specified input characters.";
        }

        public ICreated Create()
        {
            // Each pipe keeps this factory as its GetFactory result and starts with its default
            // expression.
            return new QuotedPrintableEncode(this);
        }

        public bool HasCreated(ICreated o)
        {
            return (o is QuotedPrintableEncode);
        }
        
        public bool CanCreate()
        {
            return true;
        }
    }
}
