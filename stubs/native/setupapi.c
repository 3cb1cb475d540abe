/*
 * Stand-in for the Windows setupapi.dll device and driver enumeration that VersionUtilities
 * calls through P/Invoke. Built as libsetupapi.so and mapped by the dllmap entries in
 * Rendavan.Core.dll.config. The devices are this machine's PCI devices from /sys/bus/pci,
 * named with Windows hardware IDs (PCI\VEN_v&DEV_d&SUBSYS_sd sv&REV_r); a device bound to a
 * Linux driver has one compatible driver, whose version is the module's version or, for a
 * driver built into the kernel, the kernel release.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <unistd.h>
#include <libgen.h>
#include <sys/utsname.h>

#define PCI_DEVICES "/sys/bus/pci/devices"
#define SPDRP_HARDWAREID 1
#define REG_MULTI_SZ 7

#pragma pack(push, 4)
typedef struct
{
	uint32_t cbSize;
	uint8_t ClassGuid[16];
	uint32_t DevInst;
	void *Reserved;
} SP_DEVINFO_DATA;

typedef struct
{
	uint32_t cbSize;
	uint32_t DriverType;
	void *Reserved;
	uint16_t Description[256];
	uint16_t MfgName[256];
	uint16_t ProviderName[256];
	uint32_t DriverDate[2];
	uint64_t DriverVersion;
} SP_DRVINFO_DATA;
#pragma pack(pop)

typedef struct
{
	int count;
	char **devices;
} DEVICE_SET;

/* Every device class is listed: the class filter and enumerator are not used. */
DEVICE_SET *SetupDiGetClassDevs(void *classGuid, const uint16_t *enumerator, void *parent, uint32_t flags)
{
	DEVICE_SET *set = calloc(1, sizeof(DEVICE_SET));
	DIR *dir = opendir(PCI_DEVICES);
	struct dirent *entry;
	while (dir != NULL && (entry = readdir(dir)) != NULL)
	{
		if (entry->d_name[0] == '.')
			continue;
		set->devices = realloc(set->devices, sizeof(char *) * (set->count + 1));
		set->devices[set->count++] = strdup(entry->d_name);
	}
	if (dir != NULL)
		closedir(dir);
	return set;
}

int32_t SetupDiEnumDeviceInfo(DEVICE_SET *set, uint32_t index, SP_DEVINFO_DATA *data)
{
	if (set == NULL || index >= (uint32_t)set->count)
		return 0;
	memset(data, 0, sizeof(*data));
	data->cbSize = sizeof(*data);
	data->DevInst = index;
	return 1;
}

static unsigned read_hex(const char *device, const char *name)
{
	char path[512];
	unsigned value = 0;
	FILE *f;
	snprintf(path, sizeof(path), PCI_DEVICES "/%s/%s", device, name);
	if ((f = fopen(path, "r")) != NULL)
	{
		if (fscanf(f, "%x", &value) != 1)
			value = 0;
		fclose(f);
	}
	return value;
}

int32_t SetupDiGetDeviceRegistryProperty(DEVICE_SET *set, SP_DEVINFO_DATA *data, uint32_t property,
	uint32_t *regType, char *buffer, uint32_t bufferSize, uint32_t *requiredSize)
{
	char id[128];
	const char *dev;
	size_t len;
	if (set == NULL || data->DevInst >= (uint32_t)set->count || property != SPDRP_HARDWAREID)
		return 0;
	dev = set->devices[data->DevInst];
	snprintf(id, sizeof(id), "PCI\\VEN_%04X&DEV_%04X&SUBSYS_%04X%04X&REV_%02X",
		read_hex(dev, "vendor"), read_hex(dev, "device"), read_hex(dev, "subsystem_device"),
		read_hex(dev, "subsystem_vendor"), read_hex(dev, "revision"));
	len = strlen(id) + 2;
	*regType = REG_MULTI_SZ;
	*requiredSize = (uint32_t)len;
	if (buffer == NULL || bufferSize < len)
		return 0;
	memcpy(buffer, id, len - 1);
	buffer[len - 1] = 0;
	return 1;
}

/* The name of the Linux driver bound to the device, or 0 when none is. */
static int driver_name(DEVICE_SET *set, SP_DEVINFO_DATA *data, char *name, size_t size)
{
	char path[512], target[512];
	ssize_t n;
	if (set == NULL || data->DevInst >= (uint32_t)set->count)
		return 0;
	snprintf(path, sizeof(path), PCI_DEVICES "/%s/driver", set->devices[data->DevInst]);
	if ((n = readlink(path, target, sizeof(target) - 1)) <= 0)
		return 0;
	target[n] = 0;
	snprintf(name, size, "%s", basename(target));
	return 1;
}

int32_t SetupDiBuildDriverInfoList(DEVICE_SET *set, SP_DEVINFO_DATA *data, uint32_t driverType)
{
	char name[256];
	return driver_name(set, data, name, sizeof(name));
}

static void put_wide(uint16_t *out, const char *text)
{
	int i;
	for (i = 0; i < 255 && text[i]; i++)
		out[i] = (unsigned char)text[i];
	out[i] = 0;
}

int32_t SetupDiEnumDriverInfo(DEVICE_SET *set, SP_DEVINFO_DATA *data, uint32_t driverType,
	uint32_t index, SP_DRVINFO_DATA *info)
{
	char name[256], path[512], version[128] = "";
	unsigned parts[4] = { 0, 0, 0, 0 };
	struct utsname uts;
	FILE *f;
	if (index > 0 || !driver_name(set, data, name, sizeof(name)))
		return 0;
	snprintf(path, sizeof(path), "/sys/module/%s/version", name);
	if ((f = fopen(path, "r")) != NULL)
	{
		if (fgets(version, sizeof(version), f) == NULL)
			version[0] = 0;
		fclose(f);
	}
	if (!version[0] && uname(&uts) == 0)
		snprintf(version, sizeof(version), "%s", uts.release);
	sscanf(version, "%u.%u.%u.%u", &parts[0], &parts[1], &parts[2], &parts[3]);
	info->DriverType = driverType;
	put_wide(info->Description, name);
	put_wide(info->MfgName, "Linux");
	put_wide(info->ProviderName, "Linux");
	memset(info->DriverDate, 0, sizeof(info->DriverDate));
	info->DriverVersion = ((uint64_t)(parts[0] & 0xFFFF) << 48) | ((uint64_t)(parts[1] & 0xFFFF) << 32)
		| ((uint64_t)(parts[2] & 0xFFFF) << 16) | (uint64_t)(parts[3] & 0xFFFF);
	return 1;
}

int32_t SetupDiDestroyDriverInfoList(DEVICE_SET *set, SP_DEVINFO_DATA *data, uint32_t driverType)
{
	return 1;
}

int32_t SetupDiDestroyDeviceInfoList(DEVICE_SET *set)
{
	int i;
	if (set == NULL)
		return 0;
	for (i = 0; i < set->count; i++)
		free(set->devices[i]);
	free(set->devices);
	free(set);
	return 1;
}
