// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
namespace EncodeOMatic
{
    [Serializable]
    public class CharacterSetTranscodeFactory : IPipeFactory
    {
        public string GetName() { return "charactersettranscode"; }
        public string GetShortDescription() { return "CharacterSetTranscode"; }
        public string GetDescription() { return "CharacterSetTranscode"; }
        public ICreated Create() { return new CharacterSetTranscode(this); }
        public bool HasCreated(ICreated o) { return o is CharacterSetTranscode; }
        public bool CanCreate() { return true; }
    }
}
