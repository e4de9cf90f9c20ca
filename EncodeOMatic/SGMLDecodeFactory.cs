/*
 * Registers the SGML decoding stage as "sgmldecode": Create returns a new SGMLDecode bound to this
 * factory, and HasCreated recognizes any SGMLDecode instance.
 */
namespace EncodeOMatic {
 using System;
 
 [Serializable()]
 public class SGMLDecodeFactory : IPipeFactory {
  public string GetName() {
   return "sgmldecode";
  }
  public string GetShortDescription() {
   return "HTML/XML Decode";
  }
  public string GetDescription() {
   return "Decodes SGML style (HTML & XML) encoded characters.";
  }
  public ICreated Create() {
   return new SGMLDecode(this);
  }
  public bool HasCreated(ICreated o) {
   return o is SGMLDecode;
  }
  public bool CanCreate() {
   return true;
  }
 }
}
