/* Stand-in for Normaliz.dll, the Windows normalization and IDN library: NormalizeString,
 * IdnToAscii and IdnToUnicode with the Windows calling contract (UTF-16 strings, an output
 * length of 0 asks for the size needed, the result counts what was written, 0 with errno set
 * on failure), the work handed to ICU's unorm2 and IDNA2003 calls. */
#include <errno.h>
#include <unicode/unorm2.h>
#include <unicode/uidna.h>

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_NAME 123
#define ERROR_NO_UNICODE_TRANSLATION 1113

/* Hands an ICU result back the Windows way: the length on success or on a size query (an
 * output length of 0), otherwise 0 with errno set to error (or to the buffer error). */
static int finish(int32_t length, int dstLength, UErrorCode status, int error)
{
  if (U_SUCCESS(status) || (status == U_BUFFER_OVERFLOW_ERROR && dstLength == 0))
    return length;
  errno = status == U_BUFFER_OVERFLOW_ERROR ? ERROR_INSUFFICIENT_BUFFER : error;
  return 0;
}

/* Normalizes to form C, D, KC or KD (1, 2, 5, 6); any other form fails. */
int NormalizeString(unsigned int NormForm, const UChar *lpSrcString, int cwSrcLength,
                    UChar *lpDstString, int cwDstLength)
{
  UErrorCode status = U_ZERO_ERROR;
  const UNormalizer2 *normalizer;
  int32_t length;

  switch (NormForm)
    {
    case 1: normalizer = unorm2_getNFCInstance(&status); break;
    case 2: normalizer = unorm2_getNFDInstance(&status); break;
    case 5: normalizer = unorm2_getNFKCInstance(&status); break;
    case 6: normalizer = unorm2_getNFKDInstance(&status); break;
    default:
      errno = ERROR_INVALID_PARAMETER;
      return 0;
    }
  length = unorm2_normalize(normalizer, lpSrcString, cwSrcLength, lpDstString, cwDstLength, &status);
  return finish(length, cwDstLength, status, ERROR_NO_UNICODE_TRANSLATION);
}

/* Unicode to Punycode; dwFlags 1 allows unassigned code points, 2 uses the STD3 rules. */
int IdnToAscii(unsigned int dwFlags, const UChar *lpUnicodeCharStr, int cchUnicodeChar,
               UChar *lpASCIICharStr, int cchASCIIChar)
{
  UErrorCode status = U_ZERO_ERROR;
  UParseError parseError;
  int32_t length = uidna_IDNToASCII(lpUnicodeCharStr, cchUnicodeChar, lpASCIICharStr, cchASCIIChar,
                                    (int32_t) dwFlags, &parseError, &status);
  return finish(length, cchASCIIChar, status, ERROR_INVALID_NAME);
}

/* Punycode to Unicode, with the same flags as IdnToAscii. */
int IdnToUnicode(unsigned int dwFlags, const UChar *lpASCIICharStr, int cchASCIIChar,
                 UChar *lpUnicodeCharStr, int cchUnicodeChar)
{
  UErrorCode status = U_ZERO_ERROR;
  UParseError parseError;
  int32_t length = uidna_IDNToUnicode(lpASCIICharStr, cchASCIIChar, lpUnicodeCharStr, cchUnicodeChar,
                                      (int32_t) dwFlags, &parseError, &status);
  return finish(length, cchUnicodeChar, status, ERROR_INVALID_NAME);
}
