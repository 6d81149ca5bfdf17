/* Stand-in for the Windows advapi32.dll, the host here: the token and privilege calls of src/API.cs succeed,
   and RegLoadKey/RegUnLoadKey mount a stand-in hive, a folder in Mono's registry layout, at HKEY_USERS\name
   in Mono's registry ($MONO_REGISTRY_PATH/Users, each key a folder named in lower case) by a link to it. */
#include <ctype.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define HKEY_USERS ((int32_t)0x80000003)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_PARAMETER 87

typedef struct { uint32_t lowPart; int32_t highPart; } LUID;
typedef struct { uint32_t count; LUID luid; uint32_t attributes; } TOKEN_PRIVILEGES;

int OpenProcessToken(intptr_t process, uint32_t access, intptr_t *token)
{
	*token = 4;
	return 1;
}

int LookupPrivilegeValue(const char *system, const char *name, LUID *luid)
{
	luid->highPart = 0;
	if (strcmp(name, "SeBackupPrivilege") == 0)
		luid->lowPart = 17;
	else if (strcmp(name, "SeRestorePrivilege") == 0)
		luid->lowPart = 18;
	else
		return 0;
	return 1;
}

int AdjustTokenPrivileges(intptr_t token, int disableAll, TOKEN_PRIVILEGES *newState, int length, TOKEN_PRIVILEGES *previous, int *returnLength)
{
	previous->count = newState->count;
	previous->luid = newState->luid;
	previous->attributes = 0;
	*returnLength = sizeof(TOKEN_PRIVILEGES);
	return 1;
}

/* The folder HKEY_USERS\name stands in: $MONO_REGISTRY_PATH/Users/name, in lower case. */
static void mount_point(const char *name, char *out)
{
	const char *root = getenv("MONO_REGISTRY_PATH");
	int n = snprintf(out, PATH_MAX, "%s", root ? root : "/etc/mono/registry");
	mkdir(out, 0755);
	n += snprintf(out + n, PATH_MAX - n, "/Users");
	mkdir(out, 0755);
	snprintf(out + n, PATH_MAX - n, "/%s", name);
	for (char *c = out + n; *c; c++)
		*c = tolower((unsigned char)*c);
}

int RegLoadKey(int32_t key, const char *name, const char *file)
{
	char hive[PATH_MAX], link[PATH_MAX];
	struct stat st;
	if (key != HKEY_USERS)
		return ERROR_INVALID_PARAMETER;
	snprintf(hive, sizeof hive, "%s", file);
	for (char *c = hive; *c; c++)
		if (*c == '\\')
			*c = '/';
	if (stat(hive, &st) != 0 || !S_ISDIR(st.st_mode))
		return ERROR_FILE_NOT_FOUND;
	mount_point(name, link);
	return symlink(hive, link) == 0 ? 0 : ERROR_ACCESS_DENIED;
}

int RegUnLoadKey(int32_t key, const char *name)
{
	char link[PATH_MAX];
	if (key != HKEY_USERS)
		return ERROR_INVALID_PARAMETER;
	mount_point(name, link);
	return unlink(link) == 0 ? 0 : ERROR_FILE_NOT_FOUND;
}
