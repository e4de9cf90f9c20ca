/*
 * Runs a source's bytes through a stream wrapper that each subclass supplies, and hands back what
 * comes out. A constructor flag picks the direction: the wrapper is either read from over the
 * source bytes or written into over an output buffer. The output is rebuilt on every read of Data.
 * Setting Source forwards that source's InputChanged events to this stage's listeners. The
 * factories give each stage a name, descriptions and new instances.
 */
using System;
using System.IO;
using System.Text;

namespace EncodeOMatic
{
	internal abstract class StreamPipe : IInput, IOutput, ICreated, IDependant
	{
        /// <summary>
        /// Throws unless re-encoding the decoded string gives back exactly the same bytes. Invalid
        /// UTF-8 decodes to replacement characters whose bytes differ; for example, a lone 0xFF
        /// becomes U+FFFD, which re-encodes to three bytes.
        /// </summary>
        public static string ConvertToUtf8(byte[] data, int startIdx, int length)
        {
            string rv = Encoding.UTF8.GetString(data, startIdx, length);

            byte[] testUtf8 = Encoding.UTF8.GetBytes(rv);
            // The lengths are compared first, so the loop below can index testUtf8 without going
            // out of range.
            bool valid = (length == testUtf8.Length);

            for(int i = 0; valid && i < length; ++i)
                if (data[startIdx + i] != testUtf8[i])
                    valid = false;

            if (!valid)
                throw new Exception("Pipe requires valid Unicode.");

            return rv;
        }
        public static string ConvertToUtf8(byte[] data)
        {
            return ConvertToUtf8(data, 0, data.Length);
        }

		IInput mSource;
		EventHandler mEventHandler;
		IPipeFactory mFactory;
        /// <summary>
        /// When true, the wrapper is read from over the source bytes; when false, the source bytes
        /// are written into the wrapper around the output buffer.
        /// </summary>
        bool mReadStream;

        public StreamPipe(IPipeFactory factory, bool readStream)
		{
			mEventHandler = new EventHandler(SourceChanged);
			mFactory = factory;
            mReadStream = readStream;
		}
		public IPipeFactory GetFactory() { return mFactory; }
		public bool HasSource(IInput input) 
		{ 
			IDependant d = mSource as IDependant;
			return (HasDirectSource(input) || (d != null && d.HasSource(input)));
		}
		public bool HasDirectSource(IInput input) { return (mSource == input); }
		public IInput Source 
		{
			get { return mSource; }
			set 
			{ 
				// Remove event handler if it exists.
				if (mSource != null)
				{
					mSource.InputChanged -= mEventHandler;
				}

				mSource = value;

				// Add event handler if it exists.
				if (mSource != null)
				{
					mSource.InputChanged += mEventHandler;
				}

				// Call event manually since we just changed it.
				SourceChanged(this, null);
			} 
		}
        public long Drain() { throw new Exception("Drain not supported in StreamPipe class."); }
        public byte[] Data { 
            get 
            {
                MemoryStream outputStream = new MemoryStream();

                Stream stream;
                if (mReadStream)
                {
                    // The source's Data is fetched anew on each read, so the output always
                    // reflects the source's current bytes.
                    stream = CreateEncoding(new MemoryStream(mSource.Data));
                    byte[] buffer = new byte[1024];
                    int count = 0;

                    stream.Flush();
                    // Copies the output in chunks of at most 1024 bytes until Read returns 0.
                    do
                    {
                        count = stream.Read(buffer,0, buffer.Length);
                        if (count > 0)
                            outputStream.Write(buffer,0, count);
                    } while (count > 0);
                    stream.Close();
                }
                else
                {
                    byte[] data = mSource.Data;
                    stream = CreateEncoding(outputStream);

                    stream.Write(data, 0, data.Length);
                    // Closing the wrapper before ToArray lets any output it still buffers reach
                    // outputStream; reading the buffer earlier could lose the tail.
                    stream.Close();
                }
                return outputStream.ToArray();
           } 
        }
		public event EventHandler InputChanged;

		private void SourceChanged(object o, EventArgs e) { if (InputChanged != null) InputChanged(this, e); }
        /// <summary>
        /// The returned stream wraps the one given: in read mode a stream over the source bytes, in
        /// write mode the output buffer.
        /// </summary>
        protected abstract Stream CreateEncoding(Stream data);
	};

    [Serializable]
    public class DeflateFactory : IPipeFactory
    {
		/////////////////////////////////////////////////////////////////////////
		// Public Methods
        public string GetName() { return "deflate"; }
        public string GetShortDescription() { return "Deflate Compression"; }
        public string GetDescription() { return "Runs the deflate compression algorithm on the input bytes and returns the result."; }
        /// <summary>
        /// Each call returns a new stage that reports this factory from GetFactory.
        /// </summary>
        public ICreated Create() { return new Deflate(this); }
        public bool HasCreated(ICreated o) { return (o is Deflate); }
		public bool CanCreate() { return true; }
    };

    [Serializable]
    public class GZipDeflateFactory : IPipeFactory
	{
		/////////////////////////////////////////////////////////////////////////
		// Public Methods
        public string GetName() { return "gzipdeflate"; }
        public string GetShortDescription() { return "GZip Compression"; }
        public string GetDescription() { return "Runs the gzip compression algorithm on the input bytes and returns the result."; }
        public ICreated Create() { return new GZipDeflate(this); }
        public bool HasCreated(ICreated o) { return (o is GZipDeflate); }
		public bool CanCreate() { return true; }
    };

    [Serializable]
    public class GZipInflateFactory : IPipeFactory
	{
		/////////////////////////////////////////////////////////////////////////
		// Public Methods
        public string GetName() { return "gzipinflate"; }
        public string GetShortDescription() { return "GZip Decompression"; }
        public string GetDescription() { return "Runs the gzip decompression algorithm on the input bytes and returns the result."; }
        public ICreated Create() { return new GZipInflate(this); }
        public bool HasCreated(ICreated o) { return (o is GZipInflate); }
        public bool CanCreate() { return true; }
    };
}
