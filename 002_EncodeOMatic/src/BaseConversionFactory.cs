// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
namespace EncodeOMatic
{
    [Serializable]
    public class BaseConversionFactory : IPipeFactory
    {
        public string GetName() { return "baseconversion"; }
        public string GetShortDescription() { return "BaseConversion"; }
        public string GetDescription() { return "BaseConversion"; }
        public ICreated Create() { return new BaseConversion(this); }
        public bool HasCreated(ICreated o) { return o is BaseConversion; }
        public bool CanCreate() { return true; }
    }
}
