/* Stand-in for the parts of Apple's CoreFoundation API that the project calls (see CoreFoundation.c);
   shared by the CoreFoundation and MobileDevice stand-ins. CFIndex is 32-bit, as the C# imports declare. */
#ifndef CFSTANDIN_H
#define CFSTANDIN_H
#include <stdint.h>
#include <stddef.h>

typedef int32_t CFIndex;
typedef const void *CFTypeRef;
typedef struct { CFIndex location, length; } CFRange;

enum { kCFNumberSInt8Type = 1, kCFNumberSInt16Type, kCFNumberSInt32Type, kCFNumberSInt64Type,
       kCFNumberFloat32Type, kCFNumberFloat64Type };
#define kCFStringEncodingUTF8 0x08000100
#define kCFPropertyListXMLFormat 100
#define kCFPropertyListBinaryFormat 200

extern const void *kCFBooleanTrue, *kCFBooleanFalse;
typedef struct { CFIndex version; void *retain, *release, *copyDescription, *equal, *hash; } CFCallBacks;
extern const CFCallBacks kCFTypeDictionaryKeyCallBacks, kCFTypeDictionaryValueCallBacks, kCFTypeArrayCallBacks;

CFTypeRef CFRetain(CFTypeRef o);
void CFRelease(CFTypeRef o);
int CFGetTypeID(CFTypeRef o);
int CFStringGetTypeID(void);
int CFDictionaryGetTypeID(void);
int CFArrayGetTypeID(void);
int CFDataGetTypeID(void);
int CFNumberGetTypeID(void);
CFTypeRef CFStringCreateWithCString(void *alloc, const char *s, int enc);
const char *CFStringGetCStringPtr(CFTypeRef s, int enc);
CFTypeRef CFNumberCreate(void *alloc, int type, const void *value);
int CFNumberGetValue(CFTypeRef n, int type, void *value);
CFTypeRef CFDataCreate(void *alloc, const uint8_t *bytes, CFIndex len);
CFIndex CFDataGetLength(CFTypeRef d);
const uint8_t *CFDataGetBytePtr(CFTypeRef d);
CFTypeRef CFArrayCreate(void *alloc, const void **values, CFIndex n, const void *cb);
CFIndex CFArrayGetCount(CFTypeRef a);
const void *CFArrayGetValueAtIndex(CFTypeRef a, CFIndex i);
CFTypeRef CFDictionaryCreate(void *alloc, const void **keys, const void **values, CFIndex n,
                             const void *kcb, const void *vcb);
CFIndex CFDictionaryGetCount(CFTypeRef d);
void CFDictionaryGetKeysAndValues(CFTypeRef d, const void **keys, const void **values);
const void *CFDictionaryGetValue(CFTypeRef d, CFTypeRef key);
CFTypeRef CFPropertyListCreateWithData(void *alloc, CFTypeRef data, int options, int32_t *format, void **error);
CFTypeRef CFPropertyListCreateData(void *alloc, CFTypeRef plist, int format, int options, void **error);

/* Stand-in only: a reference-counted object of the MobileDevice stand-in's own kinds (type id
   CFStandInTypeID), freed through finalize; an immortal one is never freed. */
#define CFStandInTypeID 100
typedef struct { int type; int rc; void (*finalize)(void *); } CFStandInHeader; /* first member of every object */
void *CFStandInCreateInstance(size_t size, void (*finalize)(void *), int immortal);
#endif
