/* Stand-in for kernel32.dll, only its code page conversions MultiByteToWideChar and
 * WideCharToMultiByte, with the Windows calling contract (UTF-16 strings, an output length of 0
 * asks for the size needed, the result counts what was written, 0 with errno set on failure),
 * the work handed to glibc's iconv. */
#include <errno.h>
#include <iconv.h>
#include <stdio.h>

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_UNICODE_TRANSLATION 1113

/* The iconv name of a code page: CP_ACP (0) as windows-1252, 65000 UTF-7, 65001 UTF-8, any
 * other number n as "CPn". */
static const char *name(unsigned int codePage, char *buffer, size_t size)
{
  switch (codePage)
    {
    case 0: return "WINDOWS-1252";
    case 65000: return "UTF-7";
    case 65001: return "UTF-8";
    }
  snprintf(buffer, size, "CP%u", codePage);
  return buffer;
}

/* One iconv call (a flush when in is NULL) into out, or into scratch space when size is 0 and
 * only the length is counted; adds the bytes made to *written. */
static size_t step(iconv_t cd, char **in, size_t *length, char *out, size_t size, size_t *written)
{
  char scratch[256];
  char *next = size ? out + *written : scratch;
  size_t room = size ? size - *written : sizeof scratch, left = room;
  size_t result = iconv(cd, in, length, &next, &left);

  *written += room - left;
  return result;
}

/* Converts length bytes from one encoding into size bytes of out (size 0: only counts); returns
 * the bytes made, or -1 with errno set to a Windows error. */
static int convert(const char *to, const char *from, char *in, size_t length, char *out, size_t size)
{
  iconv_t cd = iconv_open(to, from);
  size_t written = 0, result;
  int error;

  if (cd == (iconv_t) -1)
    {
    errno = ERROR_INVALID_PARAMETER;
    return -1;
    }
  do
    result = step(cd, &in, &length, out, size, &written);
  while (result == (size_t) -1 && errno == E2BIG && size == 0);
  if (result != (size_t) -1)
    do
      result = step(cd, NULL, NULL, out, size, &written);
    while (result == (size_t) -1 && errno == E2BIG && size == 0);
  error = errno;
  iconv_close(cd);
  if (result == (size_t) -1)
    {
    errno = error == E2BIG ? ERROR_INSUFFICIENT_BUFFER : ERROR_NO_UNICODE_TRANSLATION;
    return -1;
    }
  return (int) written;
}

/* Code page bytes to UTF-16; the result counts UTF-16 units. */
int MultiByteToWideChar(unsigned int CodePage, unsigned int dwFlags, const char *lpMultiByteStr,
                        int cbMultiByte, unsigned short *lpWideCharStr, int cchWideChar)
{
  char buffer[16];
  int result = convert("UTF-16LE", name(CodePage, buffer, sizeof buffer), (char *) lpMultiByteStr,
                       (size_t) cbMultiByte, (char *) lpWideCharStr, (size_t) cchWideChar * 2);

  return result < 0 ? 0 : result / 2;
}

/* UTF-16 to code page bytes; no default character is ever used. */
int WideCharToMultiByte(unsigned int CodePage, unsigned int dwFlags, const unsigned short *lpWideCharStr,
                        int cchWideChar, char *lpMultiByteStr, int cbMultiByte,
                        const char *lpDefaultChar, int *lpUsedDefaultChar)
{
  char buffer[16];
  int result;

  if (lpUsedDefaultChar != NULL)
    *lpUsedDefaultChar = 0;
  result = convert(name(CodePage, buffer, sizeof buffer), "UTF-16LE", (char *) lpWideCharStr,
                   (size_t) cchWideChar * 2, lpMultiByteStr, (size_t) cbMultiByte);
  return result < 0 ? 0 : result;
}
