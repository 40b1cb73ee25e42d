/* Stand-in for kernel32.dll: the global atom table (file "atoms" of the machine folder, lines "id count name"),
   firmware variables (folder "uefi", one file of hex bytes per variable, named Name-{GUID}; no folder means a legacy
   BIOS machine), SetLastError and CloseHandle. */
#include <ctype.h>
#include "machine.h"

#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ENVVAR_NOT_FOUND 203
#define MAX_ATOMS 256

typedef struct {
    unsigned id;
    unsigned count;
    char name[256];
} atom_entry;

static int load_atoms(atom_entry *atoms)
{
    char path[4096];
    int n = 0;
    if (!machine_path(path, sizeof path, "atoms"))
        return 0;
    FILE *file = fopen(path, "r");
    if (file == NULL)
        return 0;
    while (n < MAX_ATOMS && fscanf(file, "%u %u %255[^\n]\n", &atoms[n].id, &atoms[n].count, atoms[n].name) == 3)
        n++;
    fclose(file);
    return n;
}

static void save_atoms(const atom_entry *atoms, int n)
{
    char path[4096];
    if (!machine_path(path, sizeof path, "atoms"))
        return;
    FILE *file = fopen(path, "w");
    if (file == NULL)
        return;
    for (int i = 0; i < n; i++)
        if (atoms[i].count > 0)
            fprintf(file, "%u %u %s\n", atoms[i].id, atoms[i].count, atoms[i].name);
    fclose(file);
}

static int find_atom(const atom_entry *atoms, int n, const char *name)
{
    for (int i = 0; i < n; i++)
        if (strcasecmp(atoms[i].name, name) == 0)
            return i;
    return -1;
}

unsigned short GlobalAddAtom(const char *name)
{
    atom_entry atoms[MAX_ATOMS];
    int n = load_atoms(atoms);
    int i = find_atom(atoms, n, name);
    if (i < 0) {
        if (n == MAX_ATOMS || strlen(name) > 255) {
            errno = ERROR_INVALID_FUNCTION;
            return 0;
        }
        i = n++;
        atoms[i].id = 0xC000;
        for (int j = 0; j < i; j++)
            if (atoms[j].id >= atoms[i].id)
                atoms[i].id = atoms[j].id + 1;
        atoms[i].count = 0;
        strcpy(atoms[i].name, name);
    }
    atoms[i].count++;
    save_atoms(atoms, n);
    errno = 0;
    return (unsigned short)atoms[i].id;
}

unsigned short GlobalFindAtom(const char *name)
{
    atom_entry atoms[MAX_ATOMS];
    int n = load_atoms(atoms);
    int i = find_atom(atoms, n, name);
    errno = i < 0 ? ERROR_FILE_NOT_FOUND : 0;
    return i < 0 ? 0 : (unsigned short)atoms[i].id;
}

/* Returns 0 on success, the atom when it is not in the table. */
unsigned short GlobalDeleteAtom(unsigned short id)
{
    atom_entry atoms[MAX_ATOMS];
    int n = load_atoms(atoms);
    for (int i = 0; i < n; i++) {
        if (atoms[i].id == id) {
            atoms[i].count--;
            save_atoms(atoms, n);
            errno = 0;
            return 0;
        }
    }
    errno = ERROR_INVALID_HANDLE;
    return id;
}

void SetLastError(uint32_t code)
{
    errno = (int)code;
}

int CloseHandle(void *handle)
{
    errno = handle == NULL ? ERROR_INVALID_HANDLE : 0;
    return handle != NULL;
}

/* Returns 0 (with errno set) when there is no firmware, else 1 with the variable's file path in path. */
static int variable_path(char *path, size_t size, const uint16_t *name, const uint16_t *guid)
{
    char folder[4096], name8[256], guid8[64];
    struct stat info;
    if (!machine_path(folder, sizeof folder, "uefi") || stat(folder, &info) != 0 || !S_ISDIR(info.st_mode)) {
        errno = ERROR_INVALID_FUNCTION;
        return 0;
    }
    utf16_to_utf8(name, name8, sizeof name8);
    utf16_to_utf8(guid, guid8, sizeof guid8);
    for (char *c = guid8; *c; c++)
        *c = (char)toupper((unsigned char)*c);
    snprintf(path, size, "%s/%s-%s", folder, name8, guid8);
    return 1;
}

uint32_t GetFirmwareEnvironmentVariable(const uint16_t *name, const uint16_t *guid, uint8_t *buffer, uint32_t size)
{
    char path[4096];
    if (!variable_path(path, sizeof path, name, guid))
        return 0;
    long length;
    char *text = read_file(path, &length);
    if (text == NULL) {
        errno = ERROR_ENVVAR_NOT_FOUND;
        return 0;
    }
    uint32_t count = 0;
    char *cursor = text, *end;
    for (long value = strtol(cursor, &end, 16); end != cursor; value = strtol(cursor, &end, 16)) {
        if (count == size) {
            free(text);
            errno = ERROR_INSUFFICIENT_BUFFER;
            return 0;
        }
        buffer[count++] = (uint8_t)value;
        cursor = end;
    }
    free(text);
    errno = 0;
    return count;
}

/* A size of 0 deletes the variable, as on UEFI. */
int SetFirmwareEnvironmentVariable(const uint16_t *name, const uint16_t *guid, const uint8_t *buffer, uint32_t size)
{
    char path[4096];
    if (!variable_path(path, sizeof path, name, guid))
        return 0;
    if (size == 0) {
        int removed = remove(path) == 0;
        errno = removed ? 0 : ERROR_ENVVAR_NOT_FOUND;
        return removed;
    }
    char *text = malloc(size * 3 + 1);
    for (uint32_t i = 0; i < size; i++)
        sprintf(text + i * 3, "%02X%c", buffer[i], i + 1 == size ? '\n' : ' ');
    int written = write_file(path, text, size * 3);
    free(text);
    errno = written ? 0 : ERROR_INVALID_FUNCTION;
    return written;
}
