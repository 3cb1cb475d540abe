/*
 * Stand-in for the Windows advapi32.dll registry reads that VersionUtilities calls through
 * P/Invoke. Built as libadvapi32.so and mapped by the dllmap entries in Rendavan.Core.dll.config.
 * It reads the registry that Mono keeps on disk: one folder per key, its values in values.xml.
 * HKEY_CURRENT_USER lives in ~/.mono/registry/CurrentUser; the other roots in MONO_REGISTRY_PATH
 * (default /etc/mono/registry) under LocalMachine, ClassesRoot, Users and CurrentConfig.
 * Names arrive as UTF-8 (CharSet.Auto under Mono); string data is returned as UTF-16, as the
 * wide-character functions of Windows return it.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <dirent.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234

#define REG_SZ 1
#define REG_EXPAND_SZ 2
#define REG_BINARY 3
#define REG_DWORD 4
#define REG_MULTI_SZ 7
#define REG_QWORD 11

static const char *machine_store(void)
{
	const char *path = getenv("MONO_REGISTRY_PATH");
	return path != NULL ? path : "/etc/mono/registry";
}

/* The folder of a predefined root key, or NULL for an unknown handle. */
static char *root_folder(uintptr_t root)
{
	char buf[4096];
	const char *hive;
	switch (root)
	{
		case 0x80000000: hive = "ClassesRoot"; break;
		case 0x80000002: hive = "LocalMachine"; break;
		case 0x80000003: hive = "Users"; break;
		case 0x80000005: hive = "CurrentConfig"; break;
		case 0x80000001:
			snprintf(buf, sizeof(buf), "%s/.mono/registry/CurrentUser", getenv("HOME") ? getenv("HOME") : "");
			return strdup(buf);
		default:
			return NULL;
	}
	snprintf(buf, sizeof(buf), "%s/%s", machine_store(), hive);
	return strdup(buf);
}

/* Appends one key name to folder, matching the folder's entries without regard to case. */
static char *child_folder(char *folder, const char *name, size_t len)
{
	DIR *dir = opendir(folder);
	struct dirent *entry;
	char *result = NULL;
	if (dir == NULL)
		return NULL;
	while ((entry = readdir(dir)) != NULL)
	{
		if (strlen(entry->d_name) == len && strncasecmp(entry->d_name, name, len) == 0)
		{
			result = malloc(strlen(folder) + len + 2);
			sprintf(result, "%s/%s", folder, entry->d_name);
			break;
		}
	}
	closedir(dir);
	return result;
}

/* A handle is the key's folder. A predefined root may stand in for an opened key. */
uint32_t RegOpenKeyEx(uintptr_t key, const char *subKey, uint32_t options, int32_t desired, char **result)
{
	char *folder = key >= 0x80000000u && key <= 0x80000005u ? root_folder(key) : strdup((char *)key);
	const char *part = subKey != NULL ? subKey : "";
	struct stat st;
	*result = NULL;
	while (folder != NULL && *part)
	{
		size_t len = strcspn(part, "\\/");
		char *next = len > 0 ? child_folder(folder, part, len) : strdup(folder);
		free(folder);
		folder = next;
		part += len;
		if (*part)
			part++;
	}
	if (folder == NULL || stat(folder, &st) != 0 || !S_ISDIR(st.st_mode))
	{
		free(folder);
		return ERROR_FILE_NOT_FOUND;
	}
	*result = folder;
	return ERROR_SUCCESS;
}

uint32_t RegCloseKey(char *key)
{
	free(key);
	return ERROR_SUCCESS;
}

static char *read_file(const char *path)
{
	FILE *f = fopen(path, "rb");
	char *text;
	long size;
	if (f == NULL)
		return NULL;
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	fseek(f, 0, SEEK_SET);
	text = malloc(size + 1);
	size = (long)fread(text, 1, size, f);
	text[size] = 0;
	fclose(f);
	return text;
}

/* Copies text up to end (exclusive), resolving the XML entities Mono writes. */
static char *unescape(const char *text, const char *end)
{
	char *out = malloc(end - text + 1), *o = out;
	while (text < end)
	{
		if (*text == '&')
		{
			const char *semi = memchr(text, ';', end - text);
			if (semi != NULL)
			{
				if (!strncmp(text, "&amp;", 5)) *o++ = '&';
				else if (!strncmp(text, "&lt;", 4)) *o++ = '<';
				else if (!strncmp(text, "&gt;", 4)) *o++ = '>';
				else if (!strncmp(text, "&quot;", 6)) *o++ = '"';
				else if (!strncmp(text, "&apos;", 6)) *o++ = '\'';
				else
					goto plain;
				text = semi + 1;
				continue;
			}
		}
plain:
		*o++ = *text++;
	}
	*o = 0;
	return out;
}

/* The value of attribute name inside the tag from tag to close, or NULL. */
static char *attribute(const char *tag, const char *close, const char *name)
{
	char pattern[32];
	const char *start, *end;
	snprintf(pattern, sizeof(pattern), "%s=\"", name);
	start = strstr(tag, pattern);
	if (start == NULL || start > close)
		return NULL;
	start += strlen(pattern);
	end = strchr(start, '"');
	return end != NULL ? unescape(start, end) : NULL;
}

/* Appends text as UTF-16LE with its terminating NUL; returns the bytes written. */
static size_t put_utf16(const unsigned char *s, unsigned char *out)
{
	size_t n = 0;
	while (1)
	{
		uint32_t c = *s;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		s++;
		while (more-- > 0 && (*s & 0xC0) == 0x80)
			c = (c << 6) | (*s++ & 0x3F);
		if (c >= 0x10000)
		{
			c -= 0x10000;
			out[n++] = (unsigned char)((0xD800 | (c >> 10)) & 0xFF);
			out[n++] = (unsigned char)((0xD800 | (c >> 10)) >> 8);
			c = 0xDC00 | (c & 0x3FF);
		}
		out[n++] = (unsigned char)(c & 0xFF);
		out[n++] = (unsigned char)(c >> 8);
		if (c == 0)
			return n;
	}
}

static int base64_digit(char c)
{
	const char *digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
	const char *p = c ? strchr(digits, c) : NULL;
	return p != NULL ? (int)(p - digits) : -1;
}

static size_t base64_decode(const char *text, unsigned char *out)
{
	size_t n = 0;
	int bits = 0, d;
	uint32_t acc = 0;
	for (; *text; text++)
	{
		if ((d = base64_digit(*text)) < 0)
			continue;
		acc = (acc << 6) | (uint32_t)d;
		bits += 6;
		if (bits >= 8)
		{
			bits -= 8;
			out[n++] = (unsigned char)(acc >> bits);
		}
	}
	return n;
}

/* Converts a value as Mono stores it into the bytes and type Windows returns. */
static size_t encode_value(const char *type, char *text, uint32_t *regType, unsigned char *out)
{
	long long number;
	if (!strcmp(type, "int") || !strcmp(type, "qword"))
	{
		int size = !strcmp(type, "int") ? 4 : 8, i;
		number = strtoll(text, NULL, 10);
		*regType = size == 4 ? REG_DWORD : REG_QWORD;
		for (i = 0; i < size; i++)
			out[i] = (unsigned char)(number >> (8 * i));
		return (size_t)size;
	}
	if (!strcmp(type, "bytearray"))
	{
		*regType = REG_BINARY;
		return base64_decode(text, out);
	}
	if (!strcmp(type, "string-array"))
	{
		size_t n = 0;
		char *item = text;
		*regType = REG_MULTI_SZ;
		while ((item = strstr(item, "<string")) != NULL)
		{
			char *open = strchr(item, '>'), *close, *s;
			if (open == NULL)
				break;
			if (open[-1] == '/')
				close = open + 1, s = strdup("");
			else if ((close = strstr(open, "</string>")) != NULL)
				s = unescape(open + 1, close);
			else
				break;
			n += put_utf16((unsigned char *)s, out + n);
			free(s);
			item = close;
		}
		out[n++] = 0;
		out[n++] = 0;
		return n;
	}
	*regType = !strcmp(type, "expand") ? REG_EXPAND_SZ : REG_SZ;
	return put_utf16((unsigned char *)text, out);
}

uint32_t RegQueryValueEx(char *key, const char *valueName, uint32_t reserved, uint32_t *type,
	unsigned char *data, int32_t *dataSize)
{
	char path[4096];
	char *xml, *tag;
	uint32_t result = ERROR_FILE_NOT_FOUND;
	snprintf(path, sizeof(path), "%s/values.xml", key);
	if ((xml = read_file(path)) == NULL)
		return ERROR_FILE_NOT_FOUND;
	for (tag = strstr(xml, "<value "); tag != NULL; tag = strstr(tag + 1, "<value "))
	{
		char *close = strchr(tag, '>'), *name, *kind, *text;
		unsigned char *bytes;
		size_t size;
		uint32_t regType;
		if (close == NULL)
			break;
		name = attribute(tag, close, "name");
		if (name == NULL || strcasecmp(name, valueName != NULL ? valueName : ""))
		{
			free(name);
			continue;
		}
		free(name);
		kind = attribute(tag, close, "type");
		if (close[-1] == '/')
			text = strdup("");
		else
		{
			char *end = strstr(close, "</value>");
			text = kind != NULL && !strcmp(kind, "string-array") ? strndup(close + 1, end - close - 1) : unescape(close + 1, end);
		}
		bytes = malloc(strlen(text) * 4 + 16);
		size = encode_value(kind != NULL ? kind : "string", text, &regType, bytes);
		if (type != NULL)
			*type = regType;
		if (data != NULL && (size_t)*dataSize < size)
			result = ERROR_MORE_DATA;
		else
		{
			if (data != NULL)
				memcpy(data, bytes, size);
			result = ERROR_SUCCESS;
		}
		*dataSize = (int32_t)size;
		free(bytes);
		free(text);
		free(kind);
		break;
	}
	free(xml);
	return result;
}
