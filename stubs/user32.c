/*
 * Stand-in for Windows' user32.dll: the foreground window, for a machine with no Windows shell.
 * The foreground process id is read from the line "foreground <process id>" of the sessions file
 * that OTHERHAMUTE_SESSIONS names (see ole32.c), so editing that line moves the foreground. A
 * window handle here is its process id; FindWindow and GetDesktopWindow find no window.
 * Built as libuser32.so.
 */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>

#ifdef __i386__
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif

void *WINAPI GetForegroundWindow(void)
{
    const char *path = getenv("OTHERHAMUTE_SESSIONS");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[512];
    unsigned pid = 0;
    while (f && fgets(line, sizeof line, f))
        if (sscanf(line, "foreground %u", &pid) == 1) break;
    if (f) fclose(f);
    return (void *)(uintptr_t)pid;
}

int32_t WINAPI GetWindowThreadProcessId(void *hwnd, uint32_t *pid)
{
    if (pid) *pid = (uint32_t)(uintptr_t)hwnd;
    return (int32_t)(uintptr_t)hwnd;
}

void *WINAPI FindWindow(const char *class_name, const char *window_name)
{
    (void)class_name; (void)window_name;
    return NULL;
}

void *WINAPI GetDesktopWindow(void)
{
    return NULL;
}
