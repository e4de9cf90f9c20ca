/*
 * Registers the SGML encoding stage as "sgmlencode": Create returns a new SGMLEncode bound to this
 * factory, and HasCreated recognizes any SGMLEncode instance.
 */
namespace EncodeOMatic {
 using System;
 
 [Serializable()]
 public class SGMLEncodeFactory : IPipeFactory {
  public string GetName() {
   return "sgmlencode";
  }
  public string GetShortDescription() {
   return "HTML/XML Encode";
  }
  public string GetDescription() {
   return "Encode specified characters using SGML style (HTML & XML) encoding.";
  }
  public ICreated Create() {
   return new SGMLEncode(this);
  }
  public bool HasCreated(ICreated o) {
   return o is SGMLEncode;
  }
  public bool CanCreate() {
   return true;
  }
 }
}
