/* Stand-in for Windows path handling: the program names its files with '\' (data\game.dat),
 * which Windows takes as a separator and Linux does not. Preloaded (LD_PRELOAD) into the
 * program and the tests, this library turns '\' into '/' in the paths handed to the C
 * library's file calls, so a game folder holds real folders (data/, sound/ ...) as on Windows. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <dirent.h>
#include <fcntl.h>
#include <limits.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *fix(const char *path, char *buf)
{
    if (path == NULL || strchr(path, '\\') == NULL || strlen(path) >= PATH_MAX)
        return path;
    char *d = buf;
    for (const char *s = path; *s; s++)
        *d++ = *s == '\\' ? '/' : *s;
    *d = 0;
    return buf;
}

#define NEXT(name) static __typeof__(&name) real; if (!real) real = dlsym(RTLD_NEXT, #name)

#define WRAP1(ret, name)                                            \
    ret name(const char *p) { NEXT(name); char b[PATH_MAX]; return real(fix(p, b)); }
#define WRAP2(ret, name, t2)                                        \
    ret name(const char *p, t2 a) { NEXT(name); char b[PATH_MAX]; return real(fix(p, b), a); }

WRAP2(FILE *, fopen, const char *)
WRAP2(FILE *, fopen64, const char *)
WRAP2(int, stat, struct stat *)
WRAP2(int, lstat, struct stat *)
WRAP2(int, stat64, struct stat64 *)
WRAP2(int, lstat64, struct stat64 *)
WRAP2(int, access, int)
WRAP1(int, rmdir)
WRAP1(int, unlink)
WRAP1(DIR *, opendir)

int open(const char *p, int flags, ...)
{
    NEXT(open); char b[PATH_MAX]; va_list ap; va_start(ap, flags);
    mode_t m = va_arg(ap, mode_t); va_end(ap);
    return real(fix(p, b), flags, m);
}

int open64(const char *p, int flags, ...)
{
    NEXT(open64); char b[PATH_MAX]; va_list ap; va_start(ap, flags);
    mode_t m = va_arg(ap, mode_t); va_end(ap);
    return real(fix(p, b), flags, m);
}

int rename(const char *from, const char *to)
{
    NEXT(rename); char b1[PATH_MAX], b2[PATH_MAX];
    return real(fix(from, b1), fix(to, b2));
}

/* Directory.CreateDirectory makes the missing parents of a path it splits at '/' only; for a
 * backslash path the parents are made here, as .NET does on Windows. */
int mkdir(const char *p, mode_t m)
{
    NEXT(mkdir); char b[PATH_MAX]; const char *f = fix(p, b);
    if (f == b)
        for (char *s = strchr(b + 1, '/'); s; s = strchr(s + 1, '/'))
        {
            *s = 0; real(b, m); *s = '/';
        }
    return real(f, m);
}
