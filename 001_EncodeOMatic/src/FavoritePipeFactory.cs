// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
namespace EncodeOMatic
{
    [Serializable]
    public class FavoritePipeFactory : IPipeFactory
    {
        public string GetName() { return "favorite"; }
        public string GetShortDescription() { return "Favorite"; }
        public string GetDescription() { return "Favorite"; }
        public ICreated Create() { return new ContainerPipe(this); }
        public bool HasCreated(ICreated o) { return false; }
        public bool CanCreate() { return true; }
    }
}
