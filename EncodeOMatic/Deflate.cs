using System.IO;
using System.IO.Compression;

namespace EncodeOMatic
{
    class Deflate : StreamPipe, IInvertible
    {
        public Deflate(IPipeFactory factory) : base(factory, false) { }

        // IInvertible interface

        public IInvertible Invert()
        {
            return (IInvertible)new InflateFactory().Create();
        }

        // StreamPipe abstracts

        protected override Stream CreateEncoding(Stream data)
        {
            // Writes raw deflate data with no zlib or gzip header, compressing as the data is written.
            return new DeflateStream(data, CompressionMode.Compress);
        }
    }
}
