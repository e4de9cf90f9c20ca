using System;
using System.Collections;
using System.Runtime.InteropServices;


namespace EncodeOMatic
  {
  /// <summary>
  /// National language support utilities class provides access to non-English 
  /// language support functionality.</summary>
  public class NationalLanguageSupportUtilities
    {
    #region Platform Invokes

    //////////////////////////////////////////////////////////////////////////
    // Normaliz.dll:  National Language Support functions
    //////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Converts the ASCII encoded Punycode into native Unicode.</summary>
    /// <param name="dwFlags">Either <see cref="IdnOptions.IdnAllowUnassigned"/> 
    /// or <see cref="IdnOptions.IdnUseStd3AsciiRules"/>.  
    /// </param>
    /// <param name="lpASCIICharStr">String containing Punycode (ASCII encoded) 
    /// Internationalized Resource Identifiers (IRIs) from the
    /// Internationalizing Domain Names in Applications project.</param>
    /// <param name="cchASCIIChar">Number of characters in 
    /// <paramref name="lpASCIICharStr"/>.</param>
    /// <param name="lpWideCharStr">The output buffer for the unicode data.  If 
    /// null then just return the required buffer length.</param>
    /// <param name="cchUnicodeChar">Number of characters in 
    /// <paramref name="lpWideCharStr"/>.  If 0 then the function should return 
    /// the buffer size required to hold the result of the conversion.</param>
    /// <returns>Length of required buffer in UTF-16 units, 0 on error, 
    /// use <see cref="Marshal.GetLastWin32Error"/> to get the actual error 
    /// number.</returns>
    [DllImport("Normaliz.dll",
         EntryPoint = "IdnToUnicode",
         CallingConvention = CallingConvention.StdCall,
         CharSet = CharSet.Unicode,
         ExactSpelling = true,
         SetLastError = true,
         BestFitMapping = false,
         ThrowOnUnmappableChar = true
         )]
    private static extern Int32 IdnToUnicodeImport(
      UInt32 dwFlags, [In, MarshalAs(UnmanagedType.LPWStr)] string lpASCIICharStr, UInt32 cchASCIIChar, [Out, MarshalAs(UnmanagedType.LPWStr)] string lpWideCharStr, UInt32 cchUnicodeChar);

    /// <summary>
    /// Converts native Unicode into ASCII encoded Punycode.</summary>
    /// <param name="dwFlags">Either <see cref="IdnOptions.IdnAllowUnassigned"/> 
    /// or <see cref="IdnOptions.IdnUseStd3AsciiRules"/>.  
    /// </param>
    /// <param name="lpUnicodeCharStr">String containing the Unicode data to 
    /// convert.</param>
    /// <param name="cchUnicodeChar">Number of characters in 
    /// <paramref name="lpUnicodeCharStr"/>.</param>
    /// <param name="lpASCIICharStr">The output buffer for the ascii data.  If 
    /// null then just return the required buffer length.</param>
    /// <param name="cchASCIIChar">Number of characters in 
    /// <paramref name="lpASCIICharStr"/>.  If 0 then the function should
    /// return the string length required to hold the result of the conversion.
    /// </param>
    /// <returns>Length of required buffer in ASCII units, 0 on error, 
    /// use <see cref="Marshal.GetLastWin32Error"/> to get the actual error 
    /// number.</returns>
    [DllImport("Normaliz.dll",
         EntryPoint = "IdnToAscii",
         CallingConvention = CallingConvention.StdCall,
         CharSet = CharSet.Unicode,
         ExactSpelling = true,
         SetLastError = true,
         BestFitMapping = false,
         ThrowOnUnmappableChar = true
         )]
    private static extern Int32 IdnToAsciiImport(
      UInt32 dwFlags, [In, MarshalAs(UnmanagedType.LPWStr)] string lpUnicodeCharStr, UInt32 cchUnicodeChar, [Out, MarshalAs(UnmanagedType.LPWStr)] string lpASCIICharStr, UInt32 cchASCIIChar);

    /// <summary>Converts the source string to a normalized data string of the 
    /// specified type.</summary>
    /// <param name="NormForm">A <see  cref="NormalizeType"/> value to use when 
    /// normalizing the string.  This parameter can take only one of these 
    /// values.</param>
    /// <param name="lpSrcString">A pointer to a source string to normalize.
    /// </param>
    /// <param name="cwSrcLength">The length, in characters, of the string 
    /// pointed to by <paramref name="lpSrcString"/>.  If the number of 
    /// characters is unknown, this parameter can be set to -1.  In this case, 
    /// the string must be null-terminated, and this function will calculate the
    /// length.</param>
    /// <param name="lpDstString">A pointer to a buffer to hold the normalized 
    /// string.  If set to <see langword="null"/>, this function returns the 
    /// length of the normalized string.</param>
    /// <param name="cwDstLength">The size, in characters, of the buffer pointed
    /// to by <paramref name="lpDstString"/>.  If <paramref name="cwDstLength"/>
    /// is 0 and <paramref name="lpDstString"/> is null, this function returns 
    /// the number of characters required to hold the normalized version of 
    /// <paramref name="lpSrcString"/>.</param>
    /// <returns>The number of characters written to the buffer specified by 
    /// <paramref name="lpDstString"/> if the function is successful.  If the 
    /// function fails, the return value is 0 (zero), and extended error 
    /// information can be retrieved by calling <see cref="Marshal.GetLastWin32Error()"/>.
    /// </returns>
    /// <remarks>
    /// <para>The required buffer size can vary with the Windows version and 
    /// the source string, so it is queried before each conversion.</para></remarks>
    [DllImport("Normaliz.dll", 
      EntryPoint = "NormalizeString",
      CallingConvention = CallingConvention.StdCall,
      CharSet = CharSet.Unicode,
      ExactSpelling = true,
      SetLastError = true,
      BestFitMapping = false,
      ThrowOnUnmappableChar = true
      )]
    private static extern Int32 NormalizeStringImport(
      UInt32 NormForm, 
      [In, MarshalAs(UnmanagedType.LPWStr)] String lpSrcString, 
      Int32 cwSrcLength, 
      [Out, MarshalAs(UnmanagedType.LPWStr)] String lpDstString, 
      Int32 cwDstLength);

    /// <summary>Retrieves the list of scripts used by a string.</summary>
    /// <param name="Flags">Take one of these values from 
    /// <see cref="GetStringScriptsFlags"/>: 
    /// <list type="bullet">
    /// <item><see cref="GetStringScriptsFlags.AllowInheritedCommon"/></item> 
    /// </list></param>
    /// <param name="lpSrcString">Pointer to a buffer containing the source 
    /// string to query.</param>
    /// <param name="cwSrcLength">Number of characters in the source string.</param>
    /// <param name="lpDstString">Pointer to a buffer to hold the list of 
    /// scripts.  If this parameter is <see langword="null"/>, the function 
    /// returns the number of characters required to hold the list.</param>
    /// <param name="cwDstLength">Size in characters, including the terminating 
    /// null, of the <paramref name="lpDstString"/> buffer. If 
    /// <paramref name="cwDstLength"/> is 0 and <paramref name="lpDstString"/> 
    /// is null, the function returns the number of characters, including the 
    /// null terminator, required for the list.</param>
    /// <returns>If the function succeeds, the return value is the number of 
    /// characters written to the buffer specified by the <paramref name="lpDstString"/>.
    /// If the function fails, the return value is 0 (zero), and extended error
    /// information can be retrieved by calling <see cref="Marshal.GetLastWin32Error()"/>.
    /// </returns>
    [DllImport("idndl.dll",
      EntryPoint = "DownlevelGetStringScripts",
      CallingConvention = CallingConvention.StdCall,
      CharSet = CharSet.Unicode,
      ExactSpelling = true,
      SetLastError = true,
      BestFitMapping = false,
      ThrowOnUnmappableChar = true
      )]
    private static extern Int32 GetStringScriptsImport(
      UInt32 Flags, 
      [In, MarshalAs(UnmanagedType.LPWStr)] String lpSrcString, 
      Int32 cwSrcLength, 
      [Out, MarshalAs(UnmanagedType.LPWStr)] String lpDstString, 
      Int32 cwDstLength);

    /// <summary>The DownlevelGetLocaleScripts function retrieves a list of 
    /// scripts used by a locale.</summary>
    /// <param name="lpSrcString">Pointer to a buffer containing the name of the
    /// locale from which scripts are retrieved.</param>
    /// <param name="lpDstString">Pointer to a buffer to hold the list of 
    /// scripts.  If this parameter is <see langword="null"/>, the 
    /// function returns the number of characters, including the null 
    /// terminator, required for storing the list.</param>
    /// <param name="cwDstLength">Size in characters, including the terminating 
    /// null, of the <paramref name="lpDstString"/> buffer.</param>
    /// <returns>If the function succeeds, the return value is the number of 
    /// characters written to the buffer specified by <paramref name="lpDstString"/>.
    /// If the function fails, the return value is 0 (zero), and extended error
    /// information can be retrieved by calling <see cref="Marshal.GetLastWin32Error()"/>.
    /// </returns>
    [DllImport("idndl.dll",
      EntryPoint = "DownlevelGetLocaleScripts",
      CallingConvention = CallingConvention.StdCall,
      CharSet = CharSet.Unicode,
      ExactSpelling = true,
      SetLastError = true,
      BestFitMapping = false,
      ThrowOnUnmappableChar = true
      )]
    private static extern Int32 DownlevelGetLocaleScriptsImport(
      [In, MarshalAs(UnmanagedType.LPWStr)] String lpSrcString, 
      [Out, MarshalAs(UnmanagedType.LPWStr)] String lpDstString,
      Int32 cwDstLength);

    /// <summary>Retrieves the Windows locale identifier corresponding with the 
    /// supplied locale name, if appropriate.</summary>
    /// <param name="lpSrcString">Pointer to a buffer containing the name of the
    /// locale from which the LCID will be retrieved.</param>
    /// <param name="flags">This parameter is not used.</param>
    /// <returns>If the function succeeds, the return value is the Windows 
    /// locale ID.  If the function fails, the return value is zero, and 
    /// extended error information can be retrieved by calling 
    /// <see cref="Marshal.GetLastWin32Error()"/>.</returns>
    [DllImport("nlsdl.dll",
      EntryPoint = "DownlevelLocaleNameToLCID",
      CallingConvention = CallingConvention.StdCall,
      CharSet = CharSet.Unicode,
      ExactSpelling = true,
      SetLastError = true,
      BestFitMapping = false,
      ThrowOnUnmappableChar = true
      )]
    private static extern Int32 DownlevelLocaleNameToLCIDImport(
      [In, MarshalAs(UnmanagedType.LPWStr)] String lpSrcString, 
      UInt32 flags);
    #endregion

    #region Public static methods

    /// <summary>For testing only.</summary>
    public static void Main(string[] args)
    {
      // Round trip check: Punycode to Unicode, back to ASCII, then the UTF-16 code units are
      // printed for inspection.
      string s1 = "xn--abcdef-dc5e";
      string s2 = NationalLanguageSupportUtilities.IdnToUnicode(s1, IdnOptions.IdnUseStd3AsciiRules);
      Console.WriteLine(s1 + " --IdnToUnicode--> " + s2);
      Console.WriteLine(s2 + " --IdnToAscii--> " + NationalLanguageSupportUtilities.IdnToAscii(s2, IdnOptions.IdnUseStd3AsciiRules));

      for(int i = 0; i < s2.Length; ++i)
        Console.Write(" " + (UInt32)s2[i]);
      Console.WriteLine();
    }

    /// <summary>
    /// Converts a Win32/GetLastError () error to an exception.
    /// </summary>
    /// <param name="win32Error">The error code returned by GetLastError ()</param>
    /// <returns>An exception</returns>
    public static Exception Win32ErrorToException (int win32Error)
    {
      // The message always reads the current last Win32 error; the win32Error argument is not used
      // in the text.
      return new Exception ("Win32 Error: " + Marshal.GetLastWin32Error ());
    }

    /// <summary>
    /// Converts the ASCII encoded Punycode into native Unicode.
    /// </summary>
    /// <param name="asciiString">String containing Punycode (ASCII encoded) 
    /// Internationalized Resource Identifiers (IRIs)</param>
    /// <param name="flags">Either <see cref="IdnOptions.IdnAllowUnassigned"/> 
    /// or <see cref="IdnOptions.IdnUseStd3AsciiRules"/></param>
    /// <returns>The data converted back to a unicode string.</returns>
    public static string IdnToUnicode(string asciiString, IdnOptions flags)
    {
      // First call passes a null buffer and zero length, so the return value is the required size
      // in UTF-16 units rather than converted text.
      Int32 size = IdnToUnicodeImport((uint) flags, asciiString, (uint) asciiString.Length, null, 0);
      // A zero result is an error unless the input was empty, where zero is the expected size; any
      // other zero falls through to the throw.
      if (size > 0 || (size == 0 && asciiString.Length == 0))
        {
        // The filler character is overwritten by the second call; the string is only a buffer of
        // the queried length that the marshaller copies back from.
        string buffer = new string ('.', size);
        // The second call writes into the buffer; its return value is not checked, so the buffer
        // is returned as filled even if this call fails.
        size = IdnToUnicodeImport((uint) flags, asciiString, (uint) asciiString.Length, buffer, (uint) buffer.Length);

        return buffer;
        }
      else
        // Error!
        throw Win32ErrorToException (Marshal.GetLastWin32Error ());
    }

    /// <summary>
    /// Converts the UTF-16 encoded native Unicode into ASCII compatible 
    /// Punycode.
    /// </summary>
    /// <param name="unicodeString">The source data.</param>
    /// <param name="flags">Either <see cref="IdnOptions.IdnAllowUnassigned"/> 
    /// or <see cref="IdnOptions.IdnUseStd3AsciiRules"/></param>
    /// <returns>The result data.</returns>
    public static string IdnToAscii(string unicodeString, IdnOptions flags)
    {
      // Size query as in IdnToUnicode: null output and zero length return the ASCII length needed.
      Int32 size = IdnToAsciiImport((uint) flags, unicodeString, (uint) unicodeString.Length, null, 0);
      // Empty input is the one case where a zero size is accepted instead of treated as failure.
      if (size > 0 || (size == 0 && unicodeString.Length == 0))
        {
        string buffer = new string ('.', size);
        // Fills the sized buffer; the whole buffer is returned without trimming to the written
        // count.
        size = IdnToAsciiImport((uint) flags, unicodeString, (uint) unicodeString.Length, buffer, (uint) buffer.Length);

        return buffer;
        }
      else
        // Error!
        throw Win32ErrorToException (Marshal.GetLastWin32Error ());
    }

    /// <summary>
    /// Normalizes the given string.
    /// </summary>
    /// <param name="normalizationForm">The normalization form to use.</param>
    /// <param name="input">The input string to normalize.</param>
    /// <returns>The normalized string.</returns>
    public static string NormalizeString(NormalizeType normalizationForm, string input)
      {
      // The query result is an estimate, so the buffer may be longer than the final normalized
      // text.
      Int32 size = NormalizeStringImport((uint) normalizationForm, input, input.Length, null, 0);
      // Zero is only accepted for empty input; otherwise zero means failure and throws.
      if (size > 0 || (size == 0 && input.Length == 0))
        {
        string buffer = new string ('.', size);
        size = NormalizeStringImport((uint) normalizationForm, input, input.Length, buffer, buffer.Length);
        // The second call fails with zero or less, for example when the buffer is too small.
        if (size <= 0 && input.Length > 0)
          throw Win32ErrorToException (Marshal.GetLastWin32Error ());

        // Trims to the count actually written, since the queried size may exceed the normalized
        // length.
        return buffer.Substring (0, size);
        }
      else
        // Error!
        throw Win32ErrorToException (Marshal.GetLastWin32Error ());
      }

    /// <summary>Calls DownlevelGetStringScripts in idndl.dll to get a single 
    /// concatenated string of scripts (ie 'Arabic;Latin;' or similar) that are
    /// used by the given string.</summary>
    /// <param name="flags"><see cref="UInt32"/> one of the GetStringScriptsFlags: 
    /// <list type="bullet">
    /// <item><see cref="GetStringScriptsFlags.AllowInheritedCommon"/></item> 
    /// </list>
    /// </param>
    /// <param name="input">The string to query.</param>
    /// <returns>Ie 'Arabic;Latin;' or something similar.</returns>
    public static string GetStringScripts(uint flags, string input)
      {
      // The reported size includes the terminating null, so the buffer holds the list plus one
      // character.
      Int32 size = GetStringScriptsImport(flags, input, input.Length, null, 0);
      if (size > 0 || (size == 0 && input.Length == 0))
        {
        string buffer = new string ('.', size);
        size = GetStringScriptsImport(flags, input, input.Length, buffer, buffer.Length);

        // Drops the trailing null counted in size; size 0 for empty input leaves no list.
        return (size == 0 && input.Length == 0) ? "" : buffer.Substring (0, size-1);
        }
      else
        // Error!
        throw Win32ErrorToException (Marshal.GetLastWin32Error ());
      }

    /// <summary>Retrieves a list of scripts (as strings): Arabic; Latin; etc. 
    /// based on GetStringScripts().</summary>
    /// <param name="flags"><see cref="UInt32"/> one of the GetStringScriptsFlags: 
    /// <list type="bullet">
    /// <item><see cref="GetStringScriptsFlags.AllowInheritedCommon"/></item> 
    /// </list>
    /// </param>
    /// <param name="input">The string to query.</param>
    /// <returns>List of scripts as strings.</returns>
    public static IList GetStringScriptsList(uint flags, string input)
      {
      // Entries of length one or less are skipped, which removes the empty piece left after the
      // final separator.
      ArrayList rval = new ArrayList();
      string scripts = GetStringScripts(flags, input);
      // The list ends with ';', so splitting leaves an empty last entry, for example
      // "Arabic;Latin;" gives "Arabic", "Latin" and "".
      foreach(string script in scripts.Split(new char[]{';'}))
        if (script != null && script.Length > 1)
          rval.Add(script);
      return rval;
      }

    /// <summary>Retrieves the scripts used by a locale as a single 
    /// semicolon separated string.</summary>
    /// <param name="input">Name of the locale.</param>
    /// <returns>The scripts used by the locale.</returns>
    public static string GetLocaleScripts(string input)
      {
      // Asks for the needed size, including the terminating null, for the locale's script list.
      Int32 size = DownlevelGetLocaleScriptsImport(input, null, 0);
      if (size > 0 || (size == 0 && input.Length == 0))
        {
        string buffer = new string ('.', size);
        size = DownlevelGetLocaleScriptsImport(input, buffer, buffer.Length);

        // Removes the null terminator counted in size before returning the list; size 0 for an
        // empty name leaves no list.
        return (size == 0 && input.Length == 0) ? "" : buffer.Substring (0, size-1);
        }
      else
        // Error!
        throw Win32ErrorToException (Marshal.GetLastWin32Error ());
      }

    /// <summary>Retrieves the scripts used by a locale as a list of 
    /// strings.</summary>
    /// <param name="input">Name of the locale.</param>
    /// <returns>List of scripts as strings.</returns>
    public static IList GetLocaleScriptsList(string input)
      {
      ArrayList rval = new ArrayList();
      string list = GetLocaleScripts(input);
      // Splitting on ';' leaves an empty trailing piece, which the length check below filters out.
      foreach(string item in list.Split(new char[]{';'}))
        if (item != null && item.Length > 1)
          rval.Add(item);
      return rval;
      }

    /// <summary>
    /// Converts the given locale name to a locale ID.
    /// </summary>
    /// <param name="localeName">Locale string such as "en-us"</param>
    /// <returns>A local ID for use with LCMapString().</returns>
    public static int LocaleNameToLCID(string localeName)
      {
      // A zero result means the name could not be mapped; it is returned as is rather than raised.
      return DownlevelLocaleNameToLCIDImport(localeName, 0);
      }

    /// <summary>Performs a test call to a NLS DLL to determine whether it is 
    /// installed and can be called.</summary>
    /// <returns>A <see cref="FunctionAvailability"/> value describing whether 
    /// the NLS support functions are available.</returns>
    public static FunctionAvailability AreFunctionsAvailable()
      {
      // Normalizing an empty string loads Normaliz.dll without needing real input, so only a load
      // or permission failure should surface here.
      try
        {
        // This will call Normaliz.dll with an empty string.
        NormalizeString(NormalizeType.NormalizationOther, "");

        return FunctionAvailability.Available;
        }
      catch (DllNotFoundException)
        {
        // Raised when the runtime cannot load the imported DLL on first call.
        return FunctionAvailability.MissingDLL;
        }
      catch (System.Security.SecurityException)
        {
        // Raised when the caller lacks permission to call unmanaged code.
        return FunctionAvailability.SecurityProblem;
        }
      catch (Exception)
        {
        // Unrelated exception?  Claim it's fine here and break higher up.
        return FunctionAvailability.Available;
        }
      }
    #endregion
    }

  /// <summary> Accessibility/result for 
  /// <see cref="NationalLanguageSupportUtilities.AreFunctionsAvailable"/>.
  /// </summary>
  public enum FunctionAvailability
    {
    /// <summary>Necessary NLS functions are available for use.</summary>
    Available,
    /// <summary>A necessary DLL could not be located for use.</summary>
    MissingDLL,
    /// <summary>Unable to query for availability due to permissions problem.
    /// </summary>
    SecurityProblem
    }
  }
