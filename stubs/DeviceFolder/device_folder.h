/*
 * Part of the native stand-ins (stubs/MobileDevice, stubs/EraseriMobile): the emulated iPhone's
 * device folder, named by the environment variable DATAERASER_DEVICE (facts.plist, Media/,
 * Domains/; README.md). Both stand-ins read the same facts and count the same free space.
 */
#ifndef DEVICE_FOLDER_H
#define DEVICE_FOLDER_H

#include <stdint.h>
#include <plist/plist.h>

#define DEVICE_FOLDER_API __attribute__((visibility("hidden")))

/* The device folder, or NULL when DATAERASER_DEVICE is not set. */
DEVICE_FOLDER_API const char *device_root(void);
/* <device>/<relative>, malloc'd; NULL without a device folder. */
DEVICE_FOLDER_API char *device_path(const char *relative);
/* A plist file (XML or binary); NULL when it is missing or unreadable. */
DEVICE_FOLDER_API plist_t read_plist(const char *path);
/* Writes a plist file through a temporary file; 1 on success. */
DEVICE_FOLDER_API int write_plist(plist_t plist, const char *path, int binary);
/* facts.plist, re-read on every call (editing it changes the next answer). */
DEVICE_FOLDER_API plist_t read_facts(void);
DEVICE_FOLDER_API int write_facts(plist_t facts);
/* An unsigned integer of a facts dictionary; 0 when it is missing. */
DEVICE_FOLDER_API int64_t facts_integer(plist_t facts, const char *key);
/* The bytes of the files under path. */
DEVICE_FOLDER_API int64_t tree_size(const char *path);
DEVICE_FOLDER_API void remove_tree(const char *path);
/* TotalDiskCapacity - the bytes under Media/ and Domains/ - the apps' StaticDiskUsage; facts may be
 * NULL, then they are read. */
DEVICE_FOLDER_API int64_t free_bytes(plist_t facts);

#endif
