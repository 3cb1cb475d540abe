/*
 * Stand-in for the Windows tools.dll function RestartSystem that Rendavan calls through
 * P/Invoke (GUIController, CommandLineParameters) to restart the computer after an install.
 * This machine is never restarted: the request is appended, with its time and the caller's
 * process id, to RendavanReboot.log in the temp folder ($TMPDIR, else /tmp), where a run can
 * see it. Built as libtools.so and mapped by the dllmap entries in Rendavan.Core.dll.config.
 */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>

int RestartSystem(void)
{
	char path[4096];
	const char *dir = getenv("TMPDIR");
	time_t now = time(NULL);
	FILE *f;
	snprintf(path, sizeof path, "%s/RendavanReboot.log", dir != NULL && *dir ? dir : "/tmp");
	f = fopen(path, "a");
	if (f == NULL)
		return 0;
	fprintf(f, "RestartSystem requested by process %d at %s", (int)getpid(), ctime(&now));
	fclose(f);
	return 1;
}
