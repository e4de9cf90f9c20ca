// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
namespace EncodeOMatic
{
    [Serializable]
    public class Base64EncodeFactory : IPipeFactory
    {
        public string GetName() { return "base64encode"; }
        public string GetShortDescription() { return "Base64Encode"; }
        public string GetDescription() { return "Base64Encode"; }
        public ICreated Create() { return new Base64Encode(this); }
        public bool HasCreated(ICreated o) { return o is Base64Encode; }
        public bool CanCreate() { return true; }
    }
}
