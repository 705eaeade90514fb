/*
 * Stand-in for the Windows kernel32 functions that the project imports (DllImport "kernel32"),
 * built by setup.sh as a shared library and mapped to "kernel32" with a Mono dllmap in each
 * assembly's .config. INI files: GetPrivateProfileString, WritePrivateProfileString, with
 * Windows' meaning for a section and key (names match case-insensitively, values are trimmed).
 * Paths with backslashes are read with slashes.
 * Processes (001 ElviRio): WinExec, CreateProcess, WaitForInputIdle, CloseHandle. A command line
 * runs through /bin/sh (backslashes read as slashes) in a process of its own, not waited for;
 * a process handle is its pid, and there is no input queue to wait for.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

#define LINE_MAX_LEN 4096

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

static char *unix_path(const char *path)
{
    char *copy = strdup(path), *p;
    for (p = copy; *p; p++)
        if (*p == '\\')
            *p = '/';
    return copy;
}

/* If line is "[name]", copies name into out and returns 1. */
static int section_name(char *line, char *out)
{
    char *s = trim(line), *close;
    if (*s != '[' || !(close = strchr(s, ']')))
        return 0;
    *close = '\0';
    strcpy(out, trim(s + 1));
    return 1;
}

/* If line is "key=value", returns the trimmed key and sets *value. */
static char *key_value(char *line, char **value)
{
    char *eq = strchr(line, '=');
    if (!eq)
        return NULL;
    *eq = '\0';
    *value = trim(eq + 1);
    return trim(line);
}

static int copy_out(const char *value, char *ret, int size)
{
    int n = (int)strlen(value);
    if (size <= 0)
        return 0;
    if (n > size - 1)
        n = size - 1;
    memcpy(ret, value, n);
    ret[n] = '\0';
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char line[LINE_MAX_LEN], name[LINE_MAX_LEN], *path = unix_path(file), *k, *v;
    int in_section = 0, n;
    FILE *f = fopen(path, "r");
    free(path);
    if (f) {
        while (fgets(line, sizeof line, f)) {
            line[strcspn(line, "\r\n")] = '\0';
            if (section_name(line, name)) {
                in_section = strcasecmp(name, section) == 0;
                continue;
            }
            if (in_section && (k = key_value(line, &v)) && strcasecmp(k, key) == 0) {
                n = (int)strlen(v);
                if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) {
                    v[n - 1] = '\0';
                    v++;
                }
                fclose(f);
                return copy_out(v, ret, size);
            }
        }
        fclose(f);
    }
    return copy_out(def ? def : "", ret, size);
}

/* Sets key in section (a NULL value removes the key), keeping every other line as it was. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char line[LINE_MAX_LEN], copy[LINE_MAX_LEN], name[LINE_MAX_LEN], *path = unix_path(file), *k, *v;
    char *out = NULL;
    size_t out_len = 0;
    int in_section = 0, found_section = 0, done = 0;
    FILE *mem = open_memstream(&out, &out_len), *f = fopen(path, "r");

    if (f) {
        while (fgets(line, sizeof line, f)) {
            strcpy(copy, line);
            copy[strcspn(copy, "\r\n")] = '\0';
            if (section_name(copy, name)) {
                if (in_section && !done && value) {
                    fprintf(mem, "%s=%s\n", key, value);
                    done = 1;
                }
                in_section = strcasecmp(name, section) == 0;
                found_section |= in_section;
            } else if (in_section && !done && (k = key_value(copy, &v)) && strcasecmp(k, key) == 0) {
                if (value)
                    fprintf(mem, "%s=%s\n", key, value);
                done = 1;
                continue;
            }
            fputs(line, mem);
        }
        fclose(f);
    }
    if (!done && value) {
        if (!found_section)
            fprintf(mem, "[%s]\n", section);
        fprintf(mem, "%s=%s\n", key, value);
    }
    fclose(mem);
    f = fopen(path, "w");
    free(path);
    if (f) {
        fwrite(out, 1, out_len, f);
        fclose(f);
    }
    free(out);
    return f != NULL;
}

/* Starts cmdline in a grandchild (so no zombie is left) in dir, if given; returns its pid or -1. */
static pid_t spawn(const char *cmdline, const char *dir)
{
    char *cmd = unix_path(cmdline), *cwd = dir ? unix_path(dir) : NULL;
    pid_t pid = -1, child;
    int fds[2];
    if (pipe(fds) == 0) {
        child = fork();
        if (child == 0) {
            pid_t grandchild = fork();
            if (grandchild == 0) {
                close(fds[0]);
                close(fds[1]);
                setsid();
                if (cwd && chdir(cwd) != 0)
                    _exit(127);
                execl("/bin/sh", "sh", "-c", cmd, (char *)NULL);
                _exit(127);
            }
            if (write(fds[1], &grandchild, sizeof grandchild) != sizeof grandchild)
                _exit(1);
            _exit(0);
        }
        close(fds[1]);
        if (child > 0) {
            if (read(fds[0], &pid, sizeof pid) != sizeof pid)
                pid = -1;
            waitpid(child, NULL, 0);
        }
        close(fds[0]);
    }
    free(cmd);
    free(cwd);
    return pid;
}

/* Above 31 when started, as Windows answers; 2 (file not found) when not. */
unsigned int WinExec(const char *cmdline, unsigned int show)
{
    (void)show;
    return spawn(cmdline, NULL) > 0 ? 33 : 2;
}

typedef struct {
    void *hProcess;
    void *hThread;
    uint32_t dwProcessId;
    uint32_t dwThreadId;
} PROCESS_INFORMATION;

int CreateProcess(const char *app, const char *cmdline, void *pattr, void *tattr, int inherit,
                  unsigned int flags, void *env, const char *dir, void *si, PROCESS_INFORMATION *pi)
{
    pid_t pid = spawn(cmdline ? cmdline : app, dir);
    (void)pattr; (void)tattr; (void)inherit; (void)flags; (void)env; (void)si;
    if (pid <= 0)
        return 0;
    pi->hProcess = (void *)(intptr_t)pid;
    pi->hThread = (void *)(intptr_t)pid;
    pi->dwProcessId = (uint32_t)pid;
    pi->dwThreadId = (uint32_t)pid;
    return 1;
}

unsigned int WaitForInputIdle(void *process, unsigned int ms)
{
    (void)process; (void)ms;
    return 0;
}

int CloseHandle(void *handle)
{
    (void)handle;
    return 1;
}
