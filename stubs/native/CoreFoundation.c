/* Stand-in for Apple's CoreFoundation.dll: reference-counted string, number, boolean, data, array and
   dictionary objects with the calls the project makes; property lists are read and written by libplist. */
#include "CFStandIn.h"
#include <plist/plist.h>
#include <stdlib.h>
#include <string.h>

enum { T_STRING = 1, T_NUMBER, T_BOOLEAN, T_DATA, T_ARRAY, T_DICT };
enum { E_UTF8 = 0x08000100, E_ASCII = 0x0600, E_LATIN1 = 0x0201,
       E_UTF16 = 0x0100, E_UTF16BE = 0x10000100, E_UTF16LE = 0x14000100 };

typedef CFStandInHeader Obj;
typedef struct { Obj h; CFIndex n; uint16_t *u; char *utf8; } Str;
typedef struct { Obj h; int type, isf; int64_t i; double d; } Num;
typedef struct { Obj h; int value; } Bool;
typedef struct { Obj h; CFIndex n; uint8_t *b; } Data;
typedef struct { Obj h; CFIndex n; const void **k, **v; } Coll; /* array: v only; dictionary: k and v */

static Bool btrue = { { T_BOOLEAN, -1, 0 }, 1 }, bfalse = { { T_BOOLEAN, -1, 0 }, 0 };
const void *kCFBooleanTrue = &btrue, *kCFBooleanFalse = &bfalse;
/* The contents are never called: every container here retains and releases CF objects. */
const CFCallBacks kCFTypeDictionaryKeyCallBacks = { 0, (void *)CFRetain, (void *)CFRelease, 0, 0, 0 };
const CFCallBacks kCFTypeDictionaryValueCallBacks = { 0, (void *)CFRetain, (void *)CFRelease, 0, 0, 0 };
const CFCallBacks kCFTypeArrayCallBacks = { 0, (void *)CFRetain, (void *)CFRelease, 0, 0, 0 };

static void *obj_new(size_t size, int type) {
    Obj *o = calloc(1, size);
    o->type = type;
    o->rc = 1;
    return o;
}
static int is(CFTypeRef o, int type) { return o && ((const Obj *)o)->type == type; }

void *CFStandInCreateInstance(size_t size, void (*finalize)(void *), int immortal) {
    Obj *o = obj_new(size, CFStandInTypeID);
    o->finalize = finalize;
    if (immortal) o->rc = -1;
    return o;
}

CFTypeRef CFRetain(CFTypeRef o) {
    if (o && ((Obj *)o)->rc >= 0) __atomic_add_fetch(&((Obj *)o)->rc, 1, __ATOMIC_SEQ_CST);
    return o;
}

void CFRelease(CFTypeRef p) {
    Obj *o = (Obj *)p;
    if (!o || o->rc < 0 || __atomic_sub_fetch(&o->rc, 1, __ATOMIC_SEQ_CST) > 0) return;
    Coll *c = (Coll *)o;
    switch (o->type) {
    case T_STRING: free(((Str *)o)->u); free(((Str *)o)->utf8); break;
    case T_DATA: free(((Data *)o)->b); break;
    case T_ARRAY: case T_DICT:
        for (CFIndex i = 0; i < c->n; i++) {
            if (c->k) CFRelease(c->k[i]);
            CFRelease(c->v[i]);
        }
        free(c->k); free(c->v); break;
    case CFStandInTypeID: if (o->finalize) o->finalize(o); break;
    }
    free(o);
}

int CFGetTypeID(CFTypeRef o) { return o ? ((const Obj *)o)->type : 0; }
int CFStringGetTypeID(void) { return T_STRING; }
int CFNumberGetTypeID(void) { return T_NUMBER; }
int CFBooleanGetTypeID(void) { return T_BOOLEAN; }
int CFDataGetTypeID(void) { return T_DATA; }
int CFArrayGetTypeID(void) { return T_ARRAY; }
int CFDictionaryGetTypeID(void) { return T_DICT; }

/* ---- strings: kept as UTF-16 units (CFStringGetLength counts them) plus a UTF-8 copy ---- */

/* Encodes the units of r into buf (NULL: only counts); returns the units converted. */
static CFIndex encode(const Str *s, CFRange r, int enc, uint8_t loss, int ext,
                      uint8_t *buf, CFIndex max, CFIndex *used) {
    CFIndex i = r.location, end = r.location + r.length, n = 0;
    if (ext && enc == E_UTF16 && (!buf || max >= 2)) {
        if (buf) { buf[0] = 0xFF; buf[1] = 0xFE; }
        n = 2;
    }
    while (i < end) {
        uint32_t c = s->u[i];
        int units = 1, m = 0;
        uint8_t t[4];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < end && s->u[i + 1] >= 0xDC00 && s->u[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s->u[i + 1] - 0xDC00);
            units = 2;
        }
        if (enc == E_UTF16 || enc == E_UTF16LE || enc == E_UTF16BE) {
            int be = enc == E_UTF16BE;
            for (int k = 0; k < units; k++) {
                t[m + be] = s->u[i + k] & 0xFF;
                t[m + !be] = s->u[i + k] >> 8;
                m += 2;
            }
        } else if (enc == E_UTF8 && !(c >= 0xD800 && c < 0xE000)) {
            if (c < 0x80) t[m++] = c;
            else if (c < 0x800) { t[m++] = 0xC0 | c >> 6; t[m++] = 0x80 | (c & 0x3F); }
            else if (c < 0x10000) { t[m++] = 0xE0 | c >> 12; t[m++] = 0x80 | (c >> 6 & 0x3F); t[m++] = 0x80 | (c & 0x3F); }
            else { t[m++] = 0xF0 | c >> 18; t[m++] = 0x80 | (c >> 12 & 0x3F); t[m++] = 0x80 | (c >> 6 & 0x3F); t[m++] = 0x80 | (c & 0x3F); }
        } else if ((enc == E_ASCII && c < 0x80) || (enc == E_LATIN1 && c < 0x100)) {
            t[m++] = c;
        } else if (loss && (enc == E_UTF8 || enc == E_ASCII || enc == E_LATIN1)) {
            t[m++] = loss;
        } else {
            break;
        }
        if (buf && n + m > max) break;
        if (buf) memcpy(buf + n, t, m);
        n += m;
        i += units;
    }
    if (used) *used = n;
    return i - r.location;
}

/* Decodes bytes into UTF-16 units; NULL when they are not valid in the encoding. */
static uint16_t *decode(const uint8_t *b, CFIndex len, int enc, int ext, CFIndex *n) {
    uint16_t *u = malloc((len + 1) * sizeof *u);
    CFIndex k = 0, i = 0;
    if (enc == E_UTF8) {
        if (ext && len >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) i = 3;
        while (i < len) {
            uint32_t c = b[i++];
            int extra = c < 0x80 ? 0 : c >= 0xC2 && c < 0xE0 ? 1 : c >= 0xE0 && c < 0xF0 ? 2 : c >= 0xF0 && c < 0xF5 ? 3 : 9;
            static const uint32_t min[] = { 0, 0x80, 0x800, 0x10000 };
            if (extra == 9 || i + extra > len) goto bad;
            c &= 0x7F >> extra;
            for (int e = 0; e < extra; e++, i++) {
                if ((b[i] & 0xC0) != 0x80) goto bad;
                c = c << 6 | (b[i] & 0x3F);
            }
            if (c < min[extra] || c > 0x10FFFF || (c >= 0xD800 && c < 0xE000)) goto bad;
            if (c >= 0x10000) {
                u[k++] = 0xD800 + ((c - 0x10000) >> 10);
                c = 0xDC00 + ((c - 0x10000) & 0x3FF);
            }
            u[k++] = c;
        }
    } else if (enc == E_ASCII || enc == E_LATIN1) {
        for (; i < len; i++) {
            if (enc == E_ASCII && b[i] >= 0x80) goto bad;
            u[k++] = b[i];
        }
    } else if (enc == E_UTF16 || enc == E_UTF16LE || enc == E_UTF16BE) {
        int be = enc == E_UTF16BE;
        if (len % 2) goto bad;
        if (ext && enc == E_UTF16 && len >= 2 && ((b[0] == 0xFE && b[1] == 0xFF) || (b[0] == 0xFF && b[1] == 0xFE))) {
            be = b[0] == 0xFE;
            i = 2;
        }
        for (; i < len; i += 2) u[k++] = be ? b[i] << 8 | b[i + 1] : b[i + 1] << 8 | b[i];
    } else {
        goto bad;
    }
    *n = k;
    return u;
bad:
    free(u);
    return NULL;
}

static Str *str_new(uint16_t *u, CFIndex n) {
    Str *s = obj_new(sizeof(Str), T_STRING);
    CFIndex len;
    s->u = u;
    s->n = n;
    encode(s, (CFRange){ 0, n }, E_UTF8, '?', 0, NULL, 0, &len);
    s->utf8 = malloc(len + 1);
    encode(s, (CFRange){ 0, n }, E_UTF8, '?', 0, (uint8_t *)s->utf8, len, &len);
    s->utf8[len] = 0;
    return s;
}

CFTypeRef CFStringCreateWithBytes(void *alloc, const uint8_t *bytes, CFIndex numBytes, int encoding, int isExternal) {
    CFIndex n;
    uint16_t *u = numBytes < 0 || (!bytes && numBytes) ? NULL : decode(bytes, numBytes, encoding, isExternal, &n);
    (void)alloc;
    return u ? str_new(u, n) : NULL;
}

CFTypeRef CFStringCreateWithCString(void *alloc, const char *s, int enc) {
    return s ? CFStringCreateWithBytes(alloc, (const uint8_t *)s, strlen(s), enc, 0) : NULL;
}

CFIndex CFStringGetLength(CFTypeRef s) { return is(s, T_STRING) ? ((const Str *)s)->n : 0; }

CFIndex CFStringGetBytes(CFTypeRef s, CFRange range, int encoding, uint8_t lossByte, int isExternal,
                         uint8_t *buffer, CFIndex maxBufLen, CFIndex *usedBufLen) {
    CFIndex used = 0, n = 0;
    if (is(s, T_STRING) && range.location >= 0 && range.length >= 0 && range.location + range.length <= ((const Str *)s)->n)
        n = encode(s, range, encoding, lossByte, isExternal, buffer, maxBufLen, &used);
    if (usedBufLen) *usedBufLen = used;
    return n;
}

int CFStringGetCString(CFTypeRef s, char *buffer, CFIndex size, int enc) {
    CFIndex used;
    if (!is(s, T_STRING) || !buffer || size < 1) return 0;
    const Str *str = s;
    if (encode(str, (CFRange){ 0, str->n }, enc, 0, 0, (uint8_t *)buffer, size - 1, &used) < str->n) return 0;
    buffer[used] = 0;
    return 1;
}

const char *CFStringGetCStringPtr(CFTypeRef s, int enc) {
    return is(s, T_STRING) && enc == E_UTF8 ? ((const Str *)s)->utf8 : NULL;
}

/* ---- numbers, booleans, data ---- */

/* Byte size of each CFNumberType (1-16) as the C# reads them: long, CFIndex, NSInteger are 32-bit,
   CGFloat is a float. */
static const int num_size[17] = { 0, 1, 2, 4, 8, 4, 8, 1, 2, 4, 4, 8, 4, 8, 4, 4, 4 };
static int num_float(int t) { return t == 5 || t == 6 || t == 12 || t == 13 || t == 16; }

CFTypeRef CFNumberCreate(void *alloc, int type, const void *p) {
    (void)alloc;
    if (type < 1 || type > 16 || !p) return NULL;
    Num *n = obj_new(sizeof(Num), T_NUMBER);
    n->type = type;
    n->isf = num_float(type);
    switch (num_size[type] * 2 + n->isf) {
    case 2: n->i = *(const int8_t *)p; break;
    case 4: n->i = *(const int16_t *)p; break;
    case 8: n->i = *(const int32_t *)p; break;
    case 16: n->i = *(const int64_t *)p; break;
    case 9: n->d = *(const float *)p; break;
    case 17: n->d = *(const double *)p; break;
    }
    return n;
}

int CFNumberGetType(CFTypeRef n) { return is(n, T_NUMBER) ? ((const Num *)n)->type : 0; }

int CFNumberGetValue(CFTypeRef num, int type, void *p) {
    const Num *n = num;
    if (!is(num, T_NUMBER) || type < 1 || type > 16 || !p) return 0;
    if (num_float(type)) {
        double d = n->isf ? n->d : (double)n->i;
        if (num_size[type] == 4) *(float *)p = (float)d;
        else *(double *)p = d;
        return 1;
    }
    int64_t v = n->isf ? (int64_t)n->d : n->i;
    int ok = !n->isf || (double)v == n->d;
    switch (num_size[type]) {
    case 1: *(int8_t *)p = (int8_t)v; ok &= (int8_t)v == v; break;
    case 2: *(int16_t *)p = (int16_t)v; ok &= (int16_t)v == v; break;
    case 4: *(int32_t *)p = (int32_t)v; ok &= (int32_t)v == v; break;
    default: *(int64_t *)p = v;
    }
    return ok;
}

intptr_t CFBooleanGetValue(CFTypeRef b) { return is(b, T_BOOLEAN) && ((const Bool *)b)->value; }

CFTypeRef CFDataCreate(void *alloc, const uint8_t *bytes, CFIndex len) {
    (void)alloc;
    if (len < 0 || (!bytes && len)) return NULL;
    Data *d = obj_new(sizeof(Data), T_DATA);
    d->n = len;
    d->b = malloc(len ? len : 1);
    if (len) memcpy(d->b, bytes, len);
    return d;
}

CFIndex CFDataGetLength(CFTypeRef d) { return is(d, T_DATA) ? ((const Data *)d)->n : 0; }
const uint8_t *CFDataGetBytePtr(CFTypeRef d) { return is(d, T_DATA) ? ((const Data *)d)->b : NULL; }

/* ---- arrays and dictionaries (always retain their members, whatever callbacks are given) ---- */

static int equal(CFTypeRef a, CFTypeRef b) {
    const Obj *x = a, *y = b;
    if (a == b) return 1;
    if (!a || !b || x->type != y->type) return 0;
    switch (x->type) {
    case T_STRING: return ((const Str *)a)->n == ((const Str *)b)->n &&
                          !memcmp(((const Str *)a)->u, ((const Str *)b)->u, ((const Str *)a)->n * 2);
    case T_DATA: return ((const Data *)a)->n == ((const Data *)b)->n &&
                        !memcmp(((const Data *)a)->b, ((const Data *)b)->b, ((const Data *)a)->n);
    case T_NUMBER: {
        const Num *m = a, *n = b;
        return m->isf || n->isf ? (m->isf ? m->d : m->i) == (n->isf ? n->d : n->i) : m->i == n->i;
    }
    }
    return 0;
}

CFTypeRef CFArrayCreate(void *alloc, const void **values, CFIndex n, const void *cb) {
    (void)alloc; (void)cb;
    if (n < 0 || (!values && n)) return NULL;
    Coll *a = obj_new(sizeof(Coll), T_ARRAY);
    a->v = malloc((n ? n : 1) * sizeof(void *));
    for (a->n = 0; a->n < n; a->n++) a->v[a->n] = CFRetain(values[a->n]);
    return a;
}

CFIndex CFArrayGetCount(CFTypeRef a) { return is(a, T_ARRAY) ? ((const Coll *)a)->n : 0; }

const void *CFArrayGetValueAtIndex(CFTypeRef a, CFIndex i) {
    return is(a, T_ARRAY) && i >= 0 && i < ((const Coll *)a)->n ? ((const Coll *)a)->v[i] : NULL;
}

void CFArrayGetValues(CFTypeRef a, CFRange r, const void **values) {
    for (CFIndex i = 0; i < r.length && values; i++) values[i] = CFArrayGetValueAtIndex(a, r.location + i);
}

CFTypeRef CFDictionaryCreate(void *alloc, const void **keys, const void **values, CFIndex n,
                             const void *kcb, const void *vcb) {
    (void)alloc; (void)kcb; (void)vcb;
    if (n < 0 || ((!keys || !values) && n)) return NULL;
    Coll *d = obj_new(sizeof(Coll), T_DICT);
    d->k = malloc((n ? n : 1) * sizeof(void *));
    d->v = malloc((n ? n : 1) * sizeof(void *));
    for (CFIndex i = 0; i < n; i++) {
        CFIndex j = 0;
        while (j < d->n && !equal(d->k[j], keys[i])) j++;
        CFRetain(values[i]);
        if (j < d->n) {
            CFRelease(d->v[j]);
        } else {
            d->k[j] = CFRetain(keys[i]);
            d->n++;
        }
        d->v[j] = values[i];
    }
    return d;
}

CFIndex CFDictionaryGetCount(CFTypeRef d) { return is(d, T_DICT) ? ((const Coll *)d)->n : 0; }

void CFDictionaryGetKeysAndValues(CFTypeRef d, const void **keys, const void **values) {
    for (CFIndex i = 0; i < CFDictionaryGetCount(d); i++) {
        if (keys) keys[i] = ((const Coll *)d)->k[i];
        if (values) values[i] = ((const Coll *)d)->v[i];
    }
}

const void *CFDictionaryGetValue(CFTypeRef d, CFTypeRef key) {
    for (CFIndex i = 0; i < CFDictionaryGetCount(d); i++)
        if (equal(((const Coll *)d)->k[i], key)) return ((const Coll *)d)->v[i];
    return NULL;
}

/* ---- property lists, through libplist ---- */

static CFTypeRef from_plist(plist_t p) {
    char *s = NULL, *key;
    uint64_t u, len;
    double d;
    uint8_t b;
    CFTypeRef r = NULL;
    uint32_t i, n;
    switch (plist_get_node_type(p)) {
    case PLIST_BOOLEAN: plist_get_bool_val(p, &b); return b ? kCFBooleanTrue : kCFBooleanFalse;
    case PLIST_UINT: plist_get_uint_val(p, &u); return CFNumberCreate(NULL, kCFNumberSInt64Type, &u);
    case PLIST_REAL: plist_get_real_val(p, &d); return CFNumberCreate(NULL, kCFNumberFloat64Type, &d);
    case PLIST_STRING: case PLIST_KEY:
        plist_get_string_val(p, &s);
        r = CFStringCreateWithCString(NULL, s ? s : "", E_UTF8);
        free(s);
        return r;
    case PLIST_DATA: {
        const char *ptr = plist_get_data_ptr(p, &len);
        return CFDataCreate(NULL, (const uint8_t *)ptr, (CFIndex)len);
    }
    case PLIST_ARRAY: case PLIST_DICT: {
        int dict = plist_get_node_type(p) == PLIST_DICT;
        n = dict ? plist_dict_get_size(p) : plist_array_get_size(p);
        const void **k = calloc(n + 1, sizeof(void *)), **v = calloc(n + 1, sizeof(void *));
        CFIndex m = 0;
        plist_dict_iter it = NULL;
        if (dict) plist_dict_new_iter(p, &it);
        for (i = 0; i < n; i++) {
            plist_t item = NULL;
            key = NULL;
            if (dict) plist_dict_next_item(p, it, &key, &item);
            else item = plist_array_get_item(p, i);
            v[m] = item ? from_plist(item) : NULL;   /* dates and uids have no CF form here: dropped */
            if (v[m] && dict) k[m] = CFStringCreateWithCString(NULL, key ? key : "", E_UTF8);
            if (v[m]) m++;
            free(key);
        }
        free(it);
        r = dict ? CFDictionaryCreate(NULL, k, v, m, NULL, NULL) : CFArrayCreate(NULL, v, m, NULL);
        for (CFIndex j = 0; j < m; j++) { if (dict) CFRelease(k[j]); CFRelease(v[j]); }
        free(k); free(v);
        return r;
    }
    default: return NULL;
    }
}

static plist_t to_plist(CFTypeRef o) {
    const Coll *c = o;
    plist_t p;
    switch (CFGetTypeID(o)) {
    case T_BOOLEAN: return plist_new_bool(((const Bool *)o)->value);
    case T_NUMBER: {
        const Num *n = o;
        return n->isf ? plist_new_real(n->d) : plist_new_uint((uint64_t)n->i);
    }
    case T_STRING: return plist_new_string(((const Str *)o)->utf8);
    case T_DATA: return plist_new_data((const char *)((const Data *)o)->b, ((const Data *)o)->n);
    case T_ARRAY: case T_DICT:
        p = c->k ? plist_new_dict() : plist_new_array();
        for (CFIndex i = 0; i < c->n; i++) {
            plist_t item = to_plist(c->v[i]);
            if (!item || (c->k && !is(c->k[i], T_STRING))) {
                plist_free(item);
                plist_free(p);
                return NULL;
            }
            if (c->k) plist_dict_set_item(p, ((const Str *)c->k[i])->utf8, item);
            else plist_array_append_item(p, item);
        }
        return p;
    }
    return NULL;
}

CFTypeRef CFPropertyListCreateWithData(void *alloc, CFTypeRef data, int options, int32_t *format, void **error) {
    plist_t p = NULL;
    CFTypeRef r = NULL;
    (void)alloc; (void)options;
    if (error) *error = NULL;
    if (!is(data, T_DATA) || CFDataGetLength(data) == 0) return NULL;
    const char *b = (const char *)CFDataGetBytePtr(data);
    plist_from_memory(b, CFDataGetLength(data), &p);
    if (p) {
        r = from_plist(p);
        if (r && format) *format = plist_is_binary(b, CFDataGetLength(data)) ? kCFPropertyListBinaryFormat : kCFPropertyListXMLFormat;
        plist_free(p);
    }
    return r;
}

CFTypeRef CFPropertyListCreateData(void *alloc, CFTypeRef plist, int format, int options, void **error) {
    char *out = NULL;
    uint32_t len = 0;
    CFTypeRef r = NULL;
    (void)alloc; (void)options;
    if (error) *error = NULL;
    if (format != kCFPropertyListXMLFormat && format != kCFPropertyListBinaryFormat) return NULL;
    plist_t p = to_plist(plist);
    if (!p) return NULL;
    if (format == kCFPropertyListXMLFormat) plist_to_xml(p, &out, &len);
    else plist_to_bin(p, &out, &len);
    if (out) r = CFDataCreate(NULL, (const uint8_t *)out, len);
    if (format == kCFPropertyListXMLFormat) plist_to_xml_free(out);
    else plist_to_bin_free(out);
    plist_free(p);
    return r;
}
