/*
 * Factory registered under the name "reverse"; Create returns a new Reverse holding this factory,
 * and HasCreated is true for any Reverse instance.
 */
namespace EncodeOMatic {
    using System;

    [Serializable]
    public class ReverseFactory : IPipeFactory {
        public string GetName() {
            return "reverse";
        }
        public string GetShortDescription() {
            return "Reverse";
        }
        public string GetDescription() {
            return "Reverses a string.";
        }
        public ICreated Create() {
            return new Reverse(this);
        }
        public bool HasCreated(ICreated o) {
            return o is Reverse;
        }
        public bool CanCreate() {
            return true;
        }
    }
}
