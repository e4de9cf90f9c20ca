/*
 * Creates QuotedPrintableDecode pipes under the name "quotedprintabledecode". HasCreated
 * recognizes any QuotedPrintableDecode by type, and CanCreate always returns true.
 */
using System;

namespace EncodeOMatic
{
	/// <summary>
	/// Summary description for QuotedPrintableDecodeFactory.
	/// </summary>
	[Serializable]
	public class QuotedPrintableDecodeFactory : IPipeFactory
	{
        public string GetName()
        {
            return "quotedprintabledecode";
        }

        public string GetShortDescription()
        {
            return "QuotedPrintable Decode";
        }

        public string GetDescription()
        {
            return "QuotedPrintable decodes quotedprintable-encoded characters.";
        }

        public ICreated Create()
        {
            // Each pipe keeps this factory as its GetFactory result and starts with the ".*"
            // expression.
            return new QuotedPrintableDecode(this);
        }

        public bool HasCreated(ICreated o)
        {
            return (o is QuotedPrintableDecode);
        }
        
        public bool CanCreate()
        {
            return true;
        }
    }
}
