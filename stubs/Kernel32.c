/*
 * Stand-in for the INI functions of Windows' Kernel32.dll: GetPrivateProfileInt and
 * WritePrivateProfileString on "[section]" and "key=value" lines, sections and keys matched
 * without regard to case. '\' in a path is a separator, as on Windows. Built as libKernel32.so.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <stdint.h>

#ifdef __i386__
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif

#define MAX_LINES 1024

static void unix_path(const char *path, char *out, size_t size)
{
    snprintf(out, size, "%s", path);
    for (char *p = out; *p; p++)
        if (*p == '\\') *p = '/';
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* Reads the file into its lines, each trimmed; returns how many, or -1 when it can't be read. */
static int read_lines(const char *path, char *lines[MAX_LINES])
{
    FILE *f = fopen(path, "r");
    if (!f) return -1;
    char buf[4096];
    int n = 0;
    while (n < MAX_LINES && fgets(buf, sizeof buf, f)) lines[n++] = strdup(trim(buf));
    fclose(f);
    return n;
}

static int is_section(const char *line, const char *section)
{
    size_t len = strlen(section);
    return line[0] == '[' && strncasecmp(line + 1, section, len) == 0 && strcmp(line + 1 + len, "]") == 0;
}

/* The value of key in its section, or NULL. */
static char *find_key(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    if (!eq) return NULL;
    char name[256];
    snprintf(name, sizeof name, "%.*s", (int)(eq - line), line);
    return strcasecmp(trim(name), key) == 0 ? trim(eq + 1) : NULL;
}

/* Index of the key's line and of the section's last key line (-1 when the section is missing). */
static void locate(char **lines, int n, const char *section, const char *key, int *key_at, int *section_end)
{
    *key_at = *section_end = -1;
    int in = 0;
    for (int i = 0; i < n; i++) {
        if (lines[i][0] == '[') in = is_section(lines[i], section);
        if (!in) continue;
        if (lines[i][0]) *section_end = i;
        if (*key_at < 0 && find_key(lines[i], key)) *key_at = i;
    }
}

uint32_t WINAPI GetPrivateProfileInt(const char *section, const char *key, int32_t deflt, const char *file)
{
    char path[4096], *lines[MAX_LINES];
    unix_path(file, path, sizeof path);
    int n = read_lines(path, lines), key_at, section_end;
    locate(lines, n, section, key, &key_at, &section_end);
    long value = key_at < 0 ? deflt : strtol(find_key(lines[key_at], key), NULL, 10);
    for (int i = 0; i < n; i++) free(lines[i]);
    return value < 0 && key_at >= 0 ? 0 : (uint32_t)value;
}

int32_t WINAPI WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char path[4096], *lines[MAX_LINES], entry[4096];
    unix_path(file, path, sizeof path);
    int n = read_lines(path, lines), key_at, section_end;
    if (n < 0) n = 0;
    locate(lines, n, section, key, &key_at, &section_end);
    snprintf(entry, sizeof entry, "%s=%s", key, value);

    FILE *f = fopen(path, "w");
    for (int i = 0; f && i < n; i++) {
        fprintf(f, "%s\r\n", i == key_at ? entry : lines[i]);
        if (i == section_end && key_at < 0) fprintf(f, "%s\r\n", entry);
    }
    if (f && section_end < 0) fprintf(f, "[%s]\r\n%s\r\n", section, entry);
    for (int i = 0; i < n; i++) free(lines[i]);
    return f && fclose(f) == 0;
}
