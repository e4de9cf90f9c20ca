/*
 * Factory registered under the name "rot"; Create returns a new ROT holding this factory, and
 * HasCreated is true for any ROT instance.
 */
namespace EncodeOMatic {
    using System;

    [Serializable]
    public class ROTFactory : IPipeFactory {
        public string GetName() {
            return "rot";
        }
        public string GetShortDescription() {
            return "ROT";
        }
        public string GetDescription() {
            return "Offsets each entry of the string by the specified amount.";
        }
        public ICreated Create() {
            return new ROT(this);
        }
        public bool HasCreated(ICreated o) {
            return o is ROT;
        }
        public bool CanCreate() {
            return true;
        }
    }
}
