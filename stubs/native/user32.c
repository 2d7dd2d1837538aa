// Stands in for the three user32.dll calls of the companion: key state and the foreground window's process.
// USER32_STUB_KEYS names a file listing the virtual key codes held down now (decimal or 0x hex, whitespace-separated).
// USER32_STUB_FOREGROUND names a file holding the process id that owns the foreground window (absent/0: none);
// the window handle is that process id.
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static long read_first(const char *variable, long wanted)
{
    const char *path = getenv(variable);
    FILE *file;
    long value = 0;
    if (path == NULL || (file = fopen(path, "r")) == NULL)
        return 0;
    while (fscanf(file, "%li", &value) == 1 && wanted >= 0 && value != wanted)
        ;
    fclose(file);
    return value;
}

short GetAsyncKeyState(int virtualKeyCode)
{
    return read_first("USER32_STUB_KEYS", virtualKeyCode) == virtualKeyCode && virtualKeyCode != 0 ? (short)0x8000 : 0;
}

void *GetForegroundWindow(void)
{
    return (void *)(intptr_t)read_first("USER32_STUB_FOREGROUND", -1);
}

uint32_t GetWindowThreadProcessId(void *windowHandle, uint32_t *processId)
{
    uint32_t id = (uint32_t)(intptr_t)windowHandle;
    if (processId != NULL)
        *processId = id;
    return id;
}
