/*
 * Wraps a stream so reads return Deflate-decompressed bytes, and inverts to whatever a new
 * DeflateFactory creates.
 */
using System.IO;
using System.IO.Compression;

namespace EncodeOMatic
{
    class Inflate : StreamPipe, IInvertible
    {
        public Inflate(IPipeFactory factory) : base(factory, true) { }

        // IInvertible interface

        public IInvertible Invert()
        {
            // The cast throws InvalidCastException if the created pipe does not implement
            // IInvertible.
            return (IInvertible)new DeflateFactory().Create();
        }

        // StreamPipe abstracts

        protected override Stream CreateEncoding(Stream data)
        {
            return new DeflateStream(data, CompressionMode.Decompress);
        }
    }
}
