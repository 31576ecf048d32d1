/*
 * Stand-in for MediaInfo.dll on Linux. It exports the five functions that Common.cs calls, with the
 * UTF-16 strings that the C# side passes and reads, and hands each call on to Debian's libmediainfo
 * (libmediainfo.so.0) through its UTF-8 functions. libmediainfo is opened with RTLD_LOCAL and
 * RTLD_DEEPBIND, because Mono loads this file with RTLD_GLOBAL: linked directly, libmediainfo's own
 * calls of MediaInfo_* would land in the exports below.
 */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned short utf16;

typedef struct {
    void  *handle;
    utf16 *text;
} Info;

static void *(*New)(void);
static size_t (*Open)(void *, const char *);
static const char *(*Inform)(void *, size_t);
static void (*Close)(void *);
static void (*Delete)(void *);

static int Load(void)
{
    static void *library;
    if (library == NULL) {
        void *lib = dlopen("libmediainfo.so.0", RTLD_NOW | RTLD_LOCAL | RTLD_DEEPBIND);
        size_t (*Option)(void *, const char *, const char *);
        if (lib == NULL)
            return 0;
        *(void **) &New = dlsym(lib, "MediaInfoA_New");
        *(void **) &Open = dlsym(lib, "MediaInfoA_Open");
        *(void **) &Inform = dlsym(lib, "MediaInfoA_Inform");
        *(void **) &Close = dlsym(lib, "MediaInfoA_Close");
        *(void **) &Delete = dlsym(lib, "MediaInfoA_Delete");
        *(void **) &Option = dlsym(lib, "MediaInfoA_Option");
        if (!New || !Open || !Inform || !Close || !Delete || !Option)
            return 0;
        /* The narrow functions take and give the locale's bytes unless told UTF-8. */
        Option(NULL, "CharSet", "UTF-8");
        library = lib;
    }
    return 1;
}

/* UTF-16 to UTF-8; a lone surrogate becomes U+FFFD. */
static char *ToUtf8(const utf16 *s)
{
    size_t n = 0, i;
    char *out, *p;
    while (s[n])
        n++;
    p = out = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        unsigned long c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        if (c < 0x80) {
            *p++ = (char) c;
        } else if (c < 0x800) {
            *p++ = (char) (0xC0 | (c >> 6));
            *p++ = (char) (0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char) (0xE0 | (c >> 12));
            *p++ = (char) (0x80 | ((c >> 6) & 0x3F));
            *p++ = (char) (0x80 | (c & 0x3F));
        } else {
            *p++ = (char) (0xF0 | (c >> 18));
            *p++ = (char) (0x80 | ((c >> 12) & 0x3F));
            *p++ = (char) (0x80 | ((c >> 6) & 0x3F));
            *p++ = (char) (0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* UTF-8 to UTF-16; a malformed byte becomes U+FFFD. */
static utf16 *ToUtf16(const char *text)
{
    const unsigned char *s = (const unsigned char *) text;
    size_t n = strlen(text);
    utf16 *out = malloc((n + 1) * sizeof(utf16)), *p = out;
    while (*s) {
        unsigned long c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (c >= 0x80 && more == 0) {
            c = 0xFFFD;
        } else if (more) {
            c &= 0x3F >> more;
            while (more-- && (*s & 0xC0) == 0x80)
                c = (c << 6) | (*s++ & 0x3F);
            if (more >= 0)
                c = 0xFFFD;
        }
        if (c >= 0x10000) {
            *p++ = (utf16) (0xD800 + ((c - 0x10000) >> 10));
            *p++ = (utf16) (0xDC00 + ((c - 0x10000) & 0x3FF));
        } else {
            *p++ = (utf16) c;
        }
    }
    *p = 0;
    return out;
}

void *MediaInfo_New(void)
{
    Info *info;
    void *handle;
    if (!Load() || (handle = New()) == NULL)
        return NULL;
    info = calloc(1, sizeof(Info));
    info->handle = handle;
    return info;
}

int MediaInfo_Open(Info *info, const utf16 *path)
{
    char *name = ToUtf8(path);
    int result = (int) Open(info->handle, name);
    free(name);
    return result;
}

/* The text stays valid until the next call of Inform or Delete on the same handle. */
const utf16 *MediaInfo_Inform(Info *info, size_t reserved)
{
    const char *text = Inform(info->handle, reserved);
    free(info->text);
    info->text = ToUtf16(text ? text : "");
    return info->text;
}

void MediaInfo_Close(Info *info)
{
    Close(info->handle);
}

void MediaInfo_Delete(Info *info)
{
    Delete(info->handle);
    free(info->text);
    free(info);
}
