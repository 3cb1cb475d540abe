/*
 * Stand-in for the Windows newdev.dll driver install that SUService calls through P/Invoke.
 * Built as libnewdev.so and mapped by the dllmap entries in Rendavan.Core.dll.config. There is
 * no device to install a driver on: UpdateDriverForPlugAndPlayDevicesA checks that the INF file
 * names the hardware ID and records the request as a line "flags<TAB>id<TAB>inf" in newdev.log
 * in the temporary folder ($TMPDIR, else /tmp). It returns TRUE when the ID was found.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static int id_char(char c)
{
	return isalnum((unsigned char) c) || c == '_' || c == '&' || c == '\\';
}

int UpdateDriverForPlugAndPlayDevicesA(void *hwnd, const char *id, const char *inf, unsigned flags, int *reboot)
{
	char path[4096], line[4096], log[4096];
	size_t n = strlen(id);
	int found = 0;
	char *c;
	FILE *f;
	const char *tmp = getenv("TMPDIR");

	if (reboot)
		*reboot = 0;
	snprintf(path, sizeof path, "%s", inf);
	for (c = path; *c; c++)
		if (*c == '\\')
			*c = '/';
	f = fopen(path, "r");
	if (!f || n == 0)
	{
		if (f)
			fclose(f);
		return 0;
	}
	while (!found && fgets(line, sizeof line, f))
		for (c = line; *c && !found; c++)
			found = (c == line || !id_char(c[-1])) && strncasecmp(c, id, n) == 0 && !id_char(c[n]);
	fclose(f);
	if (!found)
		return 0;
	snprintf(log, sizeof log, "%s/newdev.log", tmp && *tmp ? tmp : "/tmp");
	f = fopen(log, "a");
	if (f)
	{
		fprintf(f, "%u\t%s\t%s\n", flags, id, inf);
		fclose(f);
	}
	return 1;
}
