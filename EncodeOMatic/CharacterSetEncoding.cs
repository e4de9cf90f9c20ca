/*
 * Round-trips a fixed test string through the Win32 code page conversion functions in kernel32 and
 * prints each stage. Main encodes the string to UTF-7 bytes, reads those bytes back as ANSI code
 * page text with MultiByteToWideChar, then encodes that text to UTF-7 again with
 * WideCharToMultiByte into a 512-byte buffer. The public constants hold Win32 flag and code page
 * values for these calls.
 */
using System.Runtime.InteropServices ;
using System.Text ;

namespace EncodeOMatic {


public class CharacterSetEncoding
{
    //
    // CHARACTER SET FUNCTIONS
    //
    public static uint WC_COMPOSITECHECK  = 0x00000200 ;
    public static uint WC_DISCARDNS       = 0x00000010 ;
    public static uint WC_SEPCHARS        = 0x00000020 ;
    public static uint WC_DEFAULTCHAR     = 0x00000040 ;
    public static uint WC_NO_BEST_FIT_CHARS = 0x00000400 ;

    public static uint CP_ACP = 0 ;
    public static uint CP_OEMCP = 1 ;
    public static uint CP_MACCP = 2 ;
    public static uint CP_THREAD_ACP = 3 ;
    public static uint CP_SYMBOL = 42 ;
    public static uint CP_UTF7 = 65000 ;
    public static uint CP_UTF8 = 65001 ;


    [DllImport("kernel32.dll")]
    static extern int MultiByteToWideChar(uint CodePage, uint dwFlags,
	byte[] lpMultiByteStr, int cbMultiByte,
	[Out(), MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpWideCharStr, int cchWideChar) ;

    [DllImport("kernel32.dll")]
    static extern int WideCharToMultiByte(uint CodePage, uint dwFlags,
	[MarshalAs(UnmanagedType.LPWStr)]string lpWideCharStr, int cchWideChar,
	byte[] lpMultiByteStr, int cbMultiByte,
	System.IntPtr lpDefaultChar, out bool lpUsedDefaultChar) ;

    public static void Main(string[] args)
    {
	byte[] input = Encoding.UTF7.GetBytes("testing,testing.1*2#3$") ;

	byte[] rInput = new byte[512] ;
	bool defaultCharUsed = false ;

	StringBuilder output = new StringBuilder(255) ;

	System.Console.WriteLine(input + ", " + Encoding.UTF8.GetString(input)) ;

	// Returns the count of characters written, at most output.Capacity (255); a return of 0 leaves
	// output empty after the cut below.
	int aresult = MultiByteToWideChar(CP_ACP, 0, input, input.Length, output, output.Capacity) ;
	// No null is written after the characters, so the buffer is cut to the count.
	output.Length = aresult ;
	System.Console.WriteLine(aresult + ", " + output) ;

	// Returns the count of bytes written into rInput; every byte past that count keeps its initial
	// zero.
	int result = WideCharToMultiByte(CP_UTF7, 0, output.ToString(), output.Length, rInput, rInput.Length, System.IntPtr.Zero, out defaultCharUsed) ;

	System.Console.WriteLine(result + ", " + rInput + ", " + Encoding.UTF7.GetString(rInput)) ;
    }
}
}
