// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
namespace EncodeOMatic
{
    class SlashEscapeDecode : NoChange, IConfigurable
    {
        public SlashEscapeDecode(IPipeFactory factory) : base(factory) { }
        public void SetValue(string name, string val) { }
        public string GetValue(string name) { return ""; }
        public string GetDescription(string name) { return ""; }
        public string GetDefaultValue(string name) { return ""; }
        public System.Collections.IList GetAvailableValues() { return new System.Collections.ArrayList(); }
    }
}
