/*
 * Guesses the decoder chain that undoes layered encodings by a breadth-first search that starts
 * from the raw bytes. Each queued pipe is tried against every candidate decoder. Where a cloned
 * decoder changes the data and produces non-empty output, the lengthened chain is queued with its
 * priorities summed. Chains that no decoder can extend are collected, and the one with the highest
 * total is returned. The result is null if no decoder changes the raw input.
 */
using System;
using System.IO;
using System.Collections;

namespace EncodeOMatic
{
	/// <summary>
	/// Guesses the chain of decoders that undoes the encodings of some data.
	/// </summary>
	public class PipeExplorer
	{
        /// <summary>
        /// Pairs a pipe with a priority: a decoder's own weight in the candidate table, or a
        /// chain's summed weight in the queue.
        /// </summary>
        private struct DecoderEntry
        {
            public IInput mPipe;
            public int mPri;

            public DecoderEntry(int pri, ICreated pipe)
            {
                mPri = pri;
                mPipe = (IInput) pipe;
            }

            public DecoderEntry(int pri, IInput pipe)
            {
                mPri = pri;
                mPipe = pipe;
            }
        }

        private class DecoderEntryComparer : IComparer
        {
            /// <summary>
            /// Orders entries by ascending mPri; a non-entry argument compares as smaller.
            /// </summary>
            int IComparer.Compare(object left, object right)
            {
                int ret = -1;

                if (left is DecoderEntry && right is DecoderEntry)
                {
                    ret = ((DecoderEntry) left).mPri - ((DecoderEntry) right).mPri;
                }

                return ret;
            }
        }

        public static IOutput GuessEncodings(byte[] bytes)
        {
            HexDecode hexDecode = 
                (HexDecode) new HexDecodeFactory().Create();
            hexDecode.SetValue("strict", "true");

            BaseConversion binaryDecode = 
                (BaseConversion) new BaseConversionFactory().Create();
            binaryDecode.SetValue ("to-alphabet", "0123456789ABCDEF");
            binaryDecode.SetValue ("from-alphabet", "01");

            SlashEscapeDecode slashDecode = 
                (SlashEscapeDecode) new SlashEscapeDecodeFactory().Create();
            slashDecode.SetValue("style", "mix");

            // Each weight is added to a chain when its decoder is applied, so Base64 then inflate
            // scores 20 + 1000 = 1020 and beats any chain of lighter decoders.
            DecoderEntry[] decoders = 
			{
				new DecoderEntry(30, (ICreated) binaryDecode),
				new DecoderEntry(10, new SGMLDecodeFactory().Create()),
				new DecoderEntry(100, new IdnToUnicodeFactory().Create()),
                new DecoderEntry(21, (ICreated) hexDecode),
				new DecoderEntry(4, new WWWFormURLDecodeFactory().Create()),
				new DecoderEntry(5, new PercentDecodeFactory().Create()),
                new DecoderEntry(3, (ICreated) slashDecode),
                new DecoderEntry(20, new Base64DecodeFactory().Create()),
                new DecoderEntry(1, new CSSDecodeFactory().Create()),
				new DecoderEntry(1000, new InflateFactory().Create()),
				new DecoderEntry(1001, new GZipInflateFactory().Create())
			};
            
            ArrayList outputList = new ArrayList();
            ArrayList toProcess = new ArrayList();
            // A FIFO queue; taking from the front makes the search breadth-first.
            ArrayList pending = new ArrayList();
            // The raw input would otherwise count as a finished chain whenever nothing decodes it;
            // this flag keeps it out, so the result is null rather than the unchanged input.
            bool isFirstTime = true;
            
            pending.Add(new DecoderEntry(0, new ByteInput(bytes)));

            while (pending.Count > 0)
            {
                DecoderEntry curEntry = (DecoderEntry) pending[0];
                bool foundMatch = false;
                pending.RemoveAt(0);

                foreach (DecoderEntry entry in decoders)
                {
                    // The decoder is cloned, so the shared instances in decoders are never
                    // rewired.
                    object createdItem = TryAddPipeCopy(curEntry.mPipe, (IOutput) entry.mPipe);

                    if (createdItem != null)
                    {
                        foundMatch = true;

                        // The chain's total plus the decoder's weight: a Base64 chain at 20
                        // followed by percent decoding gives 25.
                        pending.Add(new DecoderEntry(curEntry.mPri + entry.mPri, (IInput) createdItem));
                    }
                }

                // Nothing extended this chain, so it is a finished candidate.
                if (!foundMatch && !isFirstTime)
                {
                    outputList.Add(curEntry);
                }

                isFirstTime = false;
            }

            // Ascending order puts the best total last.
            outputList.Sort(new DecoderEntryComparer());

            return (outputList.Count == 0 ? null : (IOutput) ((DecoderEntry) outputList[outputList.Count - 1]).mPipe);
        }

        /// <summary>
        /// Returns a clone of nextPipe fed by edge, or null when the clone's output equals its
        /// input, either side is empty, or reading or decoding throws.
        /// </summary>
        public static object TryAddPipeCopy(IInput edge, IOutput nextPipe)
        {
            IOutput curOutput = (IOutput) PipeParser.ClonePipe(nextPipe);

            try
            {
                // Read before attaching, so a failure upstream also counts as a rejection.
                byte[] edgeData = edge.Data;

                curOutput.Source = edge;

                byte[] outputData = ((IInput) curOutput).Data;
                bool changed = false;

                if (edgeData.Length == outputData.Length)
                {
                    for (int i = 0; i < edgeData.Length; i++)
                    {
                        if (edgeData[i] != outputData[i])
                            changed = true;
                    }
                }
                else
                    changed = true;
                
                if (!changed || edgeData.Length <= 0 || outputData.Length <= 0)
                    curOutput = null;
            }
            catch (Exception)
            {
                curOutput = null;
            }

            return curOutput;
        }
    }
}
