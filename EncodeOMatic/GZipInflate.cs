using System.IO;
using System.IO.Compression;

namespace EncodeOMatic
{
    class GZipInflate : StreamPipe, IInvertible
    {
        public GZipInflate(IPipeFactory factory) : base(factory, true) { }

        // IInvertible interface

        public IInvertible Invert()
        {
            return (IInvertible)new GZipDeflateFactory().Create();
        }

        // StreamPipe abstracts

        protected override Stream CreateEncoding(Stream data)
        {
            // Expects gzip data, and decompresses as the returned stream is read.
            return new GZipStream(data, CompressionMode.Decompress);
        }
    }
}
