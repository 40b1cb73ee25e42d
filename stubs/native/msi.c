/* Stand-in for msi.dll: installed products are files in the folder "msi" of the machine, named by product code, with
   lines "Property=Value". A package's own "Property=Value" lines give its ProductName, ProductCode, UpgradeCode and
   ProductVersion; a blank package is recorded under its file name. */
#include <dirent.h>
#include <libgen.h>
#include <strings.h>
#include "machine.h"

#define ERROR_SUCCESS 0
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INSTALL_SERVICE_FAILURE 1601
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619

static uint32_t ui_level = 5;

uint32_t MsiEnableLog(uint32_t mode, const uint16_t *logFile, uint32_t attributes)
{
    return ERROR_SUCCESS;
}

uint32_t MsiSetInternalUI(uint32_t level, void *window)
{
    uint32_t previous = ui_level;
    ui_level = level;
    return previous;
}

/* Copies the value of "name=" in text into value; returns 0 when the line is not there. */
static int property(const char *text, const char *name, char *value, size_t size)
{
    size_t length = strlen(name);
    for (const char *line = text; line != NULL && *line; line = strchr(line, '\n') ? strchr(line, '\n') + 1 : NULL) {
        if (strncasecmp(line, name, length) == 0 && line[length] == '=') {
            const char *start = line + length + 1;
            size_t n = strcspn(start, "\r\n");
            n = n < size - 1 ? n : size - 1;
            memcpy(value, start, n);
            value[n] = '\0';
            return 1;
        }
    }
    return 0;
}

static char *product_file(const uint16_t *product, char *path, size_t size, long *length)
{
    char name[256], part[300];
    utf16_to_utf8(product, name, sizeof name);
    snprintf(part, sizeof part, "msi/%s", name);
    if (strchr(name, '/') != NULL || !machine_path(path, size, part))
        return NULL;
    return read_file(path, length);
}

uint32_t MsiInstallProduct(const uint16_t *packagePath, const uint16_t *commandLine)
{
    char package[4096], folder[4096], path[8192], value[512], record[4096] = "";
    long length;
    if (!machine_path(folder, sizeof folder, "msi"))
        return ERROR_INSTALL_SERVICE_FAILURE;
    utf16_to_utf8(packagePath, package, sizeof package);
    char *text = read_file(package, &length);
    if (text == NULL)
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    const char *key = property(text, "ProductCode", value, sizeof value) ? value : basename(package);
    snprintf(path, sizeof path, "%s/%s", folder, key);
    snprintf(record, sizeof record, "ProductCode=%s\n", key);
    static const char *const names[][2] = {
        { "ProductName", "InstalledProductName" }, { "ProductVersion", "VersionString" }, { "UpgradeCode", "UpgradeCode" } };
    for (int i = 0; i < 3; i++) {
        char item[512];
        if (property(text, names[i][0], item, sizeof item))
            snprintf(record + strlen(record), sizeof record - strlen(record), "%s=%s\n", names[i][1], item);
        else if (i == 0)
            snprintf(record + strlen(record), sizeof record - strlen(record), "%s=%s\n", names[i][1], basename(package));
    }
    snprintf(record + strlen(record), sizeof record - strlen(record), "LocalPackage=%s\n", package);
    free(text);
    mkdir(folder, 0755);
    return write_file(path, record, strlen(record)) ? ERROR_SUCCESS : ERROR_INSTALL_SERVICE_FAILURE;
}

/* Products are enumerated in file-name order, so an index names the same product between calls. */
uint32_t MsiEnumRelatedProducts(const uint16_t *upgradeCode, uint32_t reserved, uint32_t index, uint16_t *productBuffer)
{
    char folder[4096], wanted[256], path[8192], code[256], product[256];
    struct dirent **entries;
    uint32_t found = 0, result = ERROR_NO_MORE_ITEMS;
    if (!machine_path(folder, sizeof folder, "msi"))
        return ERROR_INSTALL_SERVICE_FAILURE;
    utf16_to_utf8(upgradeCode, wanted, sizeof wanted);
    int count = scandir(folder, &entries, NULL, alphasort);
    for (int i = 0; i < count; i++) {
        long length;
        snprintf(path, sizeof path, "%s/%s", folder, entries[i]->d_name);
        char *text = entries[i]->d_name[0] == '.' ? NULL : read_file(path, &length);
        if (text != NULL && property(text, "UpgradeCode", code, sizeof code) && strcasecmp(code, wanted) == 0
            && property(text, "ProductCode", product, sizeof product) && found++ == index && result != ERROR_SUCCESS) {
            ascii_to_utf16(product, productBuffer, 39);
            result = ERROR_SUCCESS;
        }
        free(text);
        free(entries[i]);
    }
    if (count >= 0)
        free(entries);
    return result;
}

uint32_t MsiGetProductInfo(const uint16_t *product, const uint16_t *propertyName, uint16_t *valueBuffer, int32_t *length)
{
    char path[4096], name[256], value[4096];
    long size;
    char *text = product_file(product, path, sizeof path, &size);
    if (text == NULL)
        return ERROR_UNKNOWN_PRODUCT;
    utf16_to_utf8(propertyName, name, sizeof name);
    int known = property(text, name, value, sizeof value);
    free(text);
    if (!known)
        return ERROR_UNKNOWN_PROPERTY;
    int32_t needed = (int32_t)strlen(value);
    if (valueBuffer == NULL || *length <= needed) {
        *length = needed;
        return ERROR_MORE_DATA;
    }
    ascii_to_utf16(value, valueBuffer, needed + 1);
    *length = needed;
    return ERROR_SUCCESS;
}

/* Install state 2 (INSTALLSTATE_ABSENT) removes the product. */
uint32_t MsiConfigureProductEx(const uint16_t *product, int32_t level, int32_t state, const uint16_t *commandLine)
{
    char path[4096];
    long size;
    char *text = product_file(product, path, sizeof path, &size);
    if (text == NULL)
        return ERROR_UNKNOWN_PRODUCT;
    free(text);
    return state == 2 && remove(path) != 0 ? ERROR_INSTALL_SERVICE_FAILURE : ERROR_SUCCESS;
}
