/* Native stand-in for 004's Wi-Fi engine SESmartWireless.dll (x86 and "arm64", the name a 64-bit
 * process loads): the exports the add-in calls. It plays a Wi-Fi card that is present and healthy.
 * State: auto repair "F3001" (1 on, 0 off) and the access-point switch "F30014" (2 open, 1 closed),
 * both off at start; the set_ actions keep the values of their JSON data and answer 1 (applied),
 * get_wl answers them with 0, SWGetRepairStatus answers auto repair (no repair was ever needed, so
 * the count is 0). SWStartManualRepair runs the six checks, telling the registered callback each
 * step as started (1) and passed (2). get_wifilist asks the add-in's callback for the scan data
 * ("ask_wifidata", strings in UTF-16) and answers what it gets. Each action is told to the log
 * callback. StartExe starts the program at the path. */
#define _GNU_SOURCE
#include <iconv.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef unsigned short u16;
typedef void (*step_cb)(int type, int value);
typedef void (*log_cb)(const char *log);
typedef int (*se_cb)(const u16 *module, const u16 *action, const u16 *data, u16 **response, int len);

static step_cb steps;
static log_cb logs;
static se_cb engine;
static char module[16];
static int auto_repair, ap_switch = 1;

static char *conv(const char *to, const char *from, const char *in, size_t n)
{
    size_t room = n * 2;
    char *r = calloc(1, room + 4), *o = r, *i = (char *)in;
    iconv_t cd = iconv_open(to, from);
    iconv(cd, &i, &n, &o, &room);
    iconv_close(cd);
    return r;
}

static u16 *wide(const char *s) { return (u16 *)conv("UTF-16LE", "UTF-8", s, strlen(s)); }

static void take(const char *p, const char *k, int *v)
{
    for (p = p ? strstr(p, k) : 0; p; p = strstr(p + 1, k)) {
        const char *q = p + strlen(k);
        while (*q == ' ' || *q == ':') q++;
        if (*q == '-' || (*q >= '0' && *q <= '9')) *v = atoi(q);
    }
}

int SWRegisterCallback(step_cb cb) { steps = cb; return 0; }
int SWRegisterLogCallback(log_cb cb) { logs = cb; return 0; }
int SWGetRepairStatus(int *status, int *count) { *status = auto_repair; *count = 0; return 0; }
int SWUnlock(void) { return 0; }
int SWUnDoRepair(int step, int val) { return 0; }

int SWStartManualRepair(void)
{
    for (int step = 0; step <= 5; step++)
        for (int value = 1; steps && value <= 2; value++) steps(step, value);
    return 0;
}

int se_plugin_init(const char *strmodule, se_cb cb)
{
    snprintf(module, sizeof module, "%s", strmodule ? strmodule : "");
    engine = cb;
    return 0;
}

int se_plugin_action(const char *action, const char *param, char **response)
{
    char reply[96], line[1024];
    int rc = 0;
    if (!strncmp(action, "set_", 4)) {
        take(param, "\"F3001\"", &auto_repair);
        take(param, "\"F30014\"", &ap_switch);
        rc = 1;
    }
    snprintf(reply, sizeof reply, "{\"error_code\":0,\"F3001\":%d,\"F30014\":%d}", auto_repair, ap_switch);
    char *r = strdup(reply);
    if (!strcmp(action, "get_wifilist")) {
        u16 *m = wide(module), *a = wide("ask_wifidata"), *d = wide(param ? param : ""), *got = 0;
        size_t n = 0;
        rc = engine ? engine(m, a, d, &got, 65536) : -1;
        while (got && got[n]) n++;
        free(r);
        r = rc == 0 && got ? conv("UTF-8", "UTF-16LE", (char *)got, n * 2) : strdup("");
        free(m), free(a), free(d);
    }
    snprintf(line, sizeof line, "%s %s -> %d", action, param ? param : "", rc);
    if (logs) logs(line);
    if (response) free(*response), *response = r; else free(r);
    return rc;
}

int StartExe(const char *path)
{
    char p[4096], *argv[] = {p, 0};
    pid_t pid;
    snprintf(p, sizeof p, "%s", path);
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    return posix_spawn(&pid, p, 0, 0, argv, environ) ? -1 : 0;
}
