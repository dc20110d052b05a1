/* Stand-in for Windows' kernel32 on Linux: the three functions that MonS3APIDataMain imports to
   load the native API library at run time, handed on to dlopen, dlsym and dlclose. Built as
   libKernel32.dll.so and libkernel32.dll.so, the names .NET looks for on Linux. */
#include <dlfcn.h>

void *LoadLibrary(const char *fileName) { return dlopen(fileName, RTLD_NOW | RTLD_LOCAL); }

void *GetProcAddress(void *module, const char *procName) { return dlsym(module, procName); }

int FreeLibrary(void *module) { return dlclose(module) == 0; }
