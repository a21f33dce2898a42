/*
 * Stand-in for the language calls of Windows' kernel32.dll that Environ/OS.cs makes (there is no Windows API on Linux).
 * LANLENOR.exe.config maps "kernel32" to this library under Mono; each call answers the Windows language id (LCID)
 * of the language named by LC_ALL, LC_MESSAGES or LANG (e.g. "de_DE.UTF-8"), English (1033) when none is set.
 */
#include <stdlib.h>
#include <string.h>

static const struct { const char *code; int lcid; } s_Languages[] = {
    { "en", 1033 }, { "de", 1031 }, { "fr", 1036 }, { "it", 1040 }, { "es", 1034 }, { "zh", 2052 },
    { "ja", 1041 }, { "ko", 1042 }, { "ru", 1049 }, { "pt", 1046 }, { "nl", 1043 }, { "pl", 1045 },
    { "cs", 1029 }, { "tr", 1055 }, { "sv", 1053 }, { "hu", 1038 }
};

static int LanguageOf(const char *variable)
{
    const char *value = getenv(variable);
    size_t i;
    if (value == NULL || strlen(value) < 2)
        return 0;
    for (i = 0; i < sizeof(s_Languages) / sizeof(s_Languages[0]); i++)
        if (strncmp(value, s_Languages[i].code, 2) == 0)
            return s_Languages[i].lcid;
    return 0;
}

static int UserLanguage(void)
{
    int lcid = LanguageOf("LC_ALL");
    if (lcid == 0)
        lcid = LanguageOf("LC_MESSAGES");
    if (lcid == 0)
        lcid = LanguageOf("LANG");
    return lcid != 0 ? lcid : 1033;
}

int GetUserDefaultLangID(void) { return UserLanguage(); }
int GetUserDefaultUILanguage(void) { return UserLanguage(); }
int GetSystemDefaultUILanguage(void) { return UserLanguage(); }
