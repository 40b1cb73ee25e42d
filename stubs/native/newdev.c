/* Stand-in for newdev.dll: DiInstallDriver copies the INF into the driver store (folder "driverstore" of the machine).
   An identical INF already there is ERROR_ALREADY_EXISTS; replacing one of the same name needs a reboot. */
#include <libgen.h>
#include "machine.h"

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_ALREADY_EXISTS 183

int DiInstallDriver(void *parent, const uint16_t *infPath, uint32_t flags, int *needReboot)
{
    char source[4096], store[4096], target[8192];
    long length, oldLength;
    *needReboot = 0;
    utf16_to_utf8(infPath, source, sizeof source);
    char *inf = read_file(source, &length);
    if (inf == NULL) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    if (!machine_path(store, sizeof store, "driverstore")) {
        free(inf);
        errno = ERROR_ACCESS_DENIED;
        return 0;
    }
    mkdir(store, 0755);
    snprintf(target, sizeof target, "%s/%s", store, basename(source));
    char *old = read_file(target, &oldLength);
    int same = old != NULL && oldLength == length && memcmp(old, inf, length) == 0;
    int written = !same && write_file(target, inf, length);
    if (written && old != NULL)
        *needReboot = 1;
    free(old);
    free(inf);
    errno = same ? ERROR_ALREADY_EXISTS : written ? 0 : ERROR_ACCESS_DENIED;
    return written;
}
