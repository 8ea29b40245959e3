/* Stand-in for kernel32's MoveFileEx, the one kernel32 function of 038 (FileDownloadInfo, moving a
 * finished download from its .$tmp name) that Mono does not have: renames the file; an existing target
 * is replaced only with MOVEFILE_REPLACE_EXISTING (1). Windows takes '\' as a path separator: so does this.
 * Answers nonzero on success, 0 on failure, as the Windows function does. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static char *path(const char *s)
{
    char *p = strdup(s), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

__attribute__((visibility("default"))) int MoveFileEx(const char *from, const char *to, int flags)
{
    char *f = path(from), *t = path(to);
    int ok = ((flags & 1) || access(t, F_OK) != 0) && rename(f, t) == 0;
    free(f);
    free(t);
    return ok;
}
