/*
 * Holds one process-wide list of pipe factories, filled at startup with the default factories that
 * report CanCreate. Callers can add or remove factories, look one up by name, or take a copy of
 * the list. The list can be saved to a stream with BinaryFormatter and loaded back, which replaces
 * it entirely. Loading resolves types through a binder that admits types from this assembly,
 * ArrayList, object, string, primitive types, enums and arrays of these, and throws
 * SerializationException for any other type.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace EncodeOMatic
{
    /// <summary>
    /// Holds the list of available pipe factories.
    /// </summary>
    public class PipeFactoryList
    {
        /// <summary>
        /// The constructor is private, so GetList is the only way to reach this instance.
        /// </summary>
        private static PipeFactoryList sList = new PipeFactoryList();
        private IList mList;

        private sealed class PipeFactoryBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The false argument makes an unknown type return null instead of throwing, so it
                // is rejected like a disallowed one.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);

                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not allowed in pipe factory list: " + typeName);

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, recursively, so int[][] is allowed.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());

                return type.Assembly == typeof(PipeFactoryList).Assembly ||
                    type == typeof(ArrayList) ||
                    type == typeof(object) ||
                    type == typeof(string) ||
                    type.IsPrimitive ||
                    type.IsEnum;
            }
        }

        public static PipeFactoryList GetList()
        {
            return sList;
        }

        private PipeFactoryList()
        {
            mList = new ArrayList();
            LoadDefaults();
        }

        public void Save(Stream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            // Serializes the list with each factory object; the factories shown here are marked
            // [Serializable].
            formatter.Serialize(stream, mList);
        }

        public void Load(Stream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new PipeFactoryBinder();
            // The list is replaced only after deserializing and casting succeed, so a failed load
            // leaves the old list in place.
            mList = (IList) formatter.Deserialize(stream);
        }

        public void LoadDefaults()
        {
            IPipeFactory[] arr = new IPipeFactory[]
              {
		          new NoChangeFactory(),
		          new CharacterSetTranscodeFactory(),
		          new CharacterWidthConversionFactory(),
		          new UnicodeNormalizeFactory(),
		          new IdnToUnicodeFactory(),
		          new IdnToAsciiFactory(),
		          new SGMLEncodeFactory(),
		          new SGMLDecodeFactory(),
		          new HexEncodeFactory(),
		          new HexDecodeFactory(),
		          new PercentEncodeFactory(),
		          new PercentDecodeFactory(),
		          new SlashEscapeEncodeFactory(),
		          new SlashEscapeDecodeFactory(),
		          new ReverseFactory(),
		          new WWWFormURLEncodeFactory(),
		          new WWWFormURLDecodeFactory(),
		          new Base64EncodeFactory(),
		          new Base64DecodeFactory(),
		          new QuotedPrintableEncodeFactory(),
		          new QuotedPrintableDecodeFactory(),
		          new BaseConversionFactory(),
		          new ROTFactory(),
		          new CSSEncodeFactory(),
		          new CSSDecodeFactory(),
		          new DeflateFactory(),
		          new InflateFactory(),
		          new GZipDeflateFactory(),
		          new GZipInflateFactory(),
              };

            // Starts over, dropping any factories that were added or loaded.
            mList = new ArrayList();

            foreach (IPipeFactory fact in arr)
            {
                if (fact.CanCreate())
                    AddPipeFactory(fact);
            }
        }

        public void AddPipeFactory(IPipeFactory factory)
        {
            // Duplicates are not checked.
            mList.Add(factory);
        }

        public void RemovePipeFactory(IPipeFactory factory)
        {
            mList.Remove(factory);
        }

        public IList GetFactories()
        {
            // A copy, so changes by callers do not reach this list.
            return new ArrayList(mList);
        }

        public IPipeFactory GetFactory(string name)
        {
            // The first factory whose name matches exactly, with case counted; null if none.
            for (int i = 0; i < mList.Count; i++)
                if (((IPipeFactory) mList[i]).GetName().Equals(name))
                    return (IPipeFactory) mList[i];

            return null;
        }
    }
}
