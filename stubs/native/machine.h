/* Shared by the native stand-ins for the Windows host: every stand-in reads and writes only in the machine folder
   named by $STUBS_MACHINE, and reports a Win32 error through errno (Mono reads errno for SetLastError=true). */
#ifndef STUBS_MACHINE_H
#define STUBS_MACHINE_H

#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

/* Puts $STUBS_MACHINE/<part> into buf; returns 0 when no machine folder is set. */
static inline int machine_path(char *buf, size_t size, const char *part)
{
    const char *machine = getenv("STUBS_MACHINE");
    if (machine == NULL || *machine == '\0')
        return 0;
    snprintf(buf, size, "%s/%s", machine, part);
    return 1;
}

/* CharSet.Unicode strings arrive as UTF-16; the file names here are plain text. */
static inline void utf16_to_utf8(const uint16_t *src, char *dst, size_t size)
{
    size_t n = 0;
    for (; src != NULL && *src && n + 4 < size; src++) {
        uint32_t c = *src;
        if (c < 0x80) {
            dst[n++] = (char)c;
        } else if (c < 0x800) {
            dst[n++] = (char)(0xC0 | (c >> 6));
            dst[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            dst[n++] = (char)(0xE0 | (c >> 12));
            dst[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            dst[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    dst[n] = '\0';
}

static inline void ascii_to_utf16(const char *src, uint16_t *dst, size_t count)
{
    size_t n = 0;
    for (; *src && n + 1 < count; src++)
        dst[n++] = (uint16_t)(unsigned char)*src;
    dst[n] = 0;
}

/* Reads a whole file; returns NULL when it cannot be read. The caller frees the buffer. */
static inline char *read_file(const char *path, long *length)
{
    FILE *file = fopen(path, "rb");
    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    *length = ftell(file);
    fseek(file, 0, SEEK_SET);
    char *data = malloc(*length + 1);
    if (fread(data, 1, *length, file) != (size_t)*length) {
        free(data);
        data = NULL;
    } else {
        data[*length] = '\0';
    }
    fclose(file);
    return data;
}

static inline int write_file(const char *path, const char *data, long length)
{
    FILE *file = fopen(path, "wb");
    if (file == NULL)
        return 0;
    int ok = fwrite(data, 1, length, file) == (size_t)length;
    return fclose(file) == 0 && ok;
}

#endif
