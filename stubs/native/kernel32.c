/*
 * Stand-in for the Windows kernel32.dll functions that Rendavan calls through P/Invoke
 * (PathExpander, VersionUtilities, URLUtility). Built as libkernel32.so and mapped by the
 * dllmap entries in Rendavan.Core.dll.config. Strings arrive as UTF-8 (CharSet.Auto under Mono).
 */
#include <stdint.h>
#include <string.h>
#include <stdlib.h>
#include <unistd.h>

/* A path as Linux sees it: backslashes become slashes. */
static char *unix_path(const char *path)
{
	char *p = strdup(path), *c;
	for (c = p; *c; c++)
		if (*c == '\\')
			*c = '/';
	return p;
}

/* Copies path into buf when it names an existing file or folder; as on Windows, returns the
 * length copied, the size needed when buf is too small, or 0 when the path does not exist.
 * Linux has no short names, so the long and the short form are the path itself. */
static uint32_t same_path(const char *path, char *buf, uint32_t size)
{
	char *p;
	int found;
	uint32_t len;
	if (path == NULL)
		return 0;
	p = unix_path(path);
	found = access(p, F_OK) == 0;
	free(p);
	if (!found)
		return 0;
	len = (uint32_t)strlen(path);
	if (buf == NULL || size <= len)
		return len + 1;
	memcpy(buf, path, len + 1);
	return len;
}

uint32_t GetLongPathName(const char *shortName, char *buf, uint32_t size)
{
	return same_path(shortName, buf, size);
}

int32_t GetShortPathName(const char *path, char *buf, int32_t size)
{
	return (int32_t)same_path(path, buf, (uint32_t)size);
}

/* There is no WOW64 file system redirection here: both calls succeed and change nothing. */
int32_t Wow64DisableWow64FsRedirection(void **oldValue)
{
	if (oldValue != NULL)
		*oldValue = NULL;
	return 1;
}

int32_t Wow64RevertWow64FsRedirection(void *oldValue)
{
	return 1;
}

typedef struct
{
	void *hProcess;
	void *hThread;
	int32_t dwProcessId;
	int32_t dwThreadId;
} PROCESS_INFORMATION;

/* Starts the command line through /bin/sh in the given folder and returns at once. */
int32_t CreateProcess(const char *application, const char *commandLine, void *processAttributes,
	void *threadAttributes, int32_t inheritHandles, uint32_t creationFlags, void *environment,
	const char *currentDirectory, void *startupInfo, PROCESS_INFORMATION *info)
{
	const char *cmd = commandLine != NULL ? commandLine : application;
	pid_t pid;
	if (cmd == NULL)
		return 0;
	pid = fork();
	if (pid < 0)
		return 0;
	if (pid == 0)
	{
		if (currentDirectory != NULL)
		{
			char *dir = unix_path(currentDirectory);
			if (chdir(dir) != 0)
				_exit(127);
		}
		execl("/bin/sh", "sh", "-c", cmd, (char *)NULL);
		_exit(127);
	}
	if (info != NULL)
	{
		memset(info, 0, sizeof(*info));
		info->dwProcessId = (int32_t)pid;
		info->dwThreadId = (int32_t)pid;
	}
	return 1;
}
