/*
 * Stand-in for libEraseriMobile.dylib, the maker's native helper (not in the repository), as far as
 * 003's COM/Eraserex.cs declares it. Written from the project's callers, not from the maker's code.
 * The device is the folder named by DATAERASER_DEVICE (facts.plist, Media/, Domains/; README.md).
 *   CreateMobileDevMgr  makes an object for either class id that IOSFactory names (0), refuses any
 *                   other (-1); the functions below take it as their handle and do not read it
 *   ReleaseObj      frees that object; cid, the class id (WSTRMarshaler), is not read
 *   EraserSqlistDB  writes <dumpDir>/<dbName>_tmp: the database rebuilt without deleted rows' remnants
 *   ResetiOSDevice  writes the reset-settings backup skeleton (Manifest.db or .mbdb, Manifest/Status.plist)
 *   Backup          writes the device's domains as an iTunes backup in <path>/<udid>; -19 while the
 *                   device is locked (facts PasswordProtected), -31 when its backups are encrypted
 *   Restore         writes such a backup back into the device folder (the backup's domains replace the
 *                   device's); -37 Find My iPhone on, -36 not enough space
 *   ChangePassword, ClearPassword, AddPassword   the backup password in facts.plist
 *   KillAppleMobileBackup                        stops a running Backup or Restore
 * Strings: LPWStr, BStr and the class id (WSTRMarshaler) arrive as UTF-16 (Mono), LPStr as UTF-8.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <openssl/evp.h>
#include <plist/plist.h>
#include <sqlite3.h>
#include "../DeviceFolder/device_folder.h"

#define ERR_FAILED -1
#define ERR_CANCELLED -4
#define ERR_LOCKED -19
#define ERR_ENCRYPTED -31
#define ERR_NO_SPACE -36
#define ERR_FIND_MY_IPHONE -37
#define FLAG_FILE 1
#define FLAG_FOLDER 2

typedef int (*progress_callback)(int percent);

static volatile int stop_requested;

/* The Media/ folders a backup holds, with their domains; relativePath is "Media/<folder>/...".
 * The camera roll's files (DCIM) stay out: the project deletes photos on the device over AFC and
 * writes the photo library (PhotoData) back after the restore. */
static const char *media_folders[][2] = {
	{ "PhotoData", "CameraRollDomain" },
	{ "Recordings", "MediaDomain" },
};
#define MEDIA_FOLDER_COUNT (sizeof(media_folders) / sizeof(media_folders[0]))

/* The class ids that IOSFactory (003 COM/Eraserex.cs) names: IEraserSqlitedb, ITunesBackup. */
static const char *class_ids[] = { "7BD1B66F-5484-4e31-82A8-9624075881FA", "7762EE5C-36C9-4d00-8153-68CB13CF5E86" };
#define CLASS_ID_COUNT (sizeof(class_ids) / sizeof(class_ids[0]))

typedef struct mobile_object {
	const char *class_id;
} mobile_object;

/* ---------------- strings ---------------- */

static char *utf16_to_utf8(const uint16_t *s)
{
	size_t n = 0, o = 0;
	char *out;
	if (!s)
		return NULL;
	while (s[n])
		n++;
	out = malloc(n * 3 + 1);
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			out[o++] = (char)c;
		else if (c < 0x800) {
			out[o++] = (char)(0xC0 | (c >> 6));
			out[o++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			out[o++] = (char)(0xE0 | (c >> 12));
			out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		} else {
			out = realloc(out, n * 3 + o + 5);
			out[o++] = (char)(0xF0 | (c >> 18));
			out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
			out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[o] = 0;
	return out;
}

static char *join(const char *a, const char *b)
{
	char *p = NULL;
	if (asprintf(&p, "%s/%s", a, b) < 0)
		return NULL;
	return p;
}

/* ---------------- files ---------------- */

static int make_dirs(const char *path)
{
	char *p = strdup(path);
	for (char *s = p + 1; *s; s++) {
		if (*s == '/') {
			*s = 0;
			mkdir(p, 0755);
			*s = '/';
		}
	}
	int ok = mkdir(p, 0755) == 0 || errno == EEXIST;
	free(p);
	return ok;
}

static int make_parent_dirs(const char *path)
{
	char *p = strdup(path), *slash = strrchr(p, '/');
	int ok = 1;
	if (slash && slash != p) {
		*slash = 0;
		ok = make_dirs(p);
	}
	free(p);
	return ok;
}

static int copy_file(const char *from, const char *to)
{
	char buffer[65536];
	size_t n;
	int ok = 1;
	FILE *in = fopen(from, "rb"), *out;
	if (!in)
		return 0;
	make_parent_dirs(to);
	out = fopen(to, "wb");
	if (!out) {
		fclose(in);
		return 0;
	}
	while (ok && (n = fread(buffer, 1, sizeof(buffer), in)) > 0)
		ok = fwrite(buffer, 1, n, out) == n;
	fclose(in);
	return (fclose(out) == 0) && ok;
}

static int sha1_hex(const char *text, char hex[41])
{
	unsigned char digest[EVP_MAX_MD_SIZE];
	unsigned int length = 0;
	if (!EVP_Digest(text, strlen(text), digest, &length, EVP_sha1(), NULL))
		return 0;
	for (unsigned int i = 0; i < length; i++)
		sprintf(hex + i * 2, "%02x", digest[i]);
	return 1;
}

static int sha1_file(const char *path, unsigned char digest[20])
{
	unsigned char buffer[65536];
	unsigned int length = 0;
	size_t n;
	FILE *f = fopen(path, "rb");
	EVP_MD_CTX *ctx;
	if (!f)
		return 0;
	ctx = EVP_MD_CTX_new();
	EVP_DigestInit_ex(ctx, EVP_sha1(), NULL);
	while ((n = fread(buffer, 1, sizeof(buffer), f)) > 0)
		EVP_DigestUpdate(ctx, buffer, n);
	EVP_DigestFinal_ex(ctx, digest, &length);
	EVP_MD_CTX_free(ctx);
	fclose(f);
	return length == 20;
}

/* ---------------- device facts ---------------- */

static int facts_bool(plist_t facts, const char *key)
{
	uint8_t value = 0;
	plist_t node = facts ? plist_dict_get_item(facts, key) : NULL;
	if (node && plist_get_node_type(node) == PLIST_BOOLEAN)
		plist_get_bool_val(node, &value);
	return value;
}

static const char *facts_string(plist_t facts, const char *key)
{
	plist_t node = facts ? plist_dict_get_item(facts, key) : NULL;
	if (node && plist_get_node_type(node) == PLIST_STRING)
		return plist_get_string_ptr(node, NULL);
	return "";
}

/* ---------------- backup plists ---------------- */

static plist_t lockdown_dict(plist_t facts)
{
	plist_t dict = plist_new_dict();
	const char *keys[] = { "ProductVersion", "UniqueDeviceID", "DeviceName", "ProductType" };
	for (size_t i = 0; i < sizeof(keys) / sizeof(keys[0]); i++)
		plist_dict_set_item(dict, keys[i], plist_new_string(facts_string(facts, keys[i])));
	return dict;
}

static int write_backup_plists(const char *dir, plist_t facts, int info)
{
	int32_t now = (int32_t)(time(NULL) - 978307200);
	plist_t manifest = plist_new_dict(), status = plist_new_dict(), apps = plist_new_dict();
	plist_t list = plist_dict_get_item(facts, "Apps");
	char *path;
	int ok;
	for (uint32_t i = 0; list && i < plist_array_get_size(list); i++) {
		plist_t app = plist_array_get_item(list, i), entry = plist_new_dict();
		const char *id = facts_string(app, "CFBundleIdentifier");
		if (strcmp(facts_string(app, "ApplicationType"), "User") != 0) {
			plist_free(entry);
			continue;
		}
		plist_dict_set_item(entry, "CFBundleIdentifier", plist_new_string(id));
		plist_dict_set_item(entry, "Path", plist_new_string(facts_string(app, "Path")));
		plist_dict_set_item(apps, id, entry);
	}
	plist_dict_set_item(manifest, "Applications", apps);
	plist_dict_set_item(manifest, "Date", plist_new_date(now, 0));
	plist_dict_set_item(manifest, "IsEncrypted", plist_new_bool(0));
	plist_dict_set_item(manifest, "Lockdown", lockdown_dict(facts));
	plist_dict_set_item(manifest, "SystemDomainsVersion", plist_new_string("24.0"));
	plist_dict_set_item(manifest, "Version", plist_new_string("10.0"));
	plist_dict_set_item(manifest, "WasPasscodeSet", plist_new_bool(facts_bool(facts, "PasswordProtected")));
	path = join(dir, "Manifest.plist");
	ok = write_plist(manifest, path, 1);
	free(path);

	plist_dict_set_item(status, "BackupState", plist_new_string("new"));
	plist_dict_set_item(status, "Date", plist_new_date(now, 0));
	plist_dict_set_item(status, "IsFullBackup", plist_new_bool(0));
	plist_dict_set_item(status, "SnapshotState", plist_new_string("finished"));
	plist_dict_set_item(status, "UUID", plist_new_string(facts_string(facts, "UniqueDeviceID")));
	plist_dict_set_item(status, "Version", plist_new_string("3.2"));
	path = join(dir, "Status.plist");
	ok = write_plist(status, path, 1) && ok;
	free(path);

	if (info) {
		plist_t dict = plist_new_dict();
		plist_dict_set_item(dict, "Device Name", plist_new_string(facts_string(facts, "DeviceName")));
		plist_dict_set_item(dict, "Display Name", plist_new_string(facts_string(facts, "DeviceName")));
		plist_dict_set_item(dict, "Last Backup Date", plist_new_date(now, 0));
		plist_dict_set_item(dict, "Product Type", plist_new_string(facts_string(facts, "ProductType")));
		plist_dict_set_item(dict, "Product Version", plist_new_string(facts_string(facts, "ProductVersion")));
		plist_dict_set_item(dict, "Target Identifier", plist_new_string(facts_string(facts, "UniqueDeviceID")));
		plist_dict_set_item(dict, "Target Type", plist_new_string("Device"));
		plist_dict_set_item(dict, "Unique Identifier", plist_new_string(facts_string(facts, "UniqueDeviceID")));
		path = join(dir, "Info.plist");
		ok = write_plist(dict, path, 0) && ok;
		free(path);
		plist_free(dict);
	}
	plist_free(manifest);
	plist_free(status);
	return ok;
}

/* The MBFile record of Manifest.db's "file" column: an NSKeyedArchiver binary plist. */
static void file_record(const char *relative, const struct stat *st, const unsigned char *digest,
			char **data, uint32_t *length)
{
	plist_t top = plist_new_dict(), root = plist_new_dict(), objects = plist_new_array();
	plist_t file = plist_new_dict(), cls = plist_new_dict(), classes = plist_new_array();
	int has_digest = digest != NULL;
	plist_dict_set_item(root, "root", plist_new_uid(1));
	plist_dict_set_item(file, "$class", plist_new_uid(has_digest ? 4 : 3));
	plist_dict_set_item(file, "Birth", plist_new_uint((uint64_t)st->st_ctime));
	if (has_digest)
		plist_dict_set_item(file, "Digest", plist_new_uid(3));
	plist_dict_set_item(file, "GroupID", plist_new_uint(501));
	plist_dict_set_item(file, "InodeNumber", plist_new_uint((uint64_t)st->st_ino));
	plist_dict_set_item(file, "LastModified", plist_new_uint((uint64_t)st->st_mtime));
	plist_dict_set_item(file, "LastStatusChange", plist_new_uint((uint64_t)st->st_ctime));
	plist_dict_set_item(file, "Mode", plist_new_uint(S_ISDIR(st->st_mode) ? 040755 : 0100644));
	plist_dict_set_item(file, "ProtectionClass", plist_new_uint(S_ISDIR(st->st_mode) ? 0 : 3));
	plist_dict_set_item(file, "RelativePath", plist_new_uid(2));
	plist_dict_set_item(file, "Size", plist_new_uint(S_ISDIR(st->st_mode) ? 0 : (uint64_t)st->st_size));
	plist_dict_set_item(file, "UserID", plist_new_uint(501));
	plist_array_append_item(objects, plist_new_string("$null"));
	plist_array_append_item(objects, file);
	plist_array_append_item(objects, plist_new_string(relative));
	if (has_digest)
		plist_array_append_item(objects, plist_new_data((const char *)digest, 20));
	plist_array_append_item(classes, plist_new_string("MBFile"));
	plist_array_append_item(classes, plist_new_string("NSObject"));
	plist_dict_set_item(cls, "$classes", classes);
	plist_dict_set_item(cls, "$classname", plist_new_string("MBFile"));
	plist_array_append_item(objects, cls);
	plist_dict_set_item(top, "$archiver", plist_new_string("NSKeyedArchiver"));
	plist_dict_set_item(top, "$objects", objects);
	plist_dict_set_item(top, "$top", root);
	plist_dict_set_item(top, "$version", plist_new_uint(100000));
	plist_to_bin(top, data, length);
	plist_free(top);
}

static sqlite3 *create_manifest_db(const char *dir)
{
	static const char *schema =
		"CREATE TABLE IF NOT EXISTS Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB);"
		"CREATE TABLE IF NOT EXISTS Properties (key TEXT PRIMARY KEY, value BLOB);"
		"CREATE INDEX IF NOT EXISTS FilesDomainIdx ON Files(domain);"
		"CREATE INDEX IF NOT EXISTS FilesRelativePathIdx ON Files(relativePath);"
		"CREATE INDEX IF NOT EXISTS FilesFlagsIdx ON Files(flags);"
		"DELETE FROM Files;";
	sqlite3 *db = NULL;
	char *path = join(dir, "Manifest.db");
	remove(path);
	if (sqlite3_open(path, &db) != SQLITE_OK || sqlite3_exec(db, schema, NULL, NULL, NULL) != SQLITE_OK) {
		sqlite3_close(db);
		db = NULL;
	}
	free(path);
	return db;
}

static int write_empty_mbdb(const char *dir)
{
	char *path = join(dir, "Manifest.mbdb");
	FILE *f = fopen(path, "wb");
	int ok = f && fwrite("mbdb\x05\x00", 1, 6, f) == 6;
	if (f)
		ok = (fclose(f) == 0) && ok;
	free(path);
	return ok;
}

/* ---------------- the backup's file list ---------------- */

typedef struct entry {
	char *domain, *relative, *host;
	int flags;
	int64_t size;
} entry;

static entry *entries;
static size_t entry_count, entry_capacity;
static const char *walk_domain, *walk_prefix;
static size_t walk_base;

static void add_entry(const char *domain, const char *relative, const char *host, int flags, int64_t size)
{
	if (entry_count == entry_capacity) {
		entry_capacity = entry_capacity ? entry_capacity * 2 : 64;
		entries = realloc(entries, entry_capacity * sizeof(entry));
	}
	entries[entry_count].domain = strdup(domain);
	entries[entry_count].relative = strdup(relative);
	entries[entry_count].host = strdup(host);
	entries[entry_count].flags = flags;
	entries[entry_count].size = size;
	entry_count++;
}

static void free_entries(void)
{
	for (size_t i = 0; i < entry_count; i++) {
		free(entries[i].domain);
		free(entries[i].relative);
		free(entries[i].host);
	}
	free(entries);
	entries = NULL;
	entry_count = entry_capacity = 0;
}

static int collect(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
	const char *name = path + ftw->base;
	char *relative = NULL;
	(void)ftw;
	if (name[0] == '.' || strlen(path) <= walk_base)
		return 0;
	if (flag != FTW_F && flag != FTW_D)
		return 0;
	if (asprintf(&relative, "%s%s", walk_prefix, path + walk_base + 1) < 0)
		return 1;
	add_entry(walk_domain, relative, path, flag == FTW_F ? FLAG_FILE : FLAG_FOLDER, flag == FTW_F ? st->st_size : 0);
	free(relative);
	return 0;
}

/* Every file and folder of the device's backup domains: Domains/<Domain>/... and the Media/ folders. */
static void collect_device_entries(const char *root)
{
	char *domains = join(root, "Domains"), *media = join(root, "Media");
	DIR *dir = opendir(domains);
	struct dirent *d;
	while (dir && (d = readdir(dir))) {
		char *path;
		if (d->d_name[0] == '.')
			continue;
		path = join(domains, d->d_name);
		walk_domain = d->d_name;
		walk_prefix = "";
		walk_base = strlen(path);
		nftw(path, collect, 16, FTW_PHYS);
		free(path);
	}
	if (dir)
		closedir(dir);
	for (size_t i = 0; i < MEDIA_FOLDER_COUNT; i++) {
		char *path = join(media, media_folders[i][0]), *prefix = NULL;
		struct stat st;
		if (stat(path, &st) == 0 && asprintf(&prefix, "Media/%s", media_folders[i][0]) >= 0) {
			add_entry(media_folders[i][1], prefix, path, FLAG_FOLDER, 0);
			free(prefix);
			asprintf(&prefix, "Media/%s/", media_folders[i][0]);
			walk_domain = media_folders[i][1];
			walk_prefix = prefix;
			walk_base = strlen(path);
			nftw(path, collect, 16, FTW_PHYS);
			free(prefix);
		}
		free(path);
	}
	free(domains);
	free(media);
}

/* The device path of a backup record: Media/ for the media domains' "Media/..." paths. */
static char *device_file(const char *root, const char *domain, const char *relative)
{
	char *path = NULL;
	if ((!strcmp(domain, "CameraRollDomain") || !strcmp(domain, "MediaDomain")) && !strncmp(relative, "Media/", 6))
		asprintf(&path, "%s/%s", root, relative);
	else if (*relative)
		asprintf(&path, "%s/Domains/%s/%s", root, domain, relative);
	else
		asprintf(&path, "%s/Domains/%s", root, domain);
	return path;
}

/* ---------------- exports ---------------- */

int CreateMobileDevMgr(const uint16_t *cid, void **obj)
{
	char *id = utf16_to_utf8(cid);
	mobile_object *made = NULL;
	for (size_t i = 0; id && !made && i < CLASS_ID_COUNT; i++)
		if (!strcmp(id, class_ids[i])) {
			made = malloc(sizeof(mobile_object));
			made->class_id = class_ids[i];
		}
	free(id);
	*obj = made;
	return made ? 0 : ERR_FAILED;
}

void ReleaseObj(const void *cid, void *handle)
{
	(void)cid;
	free(handle);
}

int EraserSqlistDB(void *handle, const uint16_t *db_path, const uint16_t *db_name, const uint16_t *dump_dir)
{
	char *path = utf16_to_utf8(db_path), *name = utf16_to_utf8(db_name), *dir = utf16_to_utf8(dump_dir);
	char *target = NULL, *sql = NULL;
	sqlite3 *db = NULL;
	int result = ERR_FAILED;
	(void)handle;
	if (path && name && dir && make_dirs(dir) && asprintf(&target, "%s/%s_tmp", dir, name) >= 0) {
		remove(target);
		sql = sqlite3_mprintf("VACUUM INTO %Q", target);
		if (sqlite3_open_v2(path, &db, SQLITE_OPEN_READWRITE, NULL) == SQLITE_OK &&
		    sqlite3_exec(db, sql, NULL, NULL, NULL) == SQLITE_OK)
			result = 0;
		sqlite3_close(db);
		sqlite3_free(sql);
	}
	free(target);
	free(path);
	free(name);
	free(dir);
	return result;
}

int ResetiOSDevice(void *handle, int jailbreak, int os_major_version, const uint16_t *save_path)
{
	char *dir = utf16_to_utf8(save_path);
	plist_t facts = read_facts();
	int ok = dir && facts && make_dirs(dir);
	(void)handle; (void)jailbreak;
	if (ok) {
		if (os_major_version >= 10) {
			sqlite3 *db = create_manifest_db(dir);
			ok = db != NULL;
			sqlite3_close(db);
		} else
			ok = write_empty_mbdb(dir);
		ok = ok && write_backup_plists(dir, facts, 0);
	}
	if (facts)
		plist_free(facts);
	free(dir);
	return ok ? 0 : ERR_FAILED;
}

int Backup(void *handle, const char *udid, const uint16_t *save_path, progress_callback progress)
{
	const char *root = device_root();
	char *parent = utf16_to_utf8(save_path), *dir = NULL;
	plist_t facts = read_facts();
	sqlite3 *db = NULL;
	sqlite3_stmt *insert = NULL;
	int result = ERR_FAILED;
	(void)handle;
	stop_requested = 0;
	if (!root || !facts || !parent || !udid || strcmp(udid, facts_string(facts, "UniqueDeviceID")) != 0)
		goto done;
	if (facts_bool(facts, "PasswordProtected")) {
		result = ERR_LOCKED;
		goto done;
	}
	if (facts_bool(facts, "BackupEncrypted")) {
		result = ERR_ENCRYPTED;
		goto done;
	}
	dir = join(parent, udid);
	remove_tree(dir);
	if (!make_dirs(dir) || !(db = create_manifest_db(dir)))
		goto done;
	collect_device_entries(root);
	sqlite3_exec(db, "BEGIN", NULL, NULL, NULL);
	sqlite3_prepare_v2(db, "INSERT INTO Files (fileID, domain, relativePath, flags, file) VALUES (?, ?, ?, ?, ?)", -1, &insert, NULL);
	result = 0;
	for (size_t i = 0; i < entry_count && result == 0; i++) {
		entry *e = &entries[i];
		char *key = NULL, hex[41], *file = NULL, *record = NULL;
		unsigned char digest[20];
		uint32_t length = 0;
		struct stat st;
		if (stop_requested) {
			result = ERR_CANCELLED;
			break;
		}
		if (asprintf(&key, "%s-%s", e->domain, e->relative) < 0 || !sha1_hex(key, hex) || stat(e->host, &st) != 0) {
			free(key);
			result = ERR_FAILED;
			break;
		}
		if (e->flags == FLAG_FILE) {
			asprintf(&file, "%s/%.2s/%s", dir, hex, hex);
			if (!copy_file(e->host, file) || !sha1_file(e->host, digest))
				result = ERR_FAILED;
		}
		file_record(e->relative, &st, e->flags == FLAG_FILE ? digest : NULL, &record, &length);
		sqlite3_reset(insert);
		sqlite3_bind_text(insert, 1, hex, -1, SQLITE_TRANSIENT);
		sqlite3_bind_text(insert, 2, e->domain, -1, SQLITE_TRANSIENT);
		sqlite3_bind_text(insert, 3, e->relative, -1, SQLITE_TRANSIENT);
		sqlite3_bind_int(insert, 4, e->flags);
		sqlite3_bind_blob(insert, 5, record, (int)length, SQLITE_TRANSIENT);
		if (sqlite3_step(insert) != SQLITE_DONE)
			result = ERR_FAILED;
		free(record);
		free(file);
		free(key);
		if (progress)
			progress((int)((i + 1) * 100 / entry_count));
	}
	sqlite3_finalize(insert);
	sqlite3_exec(db, result == 0 ? "COMMIT" : "ROLLBACK", NULL, NULL, NULL);
	if (result == 0 && !write_backup_plists(dir, facts, 1))
		result = ERR_FAILED;
	if (result == 0 && progress && entry_count == 0)
		progress(100);
done:
	sqlite3_close(db);
	free_entries();
	if (facts)
		plist_free(facts);
	free(parent);
	free(dir);
	return result;
}

int Restore(void *handle, const char *udid, const uint16_t *save_path, const uint16_t *password, progress_callback progress)
{
	const char *root = device_root();
	char *parent = utf16_to_utf8(save_path), *dir = NULL, *manifest = NULL;
	plist_t facts = read_facts();
	sqlite3 *db = NULL;
	sqlite3_stmt *query = NULL;
	int result = ERR_FAILED, total = 0, done_count = 0;
	int64_t needed = 0, present = 0;
	(void)handle; (void)password;
	stop_requested = 0;
	if (!root || !facts || !parent || !udid)
		goto done;
	if (facts_bool(facts, "FindMyiPhone")) {
		result = ERR_FIND_MY_IPHONE;
		goto done;
	}
	dir = join(parent, udid);
	manifest = join(dir, "Manifest.db");
	if (sqlite3_open_v2(manifest, &db, SQLITE_OPEN_READONLY, NULL) != SQLITE_OK ||
	    sqlite3_prepare_v2(db, "SELECT fileID, domain, relativePath, flags FROM Files ORDER BY flags DESC, relativePath", -1, &query, NULL) != SQLITE_OK)
		goto done;
	while (sqlite3_step(query) == SQLITE_ROW) {
		const char *id = (const char *)sqlite3_column_text(query, 0);
		char *file = NULL;
		struct stat st;
		total++;
		if (sqlite3_column_int(query, 3) == FLAG_FILE && id && asprintf(&file, "%s/%.2s/%s", dir, id, id) >= 0) {
			if (stat(file, &st) == 0)
				needed += st.st_size;
			free(file);
		}
	}
	/* the backup's domains replace the device's: what they hold now is freed */
	collect_device_entries(root);
	for (size_t i = 0; i < entry_count; i++)
		present += entries[i].size;
	if (needed > free_bytes(facts) + present) {
		result = ERR_NO_SPACE;
		goto done;
	}
	for (size_t i = 0; i < entry_count; i++)
		if (entries[i].flags == FLAG_FILE)
			remove(entries[i].host);
	for (size_t i = entry_count; i-- > 0;)
		if (entries[i].flags == FLAG_FOLDER)
			rmdir(entries[i].host);
	sqlite3_reset(query);
	result = 0;
	while (result == 0 && sqlite3_step(query) == SQLITE_ROW) {
		const char *id = (const char *)sqlite3_column_text(query, 0);
		const char *domain = (const char *)sqlite3_column_text(query, 1);
		const char *relative = (const char *)sqlite3_column_text(query, 2);
		char *target, *file = NULL;
		if (stop_requested) {
			result = ERR_CANCELLED;
			break;
		}
		if (!id || !domain)
			continue;
		target = device_file(root, domain, relative ? relative : "");
		if (sqlite3_column_int(query, 3) == FLAG_FOLDER)
			make_dirs(target);
		else if (asprintf(&file, "%s/%.2s/%s", dir, id, id) >= 0 && access(file, F_OK) == 0 && !copy_file(file, target))
			result = ERR_FAILED;
		free(file);
		free(target);
		done_count++;
		if (progress)
			progress(done_count * 100 / total);
	}
	if (result == 0) {
		/* the device restarts after a restore (the MobileDevice stand-in watches this file) */
		char *restart = join(root, ".restart");
		FILE *f = fopen(restart, "w");
		if (f)
			fclose(f);
		free(restart);
		if (progress && total == 0)
			progress(100);
	}
done:
	sqlite3_finalize(query);
	sqlite3_close(db);
	free_entries();
	if (facts)
		plist_free(facts);
	free(manifest);
	free(parent);
	free(dir);
	return result;
}

/* The backup password: facts BackupEncrypted and BackupPassword. */
static int set_password(const char *udid, const char *old_password, const char *new_password)
{
	plist_t facts = read_facts();
	int result = ERR_FAILED;
	if (facts && udid && !strcmp(udid, facts_string(facts, "UniqueDeviceID"))) {
		int encrypted = facts_bool(facts, "BackupEncrypted");
		if (old_password ? (encrypted && !strcmp(old_password, facts_string(facts, "BackupPassword"))) : !encrypted) {
			plist_dict_set_item(facts, "BackupEncrypted", plist_new_bool(new_password && *new_password));
			plist_dict_set_item(facts, "BackupPassword", plist_new_string(new_password ? new_password : ""));
			result = write_facts(facts) ? 0 : ERR_FAILED;
		}
	}
	if (facts)
		plist_free(facts);
	return result;
}

int ChangePassword(void *handle, const char *udid, const uint16_t *old_password, const uint16_t *new_password)
{
	char *old_text = utf16_to_utf8(old_password), *new_text = utf16_to_utf8(new_password);
	int result = set_password(udid, old_text ? old_text : "", new_text);
	(void)handle;
	free(old_text);
	free(new_text);
	return result;
}

int ClearPassword(void *handle, const char *udid, const uint16_t *old_password)
{
	char *old_text = utf16_to_utf8(old_password);
	plist_t facts = read_facts();
	int encrypted = facts_bool(facts, "BackupEncrypted");
	int result = encrypted ? set_password(udid, old_text ? old_text : "", NULL) : 0;
	(void)handle;
	if (facts)
		plist_free(facts);
	free(old_text);
	return result;
}

int AddPassword(void *handle, const char *udid, const uint16_t *new_password)
{
	char *new_text = utf16_to_utf8(new_password);
	int result = (new_text && *new_text) ? set_password(udid, NULL, new_text) : ERR_FAILED;
	(void)handle;
	free(new_text);
	return result;
}

int KillAppleMobileBackup(void *handle)
{
	(void)handle;
	stop_requested = 1;
	return 0;
}
