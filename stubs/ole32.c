/*
 * Stand-in for Windows' ole32.dll (CoCreateInstance) and the Core Audio objects behind
 * MMDeviceEnumerator: the default output device and its audio sessions. Not the real audio
 * service: the sessions live in the plain text file that OTHERHAMUTE_SESSIONS names, one line a
 * session:
 *     <process id> <instance id> <mute 0|1> <volume 0.0-1.0>
 * process id 0 being the system-sounds session. Lines starting with '#' and the "foreground"
 * line (read by libuser32) are kept as they are. The file is read when the sessions are
 * enumerated and written back on every SetMute and SetMasterVolume.
 * Built as libole32.so; vtables follow Windows' method order.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stddef.h>
#include <stdint.h>
#include <pthread.h>
#include <unistd.h>

#ifdef __i386__
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID CLSID_MMDeviceEnumerator = {0xBCDE0395, 0xE52F, 0x467C, {0x8E, 0x3D, 0xC4, 0x57, 0x92, 0x91, 0x69, 0x2E}};
static const GUID IID_IMMDeviceEnumerator = {0xA95664D2, 0x9614, 0x4F35, {0xA7, 0x46, 0xDE, 0x8D, 0xB6, 0x36, 0x17, 0xE6}};
static const GUID IID_IMMDevice = {0xD666063F, 0x1587, 0x4E43, {0x81, 0xF1, 0xB9, 0x48, 0xE8, 0x07, 0x36, 0x3F}};
static const GUID IID_IAudioSessionManager2 = {0x77AA99A0, 0x1BD6, 0x484F, {0x8B, 0xC7, 0x2C, 0x65, 0x4C, 0x9A, 0x9B, 0x6F}};
static const GUID IID_IAudioSessionEnumerator = {0xE2F5BB11, 0x0570, 0x40CA, {0xAC, 0xDD, 0x3A, 0xA0, 0x12, 0x77, 0xDE, 0xE8}};
static const GUID IID_IAudioSessionControl = {0xF4B1A599, 0x7266, 0x4319, {0xA8, 0xCA, 0xE7, 0x0A, 0xCB, 0x11, 0xE8, 0xCD}};
static const GUID IID_IAudioSessionControl2 = {0xBFB7FF88, 0x7239, 0x4FC9, {0x8F, 0xA2, 0x07, 0xC9, 0x50, 0xBE, 0x9C, 0x6D}};
static const GUID IID_ISimpleAudioVolume = {0x87CE5498, 0x68D6, 0x44E5, {0x92, 0x15, 0x6D, 0xA4, 0x7E, 0xF8, 0x83, 0xD8}};

typedef void *Method;

/* One object type serves the device enumerator, the device, the session manager and the session
 * enumerator: each answers IUnknown and its own interface. */
typedef struct Session Session;
typedef struct Object {
    const Method *vtbl;
    long refs;
    const GUID *iid;
    int count;           /* session enumerator only */
    Session **sessions;
} Object;

/* A session answers IAudioSessionControl(2) through ctl and ISimpleAudioVolume through vol. */
struct Session {
    const Method *ctl;
    const Method *vol;
    long refs;
    unsigned pid;
    char id[128];
    int mute;
    float volume;
};

static int same(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }
static HRESULT WINAPI not_implemented(void *self) { (void)self; return E_NOTIMPL; }

/* --- the sessions file --- */

static char *read_file(const char *path)
{
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(n + 1);
    text[fread(text, 1, n, f)] = 0;
    fclose(f);
    return text;
}

static int parse_session(const char *line, Session *s)
{
    return line[0] != '#' && sscanf(line, "%u %127s %d %f", &s->pid, s->id, &s->mute, &s->volume) == 4;
}

static pthread_mutex_t file_lock = PTHREAD_MUTEX_INITIALIZER;

/* Rewrites the mute or the volume of this session's line, keeping everything else; the new file
 * replaces the old whole, so a reader never sees it half written. */
static void write_session(const Session *s, int is_mute)
{
    const char *path = getenv("OTHERHAMUTE_SESSIONS");
    pthread_mutex_lock(&file_lock);
    char *text = read_file(path);
    char tmp[4096], *rest;
    snprintf(tmp, sizeof tmp, "%s.%d.tmp", path, (int)getpid());
    FILE *f = text ? fopen(tmp, "wb") : NULL;
    for (char *line = f ? strtok_r(text, "\n", &rest) : NULL; line; line = strtok_r(NULL, "\n", &rest)) {
        Session old;
        if (parse_session(line, &old) && strcmp(old.id, s->id) == 0)
            fprintf(f, "%u %s %d %.2f\n", old.pid, old.id, is_mute ? s->mute : old.mute, is_mute ? old.volume : s->volume);
        else
            fprintf(f, "%s\n", line);
    }
    if (f) {
        fclose(f);
        rename(tmp, path);
    }
    free(text);
    pthread_mutex_unlock(&file_lock);
}

/* --- sessions --- */

static Session *from_vol(void *self) { return (Session *)((char *)self - offsetof(Session, vol)); }

static HRESULT WINAPI session_query(Session *s, const GUID *riid, void **ppv)
{
    if (!ppv) return E_POINTER;
    if (same(riid, &IID_IUnknown) || same(riid, &IID_IAudioSessionControl) || same(riid, &IID_IAudioSessionControl2))
        *ppv = &s->ctl;
    else if (same(riid, &IID_ISimpleAudioVolume))
        *ppv = &s->vol;
    else {
        *ppv = NULL;
        return E_NOINTERFACE;
    }
    s->refs++;
    return S_OK;
}

static unsigned long WINAPI session_addref(Session *s) { return ++s->refs; }

static unsigned long WINAPI session_release(Session *s)
{
    long refs = --s->refs;
    if (refs == 0) free(s);
    return refs;
}

static HRESULT WINAPI ctl_instance_id(Session *s, uint16_t **ret)
{
    size_t n = strlen(s->id);
    uint16_t *w = malloc((n + 1) * sizeof *w);
    for (size_t i = 0; i <= n; i++) w[i] = (unsigned char)s->id[i];
    *ret = w;
    return S_OK;
}

static HRESULT WINAPI ctl_process_id(Session *s, uint32_t *ret) { *ret = s->pid; return S_OK; }
static HRESULT WINAPI ctl_is_system_sounds(Session *s) { return s->pid == 0 ? S_OK : S_FALSE; }

static const Method session_ctl_vtbl[] = {
    session_query, session_addref, session_release,
    /* IAudioSessionControl */
    not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
    not_implemented, not_implemented, not_implemented, not_implemented,
    /* IAudioSessionControl2 */
    not_implemented, ctl_instance_id, ctl_process_id, ctl_is_system_sounds, not_implemented,
};

static HRESULT WINAPI vol_query(void *self, const GUID *riid, void **ppv) { return session_query(from_vol(self), riid, ppv); }
static unsigned long WINAPI vol_addref(void *self) { return session_addref(from_vol(self)); }
static unsigned long WINAPI vol_release(void *self) { return session_release(from_vol(self)); }

static HRESULT WINAPI vol_set_master(void *self, float level, const GUID *context)
{
    (void)context;
    if (level < 0.0f || level > 1.0f) return E_INVALIDARG;
    from_vol(self)->volume = level;
    write_session(from_vol(self), 0);
    return S_OK;
}

static HRESULT WINAPI vol_get_master(void *self, float *level) { *level = from_vol(self)->volume; return S_OK; }

static HRESULT WINAPI vol_set_mute(void *self, int mute, const GUID *context)
{
    (void)context;
    from_vol(self)->mute = mute != 0;
    write_session(from_vol(self), 1);
    return S_OK;
}

static HRESULT WINAPI vol_get_mute(void *self, int *mute) { *mute = from_vol(self)->mute; return S_OK; }

static const Method session_vol_vtbl[] = {
    vol_query, vol_addref, vol_release, vol_set_master, vol_get_master, vol_set_mute, vol_get_mute,
};

/* --- enumerator, device, manager, session enumerator --- */

static HRESULT WINAPI object_query(Object *o, const GUID *riid, void **ppv)
{
    if (!ppv) return E_POINTER;
    if (!same(riid, &IID_IUnknown) && !same(riid, o->iid)) {
        *ppv = NULL;
        return E_NOINTERFACE;
    }
    o->refs++;
    *ppv = o;
    return S_OK;
}

static unsigned long WINAPI object_addref(Object *o) { return ++o->refs; }

static unsigned long WINAPI object_release(Object *o)
{
    long refs = --o->refs;
    if (refs == 0) {
        for (int i = 0; i < o->count; i++) session_release(o->sessions[i]);
        free(o->sessions);
        free(o);
    }
    return refs;
}

static Object *new_object(const Method *vtbl, const GUID *iid)
{
    Object *o = calloc(1, sizeof *o);
    o->vtbl = vtbl;
    o->refs = 1;
    o->iid = iid;
    return o;
}

static HRESULT WINAPI sessions_count(Object *o, int *count) { *count = o->count; return S_OK; }

static HRESULT WINAPI sessions_get(Object *o, int index, void **session)
{
    if (index < 0 || index >= o->count) return E_INVALIDARG;
    session_addref(o->sessions[index]);
    *session = &o->sessions[index]->ctl;
    return S_OK;
}

static const Method session_enumerator_vtbl[] = {
    object_query, object_addref, object_release, sessions_count, sessions_get,
};

static HRESULT WINAPI manager_session_enumerator(Object *o, Object **ret)
{
    (void)o;
    Object *e = new_object(session_enumerator_vtbl, &IID_IAudioSessionEnumerator);
    char *text = read_file(getenv("OTHERHAMUTE_SESSIONS")), *rest;
    for (char *line = text ? strtok_r(text, "\n", &rest) : NULL; line; line = strtok_r(NULL, "\n", &rest)) {
        Session s = {session_ctl_vtbl, session_vol_vtbl, 1};
        if (!parse_session(line, &s)) continue;
        e->sessions = realloc(e->sessions, (e->count + 1) * sizeof *e->sessions);
        e->sessions[e->count] = malloc(sizeof s);
        *e->sessions[e->count++] = s;
    }
    free(text);
    *ret = e;
    return S_OK;
}

static const Method manager_vtbl[] = {
    object_query, object_addref, object_release,
    not_implemented, not_implemented,   /* IAudioSessionManager */
    manager_session_enumerator,
};

static HRESULT WINAPI device_activate(Object *o, const GUID *iid, uint32_t context, void *params, void **ret)
{
    (void)o; (void)context; (void)params;
    if (!same(iid, &IID_IAudioSessionManager2)) return E_NOINTERFACE;
    *ret = new_object(manager_vtbl, &IID_IAudioSessionManager2);
    return S_OK;
}

static const Method device_vtbl[] = { object_query, object_addref, object_release, device_activate };

static HRESULT WINAPI enumerator_default_endpoint(Object *o, int flow, int role, void **ret)
{
    (void)o; (void)flow; (void)role;
    *ret = new_object(device_vtbl, &IID_IMMDevice);
    return S_OK;
}

static const Method device_enumerator_vtbl[] = {
    object_query, object_addref, object_release, not_implemented, enumerator_default_endpoint,
};

HRESULT WINAPI CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *riid, void **ppv)
{
    (void)outer; (void)context;
    if (!same(clsid, &CLSID_MMDeviceEnumerator)) return REGDB_E_CLASSNOTREG;
    Object *o = new_object(device_enumerator_vtbl, &IID_IMMDeviceEnumerator);
    HRESULT hr = object_query(o, riid, ppv);
    object_release(o);
    return hr;
}
