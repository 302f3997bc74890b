/* Stand-in for Windows' kernel32, built as libkernel32.so for Mono on Linux.
 * Only the four functions that the Win32 class in Program.cs declares. */
#include <dlfcn.h>
#include <errno.h>
#include <iconv.h>
#include <stdio.h>
#include <string.h>
#include <uchar.h>
#include <unistd.h>

#define ERROR_MOD_NOT_FOUND 126
#define ERROR_BAD_EXE_FORMAT 193

static char dll_directory[4096];

/* The path comes as UTF-16 (CharSet.Unicode); it is kept as UTF-8. */
int SetDllDirectory(const char16_t *path)
{
    size_t in = 0, out = sizeof dll_directory - 1;
    while (path[in])
        in++;
    in *= sizeof *path;
    char *from = (char *)path, *to = dll_directory;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &from, &in, &to, &out);
    iconv_close(cd);
    *to = '\0';
    return 1;
}

/* The name comes as UTF-8; a name without a '/' is looked for in the DLL directory. */
void *LoadLibrary(const char *name)
{
    char path[8192];
    if (!strchr(name, '/') && dll_directory[0])
        snprintf(path, sizeof path, "%s/%s", dll_directory, name);
    else
        snprintf(path, sizeof path, "%s", name);
    void *module = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    if (!module)
        errno = access(path, F_OK) == 0 ? ERROR_BAD_EXE_FORMAT : ERROR_MOD_NOT_FOUND;
    return module;
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
