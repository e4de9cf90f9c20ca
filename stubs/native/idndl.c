/* Stand-in for idndl.dll, the Windows IDN mitigation ("downlevel") library:
 * DownlevelGetStringScripts and DownlevelGetLocaleScripts with the Windows calling contract
 * (UTF-16 strings, an output length of 0 asks for the size needed, the result counts what was
 * written including the terminating null, 0 with errno set on failure), the scripts looked up
 * by ICU's uscript calls. */
#include <errno.h>
#include <string.h>
#include <unicode/uloc.h>
#include <unicode/uscript.h>
#include <unicode/utf16.h>

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define GSS_ALLOW_INHERITED_COMMON 1

/* Room for every script's four-letter ISO 15924 code and ';', plus the null. */
#define LIST_SIZE (5 * USCRIPT_CODE_LIMIT + 1)

/* Appends the script's code and ';' to the list unless it is there already. */
static void add(char *list, UScriptCode script)
{
  const char *code = uscript_getShortName(script);
  size_t i;

  for (i = 0; list[i] != 0; i += 5)
    if (strncmp(list + i, code, 4) == 0)
      return;
  strcat(list, code);
  strcat(list, ";");
}

/* Copies the list with its null into the output, or with an output length of 0 only counts. */
static int put(const char *list, UChar *lpDstString, int cwDstLength)
{
  int needed = (int) strlen(list) + 1;
  int i;

  if (cwDstLength == 0)
    return needed;
  if (cwDstLength < needed)
    {
    errno = ERROR_INSUFFICIENT_BUFFER;
    return 0;
    }
  for (i = 0; i < needed; i++)
    lpDstString[i] = (UChar) list[i];
  return needed;
}

/* The scripts of the string in order of first use; Common and Inherited only with flag 1. */
int DownlevelGetStringScripts(unsigned int dwFlags, const UChar *lpString, int cchString,
                              UChar *lpScripts, int cchScripts)
{
  char list[LIST_SIZE] = "";
  int32_t i = 0;
  UChar32 c;

  while (i < cchString)
    {
    UErrorCode status = U_ZERO_ERROR;
    UScriptCode script;

    U16_NEXT(lpString, i, cchString, c);
    script = uscript_getScript(c, &status);
    if ((dwFlags & GSS_ALLOW_INHERITED_COMMON) || (script != USCRIPT_COMMON && script != USCRIPT_INHERITED))
      add(list, script);
    }
  return put(list, lpScripts, cchScripts);
}

/* The scripts ICU gives for a locale name such as "ja-JP"; a name without scripts fails. */
int DownlevelGetLocaleScripts(const UChar *lpLocaleName, UChar *lpScripts, int cchScripts)
{
  char name[ULOC_FULLNAME_CAPACITY];
  char list[LIST_SIZE] = "";
  UScriptCode codes[USCRIPT_CODE_LIMIT];
  UErrorCode status = U_ZERO_ERROR;
  int32_t count, i;

  for (i = 0; i < ULOC_FULLNAME_CAPACITY - 1 && lpLocaleName[i] != 0; i++)
    name[i] = (char) lpLocaleName[i];
  name[i] = 0;
  count = uscript_getCode(name, codes, USCRIPT_CODE_LIMIT, &status);
  if (U_FAILURE(status) || count == 0)
    {
    errno = ERROR_INVALID_PARAMETER;
    return 0;
    }
  for (i = 0; i < count; i++)
    add(list, codes[i]);
  return put(list, lpScripts, cchScripts);
}
