using System;

namespace EncodeOMatic
{
  /// <summary>
  /// Options for <see cref="NationalLanguageSupportUtilities.IdnToUnicode(String, IdnOptions)"/> 
  /// and <see cref="NationalLanguageSupportUtilities.IdnToAscii(String, IdnOptions)"/>.
  /// </summary>
  public enum IdnOptions
    {
    /// <summary>No options.</summary>
    None = 0x0,
    /// <summary>Allow unassigned code points.</summary>
    IdnAllowUnassigned = 0x1,
    /// <summary>Uses STD3 ASCII rules, restricting the allowed characters to 
    /// LDH (letters, digits, hyphen).</summary> 
    IdnUseStd3AsciiRules = 0x2
    }

  /// <summary>Normalization forms used by 
  /// <see cref="NationalLanguageSupportUtilities.NormalizeString(NormalizeType, String)"/>.
  /// <para>Normalization forms are defined in Unicode Standard Annex 
  /// #15: http://unicode.org/reports/tr15/#Norm_Forms.</para></summary>
  public enum NormalizeType
  {
    /// <summary>Other normalization form.</summary>
    NormalizationOther = 0, 
    /// <summary>Normalization form C: canonical decomposition followed by 
    /// canonical composition.</summary>
    NormalizationC = 0x1, 
    /// <summary>Normalization form D: canonical decomposition.</summary>
    NormalizationD = 0x2, 
    /// <summary>Normalization form KC: compatibility decomposition followed 
    /// by canonical composition.</summary>
    NormalizationKC = 0x5,
    /// <summary>Normalization form KD: compatibility decomposition.</summary>
    NormalizationKD = 0x6 
  }
  
  /// <summary>Flags for 
  /// <see cref="NationalLanguageSupportUtilities.GetStringScripts(uint, String)"/>.</summary>
  public enum GetStringScriptsFlags
    {
    /// <summary>Allow inherited common scripts.</summary>
    AllowInheritedCommon         = 1,
    }

  /// <summary>
  /// States of FromCommandLine: outside brackets, inside a pipeline list, and inside a pipe's
  /// brace-delimited settings.
  /// </summary>
  enum ParseState
  {
    TopLevel,
    PipeLine,
    PipeConfigure
  }
}
