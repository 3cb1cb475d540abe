/*
 * Stand-in for the Windows processtools.dll function KillProcess(name) that Rendavan calls
 * through P/Invoke (Tools.KillSplash) to close the splash program. Ends every process of this
 * user whose program is named exactly name (the executable, or the .exe that mono runs), never
 * the caller; returns how many were ended. Built as libprocesstools.so and mapped by the
 * dllmap entries in Rendavan.Core.dll.config.
 */
#include <dirent.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* The file name part of a path. */
static const char *base_name(const char *path)
{
	const char *slash = strrchr(path, '/');
	return slash != NULL ? slash + 1 : path;
}

/* Whether the process runs the program named name: argv[0], or for mono the first argument
 * that is not an option. */
static int runs(int pid, const char *name)
{
	char path[64], args[4096], *arg;
	size_t len;
	FILE *f;
	snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
	f = fopen(path, "r");
	if (f == NULL)
		return 0;
	len = fread(args, 1, sizeof args - 1, f);
	fclose(f);
	args[len] = '\0';
	if (len == 0)
		return 0;
	if (strcmp(base_name(args), name) == 0)
		return 1;
	if (strncmp(base_name(args), "mono", 4) != 0)
		return 0;
	for (arg = args + strlen(args) + 1; arg < args + len; arg += strlen(arg) + 1)
		if (arg[0] != '-')
			return strcmp(base_name(arg), name) == 0;
	return 0;
}

int KillProcess(const char *name)
{
	DIR *proc = opendir("/proc");
	struct dirent *entry;
	int killed = 0, pid;
	if (proc == NULL || name == NULL)
		return 0;
	while ((entry = readdir(proc)) != NULL)
	{
		pid = atoi(entry->d_name);
		if (pid > 0 && pid != getpid() && runs(pid, name) && kill(pid, SIGTERM) == 0)
			killed++;
	}
	closedir(proc);
	return killed;
}
