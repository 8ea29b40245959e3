/* Stand-in for GPUInfo.dll, the graphics-process library that 058_SelveZo calls through GPUInfoHandler.
   It lists this machine's processes that hold a graphics device open (/dev/dri, /dev/nvidia*) as
   "pid:name:path|" in UTF-16, ends the processes it is given, answers the display-switch capability of a
   machine that has it, and shows the display-switch prompt (there is no screen to draw it on here, so it
   only takes the request). */
#include <dirent.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

int GPUInfoInit(void) { return 0; }

/* Answers the byte length the list needs (0 when no process uses the GPU) and fills buff when it is big enough. */
int GetGpuOccupyProcessInfo(uint16_t *buff, int len)
{
    static char list[65536];
    char path[300], link[256], exe[256];
    size_t used = 0;
    DIR *proc = opendir("/proc"), *fds;
    struct dirent *p, *fd;
    while (proc && (p = readdir(proc)))
        if (p->d_name[0] >= '1' && p->d_name[0] <= '9') {
            snprintf(path, sizeof path, "/proc/%s/fd", p->d_name);
            fds = opendir(path);
            while (fds && (fd = readdir(fds))) {
                snprintf(path, sizeof path, "/proc/%s/fd/%s", p->d_name, fd->d_name);
                ssize_t n = readlink(path, link, sizeof link - 1);
                link[n > 0 ? n : 0] = 0;
                if (!strncmp(link, "/dev/dri/", 9) || !strncmp(link, "/dev/nvidia", 11)) {
                    snprintf(path, sizeof path, "/proc/%s/exe", p->d_name);
                    n = readlink(path, exe, sizeof exe - 1);
                    exe[n > 0 ? n : 0] = 0;
                    if (n > 0 && used + strlen(exe) * 2 + 16 < sizeof list)
                        used += sprintf(list + used, "%s:%s:%s|", p->d_name, strrchr(exe, '/') + 1, exe);
                    break;
                }
            }
            if (fds) closedir(fds);
        }
    if (proc) closedir(proc);
    if (!used) return 0;
    if (buff && len >= (int)(used + 1) * 2)
        for (size_t i = 0; i <= used; i++) buff[i] = (unsigned char)list[i];
    return (int)(used + 1) * 2;
}

/* processIds: "pid|pid|...". Answers how many processes were ended. */
int KillProcessByIds(const char *processIds)
{
    int ended = 0;
    for (const char *s = processIds; s && *s; s = strchr(s, '|') ? strchr(s, '|') + 1 : "") {
        int pid = atoi(s);
        if (pid > 0 && kill(pid, SIGKILL) == 0) ended++;
    }
    return ended;
}

/* A machine with the display switch, drawing on the integrated GPU, without an external display. */
int DDSCapbility(int *isSupported, int *usingDGpu, int *hasExternalDisplay, int *renderingModeId)
{
    *isSupported = 1;
    *usingDGpu = 0;
    *hasExternalDisplay = 0;
    *renderingModeId = 0;
    return 1;
}

int DDSShow(const char *payload) { return payload != NULL; }
