// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
namespace EncodeOMatic
{
    [Serializable]
    public class Base64DecodeFactory : IPipeFactory
    {
        public string GetName() { return "base64decode"; }
        public string GetShortDescription() { return "Base64Decode"; }
        public string GetDescription() { return "Base64Decode"; }
        public ICreated Create() { return new Base64Decode(this); }
        public bool HasCreated(ICreated o) { return o is Base64Decode; }
        public bool CanCreate() { return true; }
    }
}
