/*
 * Stand-in for the one Windows kernel32 function the program calls:
 * GetPrivateProfileString (Form6AXIS.cs declares it with CharSet.Unicode, so every string is
 * UTF-16). It reads a key from an INI file the way Windows does: section and key names are
 * case-insensitive, the value is trimmed and loses one pair of surrounding quotes, and the
 * default is returned when the file, section or key is missing. Built by the project file into
 * the output folder as libkernel32.so, where Mono finds it.
 */
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

typedef uint16_t wchar16;

static size_t w16len(const wchar16 *s) { size_t n = 0; if (s) while (s[n]) n++; return n; }

/* UTF-16 to UTF-8 for names and the path (characters outside the BMP are passed through). */
static void to_utf8(const wchar16 *s, char *out, size_t cap)
{
    size_t o = 0;
    for (; s && *s && o + 4 < cap; s++) {
        unsigned c = *s;
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | (c >> 6)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xE0 | (c >> 12)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = 0;
}

/* UTF-8 to UTF-16 into the caller's buffer of size chars; returns the chars copied. */
static int from_utf8(const char *s, wchar16 *out, int size)
{
    int n = 0;
    const unsigned char *p = (const unsigned char *)s;
    if (size <= 0) return 0;
    while (*p && n < size - 1) {
        unsigned c = *p++;
        if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p += 1; }
        out[n++] = (wchar16)c;
    }
    out[n] = 0;
    return n;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

int GetPrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *def,
                            wchar16 *ret, int size, const wchar16 *file)
{
    char sec[512], k[512], path[4096], line[4096];
    FILE *f;
    int in_section = 0;

    to_utf8(section, sec, sizeof sec);
    to_utf8(key, k, sizeof k);
    to_utf8(file, path, sizeof path);
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';

    f = fopen(path, "r");
    if (f) {
        while (fgets(line, sizeof line, f)) {
            char *s = trim(line), *eq;
            if (*s == '[') {
                char *end = strchr(s, ']');
                if (end) { *end = 0; in_section = strcasecmp(trim(s + 1), sec) == 0; }
                continue;
            }
            if (!in_section || *s == ';' || !(eq = strchr(s, '='))) continue;
            *eq = 0;
            if (strcasecmp(trim(s), k) == 0) {
                char *v = trim(eq + 1);
                size_t len = strlen(v);
                if (len >= 2 && (v[0] == '"' || v[0] == '\'') && v[len - 1] == v[0]) { v[len - 1] = 0; v++; }
                fclose(f);
                return from_utf8(v, ret, size);
            }
        }
        fclose(f);
    }
    {
        int n = (int)w16len(def);
        if (n > size - 1) n = size - 1;
        if (size > 0) { if (n > 0) memcpy(ret, def, n * sizeof(wchar16)); ret[n] = 0; }
        return n < 0 ? 0 : n;
    }
}
