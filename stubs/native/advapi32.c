/* Stand-in for advapi32.dll: process token privileges. The one privilege the setup asks for,
   SeSystemEnvironmentPrivilege, is known and granted; any other is refused. */
#include "machine.h"

#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ALL_ASSIGNED 1300
#define ERROR_NO_SUCH_PRIVILEGE 1313
#define SE_SYSTEM_ENVIRONMENT_LUID 22

typedef struct {
    int32_t low;
    int32_t high;
} luid;

typedef struct {
    int32_t count;
    struct {
        luid id;
        int32_t attributes;
    } privileges[1];
} token_privileges;

int LookupPrivilegeValue(const char *systemName, const char *name, luid *value)
{
    if (name == NULL || strcmp(name, "SeSystemEnvironmentPrivilege") != 0) {
        errno = ERROR_NO_SUCH_PRIVILEGE;
        return 0;
    }
    value->low = SE_SYSTEM_ENVIRONMENT_LUID;
    value->high = 0;
    errno = 0;
    return 1;
}

int OpenProcessToken(void *process, int32_t access, void **token)
{
    if (process == NULL) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    *token = process;
    errno = 0;
    return 1;
}

/* Succeeds with ERROR_NOT_ALL_ASSIGNED when a privilege is not one the stand-in knows, as Windows does. */
int AdjustTokenPrivileges(void *token, int32_t disableAll, const token_privileges *state, int32_t length,
                          void *previous, void *returnLength)
{
    if (token == NULL || state == NULL) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    errno = 0;
    for (int i = 0; i < state->count && i < 1; i++)
        if (state->privileges[i].id.low != SE_SYSTEM_ENVIRONMENT_LUID || state->privileges[i].id.high != 0)
            errno = ERROR_NOT_ALL_ASSIGNED;
    return 1;
}
