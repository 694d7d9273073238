/*
 * Stand-in for Windows' kernel32 (the host OS), for FenlaVex under Mono on Linux.
 * Only the functions FenlaVex imports: profile strings doing real INI-file work, the DLL
 * directory calls keeping what was set, and the disk-size calls answered from stat/statvfs.
 * Strings arrive as UTF-8, or as UTF-16 for the W functions and CharSet.Unicode imports.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

typedef uint16_t WCHAR;

/* UTF-16 to UTF-8 (out holds at least 4 * length + 1 bytes) */
static void to_utf8(const WCHAR *in, char *out, size_t size)
{
    size_t n = 0;
    while (*in && n + 5 < size) {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

/* UTF-8 to UTF-16; returns the number of UTF-16 units written (without the terminator) */
static int to_utf16(const char *in, WCHAR *out, int size)
{
    const unsigned char *p = (const unsigned char *)in;
    int n = 0;
    while (*p && n + 2 < size) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? (0x3F >> more) : 0x7F;
        while (more-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 + (c >> 10); c = 0xDC00 + (c & 0x3FF); }
        out[n++] = (WCHAR)c;
    }
    out[n] = 0;
    return n;
}

/* ---- profile strings ---- */

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc(len + 1);
    len = (long)fread(buf, 1, len, f);
    buf[len] = 0;
    fclose(f);
    return buf;
}

struct entry {
    int has_section;
    size_t section_end;            /* offset after the section's last line */
    size_t line_start, line_end;   /* the key's line, when found */
    const char *value;
    size_t value_len;
};

static const char *skip_space(const char *p, const char *end)
{
    while (p < end && (*p == ' ' || *p == '\t')) p++;
    return p;
}

static const char *trim_end(const char *start, const char *p)
{
    while (p > start && (p[-1] == ' ' || p[-1] == '\t' || p[-1] == '\r')) p--;
    return p;
}

static int same_name(const char *s, const char *e, const char *name)
{
    size_t len = strlen(name);
    return (size_t)(e - s) == len && strncasecmp(s, name, len) == 0;
}

/* Finds [section] and key=value in buf; names compare case-insensitively as on Windows */
static void find_entry(const char *buf, const char *section, const char *key, struct entry *r)
{
    int in_section = 0;
    const char *p = buf;
    memset(r, 0, sizeof(*r));
    while (*p) {
        const char *eol = strchr(p, '\n');
        const char *end = eol ? eol : p + strlen(p);
        const char *next = eol ? eol + 1 : end;
        const char *s = skip_space(p, end);
        if (s < end && *s == '[') {
            const char *close = memchr(s, ']', end - s);
            in_section = close && same_name(skip_space(s + 1, close), trim_end(s + 1, close), section);
            if (in_section) { r->has_section = 1; r->section_end = next - buf; }
        } else if (in_section) {
            const char *eq = memchr(s, '=', end - s);
            r->section_end = next - buf;
            if (eq && !r->value && same_name(s, trim_end(s, eq), key)) {
                r->line_start = p - buf;
                r->line_end = next - buf;
                r->value = skip_space(eq + 1, end);
                r->value_len = trim_end(r->value, end) - r->value;
            }
        }
        p = next;
    }
}

uint32_t GetPrivateProfileString(const char *app, const char *key, const char *def,
                                 char *returned, uint32_t size, const char *file)
{
    const char *src = def ? def : "";
    size_t len = strlen(src);
    struct entry r;
    char *buf = file ? read_file(file) : NULL;
    if (buf && app && key) {
        find_entry(buf, app, key, &r);
        if (r.value) { src = r.value; len = r.value_len; }
    }
    if (size == 0) { free(buf); return 0; }
    if (len > size - 1) len = size - 1;
    memcpy(returned, src, len);
    returned[len] = 0;
    free(buf);
    return (uint32_t)len;
}

uint32_t WritePrivateProfileString(const char *app, const char *key, const char *str, const char *file)
{
    struct entry r;
    if (!app || !key || !str || !file) return 0;
    char *buf = read_file(file);
    if (!buf) buf = calloc(1, 1);
    find_entry(buf, app, key, &r);
    FILE *f = fopen(file, "wb");           /* a missing folder is not created */
    if (!f) { free(buf); return 0; }
    size_t at = r.value ? r.line_start : r.has_section ? r.section_end : strlen(buf);
    fwrite(buf, 1, at, f);
    if (at > 0 && buf[at - 1] != '\n') fputs("\r\n", f);
    if (!r.has_section) fprintf(f, "[%s]\r\n", app);
    fprintf(f, "%s=%s\r\n", key, str);
    fputs(buf + (r.value ? r.line_end : at), f);
    fclose(f);
    free(buf);
    return 1;
}

/* ---- DLL directories ---- */

static uint32_t default_dll_directories;
static int added_dll_directories;
static char dll_directory[4096];

int32_t SetDefaultDllDirectories(uint32_t flags)
{
    default_dll_directories = flags;
    return 1;
}

int32_t AddDllDirectory(const WCHAR *dir)
{
    return dir ? ++added_dll_directories : 0;
}

int32_t SetDllDirectory(const char *path)
{
    snprintf(dll_directory, sizeof dll_directory, "%s", path ? path : "");
    return 1;
}

int32_t GetDllDirectory(int32_t length, WCHAR *buffer)
{
    WCHAR tmp[sizeof dll_directory];
    int n = to_utf16(dll_directory, tmp, sizeof dll_directory);
    if (n + 1 > length) return n + 1;
    memcpy(buffer, tmp, (n + 1) * sizeof(WCHAR));
    return n;
}

/* ---- disk sizes ---- */

uint32_t GetCompressedFileSizeW(const WCHAR *name, uint32_t *high)
{
    char path[4096];
    struct stat st;
    to_utf8(name, path, sizeof path);
    if (stat(path, &st) != 0) { *high = 0; return 0xFFFFFFFF; }
    *high = (uint32_t)((uint64_t)st.st_size >> 32);
    return (uint32_t)st.st_size;
}

int32_t GetDiskFreeSpaceW(const WCHAR *root, uint32_t *sectors_per_cluster, uint32_t *bytes_per_sector,
                          uint32_t *free_clusters, uint32_t *total_clusters)
{
    char path[4096];
    struct statvfs vfs;
    to_utf8(root, path, sizeof path);
    if (statvfs(path, &vfs) != 0) return 0;
    *sectors_per_cluster = 1;
    *bytes_per_sector = (uint32_t)vfs.f_frsize;
    *free_clusters = vfs.f_bavail > 0xFFFFFFFFu ? 0xFFFFFFFFu : (uint32_t)vfs.f_bavail;
    *total_clusters = vfs.f_blocks > 0xFFFFFFFFu ? 0xFFFFFFFFu : (uint32_t)vfs.f_blocks;
    return 1;
}
