// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
namespace EncodeOMatic
{
    [Serializable]
    public class CharacterWidthConversionFactory : IPipeFactory
    {
        public string GetName() { return "characterwidthconversion"; }
        public string GetShortDescription() { return "CharacterWidthConversion"; }
        public string GetDescription() { return "CharacterWidthConversion"; }
        public ICreated Create() { return new CharacterWidthConversion(this); }
        public bool HasCreated(ICreated o) { return o is CharacterWidthConversion; }
        public bool CanCreate() { return true; }
    }
}
