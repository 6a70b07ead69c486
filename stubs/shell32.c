/* Stand-in for Windows' shell32.dll, built as libshell32.so beside the program, which Mono loads
   for "shell32.dll". SHGetFolderPath knows the common desktop only: $PUBLIC/Desktop. */
#include <stdio.h>
#include <stdlib.h>

#define CSIDL_COMMON_DESKTOPDIRECTORY 0x19
#define MAX_PATH 260
#define E_FAIL ((int)0x80004005)

int SHGetFolderPath(void *owner, int folder, void *token, unsigned flags, char *path)
{
    const char *pub = getenv("PUBLIC");
    if (folder != CSIDL_COMMON_DESKTOPDIRECTORY || pub == NULL)
        return E_FAIL;
    snprintf(path, MAX_PATH, "%s/Desktop", pub);
    return 0;
}
