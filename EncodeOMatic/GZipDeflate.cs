using System.IO;
using System.IO.Compression;

namespace EncodeOMatic
{
    class GZipDeflate : StreamPipe, IInvertible
    {
        public GZipDeflate(IPipeFactory factory) : base(factory, false) { }

        // IInvertible interface

        public IInvertible Invert()
        {
            return (IInvertible)new GZipInflateFactory().Create();
        }

        // StreamPipe abstracts

        protected override Stream CreateEncoding(Stream data)
        {
            // Writes gzip data, header and trailer included, compressing as the data is written.
            return new GZipStream(data, CompressionMode.Compress);
        }
    }
}
