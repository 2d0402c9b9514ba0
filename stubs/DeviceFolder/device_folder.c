/*
 * Part of the native stand-ins (stubs/MobileDevice, stubs/EraseriMobile): the emulated iPhone's
 * device folder (device_folder.h).
 */
#define _GNU_SOURCE
#include <ftw.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include "device_folder.h"

const char *device_root(void)
{
	const char *root = getenv("DATAERASER_DEVICE");
	return (root && *root) ? root : NULL;
}

char *device_path(const char *relative)
{
	const char *root = device_root();
	char *path = NULL;
	if (!root)
		return NULL;
	if (asprintf(&path, "%s/%s", root, relative) < 0)
		return NULL;
	return path;
}

plist_t read_plist(const char *path)
{
	plist_t plist = NULL;
	FILE *f = path ? fopen(path, "rb") : NULL;
	long size;
	char *data;
	if (!f)
		return NULL;
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	fseek(f, 0, SEEK_SET);
	data = malloc(size > 0 ? size : 1);
	if (fread(data, 1, size, f) == (size_t)size)
		plist_from_memory(data, (uint32_t)size, &plist);
	fclose(f);
	free(data);
	return plist;
}

int write_plist(plist_t plist, const char *path, int binary)
{
	char *data = NULL, *tmp = NULL;
	uint32_t length = 0;
	int ok = 0;
	FILE *f;
	if (binary)
		plist_to_bin(plist, &data, &length);
	else
		plist_to_xml(plist, &data, &length);
	if (data && asprintf(&tmp, "%s.tmp", path) >= 0 && (f = fopen(tmp, "wb"))) {
		ok = fwrite(data, 1, length, f) == length;
		ok = (fclose(f) == 0) && ok && rename(tmp, path) == 0;
	}
	free(data);
	free(tmp);
	return ok;
}

plist_t read_facts(void)
{
	char *path = device_path("facts.plist");
	plist_t facts = read_plist(path);
	free(path);
	return facts;
}

int write_facts(plist_t facts)
{
	char *path = device_path("facts.plist");
	int ok = path && write_plist(facts, path, 0);
	free(path);
	return ok;
}

int64_t facts_integer(plist_t facts, const char *key)
{
	uint64_t value = 0;
	plist_t node = facts ? plist_dict_get_item(facts, key) : NULL;
	if (node && plist_get_node_type(node) == PLIST_UINT)
		plist_get_uint_val(node, &value);
	return (int64_t)value;
}

static int64_t tree_bytes;
static pthread_mutex_t tree_lock = PTHREAD_MUTEX_INITIALIZER;

static int add_bytes(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
	(void)path; (void)ftw;
	if (flag == FTW_F)
		tree_bytes += st->st_size;
	return 0;
}

int64_t tree_size(const char *path)
{
	int64_t size;
	pthread_mutex_lock(&tree_lock);
	tree_bytes = 0;
	if (path)
		nftw(path, add_bytes, 16, FTW_PHYS);
	size = tree_bytes;
	pthread_mutex_unlock(&tree_lock);
	return size;
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
	(void)st; (void)flag; (void)ftw;
	return remove(path);
}

void remove_tree(const char *path)
{
	nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
}

int64_t free_bytes(plist_t facts)
{
	plist_t read = facts ? NULL : read_facts();
	plist_t apps;
	char *media = device_path("Media"), *domains = device_path("Domains");
	int64_t used = tree_size(media) + tree_size(domains), total;
	facts = facts ? facts : read;
	total = facts_integer(facts, "TotalDiskCapacity");
	apps = facts ? plist_dict_get_item(facts, "Apps") : NULL;
	for (uint32_t i = 0; apps && i < plist_array_get_size(apps); i++)
		used += facts_integer(plist_array_get_item(apps, i), "StaticDiskUsage");
	free(media);
	free(domains);
	if (read)
		plist_free(read);
	return total > used ? total - used : 0;
}
