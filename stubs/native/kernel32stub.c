/* Stand-in for the two Windows loader calls that the plug-in imports from kernel32.dll
   (SetDllDirectory, LoadLibrary), reached on Mono through CurveTools.dll.config. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>

static char dll_directory[4096];

/* Keeps the directory (UTF-16 from the caller) as the one later loads are relative to. */
int SetDllDirectoryW(const uint16_t *path)
{
    size_t n = 0;
    if (path)
        for (; path[n] && n + 1 < sizeof dll_directory; n++)
            dll_directory[n] = path[n] < 128 ? (char)path[n] : '?';
    dll_directory[n] = 0;
    return 1;
}

void *LoadLibrary(const char *name)
{
    char full[8192];
    if (name[0] != '/' && dll_directory[0])
    {
        snprintf(full, sizeof full, "%s/%s", dll_directory, name);
        name = full;
    }
    return dlopen(name, RTLD_NOW);
}
