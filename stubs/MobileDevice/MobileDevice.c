/*
 * Stand-in for Apple's MobileDevice and CoreFoundation libraries (macOS), as far as the project's
 * P/Invoke declarations (003 AppleMobileDeviceAPI.cs, CFString.cs) call them. Written from those
 * callers, not from Apple's code. It emulates one iPhone kept in the folder named by the
 * environment variable DATAERASER_DEVICE (layout in README.md):
 *   facts.plist   device facts, re-read on every query (editing it changes the next answer)
 *   Media/        the media partition, the AFC root
 *   Domains/      the files of the backup domains
 * A restart is requested by creating the file <device>/.restart (diagnostics_relay Restart does it,
 * and so may any other stand-in): the notification thread then reports Disconnected and, after
 * RESTART_SECONDS, Connected again.
 * Free space = facts TotalDiskCapacity - bytes under Media/ and Domains/ - the apps' StaticDiskUsage.
 * Services take request plists framed as the project's Service class sends them (4-byte big-endian
 * length, then the plist) and queue framed replies in the same plist format.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <ftw.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <plist/plist.h>
#include "../DeviceFolder/device_folder.h"

#define RESTART_SECONDS 2
#define AFC_NOT_FOUND 8
#define AFC_NO_SPACE 12
#define AFC_EXISTS 16
#define AFC_DIR_NOT_EMPTY 33
#define AFC_ERROR 1

/* ---------------- CoreFoundation ---------------- */

enum { CF_STRING = 7, CF_NUMBER = 22, CF_BOOLEAN = 21 };

typedef struct cf_object {
	int type;
	char *text;
	int64_t number;
} cf_object;

static cf_object cf_true = { CF_BOOLEAN, NULL, 1 };
static cf_object cf_false = { CF_BOOLEAN, NULL, 0 };
static const void *kCFBooleanTrue = &cf_true;
static const void *kCFBooleanFalse = &cf_false;

static cf_object *cf_new(int type)
{
	cf_object *o = calloc(1, sizeof(cf_object));
	o->type = type;
	return o;
}

static cf_object *cf_string(const char *text)
{
	cf_object *o = cf_new(CF_STRING);
	o->text = strdup(text ? text : "");
	return o;
}

unsigned long CFStringGetTypeID(void) { return CF_STRING; }
unsigned long CFNumberGetTypeID(void) { return CF_NUMBER; }
unsigned long CFBooleanGetTypeID(void) { return CF_BOOLEAN; }
unsigned long CFGetTypeID(const void *ref)
{
	return ref ? (unsigned long)((const cf_object *)ref)->type : 0;
}

void CFRelease(const void *ref)
{
	cf_object *o = (cf_object *)ref;
	if (!o || o == &cf_true || o == &cf_false)
		return;
	free(o->text);
	free(o);
}

/* Only UTF-8 (and its ASCII subset) is produced by the callers. */
const void *CFStringCreateWithCString(const void *allocator, const char *text, int encoding)
{
	(void)allocator; (void)encoding;
	return text ? cf_string(text) : NULL;
}

/* Length in UTF-16 units, as CoreFoundation counts. */
long CFStringGetLength(const void *ref)
{
	const cf_object *o = ref;
	long n = 0;
	if (!o || o->type != CF_STRING)
		return 0;
	for (const unsigned char *p = (const unsigned char *)o->text; *p; p++) {
		if ((*p & 0xC0) != 0x80)
			n += (*p >= 0xF0) ? 2 : 1;
	}
	return n;
}

long CFStringGetMaximumSizeForEncoding(long length, int encoding)
{
	(void)encoding;
	return length * 3;
}

int CFStringGetCString(const void *ref, char *buffer, long size, int encoding)
{
	const cf_object *o = ref;
	(void)encoding;
	if (!o || o->type != CF_STRING || !buffer || size <= 0 || (long)strlen(o->text) + 1 > size)
		return 0;
	strcpy(buffer, o->text);
	return 1;
}

int CFNumberGetValue(const void *ref, int type, void *value)
{
	const cf_object *o = ref;
	if (!o || o->type != CF_NUMBER || !value)
		return 0;
	(void)type; /* the callers ask for kCFNumberSInt64Type */
	*(int64_t *)value = o->number;
	return 1;
}

int CFBooleanGetValue(const void *ref)
{
	const cf_object *o = ref;
	return o && o->type == CF_BOOLEAN && o->number != 0;
}

/* ---------------- the device folder ---------------- */

typedef struct am_device {
	uint8_t unknown0[16];
	int32_t device_id;
	int32_t product_id;
	char *serial;
	int32_t lockdown_conn;
	/* the stand-in's own state */
	int connected;
	int session;
} am_device;

typedef struct notification_info {
	am_device *dev;
	uint32_t msg;
} notification_info;

typedef void (*notification_callback)(notification_info *info);

static pthread_mutex_t device_lock = PTHREAD_MUTEX_INITIALIZER;
static volatile int device_down;

static char *facts_string(plist_t facts, const char *key)
{
	char *value = NULL;
	plist_t node = facts ? plist_dict_get_item(facts, key) : NULL;
	if (node && plist_get_node_type(node) == PLIST_STRING)
		plist_get_string_val(node, &value);
	return value;
}

/* ---------------- notifications ---------------- */

static am_device the_device;
static notification_callback subscriber;
static pthread_t notification_thread;
static volatile int subscribed;

static void notify(uint32_t msg)
{
	notification_info info = { &the_device, msg };
	if (subscriber)
		subscriber(&info);
}

static int load_device(void)
{
	plist_t facts = read_facts();
	char *udid = facts_string(facts, "UniqueDeviceID");
	if (facts)
		plist_free(facts);
	if (!udid)
		return 0;
	pthread_mutex_lock(&device_lock);
	free(the_device.serial);
	the_device.serial = udid;
	the_device.device_id = 1;
	the_device.product_id = 0x12a8;
	pthread_mutex_unlock(&device_lock);
	return 1;
}

static void *notification_loop(void *unused)
{
	char *restart = device_path(".restart");
	(void)unused;
	while (subscribed && !load_device())
		sleep(1);
	if (subscribed)
		notify(1);
	while (subscribed) {
		if (restart && access(restart, F_OK) == 0) {
			unlink(restart);
			device_down = 1;
			the_device.connected = the_device.session = 0;
			notify(2);
			sleep(RESTART_SECONDS);
			load_device();
			device_down = 0;
			notify(1);
		}
		usleep(200 * 1000);
	}
	free(restart);
	return NULL;
}

int AMDeviceNotificationSubscribe(notification_callback callback, uint32_t unused0, uint32_t unused1,
	uint32_t cookie, void **notification)
{
	(void)unused0; (void)unused1; (void)cookie;
	if (!callback || !notification || subscribed)
		return AFC_ERROR;
	subscriber = callback;
	subscribed = 1;
	if (pthread_create(&notification_thread, NULL, notification_loop, NULL) != 0) {
		subscribed = 0;
		return AFC_ERROR;
	}
	pthread_detach(notification_thread);
	*notification = &subscriber;
	return 0;
}

int AMDeviceNotificationUnsubscribe(void *notification)
{
	if (notification != &subscriber)
		return AFC_ERROR;
	subscribed = 0;
	return 0;
}

/* ---------------- device calls ---------------- */

static int device_ok(am_device *dev)
{
	return dev == &the_device && !device_down && device_root() != NULL;
}

const void *AMDeviceCopyDeviceIdentifier(am_device *dev)
{
	const void *id;
	if (dev != &the_device || !dev->serial)
		return NULL;
	pthread_mutex_lock(&device_lock);
	id = cf_string(dev->serial);
	pthread_mutex_unlock(&device_lock);
	return id;
}

/* Connections and sessions are counted: each Connect / StartSession is undone by one
   Disconnect / StopSession (several parts of the program talk to the device at once). */
int AMDeviceConnect(am_device *dev)
{
	if (!device_ok(dev))
		return AFC_ERROR;
	__sync_fetch_and_add(&dev->connected, 1);
	return 0;
}

int AMDeviceDisconnect(am_device *dev)
{
	if (dev != &the_device)
		return AFC_ERROR;
	if (__sync_fetch_and_sub(&dev->connected, 1) <= 0)
		__sync_fetch_and_add(&dev->connected, 1);
	return 0;
}

int AMDeviceValidatePairing(am_device *dev)
{
	return device_ok(dev) && dev->connected > 0 ? 0 : AFC_ERROR;
}

int AMDeviceStartSession(am_device *dev)
{
	if (!device_ok(dev) || dev->connected <= 0)
		return AFC_ERROR;
	__sync_fetch_and_add(&dev->session, 1);
	return 0;
}

int AMDeviceStopSession(am_device *dev)
{
	if (dev != &the_device)
		return AFC_ERROR;
	if (__sync_fetch_and_sub(&dev->session, 1) <= 0)
		__sync_fetch_and_add(&dev->session, 1);
	return 0;
}

static const void *cf_from_node(plist_t node)
{
	cf_object *o;
	switch (node ? plist_get_node_type(node) : PLIST_NONE) {
	case PLIST_STRING: {
		char *text = NULL;
		plist_get_string_val(node, &text);
		o = cf_string(text);
		free(text);
		return o;
	}
	case PLIST_BOOLEAN: {
		uint8_t b = 0;
		plist_get_bool_val(node, &b);
		return b ? kCFBooleanTrue : kCFBooleanFalse;
	}
	case PLIST_UINT: {
		uint64_t n = 0;
		plist_get_uint_val(node, &n);
		o = cf_new(CF_NUMBER);
		o->number = (int64_t)n;
		return o;
	}
	default:
		return NULL;
	}
}

/* A value of the device facts; AmountDataAvailable (domain com.apple.disk_usage) is computed from
   the folder. */
const void *AMDeviceCopyValue(am_device *dev, const void *domain, const void *key)
{
	const cf_object *k = key;
	const void *value = NULL;
	plist_t facts;
	(void)domain;
	if (!device_ok(dev) || !k || k->type != CF_STRING)
		return NULL;
	if (strcmp(k->text, "AmountDataAvailable") == 0) {
		cf_object *o = cf_new(CF_NUMBER);
		o->number = free_bytes(NULL);
		return o;
	}
	facts = read_facts();
	if (facts) {
		value = cf_from_node(plist_dict_get_item(facts, k->text));
		plist_free(facts);
	}
	return value;
}

/* Only DeviceName is settable on the device. */
int AMDeviceSetValue(am_device *dev, const void *domain, const void *key, const void *value)
{
	const cf_object *k = key, *v = value;
	plist_t facts;
	int ok;
	(void)domain;
	if (!device_ok(dev) || dev->session <= 0 || !k || !v || k->type != CF_STRING || v->type != CF_STRING
		|| strcmp(k->text, "DeviceName") != 0)
		return AFC_ERROR;
	facts = read_facts();
	if (!facts)
		return AFC_ERROR;
	plist_dict_set_item(facts, "DeviceName", plist_new_string(v->text));
	ok = write_facts(facts);
	plist_free(facts);
	return ok ? 0 : AFC_ERROR;
}

/* ---------------- services ---------------- */

enum { SVC_AFC = 1, SVC_INSTALLATION_PROXY, SVC_SPRINGBOARD, SVC_DIAGNOSTICS };

#define MAX_CONNECTIONS 256

typedef struct service_connection {
	int kind;
	int socket;
	unsigned char *input, *output;
	size_t input_length, output_length, output_read;
} service_connection;

static service_connection *connections[MAX_CONNECTIONS];
static pthread_mutex_t connections_lock = PTHREAD_MUTEX_INITIALIZER;

int AMDeviceSecureStartService(am_device *dev, const void *name, const void *options, service_connection **connection)
{
	const cf_object *n = name;
	int kind = 0;
	(void)options;
	if (!connection || !device_ok(dev) || dev->session <= 0 || !n || n->type != CF_STRING)
		return AFC_ERROR;
	if (strcmp(n->text, "com.apple.afc") == 0)
		kind = SVC_AFC;
	else if (strcmp(n->text, "com.apple.mobile.installation_proxy") == 0)
		kind = SVC_INSTALLATION_PROXY;
	else if (strcmp(n->text, "com.apple.springboardservices") == 0)
		kind = SVC_SPRINGBOARD;
	else if (strcmp(n->text, "com.apple.mobile.diagnostics_relay") == 0)
		kind = SVC_DIAGNOSTICS;
	else
		return AFC_ERROR; /* e.g. com.apple.afc2: the device is not jailbroken */
	service_connection *c = calloc(1, sizeof(service_connection));
	c->kind = kind;
	pthread_mutex_lock(&connections_lock);
	for (int i = 1; i < MAX_CONNECTIONS; i++) {
		if (!connections[i]) {
			connections[i] = c;
			c->socket = i;
			break;
		}
	}
	pthread_mutex_unlock(&connections_lock);
	if (!c->socket) {
		free(c);
		return AFC_ERROR;
	}
	*connection = c;
	return 0;
}

int AMDServiceConnectionGetSocket(service_connection *c)
{
	return c ? c->socket : -1;
}

int AMDServiceConnectionInvalidate(service_connection *c)
{
	if (!c)
		return AFC_ERROR;
	pthread_mutex_lock(&connections_lock);
	connections[c->socket] = NULL;
	pthread_mutex_unlock(&connections_lock);
	free(c->input);
	free(c->output);
	free(c);
	return 0;
}

static void queue_reply(service_connection *c, plist_t reply, int binary)
{
	char *data = NULL;
	uint32_t length = 0;
	if (binary)
		plist_to_bin(reply, &data, &length);
	else
		plist_to_xml(reply, &data, &length);
	c->output = realloc(c->output, c->output_length + 4 + length);
	unsigned char *p = c->output + c->output_length;
	p[0] = length >> 24; p[1] = length >> 16; p[2] = length >> 8; p[3] = length;
	memcpy(p + 4, data, length);
	c->output_length += 4 + length;
	if (binary)
		plist_to_bin_free(data);
	else
		plist_to_xml_free(data);
	plist_free(reply);
}

static plist_t status_reply(const char *status)
{
	plist_t reply = plist_new_dict();
	plist_dict_set_item(reply, "Status", plist_new_string(status));
	return reply;
}

static int string_equals(plist_t node, const char *text)
{
	return node && plist_get_node_type(node) == PLIST_STRING && plist_string_val_compare(node, text) == 0;
}


static void installation_browse(service_connection *c, plist_t request, int binary)
{
	plist_t options = plist_dict_get_item(request, "ClientOptions");
	plist_t type = options ? plist_dict_get_item(options, "ApplicationType") : NULL;
	plist_t attributes = options ? plist_dict_get_item(options, "ReturnAttributes") : NULL;
	plist_t facts = read_facts();
	plist_t apps = facts ? plist_dict_get_item(facts, "Apps") : NULL;
	plist_t list = plist_new_array();
	for (uint32_t i = 0; apps && i < plist_array_get_size(apps); i++) {
		plist_t app = plist_array_get_item(apps, i);
		plist_t app_type = plist_dict_get_item(app, "ApplicationType");
		if (type && !string_equals(type, "Any") && !(app_type && plist_compare_node_value(type, app_type)))
			continue;
		plist_t entry = plist_new_dict();
		plist_dict_iter it = NULL;
		plist_dict_new_iter(app, &it);
		for (;;) {
			char *key = NULL;
			plist_t value = NULL;
			plist_dict_next_item(app, it, &key, &value);
			if (!key)
				break;
			int wanted = !attributes;
			for (uint32_t a = 0; attributes && a < plist_array_get_size(attributes); a++)
				wanted |= string_equals(plist_array_get_item(attributes, a), key);
			if (wanted)
				plist_dict_set_item(entry, key, plist_copy(value));
			free(key);
		}
		free(it);
		plist_array_append_item(list, entry);
	}
	plist_t reply = plist_new_dict();
	uint32_t count = plist_array_get_size(list);
	plist_dict_set_item(reply, "CurrentIndex", plist_new_uint(0));
	plist_dict_set_item(reply, "CurrentAmount", plist_new_uint(count));
	plist_dict_set_item(reply, "Total", plist_new_uint(count));
	plist_dict_set_item(reply, "CurrentList", list);
	plist_dict_set_item(reply, "Status", plist_new_string("BrowsingApplications"));
	queue_reply(c, reply, binary);
	queue_reply(c, status_reply("Complete"), binary);
	if (facts)
		plist_free(facts);
}

static void remove_from_icon_state(plist_t node, const char *identifier)
{
	plist_type type = node ? plist_get_node_type(node) : PLIST_NONE;
	if (type == PLIST_ARRAY) {
		for (uint32_t i = plist_array_get_size(node); i-- > 0;) {
			plist_t item = plist_array_get_item(node, i);
			if (plist_get_node_type(item) == PLIST_DICT
				&& string_equals(plist_dict_get_item(item, "displayIdentifier"), identifier))
				plist_array_remove_item(node, i);
			else
				remove_from_icon_state(item, identifier);
		}
	} else if (type == PLIST_DICT) {
		remove_from_icon_state(plist_dict_get_item(node, "iconLists"), identifier);
	}
}

/* Removes the app from the facts (Apps, IconState) and its files (Domains/AppDomain-<id>). */
static void installation_uninstall(service_connection *c, plist_t request, int binary)
{
	plist_t id_node = plist_dict_get_item(request, "ApplicationIdentifier");
	char *identifier = NULL;
	plist_t facts = read_facts();
	plist_t apps = facts ? plist_dict_get_item(facts, "Apps") : NULL;
	int found = 0;
	if (id_node && plist_get_node_type(id_node) == PLIST_STRING)
		plist_get_string_val(id_node, &identifier);
	for (uint32_t i = 0; identifier && apps && i < plist_array_get_size(apps); i++) {
		if (string_equals(plist_dict_get_item(plist_array_get_item(apps, i), "CFBundleIdentifier"), identifier)) {
			plist_array_remove_item(apps, i);
			found = 1;
			break;
		}
	}
	if (found) {
		char *relative = NULL, *path;
		remove_from_icon_state(plist_dict_get_item(facts, "IconState"), identifier);
		write_facts(facts);
		if (asprintf(&relative, "Domains/AppDomain-%s", identifier) >= 0 && (path = device_path(relative))) {
			remove_tree(path);
			free(path);
		}
		free(relative);
		plist_t progress = status_reply("RemovingApplication");
		plist_dict_set_item(progress, "PercentComplete", plist_new_uint(50));
		queue_reply(c, progress, binary);
		queue_reply(c, status_reply("Complete"), binary);
	} else {
		plist_t error = plist_new_dict();
		plist_dict_set_item(error, "Error", plist_new_string("APIInternalError"));
		plist_dict_set_item(error, "ErrorDescription", plist_new_string("The application is not installed."));
		queue_reply(c, error, binary);
	}
	free(identifier);
	if (facts)
		plist_free(facts);
}

static void handle_request(service_connection *c, plist_t request, int binary)
{
	plist_t command = plist_dict_get_item(request, "Command");
	switch (c->kind) {
	case SVC_INSTALLATION_PROXY:
		if (string_equals(command, "Browse"))
			installation_browse(c, request, binary);
		else if (string_equals(command, "Uninstall"))
			installation_uninstall(c, request, binary);
		break;
	case SVC_SPRINGBOARD:
		if (string_equals(plist_dict_get_item(request, "command"), "getIconState")) {
			plist_t facts = read_facts();
			plist_t state = facts ? plist_dict_get_item(facts, "IconState") : NULL;
			queue_reply(c, state ? plist_copy(state) : plist_new_array(), binary);
			if (facts)
				plist_free(facts);
		}
		break;
	case SVC_DIAGNOSTICS:
		if (string_equals(plist_dict_get_item(request, "Request"), "Restart")) {
			char *restart = device_path(".restart");
			int fd = restart ? open(restart, O_CREAT | O_WRONLY, 0644) : -1;
			if (fd >= 0)
				close(fd);
			free(restart);
			queue_reply(c, status_reply(fd >= 0 ? "Success" : "Failure"), binary);
		}
		break;
	}
}

long AMDServiceConnectionSend(service_connection *c, const void *data, size_t length)
{
	if (!c || c->kind == SVC_AFC || !data || !device_ok(&the_device))
		return -1;
	c->input = realloc(c->input, c->input_length + length);
	memcpy(c->input + c->input_length, data, length);
	c->input_length += length;
	while (c->input_length >= 4) {
		uint32_t size = ((uint32_t)c->input[0] << 24) | (c->input[1] << 16) | (c->input[2] << 8) | c->input[3];
		if (c->input_length < 4 + (size_t)size)
			break;
		plist_t request = NULL;
		int binary = plist_is_binary((const char *)c->input + 4, size);
		plist_from_memory((const char *)c->input + 4, size, &request);
		if (request && plist_get_node_type(request) == PLIST_DICT)
			handle_request(c, request, binary);
		if (request)
			plist_free(request);
		memmove(c->input, c->input + 4 + size, c->input_length - 4 - size);
		c->input_length -= 4 + size;
	}
	return (long)length;
}

/* Copies queued reply bytes; 0 when nothing is queued (the device has nothing more to say). */
long AMDServiceConnectionReceive(service_connection *c, void *buffer, size_t length)
{
	size_t n;
	if (!c || c->kind == SVC_AFC || !buffer)
		return -1;
	n = c->output_length - c->output_read;
	if (n > length)
		n = length;
	memcpy(buffer, c->output + c->output_read, n);
	c->output_read += n;
	if (c->output_read == c->output_length) {
		c->output_read = c->output_length = 0;
	}
	return (long)n;
}

/* ---------------- AFC over <device>/Media ---------------- */

typedef struct afc_connection {
	int socket;
	char *root;
} afc_connection;

typedef struct afc_file {
	int fd;
	int full;
} afc_file;

typedef struct afc_dir {
	char **names;
	size_t count, next;
} afc_dir;

typedef struct afc_dictionary {
	char **pairs;
	size_t count, next;
} afc_dictionary;

static int afc_error(void)
{
	switch (errno) {
	case ENOENT: case ENOTDIR: return AFC_NOT_FOUND;
	case EEXIST: return AFC_EXISTS;
	case ENOTEMPTY: return AFC_DIR_NOT_EMPTY;
	case ENOSPC: return AFC_NO_SPACE;
	default: return AFC_ERROR;
	}
}

/* The host path of a device path ("/DCIM/a.jpg" or "DCIM/a.jpg"); ".." is not allowed. */
static char *afc_path(afc_connection *afc, const char *path)
{
	char *full = NULL;
	if (!afc || !path || strstr(path, ".."))
		return NULL;
	while (*path == '/')
		path++;
	if (asprintf(&full, "%s/%s", afc->root, path) < 0)
		return NULL;
	return full;
}

int AFCConnectionOpen(int socket, uint32_t timeout, afc_connection **connection)
{
	(void)timeout;
	if (!connection || socket <= 0 || socket >= MAX_CONNECTIONS || !connections[socket]
		|| connections[socket]->kind != SVC_AFC)
		return AFC_ERROR;
	afc_connection *afc = calloc(1, sizeof(afc_connection));
	afc->socket = socket;
	afc->root = device_path("Media");
	mkdir(afc->root, 0755);
	*connection = afc;
	return 0;
}

int AFCConnectionClose(afc_connection *afc)
{
	if (!afc)
		return AFC_ERROR;
	free(afc->root);
	free(afc);
	return 0;
}

/* mode 1: read only; 3: write, create or truncate. */
int AFCFileRefOpen(afc_connection *afc, const char *path, int mode, int unused, int64_t *ref)
{
	char *full = afc_path(afc, path);
	(void)unused;
	if (!full || !ref || (mode != 1 && mode != 3)) {
		free(full);
		return AFC_ERROR;
	}
	int fd = open(full, mode == 1 ? O_RDONLY : O_WRONLY | O_CREAT | O_TRUNC, 0644);
	free(full);
	if (fd < 0)
		return afc_error();
	afc_file *file = calloc(1, sizeof(afc_file));
	file->fd = fd;
	*ref = (int64_t)(intptr_t)file;
	return 0;
}

int AFCFileRefRead(afc_connection *afc, int64_t ref, void *buffer, uint32_t *length)
{
	afc_file *file = (afc_file *)(intptr_t)ref;
	if (!afc || !file || !buffer || !length)
		return AFC_ERROR;
	ssize_t n = read(file->fd, buffer, *length);
	if (n < 0) {
		*length = 0;
		return afc_error();
	}
	*length = (uint32_t)n;
	return 0;
}

/* Writes what fits into the free space; past it the file is marked full and 12 is returned. */
int AFCFileRefWrite(afc_connection *afc, int64_t ref, const void *buffer, int length)
{
	afc_file *file = (afc_file *)(intptr_t)ref;
	if (!afc || !file || !buffer || length < 0)
		return AFC_ERROR;
	int64_t space = free_bytes(NULL);
	if (space < length) {
		file->full = 1;
		if (space > 0 && write(file->fd, buffer, (size_t)space) < 0)
			return afc_error();
		return AFC_NO_SPACE;
	}
	for (int done = 0; done < length;) {
		ssize_t n = write(file->fd, (const char *)buffer + done, length - done);
		if (n < 0)
			return afc_error();
		done += n;
	}
	return 0;
}

int AFCFileRefSeek(afc_connection *afc, int64_t ref, int64_t offset, int whence)
{
	afc_file *file = (afc_file *)(intptr_t)ref;
	if (!afc || !file || whence < 0 || whence > 2)
		return AFC_ERROR;
	return lseek(file->fd, offset, whence) < 0 ? afc_error() : 0;
}

int AFCFlushData(afc_connection *afc, int64_t ref)
{
	afc_file *file = (afc_file *)(intptr_t)ref;
	if (!afc || !file)
		return AFC_ERROR;
	return fdatasync(file->fd) == 0 ? 0 : afc_error();
}

int AFCFileRefClose(afc_connection *afc, int64_t ref)
{
	afc_file *file = (afc_file *)(intptr_t)ref;
	int result;
	if (!afc || !file)
		return AFC_ERROR;
	result = close(file->fd) == 0 ? 0 : afc_error();
	if (file->full)
		result = AFC_NO_SPACE;
	free(file);
	return result;
}

int AFCRemovePath(afc_connection *afc, const char *path)
{
	char *full = afc_path(afc, path);
	struct stat st;
	int result;
	if (!full)
		return AFC_ERROR;
	if (lstat(full, &st) != 0)
		result = afc_error();
	else
		result = (S_ISDIR(st.st_mode) ? rmdir(full) : unlink(full)) == 0 ? 0 : afc_error();
	free(full);
	return result;
}

/* Creates the directory and its missing parents, like the device does. */
int AFCDirectoryCreate(afc_connection *afc, const char *path)
{
	char *full = afc_path(afc, path);
	int result = 0;
	if (!full)
		return AFC_ERROR;
	for (char *p = full + strlen(afc->root) + 1; ; p++) {
		if (*p == '/' || *p == '\0') {
			char c = *p;
			*p = '\0';
			if (mkdir(full, 0755) != 0 && errno != EEXIST)
				result = afc_error();
			*p = c;
			if (c == '\0' || result)
				break;
		}
	}
	free(full);
	return result;
}

int AFCDirectoryOpen(afc_connection *afc, const char *path, afc_dir **dir)
{
	char *full = afc_path(afc, path);
	DIR *d = full ? opendir(full) : NULL;
	free(full);
	if (!dir)
		return AFC_ERROR;
	if (!d)
		return afc_error();
	afc_dir *listing = calloc(1, sizeof(afc_dir));
	for (struct dirent *e; (e = readdir(d));) {
		listing->names = realloc(listing->names, (listing->count + 1) * sizeof(char *));
		listing->names[listing->count++] = strdup(e->d_name);
	}
	closedir(d);
	*dir = listing;
	return 0;
}

/* Sets *entry to the next name ("." and ".." included, as the device lists them), NULL at the end. */
int AFCDirectoryRead(afc_connection *afc, afc_dir *dir, char **entry)
{
	if (!afc || !dir || !entry)
		return AFC_ERROR;
	*entry = dir->next < dir->count ? dir->names[dir->next++] : NULL;
	return 0;
}

int AFCDirectoryClose(afc_connection *afc, afc_dir *dir)
{
	if (!afc || !dir)
		return AFC_ERROR;
	for (size_t i = 0; i < dir->count; i++)
		free(dir->names[i]);
	free(dir->names);
	free(dir);
	return 0;
}

static void dictionary_add(afc_dictionary *d, const char *key, const char *format, long long value)
{
	d->pairs = realloc(d->pairs, (d->count + 2) * sizeof(char *));
	d->pairs[d->count++] = strdup(key);
	if (asprintf(&d->pairs[d->count], format, value) < 0)
		d->pairs[d->count] = strdup("");
	d->count++;
}

/* st_size, st_ifmt (S_IFREG, S_IFDIR, S_IFLNK), st_mtime and st_birthtime (ns). */
int AFCFileInfoOpen(afc_connection *afc, const char *path, afc_dictionary **info)
{
	char *full = afc_path(afc, path);
	struct stat st;
	int ok = full && lstat(full, &st) == 0;
	free(full);
	if (!info)
		return AFC_ERROR;
	if (!ok)
		return afc_error();
	afc_dictionary *d = calloc(1, sizeof(afc_dictionary));
	dictionary_add(d, "st_size", "%lld", (long long)st.st_size);
	d->pairs = realloc(d->pairs, (d->count + 2) * sizeof(char *));
	d->pairs[d->count++] = strdup("st_ifmt");
	d->pairs[d->count++] = strdup(S_ISDIR(st.st_mode) ? "S_IFDIR" : S_ISLNK(st.st_mode) ? "S_IFLNK" : "S_IFREG");
	dictionary_add(d, "st_mtime", "%lld", (long long)st.st_mtim.tv_sec * 1000000000LL + st.st_mtim.tv_nsec);
	dictionary_add(d, "st_birthtime", "%lld", (long long)st.st_ctim.tv_sec * 1000000000LL + st.st_ctim.tv_nsec);
	*info = d;
	return 0;
}

int AFCDeviceInfoOpen(afc_connection *afc, afc_dictionary **info)
{
	if (!afc || !info)
		return AFC_ERROR;
	afc_dictionary *d = calloc(1, sizeof(afc_dictionary));
	dictionary_add(d, "FSFreeBytes", "%lld", (long long)free_bytes(NULL));
	*info = d;
	return 0;
}

/* Sets *key and *value to the next pair, both NULL at the end. */
int AFCKeyValueRead(afc_dictionary *d, char **key, char **value)
{
	if (!d || !key || !value)
		return AFC_ERROR;
	if (d->next + 1 < d->count) {
		*key = d->pairs[d->next];
		*value = d->pairs[d->next + 1];
		d->next += 2;
	} else {
		*key = *value = NULL;
	}
	return 0;
}

int AFCKeyValueClose(afc_dictionary *d)
{
	if (!d)
		return AFC_ERROR;
	for (size_t i = 0; i < d->count; i++)
		free(d->pairs[i]);
	free(d->pairs);
	free(d);
	return 0;
}
