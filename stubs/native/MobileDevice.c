/* Stand-in for Apple's iTunesMobileDevice.dll: simulated devices, one per subfolder of the folder named in
   MOBILEDEVICE_STANDIN (lockdown.plist, afc/, apps.plist, apps/<bundle id>/, notifications/, sync/). */
#define _GNU_SOURCE
#include "CFStandIn.h"
#include <plist/plist.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <ftw.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <time.h>
#include <unistd.h>

/* Status codes of the AMDevice calls (0 is success). */
#define ERR_ARG ((int)0xE8000001)       /* missing or invalid argument */
#define ERR_GONE ((int)0xE8000002)      /* the device's folder is gone */
#define ERR_NOT_FOUND ((int)0xE8000003) /* the bundle id is not in apps.plist */
#define ERR_IO ((int)0xE8000004)        /* apps.plist could not be rewritten */
/* Result status of an AFC operation (0 is success). */
enum { AFC_UNKNOWN = 1, AFC_NO_RESOURCES = 3, AFC_INVALID_ARG = 7, AFC_NOT_FOUND = 8, AFC_IS_DIR = 9,
       AFC_PERM_DENIED = 10, AFC_NOT_CONNECTED = 11, AFC_EXISTS = 16, AFC_BUSY = 17, AFC_NO_SPACE = 18,
       AFC_IO = 20, AFC_DIR_NOT_EMPTY = 33 };

typedef struct Device { CFStandInHeader h; struct Device *next; char *id; int seen; } Device;
typedef struct Sub {
    struct Sub *next;
    void (*cb)(void *info, uint32_t cookie);
    uint32_t cookie;
    int dead, nknown;
    Device **known;
} Sub;
typedef struct Service {
    CFStandInHeader h;
    struct Service *next;
    Device *dev;
    char *name, **names;
    int socket, nnames;
    void (*cb)(CFTypeRef name, void *ctx);
    void *ctx;
} Service;
typedef struct Note { struct Note *next; Device *dev; char *name; } Note;
typedef struct { CFStandInHeader h; Device *dev; char *sub; Service *svc; int closed; } Afc;
typedef struct { CFStandInHeader h; int fd; } Fd;
enum { OP_DEVINFO, OP_FILEINFO, OP_READDIR, OP_MKDIR, OP_REMOVE, OP_RENAME, OP_SETMTIME, OP_OPEN,
       OP_READ, OP_WRITE, OP_TELL, OP_SEEK, OP_SETSIZE, OP_LOCK, OP_UNLOCK, OP_CLOSE };
typedef struct {
    CFStandInHeader h;
    int kind, status, origin;
    CFTypeRef path, path2, data, result;
    Fd *fd;
    int64_t num;
} Op;
typedef struct __attribute__((packed)) { void *device; uint32_t msg; } NotificationInfo;
typedef struct { Sub *sub; Device *dev; uint32_t msg; Service *svc; char *name; } Event;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Device *devices;
static Sub *subs;
static Service *services;
static Note *notes;
static int running, last_socket;
static Event *events;
static int nevents, capevents;

/* ---- helpers ---- */

static const char *cstr(CFTypeRef s) { return CFStringGetCStringPtr(s, kCFStringEncodingUTF8); }
static CFTypeRef str(const char *s) { return CFStringCreateWithCString(NULL, s, kCFStringEncodingUTF8); }

/* "$MOBILEDEVICE_STANDIN/<id>[/<rel>]", malloc'd; NULL when the variable is unset. */
static char *path_of(const char *id, const char *rel) {
    const char *root = getenv("MOBILEDEVICE_STANDIN");
    if (!root || !id) return NULL;
    size_t n = strlen(root) + strlen(id) + (rel ? strlen(rel) : 0) + 3;
    char *p = malloc(n);
    snprintf(p, n, rel ? "%s/%s/%s" : "%s/%s", root, id, rel);
    return p;
}

static int is_dir(const char *p) {
    struct stat st;
    return p && stat(p, &st) == 0 && S_ISDIR(st.st_mode);
}

static int id_present(const char *id) {
    char *p = path_of(id, NULL);
    int r = is_dir(p);
    free(p);
    return r;
}

static int present(const Device *d) { return d && id_present(d->id); }

/* A bundle id or notification name usable as one file name. */
static int safe_name(const char *s) {
    return s && *s && !strchr(s, '/') && strcmp(s, ".") && strcmp(s, "..");
}

static uint8_t *slurp(const char *p, long *len) {
    FILE *f = p ? fopen(p, "rb") : NULL;
    uint8_t *b = NULL;
    if (!f) return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (*len = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0) {
        b = malloc(*len + 1);
        if (fread(b, 1, *len, f) != (size_t)*len) { free(b); b = NULL; }
    }
    fclose(f);
    return b;
}

/* The device's plist file as CF objects (+1), read fresh each call; NULL when absent or unreadable. */
static CFTypeRef read_plist(const Device *d, const char *name) {
    long len = 0;
    char *p = path_of(d->id, name);
    uint8_t *b = slurp(p, &len);
    CFTypeRef data = b ? CFDataCreate(NULL, b, len) : NULL, r = NULL;
    if (data) r = CFPropertyListCreateWithData(NULL, data, 0, NULL, NULL);
    CFRelease(data);
    free(b);
    free(p);
    return r;
}

/* A dictionary of n string keys and values (+1). */
static CFTypeRef string_dict(int n, const char **keys, char (*vals)[32]) {
    const void *k[8], *v[8];
    for (int i = 0; i < n; i++) { k[i] = str(keys[i]); v[i] = str(vals[i]); }
    CFTypeRef d = CFDictionaryCreate(NULL, k, v, n, &kCFTypeDictionaryKeyCallBacks, &kCFTypeDictionaryValueCallBacks);
    for (int i = 0; i < n; i++) { CFRelease(k[i]); CFRelease(v[i]); }
    return d;
}

static int mkpath(char *p) {
    for (char *s = p + 1; *s; s++)
        if (*s == '/') {
            *s = 0;
            mkdir(p, 0755);
            *s = '/';
        }
    return mkdir(p, 0755) == 0 || (errno == EEXIST && is_dir(p)) ? 0 : -1;
}

/* Takes a reference unless the object is already being freed. */
static int try_retain(void *o) {
    int *rc = &((CFStandInHeader *)o)->rc, v = __atomic_load_n(rc, __ATOMIC_SEQ_CST);
    while (v > 0)
        if (__atomic_compare_exchange_n(rc, &v, v + 1, 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST)) return 1;
    return 0;
}

/* ---- the polling thread: device arrival and removal, notification delivery ---- */

static void push(Event e) {
    if (nevents == capevents) events = realloc(events, (capevents = capevents * 2 + 8) * sizeof(Event));
    events[nevents++] = e;
}

static int observes(const Service *s, const char *name) {
    for (int i = 0; i < s->nnames; i++)
        if (!strcmp(s->names[i], name)) return 1;
    return 0;
}

/* Counts the proxies of the device that observe the name and, unless dry, queues it for them. */
static int route(Device *d, const char *name, int dry) {
    int n = 0;
    for (Service *s = services; s; s = s->next)
        if (s->cb && s->dev == d && observes(s, name) && (dry || try_retain(s))) {
            if (!dry) push((Event){ NULL, d, 0, s, strdup(name) });
            n++;
        }
    return n;
}

static void scan_devices(void) {
    const char *root = getenv("MOBILEDEVICE_STANDIN");
    DIR *dir = root ? opendir(root) : NULL;
    struct dirent *e;
    for (Device *d = devices; d; d = d->next) d->seen = 0;
    while (dir && (e = readdir(dir))) {
        if (e->d_name[0] == '.' || !id_present(e->d_name)) continue;
        Device *d = devices;
        while (d && strcmp(d->id, e->d_name)) d = d->next;
        if (!d) {
            d = CFStandInCreateInstance(sizeof(Device), NULL, 1);
            d->id = strdup(e->d_name);
            d->next = devices;
            devices = d;
        }
        d->seen = 1;
    }
    if (dir) closedir(dir);
}

static void collect_events(void) {
    for (Sub *s = subs; s; s = s->next)
        for (Device *d = devices; d; d = d->next) {
            int i = 0;
            while (i < s->nknown && s->known[i] != d) i++;
            if (d->seen && i == s->nknown) {
                s->known = realloc(s->known, (s->nknown + 1) * sizeof(Device *));
                s->known[s->nknown++] = d;
                push((Event){ s, d, 1, NULL, NULL });
            } else if (!d->seen && i < s->nknown) {
                s->known[i] = s->known[--s->nknown];
                push((Event){ s, d, 2, NULL, NULL });
            }
        }
    while (notes) {
        Note *n = notes;
        notes = n->next;
        if (n->dev->seen) route(n->dev, n->name, 0);
        free(n->name);
        free(n);
    }
    /* A file named after a notification in <device>/notifications/ is the device posting it: it is
       delivered once to the observers and removed; it waits while nobody observes that name. */
    for (Device *d = devices; d; d = d->next) {
        char *p = d->seen ? path_of(d->id, "notifications") : NULL;
        DIR *dir = p ? opendir(p) : NULL;
        struct dirent *e;
        while (dir && (e = readdir(dir))) {
            if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..") || !route(d, e->d_name, 1)) continue;
            char *f = malloc(strlen(p) + strlen(e->d_name) + 2);
            sprintf(f, "%s/%s", p, e->d_name);
            if (remove(f) == 0) route(d, e->d_name, 0);
            free(f);
        }
        if (dir) closedir(dir);
        free(p);
    }
}

static void deliver(Event *e) {
    pthread_mutex_lock(&lock);
    void (*dcb)(void *, uint32_t) = e->sub && !e->sub->dead ? e->sub->cb : NULL;
    void (*ncb)(CFTypeRef, void *) = e->svc && observes(e->svc, e->name) ? e->svc->cb : NULL;
    void *ctx = e->svc ? e->svc->ctx : NULL;
    uint32_t cookie = e->sub ? e->sub->cookie : 0;
    pthread_mutex_unlock(&lock);
    if (dcb) {
        NotificationInfo info = { e->dev, e->msg };
        dcb(&info, cookie);
    }
    if (ncb) {
        CFTypeRef name = str(e->name);
        ncb(name, ctx);
        CFRelease(name);
    }
    if (e->svc) CFRelease(e->svc);
    free(e->name);
}

static void *poll_main(void *arg) {
    (void)arg;
    for (;;) {
        pthread_mutex_lock(&lock);
        for (Sub **pp = &subs; *pp;) {
            Sub *s = *pp;
            if (s->dead) { *pp = s->next; free(s->known); free(s); }
            else pp = &s->next;
        }
        int listening = 0;
        for (Service *s = services; s; s = s->next) listening |= s->cb != NULL;
        if (!subs && !listening && !notes) {
            running = 0;
            pthread_mutex_unlock(&lock);
            return NULL;
        }
        scan_devices();
        collect_events();
        pthread_mutex_unlock(&lock);
        for (int i = 0; i < nevents; i++) deliver(&events[i]);
        nevents = 0;
        nanosleep(&(struct timespec){ 0, 100 * 1000 * 1000 }, NULL);
    }
}

static void ensure_thread(void) { /* called under lock */
    pthread_t t;
    if (running) return;
    running = 1;
    if (pthread_create(&t, NULL, poll_main, NULL) == 0) pthread_detach(t);
    else running = 0;
}

int AMDeviceNotificationSubscribe(void (*cb)(void *, uint32_t), uint32_t unused0, uint32_t unused1,
                                  uint32_t cookie, void **handle) {
    (void)unused0; (void)unused1;
    if (!cb || !handle) return ERR_ARG;
    Sub *s = calloc(1, sizeof(Sub));
    s->cb = cb;
    s->cookie = cookie;
    pthread_mutex_lock(&lock);
    s->next = subs;
    subs = s;
    ensure_thread();
    pthread_mutex_unlock(&lock);
    *handle = s;
    return 0;
}

int AMDeviceNotificationUnsubscribe(void *handle) {
    int r = ERR_ARG;
    pthread_mutex_lock(&lock);
    for (Sub *s = subs; s; s = s->next)
        if (s == handle && !s->dead) { s->dead = 1; r = 0; }
    pthread_mutex_unlock(&lock);
    return r;
}

/* ---- the device and its lockdown values ---- */

int AMDeviceConnect(Device *d) { return present(d) ? 0 : ERR_GONE; }
int AMDeviceDisconnect(Device *d) { return present(d) ? 0 : ERR_GONE; }
int AMDeviceIsPaired(Device *d) { return present(d); }
int AMDevicePair(Device *d) { return present(d) ? 0 : ERR_GONE; }
int AMDeviceValidatePairing(Device *d) { return present(d) ? 0 : ERR_GONE; }
int AMDeviceStartSession(Device *d) { return present(d) ? 0 : ERR_GONE; }
int AMDeviceStopSession(Device *d) { return present(d) ? 0 : ERR_GONE; }
CFTypeRef AMDeviceCopyDeviceIdentifier(Device *d) { return d ? str(d->id) : NULL; }

/* null domain: the top-level dictionary; a domain: the dictionary under that key; then key picks one value. */
CFTypeRef AMDeviceCopyValue(Device *d, CFTypeRef domain, CFTypeRef key) {
    CFTypeRef all = present(d) ? read_plist(d, "lockdown.plist") : NULL, r = all;
    if (domain) r = CFDictionaryGetValue(all, domain);
    if (CFGetTypeID(r) != CFDictionaryGetTypeID()) r = NULL;
    if (key) r = CFDictionaryGetValue(r, key);
    CFRetain(r);
    CFRelease(all);
    return r;
}

/* lockdown.plist's top-level integer InterfaceType, else 1 (USB); -1 when the device is gone. */
int AMDeviceGetInterfaceType(Device *d) {
    int32_t type = 1;
    if (!present(d)) return -1;
    CFTypeRef key = str("InterfaceType"), v = AMDeviceCopyValue(d, NULL, key);
    if (CFGetTypeID(v) == CFNumberGetTypeID()) CFNumberGetValue(v, kCFNumberSInt32Type, &type);
    CFRelease(v);
    CFRelease(key);
    return type;
}

/* The token is a dictionary { DeviceIdentifier: <folder name> }. */
int AMDeviceCreateWakeupToken(Device *d, int mode, CFTypeRef *token) {
    (void)mode;
    if (!token) return ERR_ARG;
    *token = NULL;
    if (!present(d)) return ERR_GONE;
    CFTypeRef key = str("DeviceIdentifier"), id = str(d->id);
    *token = CFDictionaryCreate(NULL, &key, &id, 1, &kCFTypeDictionaryKeyCallBacks, &kCFTypeDictionaryValueCallBacks);
    CFRelease(key);
    CFRelease(id);
    return 0;
}

int AMDeviceWakeupUsingToken(CFTypeRef token, double timeout) {
    (void)timeout;
    CFTypeRef key = str("DeviceIdentifier");
    const char *id = cstr(CFDictionaryGetValue(token, key));
    int r = !id ? ERR_ARG : id_present(id) ? 0 : ERR_GONE;
    CFRelease(key);
    return r;
}

/* apps.plist (bundle id -> info), filtered by the options ApplicationType (unless "Any") and
   ReturnAttributes (the info keys to keep). */
int AMDeviceLookupApplications(Device *d, CFTypeRef options, CFTypeRef *result) {
    if (!result) return ERR_ARG;
    *result = NULL;
    if (!present(d)) return ERR_GONE;
    CFTypeRef apps = read_plist(d, "apps.plist"), tkey = str("ApplicationType"), akey = str("ReturnAttributes");
    const char *type = cstr(CFDictionaryGetValue(options, tkey));
    CFTypeRef attrs = CFDictionaryGetValue(options, akey);
    CFIndex n = CFDictionaryGetCount(apps), m = 0;
    const void **ids = calloc(n + 1, sizeof(void *)), **infos = calloc(n + 1, sizeof(void *)),
               **outv = calloc(n + 1, sizeof(void *));
    CFDictionaryGetKeysAndValues(apps, ids, infos);
    for (CFIndex i = 0; i < n; i++) {
        const char *t = cstr(CFDictionaryGetValue(infos[i], tkey));
        if (type && strcmp(type, "Any") && (!t || strcmp(t, type))) continue;
        if (CFGetTypeID(attrs) == CFArrayGetTypeID()) {
            CFIndex na = CFArrayGetCount(attrs), k = 0;
            const void **ak = calloc(na + 1, sizeof(void *)), **av = calloc(na + 1, sizeof(void *));
            for (CFIndex j = 0; j < na; j++)
                if ((av[k] = CFDictionaryGetValue(infos[i], CFArrayGetValueAtIndex(attrs, j)))) ak[k] = CFArrayGetValueAtIndex(attrs, j), k++;
            outv[m] = CFDictionaryCreate(NULL, ak, av, k, &kCFTypeDictionaryKeyCallBacks, &kCFTypeDictionaryValueCallBacks);
            free(ak);
            free(av);
        } else {
            outv[m] = CFRetain(infos[i]);
        }
        ids[m++] = ids[i];
    }
    *result = CFDictionaryCreate(NULL, ids, outv, m, &kCFTypeDictionaryKeyCallBacks, &kCFTypeDictionaryValueCallBacks);
    for (CFIndex i = 0; i < m; i++) CFRelease(outv[i]);
    free(ids); free(infos); free(outv);
    CFRelease(apps); CFRelease(tkey); CFRelease(akey);
    return 0;
}

/* ---- services ---- */

static void service_free(void *o) {
    Service *s = o;
    pthread_mutex_lock(&lock);
    for (Service **pp = &services; *pp; pp = &(*pp)->next)
        if (*pp == s) { *pp = s->next; break; }
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < s->nnames; i++) free(s->names[i]);
    free(s->names);
    free(s->name);
}

/* Any service name starts while the device is present; the connection remembers device and name. */
int AMDeviceSecureStartService(Device *d, CFTypeRef name, int flags, Service **out) {
    (void)flags;
    if (!out || !cstr(name)) return ERR_ARG;
    *out = NULL;
    if (!present(d)) return ERR_GONE;
    Service *s = CFStandInCreateInstance(sizeof(Service), service_free, 0);
    s->dev = d;
    s->name = strdup(cstr(name));
    pthread_mutex_lock(&lock);
    s->socket = ++last_socket;
    s->next = services;
    services = s;
    pthread_mutex_unlock(&lock);
    *out = s;
    return 0;
}

int AMDeviceStartService(Device *d, CFTypeRef name, Service **out) { return AMDeviceSecureStartService(d, name, 0, out); }
int AMDServiceConnectionGetSocket(Service *s) { return s ? s->socket : -1; }
void *AMDServiceConnectionGetSecureIOContext(Service *s) { return s; }

/* ---- AFC connections and operations ---- */

static void afc_free(void *o) {
    CFRelease(((Afc *)o)->svc);
    free(((Afc *)o)->sub);
}

static Afc *afc_new(Device *d, const char *sub, Service *svc) {
    Afc *c = CFStandInCreateInstance(sizeof(Afc), afc_free, 0);
    c->dev = d;
    c->sub = strdup(sub);
    c->svc = svc;
    return c;
}

/* AFC over a started service's socket: rooted at the device's afc/ folder. */
Afc *AFCConnectionCreate(void *alloc, int socket, int closeOnInvalidate, void *ctx, void *info) {
    Service *svc = NULL;
    (void)alloc; (void)closeOnInvalidate; (void)ctx; (void)info;
    pthread_mutex_lock(&lock);
    for (Service *s = services; s && !svc; s = s->next)
        if (s->socket == socket && try_retain(s)) svc = s;
    pthread_mutex_unlock(&lock);
    return svc ? afc_new(svc->dev, "afc", svc) : NULL;
}

int AFCConnectionSetSecureContext(Afc *c, void *ctx) { return c && c->svc && ctx == c->svc ? 0 : ERR_ARG; }
int AFCConnectionIsValid(Afc *c) { return c && !c->closed && present(c->dev); }

int AFCConnectionClose(Afc *c) {
    if (!c) return ERR_ARG;
    c->closed = 1;
    return 0;
}

/* AFC rooted at the app's container apps/<bundle id>/ (created if missing); the app must be in apps.plist. */
int AMDeviceCreateHouseArrestService(Device *d, CFTypeRef bundleId, void *options, Afc **out) {
    (void)options;
    const char *id = cstr(bundleId);
    if (!out || !safe_name(id)) return ERR_ARG;
    *out = NULL;
    if (!present(d)) return ERR_GONE;
    CFTypeRef apps = read_plist(d, "apps.plist");
    int found = CFDictionaryGetValue(apps, bundleId) != NULL;
    CFRelease(apps);
    if (!found) return ERR_NOT_FOUND;
    char *sub = malloc(strlen(id) + 6), *p;
    sprintf(sub, "apps/%s", id);
    p = path_of(d->id, sub);
    if (mkpath(p) == 0) *out = afc_new(d, sub, NULL);
    free(p);
    free(sub);
    return *out ? 0 : ERR_IO;
}

static void op_free(void *o) {
    Op *op = o;
    CFRelease(op->path); CFRelease(op->path2); CFRelease(op->data); CFRelease(op->result); CFRelease(op->fd);
}

static void fd_free(void *o) {
    if (((Fd *)o)->fd >= 0) close(((Fd *)o)->fd);
}

static Op *op_new(int kind, CFTypeRef path, CFTypeRef path2, Fd *fd, int64_t num) {
    if ((kind >= OP_FILEINFO && kind <= OP_OPEN && (!cstr(path) || (kind == OP_RENAME && !cstr(path2)))) ||
        (kind >= OP_READ && !fd)) return NULL;
    Op *op = CFStandInCreateInstance(sizeof(Op), op_free, 0);
    op->kind = kind;
    op->status = AFC_UNKNOWN;
    op->path = CFRetain(path);
    op->path2 = CFRetain(path2);
    op->fd = (Fd *)CFRetain(fd);
    op->num = num;
    return op;
}

Op *AFCOperationCreateGetDeviceInfo(void *a, void *ctx) { (void)a; (void)ctx; return op_new(OP_DEVINFO, NULL, NULL, NULL, 0); }
Op *AFCOperationCreateGetFileInfo(void *a, CFTypeRef p, void *ctx) { (void)a; (void)ctx; return op_new(OP_FILEINFO, p, NULL, NULL, 0); }
Op *AFCOperationCreateReadDirectory(void *a, CFTypeRef p, void *ctx) { (void)a; (void)ctx; return op_new(OP_READDIR, p, NULL, NULL, 0); }
Op *AFCOperationCreateMakeDirectory(void *a, CFTypeRef p, void *ctx) { (void)a; (void)ctx; return op_new(OP_MKDIR, p, NULL, NULL, 0); }
Op *AFCOperationCreateRemovePath(void *a, CFTypeRef p, void *ctx) { (void)a; (void)ctx; return op_new(OP_REMOVE, p, NULL, NULL, 0); }
Op *AFCOperationCreateRenamePath(void *a, CFTypeRef p, CFTypeRef to, void *ctx) { (void)a; (void)ctx; return op_new(OP_RENAME, p, to, NULL, 0); }
/* time: nanoseconds since 1970 */
Op *AFCOperationCreateSetModTime(void *a, CFTypeRef p, uint64_t t, void *ctx) { (void)a; (void)ctx; return op_new(OP_SETMTIME, p, NULL, NULL, (int64_t)t); }
/* mode: 1 r, 2 r+, 3 w, 4 w+, 5 a, 6 a+ */
Op *AFCOperationCreateOpenFile(void *a, CFTypeRef p, uint64_t mode, void *ctx) {
    (void)a; (void)ctx;
    return mode >= 1 && mode <= 6 ? op_new(OP_OPEN, p, NULL, NULL, (int64_t)mode) : NULL;
}
/* buffer and mode are unused: the bytes read are the operation's result, a CFData */
Op *AFCFileDescriptorCreateReadOperation(Fd *fd, void *buffer, void *mode, uint32_t len, void *ctx) {
    (void)buffer; (void)mode; (void)ctx;
    return op_new(OP_READ, NULL, NULL, fd, len);
}
Op *AFCFileDescriptorCreateWriteOperation(Fd *fd, CFTypeRef data, void *ctx) {
    (void)ctx;
    Op *op = CFGetTypeID(data) == CFDataGetTypeID() ? op_new(OP_WRITE, NULL, NULL, fd, 0) : NULL;
    if (op) op->data = CFRetain(data);
    return op;
}
Op *AFCFileDescriptorCreateGetPositionOperation(Fd *fd, void *ctx) { (void)ctx; return op_new(OP_TELL, NULL, NULL, fd, 0); }
/* origin: 0 start, 1 current, 2 end */
Op *AFCFileDescriptorCreateSetPositionOperation(Fd *fd, int origin, int64_t offset, void *ctx) {
    (void)ctx;
    Op *op = origin >= 0 && origin <= 2 ? op_new(OP_SEEK, NULL, NULL, fd, offset) : NULL;
    if (op) op->origin = origin;
    return op;
}
Op *AFCFileDescriptorCreateSetSizeOperation(Fd *fd, uint64_t size, void *ctx) { (void)ctx; return op_new(OP_SETSIZE, NULL, NULL, fd, (int64_t)size); }
Op *AFCFileDescriptorCreateLockOperation(Fd *fd, uint8_t exclusive, void *ctx) { (void)ctx; return op_new(OP_LOCK, NULL, NULL, fd, exclusive); }
Op *AFCFileDescriptorCreateUnlockOperation(Fd *fd, void *ctx) { (void)ctx; return op_new(OP_UNLOCK, NULL, NULL, fd, 0); }
Op *AFCFileDescriptorCreateCloseOperation(Fd *fd, void *ctx) { (void)ctx; return op_new(OP_CLOSE, NULL, NULL, fd, 0); }

int AFCOperationGetResultStatus(Op *op) { return op ? op->status : AFC_INVALID_ARG; }
/* The result (+1: the caller releases it): a dictionary, array, number, data or file descriptor. */
CFTypeRef AFCOperationGetResultObject(Op *op) { return op ? CFRetain(op->result) : NULL; }

/* A device path resolved under the connection's root; NULL if ".." would leave it. */
static char *resolve(const Afc *c, CFTypeRef path) {
    const char *s = cstr(path);
    char *base = path_of(c->dev->id, c->sub);
    if (!s || !base) { free(base); return NULL; }
    size_t bl = strlen(base), n = bl;
    char *out = realloc(base, bl + strlen(s) + 2);
    while (*s) {
        const char *e = s;
        while (*e && *e != '/') e++;
        if (e - s == 2 && s[0] == '.' && s[1] == '.') {
            if (n == bl) { free(out); return NULL; }
            while (out[n - 1] != '/') n--;
            n--;
        } else if (e > s && !(e - s == 1 && s[0] == '.')) {
            out[n++] = '/';
            memcpy(out + n, s, e - s);
            n += e - s;
        }
        s = *e ? e + 1 : e;
    }
    out[n] = 0;
    return out;
}

static int afc_status(int e) {
    switch (e) {
    case ENOENT: case ENOTDIR: return AFC_NOT_FOUND;
    case EISDIR: return AFC_IS_DIR;
    case EACCES: case EPERM: case EROFS: return AFC_PERM_DENIED;
    case EEXIST: return AFC_EXISTS;
    case EWOULDBLOCK: case EBUSY: return AFC_BUSY;
    case ENOSPC: return AFC_NO_SPACE;
    case EINVAL: case EBADF: return AFC_INVALID_ARG;
    case ENOMEM: return AFC_NO_RESOURCES;
    case ENOTEMPTY: return AFC_DIR_NOT_EMPTY;
    default: return AFC_IO;
    }
}

/* statvfs of the connection's root: FSTotalBytes, FSFreeBytes, FSBlockSize; MaxFileSize from its
   file system's FILESIZEBITS; Model from lockdown's ProductType. */
static CFTypeRef device_info(const Afc *c) {
    struct statvfs vfs;
    char *p = path_of(c->dev->id, c->sub), v[5][32];
    const char *k[5] = { "FSTotalBytes", "FSFreeBytes", "FSBlockSize", "MaxFileSize", "Model" };
    int r = p ? statvfs(p, &vfs) : -1, n = 4;
    long bits = r ? -1 : pathconf(p, _PC_FILESIZEBITS);
    free(p);
    if (r) return NULL;
    snprintf(v[0], 32, "%llu", (unsigned long long)vfs.f_blocks * vfs.f_frsize);
    snprintf(v[1], 32, "%llu", (unsigned long long)vfs.f_bavail * vfs.f_frsize);
    snprintf(v[2], 32, "%lu", (unsigned long)vfs.f_bsize);
    snprintf(v[3], 32, "%llu", bits > 1 && bits < 64 ? (1ULL << (bits - 1)) - 1 : (unsigned long long)INT64_MAX);
    CFTypeRef key = str("ProductType"), model = AMDeviceCopyValue(c->dev, NULL, key);
    if (cstr(model)) snprintf(v[n++], 32, "%s", cstr(model));
    CFRelease(model);
    CFRelease(key);
    return string_dict(n, k, v);
}

/* st_size, st_blocks, st_nlink, st_ifmt, st_mtime and st_birthtime (ns, when the file system keeps it), as strings. */
static CFTypeRef file_info(const char *p) {
    struct statx x;
    char v[6][32];
    const char *k[6] = { "st_size", "st_blocks", "st_nlink", "st_ifmt", "st_mtime", "st_birthtime" };
    if (statx(AT_FDCWD, p, 0, STATX_BASIC_STATS | STATX_BTIME, &x)) return NULL;
    mode_t m = x.stx_mode;
    snprintf(v[0], 32, "%llu", (unsigned long long)x.stx_size);
    snprintf(v[1], 32, "%llu", (unsigned long long)x.stx_blocks);
    snprintf(v[2], 32, "%u", x.stx_nlink);
    snprintf(v[3], 32, "%s", S_ISDIR(m) ? "S_IFDIR" : S_ISREG(m) ? "S_IFREG" : S_ISCHR(m) ? "S_IFCHR" :
                             S_ISBLK(m) ? "S_IFBLK" : S_ISFIFO(m) ? "S_IFIFO" : "S_IFSOCK");
    snprintf(v[4], 32, "%llu", (unsigned long long)x.stx_mtime.tv_sec * 1000000000ULL + x.stx_mtime.tv_nsec);
    snprintf(v[5], 32, "%llu", (unsigned long long)x.stx_btime.tv_sec * 1000000000ULL + x.stx_btime.tv_nsec);
    return string_dict(x.stx_mask & STATX_BTIME ? 6 : 5, k, v);
}

static CFTypeRef read_dir(const char *p) {
    DIR *d = opendir(p);
    struct dirent *e;
    const void **names = NULL;
    CFIndex n = 0;
    if (!d) return NULL;
    while ((e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        names = realloc(names, (n + 1) * sizeof(void *));
        names[n++] = str(e->d_name);
    }
    closedir(d);
    CFTypeRef r = CFArrayCreate(NULL, names, n, &kCFTypeArrayCallBacks);
    while (n > 0) CFRelease(names[--n]);
    free(names);
    return r;
}

static int run(Afc *c, Op *op) {
    static const int open_flags[7] = { 0, O_RDONLY, O_RDWR, O_WRONLY | O_CREAT | O_TRUNC, O_RDWR | O_CREAT | O_TRUNC,
                                       O_WRONLY | O_CREAT | O_APPEND, O_RDWR | O_CREAT | O_APPEND };
    char *p = op->path ? resolve(c, op->path) : NULL, *q = op->path2 ? resolve(c, op->path2) : NULL;
    int fd = op->fd ? op->fd->fd : -1, ok = 0;
    int64_t n = op->num;
    errno = 0;
    if ((op->path && !p) || (op->path2 && !q)) {
        free(p);
        free(q);
        return AFC_PERM_DENIED;
    }
    if (op->fd && fd < 0) errno = EBADF;
    else switch (op->kind) {
    case OP_DEVINFO: ok = (op->result = device_info(c)) != NULL; break;
    case OP_FILEINFO: ok = (op->result = file_info(p)) != NULL; break;
    case OP_READDIR: ok = (op->result = read_dir(p)) != NULL; break;
    case OP_MKDIR: ok = mkpath(p) == 0; break;
    case OP_REMOVE: ok = remove(p) == 0; break;
    case OP_RENAME: ok = rename(p, q) == 0; break;
    case OP_SETMTIME: {
        struct timespec ts[2] = { { 0, UTIME_OMIT }, { n / 1000000000, n % 1000000000 } };
        ok = utimensat(AT_FDCWD, p, ts, 0) == 0;
        break;
    }
    case OP_OPEN: {
        struct stat st;
        int f = open(p, open_flags[n] | O_CLOEXEC, 0644);
        if (f >= 0 && fstat(f, &st) == 0 && S_ISDIR(st.st_mode)) { close(f); f = -1; errno = EISDIR; }
        if ((ok = f >= 0)) {
            Fd *h = CFStandInCreateInstance(sizeof(Fd), fd_free, 0);
            h->fd = f;
            op->result = h;
        }
        break;
    }
    case OP_READ: {
        uint8_t *b = malloc(n ? n : 1);
        ssize_t got = 0, r = 1;
        while (b && got < n && (r = read(fd, b + got, n - got)) > 0) got += r;
        if ((ok = b && r >= 0)) op->result = CFDataCreate(NULL, b, (CFIndex)got);
        else if (!b) errno = ENOMEM;
        free(b);
        break;
    }
    case OP_WRITE: {
        const uint8_t *b = CFDataGetBytePtr(op->data);
        CFIndex len = CFDataGetLength(op->data), put = 0;
        ssize_t r = 1;
        while (put < len && (r = write(fd, b + put, len - put)) > 0) put += r;
        ok = put == len;
        break;
    }
    case OP_TELL: {
        int64_t pos = lseek(fd, 0, SEEK_CUR);
        if ((ok = pos >= 0)) op->result = CFNumberCreate(NULL, kCFNumberSInt64Type, &pos);
        break;
    }
    case OP_SEEK: ok = lseek(fd, n, op->origin == 0 ? SEEK_SET : op->origin == 1 ? SEEK_CUR : SEEK_END) >= 0; break;
    case OP_SETSIZE: ok = ftruncate(fd, n) == 0; break;
    case OP_LOCK: ok = flock(fd, (n ? LOCK_EX : LOCK_SH) | LOCK_NB) == 0; break;
    case OP_UNLOCK: ok = flock(fd, LOCK_UN) == 0; break;
    case OP_CLOSE: ok = close(fd) == 0; op->fd->fd = -1; break;
    }
    free(p);
    free(q);
    return ok ? 0 : afc_status(errno);
}

/* Runs the operation on the device's files; nonzero only when the connection is closed or the device gone. */
int AFCConnectionProcessOperation(Afc *c, Op *op, double timeout) {
    (void)timeout;
    if (!c || !op) return AFC_INVALID_ARG;
    if (c->closed || !present(c->dev)) return op->status = AFC_NOT_CONNECTED;
    CFRelease(op->result);
    op->result = NULL;
    op->status = run(c, op);
    return 0;
}

/* ---- notification proxy ---- */

int AMDSecureListenForNotifications(Service *s, void (*cb)(CFTypeRef, void *), void *ctx) {
    if (!s || !cb) return ERR_ARG;
    if (!present(s->dev)) return ERR_GONE;
    pthread_mutex_lock(&lock);
    s->cb = cb;
    s->ctx = ctx;
    ensure_thread();
    pthread_mutex_unlock(&lock);
    return 0;
}

int AMDSecureObserveNotification(Service *s, CFTypeRef name) {
    if (!s || !cstr(name)) return ERR_ARG;
    if (!present(s->dev)) return ERR_GONE;
    pthread_mutex_lock(&lock);
    if (!observes(s, cstr(name))) {
        s->names = realloc(s->names, (s->nnames + 1) * sizeof(char *));
        s->names[s->nnames++] = strdup(cstr(name));
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Delivered (on the polling thread) to every proxy of the same device that observes the name. */
int AMDSecurePostNotification(Service *s, CFTypeRef name, void *ctx) {
    (void)ctx;
    if (!s || !cstr(name)) return ERR_ARG;
    if (!present(s->dev)) return ERR_GONE;
    Note *n = calloc(1, sizeof(Note)), **pp = &notes;
    n->dev = s->dev;
    n->name = strdup(cstr(name));
    pthread_mutex_lock(&lock);
    while (*pp) pp = &(*pp)->next;
    *pp = n;
    ensure_thread();
    pthread_mutex_unlock(&lock);
    return 0;
}

int AMDSecureShutdownNotificationProxy(Service *s) {
    if (!s) return ERR_ARG;
    pthread_mutex_lock(&lock);
    s->cb = NULL;
    while (s->nnames > 0) free(s->names[--s->nnames]);
    pthread_mutex_unlock(&lock);
    return 0;
}

/* ---- uninstall ---- */

static void progress(void (*cb)(CFTypeRef, void *), void *ctx, const char *status, int32_t percent) {
    if (!cb) return;
    const void *k[2] = { str("Status"), str("PercentComplete") }, *v[2] = { str(status), CFNumberCreate(NULL, kCFNumberSInt32Type, &percent) };
    CFTypeRef d = CFDictionaryCreate(NULL, k, v, 2, &kCFTypeDictionaryKeyCallBacks, &kCFTypeDictionaryValueCallBacks);
    for (int i = 0; i < 2; i++) { CFRelease(k[i]); CFRelease(v[i]); }
    cb(d, ctx);
    CFRelease(d);
}

static int remove_entry(const char *p, const struct stat *st, int flag, struct FTW *ftw) {
    (void)st; (void)flag; (void)ftw;
    return remove(p);
}

/* Removes the app from apps.plist (rewritten in its format) and its container apps/<bundle id>/;
   cb gets { Status: RemovingApplication, PercentComplete: 50 } then { Status: Complete, PercentComplete: 100 }. */
int AMDeviceUninstallApplication(Service *s, CFTypeRef bundleId, void *options,
                                 void (*cb)(CFTypeRef, void *), void *ctx) {
    (void)options;
    const char *id = cstr(bundleId);
    if (!s || !safe_name(id)) return ERR_ARG;
    if (!present(s->dev)) return ERR_GONE;
    long len = 0;
    char *p = path_of(s->dev->id, "apps.plist"), *out = NULL, *tmp = malloc(strlen(p) + 5), *app;
    uint8_t *b = slurp(p, &len);
    plist_t pl = NULL;
    uint32_t outlen = 0;
    int r = ERR_NOT_FOUND;
    if (b && len > 0) plist_from_memory((char *)b, len, &pl);
    if (pl && plist_get_node_type(pl) == PLIST_DICT && plist_dict_get_item(pl, id)) {
        progress(cb, ctx, "RemovingApplication", 50);
        plist_dict_remove_item(pl, id);
        if (plist_is_binary((char *)b, len)) plist_to_bin(pl, &out, &outlen);
        else plist_to_xml(pl, &out, &outlen);
        sprintf(tmp, "%s.tmp", p);
        FILE *f = out ? fopen(tmp, "wb") : NULL;
        r = f && fwrite(out, 1, outlen, f) == outlen;
        r = f && !fclose(f) && r && !rename(tmp, p) ? 0 : ERR_IO;
        if (plist_is_binary((char *)b, len)) plist_to_bin_free(out);
        else plist_to_xml_free(out);
        if (r == 0) {
            app = malloc(strlen(id) + 6);
            sprintf(app, "apps/%s", id);
            char *container = path_of(s->dev->id, app);
            nftw(container, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
            free(container);
            free(app);
            progress(cb, ctx, "Complete", 100);
        }
    }
    plist_free(pl);
    free(b);
    free(tmp);
    free(p);
    return r;
}

/* ---- sync service: AMDServiceConnectionSendMessage, AMDServiceConnectionReceiveMessage ----
   Every message a connection sends is kept in the device folder as sync/<n>.plist (XML, numbered from 1)
   and answered with { Status: OK or Refused }, which the connection's next ReceiveMessage returns. The
   message's Command decides: BeginSync takes the device's sync lock, an exclusive flock on sync/lock, and
   is refused while any other connection or program holds it; Records, Files and HostInfo are refused
   without the lock; HostInfo and SyncFailed let it go. Files is answered with Accepted too: the Ids of
   its Files ({ Id, Path, Size }) that fit, in order, in the free space left in the device's afc/ folder. */

typedef struct Sync { struct Sync *next; Service *svc; int lockfd, format; CFTypeRef reply; } Sync;
static Sync *syncs;

/* The connection's sync state; made on its first message, holding a reference to the service. */
static Sync *sync_of(Service *s, int create) {
    Sync *c;
    pthread_mutex_lock(&lock);
    for (c = syncs; c && c->svc != s; c = c->next) {}
    if (!c && create && try_retain(s)) {
        c = calloc(1, sizeof(Sync));
        c->svc = s;
        c->lockfd = -1;
        c->next = syncs;
        syncs = c;
    }
    pthread_mutex_unlock(&lock);
    return c;
}

static void keep_message(const Device *d, CFTypeRef msg) {
    char *dir = path_of(d->id, "sync"), *file = malloc(strlen(dir) + 24);
    CFTypeRef data = CFPropertyListCreateData(NULL, msg, kCFPropertyListXMLFormat, 0, NULL);
    FILE *f = NULL;
    if (mkpath(dir) == 0) {
        for (int n = 1; sprintf(file, "%s/%d.plist", dir, n), access(file, F_OK) == 0; n++) {}
        f = fopen(file, "wb");
    }
    if (f && data) fwrite(CFDataGetBytePtr(data), 1, CFDataGetLength(data), f);
    if (f) fclose(f);
    CFRelease(data);
    free(file);
    free(dir);
}

static int take_sync_lock(Sync *c) {
    char *p = path_of(c->svc->dev->id, "sync/lock");
    int fd = open(p, O_RDWR | O_CREAT | O_CLOEXEC, 0644);
    free(p);
    if (fd >= 0 && flock(fd, LOCK_EX | LOCK_NB) != 0) {
        close(fd);
        fd = -1;
    }
    return (c->lockfd = fd) >= 0;
}

static void drop_sync_lock(Sync *c) {
    if (c->lockfd >= 0) close(c->lockfd); /* closing the file lets its flock go */
    c->lockfd = -1;
}

/* The Ids of the files that fit, in order, in the free space of afc/ (+1); NULL without a list of files. */
static CFTypeRef fitting_files(const Device *d, CFTypeRef files) {
    struct statvfs vfs;
    char *p = path_of(d->id, "afc");
    int ok = statvfs(p, &vfs) == 0;
    free(p);
    if (!ok || CFGetTypeID(files) != CFArrayGetTypeID()) return NULL;
    int64_t room = (int64_t)(vfs.f_bavail * vfs.f_frsize), size;
    CFIndex n = CFArrayGetCount(files), m = 0;
    const void **ids = malloc((n + 1) * sizeof(void *));
    CFTypeRef idkey = str("Id"), sizekey = str("Size");
    for (CFIndex i = 0; i < n; i++) {
        CFTypeRef file = CFArrayGetValueAtIndex(files, i), id = NULL;
        size = -1;
        if (CFGetTypeID(file) == CFDictionaryGetTypeID()) {
            id = CFDictionaryGetValue(file, idkey);
            CFNumberGetValue(CFDictionaryGetValue(file, sizekey), kCFNumberSInt64Type, &size);
        }
        if (CFGetTypeID(id) == CFNumberGetTypeID() && size >= 0 && size <= room) {
            room -= size;
            ids[m++] = id;
        }
    }
    CFTypeRef r = CFArrayCreate(NULL, ids, m, &kCFTypeArrayCallBacks);
    CFRelease(idkey);
    CFRelease(sizekey);
    free(ids);
    return r;
}

int AMDServiceConnectionSendMessage(Service *s, CFTypeRef msg, int format) {
    if (!s || CFGetTypeID(msg) != CFDictionaryGetTypeID()) return ERR_ARG;
    if (!present(s->dev)) return ERR_GONE;
    Sync *c = sync_of(s, 1);
    if (!c) return ERR_ARG;
    keep_message(s->dev, msg);
    CFTypeRef key = str("Command"), filekey = str("Files"), accepted = NULL;
    const char *cmd = cstr(CFDictionaryGetValue(msg, key));
    int ok = 0;
    if (!cmd) ok = 0;
    else if (!strcmp(cmd, "BeginSync")) ok = c->lockfd >= 0 || take_sync_lock(c);
    else if (!strcmp(cmd, "SyncFailed")) { drop_sync_lock(c); ok = 1; }
    else if (c->lockfd < 0) ok = 0;
    else if (!strcmp(cmd, "Records")) ok = 1;
    else if (!strcmp(cmd, "Files")) ok = (accepted = fitting_files(s->dev, CFDictionaryGetValue(msg, filekey))) != NULL;
    else if (!strcmp(cmd, "HostInfo")) { drop_sync_lock(c); ok = 1; }
    const void *k[2] = { str("Status"), str("Accepted") }, *v[2] = { str(ok ? "OK" : "Refused"), accepted };
    CFRelease(c->reply);
    c->reply = CFDictionaryCreate(NULL, k, v, accepted ? 2 : 1, &kCFTypeDictionaryKeyCallBacks, &kCFTypeDictionaryValueCallBacks);
    c->format = format;
    for (int i = 0; i < 2; i++) { CFRelease(k[i]); CFRelease(v[i]); }
    CFRelease(key);
    CFRelease(filekey);
    return 0;
}

/* The answer to the connection's last message (+1), once. */
int AMDServiceConnectionReceiveMessage(Service *s, CFTypeRef *msg, int *format) {
    Sync *c = s ? sync_of(s, 0) : NULL;
    if (!msg || !c || !c->reply) return ERR_ARG;
    *msg = c->reply;
    c->reply = NULL;
    if (format) *format = c->format;
    return 0;
}
