/* Stand-in for lsdk.dll, the hardware-scan engine that 029 (Evritra.LdeApi.Marshal) imports: the 96
 * LSDK_* functions, all cdecl, each taking the address of the instance handle (OnFocusWindow: the handle)
 * and UTF-8 strings. It plays this machine's CPU (/proc/cpuinfo), memory (/proc/meminfo) and first disk
 * (/sys/block, its UDI the disk's WWID or serial, else its name): modules with their devices, tests and the
 * bad-sector tool as JSON for 041's models, runs an execution set on a thread with the registered
 * callbacks (each payload a JSON object with module_id, device_id, test_id, message_type and value), and
 * writes the log history (041's JsonObjects LogHistory, its header from /sys/class/dmi/id and
 * /sys/class/net) into the folder given by UpdateLogPath. A test passes when the device serves it: an
 * instruction test needs the CPU's flag, the memory test a written pattern read back (its four passes spread
 * over its estimated time), the read test and the tool the disk's sectors (a disk that can't be opened is
 * not tested); a test id the device does not list fails. */
#include <dirent.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef void (*scb)(const char *, void *);
typedef void (*ccb)(void *);
enum { INIT, LOADED, LOADFIN, UNLOADED, UNLOADFIN, AVAIL, LOADERR, SCAN, SCANFIN, PROBE, PROBEFIN, DEVTESTS, MODTESTS,
       TESTSFIN, DEVTOOLS, MODTOOLS, TOOLSFIN, EST, PREPARED, SETFIN, EXSTART, EXFIN, DSTART, DFIN, TSTART, TFIN, TPROG,
       GSTART, GFIN, OSTART, OFIN, OMSG, OPROG, LOGS, IGNORED, NONE, SLOTS };
typedef struct I { void *f[SLOTS], *c[SLOTS]; char *name, *settings, *path, *set; struct I *log, *part[5];
                   int save, tool; volatile int abort; } I;
#define X __attribute__((visibility("default")))
#define CB(n, s) X void LSDK_##n(I **h, void *f, void *c) { (*h)->f[s] = f; (*h)->c[s] = c; }
#define NEW(n) X I *LSDK_##n##_create_instance(void) { return calloc(1, sizeof(I)); } \
               X void LSDK_##n##_destroy_instance(I **h) { free(*h); }
static void sc(I *x, int s, const char *p) { if (x->f[s]) ((scb)x->f[s])(p, x->c[s]); }
static void cc(I *x, int s) { if (x->f[s]) ((ccb)x->f[s])(x->c[s]); }
static char *keep(char **to, const char *s) { free(*to); return *to = strdup(s ? s : ""); }

/* --- a few JSON readers for the payloads the client sends --- */
static const char *ws(const char *p) { while (p && *p && strchr(" \t\r\n", *p)) p++; return p; }
static const char *skip(const char *p) {
    int d = 0;
    p = ws(p);
    if (*p == '"') { for (p++; *p && *p != '"'; p++) if (*p == '\\') p++; return p + 1; }
    if (*p != '{' && *p != '[') { while (*p && !strchr(",}] \t\r\n", *p)) p++; return p; }
    do { if (*p == '"') { p = skip(p); continue; } d += (*p == '{' || *p == '[') - (*p == '}' || *p == ']'); p++; } while (d && *p);
    return p;
}
static const char *get(const char *o, const char *k) {
    for (const char *p = ws(o) && *ws(o) == '{' ? ws(ws(o) + 1) : ""; *p == '"'; ) {
        const char *key = p + 1;
        p = skip(p);
        int hit = p - key - 1 == (int)strlen(k) && !strncasecmp(key, k, strlen(k));
        p = ws(ws(p) + 1);
        if (hit) return p;
        p = ws(skip(p));
        if (*p == ',') p = ws(p + 1);
    }
    return NULL;
}
static const char *first(const char *a) { a = ws(a); return a && *a == '[' && *ws(a + 1) != ']' ? ws(a + 1) : NULL; }
static const char *next(const char *e) { e = ws(skip(e)); return *e == ',' ? ws(e + 1) : NULL; }
static char *str(const char *v, char *out) {
    int n = 0;
    if (v && *v == '"') for (v++; *v && *v != '"' && n < 127; ) out[n++] = *v++;
    out[n] = 0;
    return out;
}

/* --- the device: this machine --- */
static char version[64], cpu[128], disk[64], disk_name[128], mem[32], cores[16], disk_size[32], disk_udi[128];
static const struct T { const char *mod, *id, *name, *flag; int quick, ms; } tests[] = {
    { "13", "1", "SSE2_INSTRUCTION_TEST", "sse2", 1, 500 },
    { "13", "2", "ASIMD_INSTRUCTION_TEST", "asimd", 1, 500 },
    { "0", "1", "QUICK_RANDOM_PATTERN_TEST", NULL, 1, 2000 },
    { "1", "1", "TARGETED_READ_TEST", NULL, 1, 1000 } };
static const struct M { const char *key, *id, *name, *dev, *info, *value, *udi; } mods[] = {
    { "processor", "13", "CPU", cpu, "CORES", cores, "" }, { "memory", "0", "MEMORY", "Memory", "TOTAL", mem, "" },
    { "storage", "1", "STORAGE", disk_name, "SIZE", disk_size, disk_udi } };
static char *field(const char *file, const char *key, char *out, int n) {
    char line[4096];
    FILE *f = fopen(file, "r");
    out[0] = 0;
    while (f && fgets(line, sizeof line, f)) {
        char *v = strchr(line, ':');
        if (v && !strncmp(line, key, strlen(key))) { snprintf(out, n, "%s", v + 1 + strspn(v + 1, " \t")); out[strcspn(out, "\n")] = 0; break; }
    }
    if (f) fclose(f);
    return out;
}
/* The first line of a file under dir, "" where the machine lacks it. */
static char *line_of(const char *dir, const char *name, const char *file, char *out, int n) {
    char path[512];
    snprintf(path, sizeof path, "%s/%s%s", dir, name, file);
    FILE *f = fopen(path, "r");
    if (!f || !fgets(out, n, f)) *out = 0;
    if (f) fclose(f);
    out[strcspn(out, "\n")] = 0;
    return out;
}
static void probe(void) {
    char line[256];
    int n = 0;
    FILE *f = fopen("/proc/cpuinfo", "r");
    while (f && fgets(line, sizeof line, f)) n += !strncmp(line, "processor", 9);
    if (f) fclose(f);
    snprintf(cores, sizeof cores, "%d", n);
    if (!*field("/proc/cpuinfo", "model name", cpu, sizeof cpu)) snprintf(cpu, sizeof cpu, "Processor");
    field("/proc/meminfo", "MemTotal", mem, sizeof mem);
    DIR *d = opendir("/sys/block");
    for (struct dirent *e; d && (e = readdir(d)) && !*disk; )
        if (e->d_name[0] != '.' && strncmp(e->d_name, "loop", 4) && strncmp(e->d_name, "ram", 3) && strncmp(e->d_name, "zram", 4))
            snprintf(disk, sizeof disk, "%s", e->d_name);
    if (d) closedir(d);
    snprintf(line, sizeof line, "/sys/block/%s/device/model", disk);
    f = fopen(line, "r");
    if (!f || !fgets(disk_name, sizeof disk_name, f)) snprintf(disk_name, sizeof disk_name, "%s", disk);
    disk_name[strcspn(disk_name, "\n")] = 0;
    if (f) fclose(f);
    snprintf(line, sizeof line, "/sys/block/%s/size", disk);
    f = fopen(line, "r");
    long long sectors = 0;
    if (f) { if (fscanf(f, "%lld", &sectors) != 1) sectors = 0; fclose(f); }
    snprintf(disk_size, sizeof disk_size, "%lld", sectors * 512);
    const char *ids[] = { "/wwid", "/device/wwid", "/serial", "/device/serial" };
    for (unsigned i = 0; i < 4 && !*disk_udi; i++) line_of("/sys/block", disk, ids[i], disk_udi, sizeof disk_udi);
    if (!*disk_udi) snprintf(disk_udi, sizeof disk_udi, "%s", disk);
}
static int has(const char *name, const char *file) {
    char path[512];
    snprintf(path, sizeof path, "/sys/class/net/%s%s", name, file);
    return !access(path, F_OK);
}
/* The MAC of the first wired (an Ethernet device that is no radio) or wireless network device. */
static char *mac(int wireless, char *out, int size) {
    struct dirent **e;
    char type[16];
    int n = scandir("/sys/class/net", &e, NULL, alphasort);
    *out = 0;
    for (int i = 0; i < n; free(e[i++]))
        if (!*out && has(e[i]->d_name, "/device") && !strcmp(line_of("/sys/class/net", e[i]->d_name, "/type", type, sizeof type), "1")
            && wireless == (has(e[i]->d_name, "/wireless") || has(e[i]->d_name, "/phy80211")))
            line_of("/sys/class/net", e[i]->d_name, "/address", out, size);
    if (n >= 0) free(e);
    return out;
}
static char *module_json(const struct M *m, char *o) {
    if (!*cores) probe();
    char *p = o + sprintf(o, "{\"Id\":\"%s\",\"Name\":\"%s\",\"Devices\":[{\"Id\":\"0\",\"Name\":\"%s\",\"Infos\":[{\"Key\":\"%s\",\"Value\":\"%s\"}%s%s%s],"
                          "\"Resources\":[],\"Tools\":[%s],\"Tests\":[", m->id, m->name, m->dev, m->info, m->value,
                          *m->udi ? ",{\"Key\":\"UDI\",\"Value\":\"" : "", m->udi, *m->udi ? "\"}" : "",
                          m == mods + 2 ? "{\"Id\":\"50\",\"Name\":\"RECOVER_BAD_SECTORS\"}" : "");
    for (unsigned i = 0; i < sizeof tests / sizeof *tests; i++)
        if (!strcmp(tests[i].mod, m->id))
            p += sprintf(p, "%s{\"Id\":\"%s\",\"Name\":\"%s\",\"ShortName\":\"%s\",\"IsQuickTest\":true}", p[-1] == '[' ? "" : ",",
                         tests[i].id, tests[i].name, tests[i].name);
    strcpy(p, "]}]}");
    return o;
}
static const struct M *module(const char *key) {
    for (unsigned i = 0; i < 3; i++) if (strstr(key, mods[i].key) || !strcmp(key, mods[i].id)) return &mods[i];
    return NULL;
}

/* --- SDK, module loader, device scanner, test and tool verifiers --- */
X I *LSDK_create_instance(void) { return calloc(1, sizeof(I)); }
X void LSDK_destroy_instance(I **h) { free(*h); }
NEW(Module) NEW(SystemInfo) NEW(Test) NEW(Device) NEW(Tool) NEW(ConfigIni) NEW(Execution) NEW(LogHistory)
X void LSDK_initialize(I **h, const char *name, const char *v) { keep(&(*h)->name, name); snprintf(version, sizeof version, "%s", v); cc(*h, INIT); }
X void LSDK_uninitialize(I **h) { }
X void LSDK_SetModuleLoader(I **h, I *m) { (*h)->part[0] = m; }
X void LSDK_SetDeviceScanner(I **h, I *m) { (*h)->part[1] = m; }
X void LSDK_SetTestVerifier(I **h, I *m) { (*h)->part[2] = m; }
X void LSDK_SetToolVerifier(I **h, I *m) { (*h)->part[3] = m; }
X void LSDK_SetDiagnosticExecutor(I **h, I *m) { (*h)->part[4] = m; }
CB(onInitialize, INIT) CB(onInitializeError, IGNORED) CB(onScriptLoadError, IGNORED) CB(onScriptSaveError, IGNORED)
CB(onUninitializeError, IGNORED) CB(onAvailableScriptsError, IGNORED) CB(onDeleteScriptError, IGNORED)
X void LSDK_Module_getAvailableModules(I **h) { sc(*h, AVAIL, "[\"ldar_module_processor\",\"ldar_module_memory\",\"ldar_module_storage\"]"); }
static void each(I *x, const char *names, int ok, int err, int fin) {
    char buf[4096], name[128];
    for (const char *e = first(names); e; e = next(e)) {
        const struct M *m = module(str(e, name));
        if (m) sc(x, ok, ok == UNLOADED ? name : module_json(m, buf)); else sc(x, err, name);
    }
    cc(x, fin);
}
X void LSDK_Module_loadModules(I **h, const char *names) { each(*h, names, LOADED, LOADERR, LOADFIN); }
X void LSDK_Module_unloadModules(I **h, const char *names) { each(*h, names, UNLOADED, IGNORED, UNLOADFIN); }
X void LSDK_Module_updateSettings(I **h, const char *settings) { keep(&(*h)->settings, settings); }
CB(Module_OnGetAvailableModulesError, IGNORED) CB(Module_OnLoadModuleError, LOADERR) CB(Module_OnLoadModulesError, IGNORED)
CB(Module_OnModuleError, IGNORED) CB(Module_OnModuleNotResponsiveError, IGNORED) CB(Module_OnUnloadModuleError, IGNORED)
CB(Module_OnUpdateSettingsError, IGNORED) CB(Module_OnGetAvailableModules, AVAIL) CB(Module_OnLoadModule, LOADED)
CB(Module_OnLoadModulesFinish, LOADFIN) CB(Module_OnUnloadModulesFinish, UNLOADFIN) CB(Module_OnUnloadedModule, UNLOADED)
/* The scanner and verifiers take module ids ("13", "0", "1" or names) and answer with the same modules. */
static void ids(I *x, const char *list, int per, int modfin, int fin) {
    char buf[4096], id[128];
    for (const char *e = first(list); e; e = next(e))
        if (module(str(e, id))) { sc(x, per, module_json(module(id), buf)); sc(x, modfin, id); }
    cc(x, fin);
}
X void LSDK_Device_scanDevices(I **h, const char *list) { ids(*h, list, SCAN, NONE, SCANFIN); }
X void LSDK_Device_probeDevices(I **h, const char *list) { ids(*h, list, PROBE, NONE, PROBEFIN); }
X void LSDK_Test_getSupportedTests(I **h, const char *list) { ids(*h, list, DEVTESTS, MODTESTS, TESTSFIN); }
X void LSDK_Tool_getSupportedTools(I **h, const char *list) { ids(*h, list, DEVTOOLS, MODTOOLS, TOOLSFIN); }
CB(Device_OnModuleDeviceScan, SCAN) CB(Device_OnModuleDeviceProbeFinished, PROBE) CB(Device_OnProbeDevicesFinished, PROBEFIN)
CB(Device_OnDevicesScanFinished, SCANFIN) CB(Test_OnGetSupportedTestsFinish, TESTSFIN) CB(Test_OnModuleSupportsFinish, MODTESTS)
CB(Test_OnDeviceSupportedTests, DEVTESTS) CB(Test_OnDeviceSupportsError, IGNORED) CB(Tool_OnDeviceSupportedTools, DEVTOOLS)
CB(Tool_OnModuleSupportsFinish, MODTOOLS) CB(Tool_OnGetSupportedToolsFinish, TOOLSFIN) CB(Tool_OnDeviceSupportsError, IGNORED)
CB(ConfigIni_OnParseError, IGNORED)

/* --- log history --- */
X void LSDK_LogHistory_UpdateLogPath(I **h, const char *path) { keep(&(*h)->path, path); }
X const char *LSDK_LogHistory_GetLogPath(I **h) { return (*h)->path; }
X void LSDK_LogHistory_GetLogHistory(I **h) {
    static char all[1 << 20];
    char file[4096];
    int n = sprintf(all, "[");
    DIR *d = (*h)->path ? opendir((*h)->path) : NULL;
    for (struct dirent *e; d && (e = readdir(d)); ) {
        FILE *f = strstr(e->d_name, ".json") && snprintf(file, sizeof file, "%s/%s", (*h)->path, e->d_name) ? fopen(file, "r") : NULL;
        if (!f) continue;
        n += sprintf(all + n, n > 1 ? "," : "");
        n += fread(all + n, 1, sizeof all - n - 2, f);
        fclose(f);
    }
    if (d) closedir(d);
    strcpy(all + n, "]");
    sc(*h, LOGS, all);
}
CB(LogHistory_OnGetLogHistory, LOGS)

/* --- execution --- */
static long long ms(void) { struct timespec t; clock_gettime(CLOCK_REALTIME, &t); return t.tv_sec * 1000LL + t.tv_nsec / 1000000; }
static char *stamp(time_t t, const char *fmt, char *o) { struct tm tm; strftime(o, 64, fmt, localtime_r(&t, &tm)); return o; }
static void ev(I *x, int s, const char *m, const char *d, const char *t, const char *type, const char *value) {
    char buf[1024];
    snprintf(buf, sizeof buf, "{\"module_id\":\"%s\",\"device_id\":\"%s\",\"test_id\":\"%s\",\"message_type\":\"%s\",\"value\":%s}",
             m, d, t, type, value);
    sc(x, s, buf);
}
/* Reads the first 16 MiB of the first disk in 1 MiB steps; the sectors of a step that cannot be read
 * count as bad. -1: the disk cannot be opened, nothing was read. */
static long long read_disk(I *x, const char *m, int s, const char *t) {
    static char block[1 << 20];
    char path[96], pct[16];
    long long bad = 0;
    snprintf(path, sizeof path, "/dev/%s", disk);
    int fd = open(path, O_RDONLY);
    if (fd < 0) return -1;
    for (int i = 0; i < 16 && !x->abort; i++) {
        bad += read(fd, block, sizeof block) != sizeof block ? (long long)sizeof block / 512 : 0;
        ev(x, s, m, "0", t, s == OPROG ? "PercentageComplete" : "", (snprintf(pct, sizeof pct, "\"%d\"", (i + 1) * 100 / 16), pct));
    }
    close(fd);
    return bad;
}
static const struct T *find(const char *m, const char *t) {
    for (unsigned i = 0; i < sizeof tests / sizeof *tests; i++) if (!strcmp(tests[i].mod, m) && !strcmp(tests[i].id, t)) return &tests[i];
    return NULL;
}
static int run_test(I *x, const char *m, const char *t) {
    char flags[8192], want[32];
    const struct T *k = find(m, t);
    if (!k) return 3;
    if (k->flag) {
        if (!*field("/proc/cpuinfo", "flags", flags, sizeof flags)) field("/proc/cpuinfo", "Features", flags, sizeof flags);
        snprintf(want, sizeof want, " %s ", k->flag);
        memmove(flags + 1, flags, strlen(flags) + 1);
        flags[0] = ' ';
        strcat(flags, " ");
        ev(x, TPROG, m, "0", t, "", "\"100\"");
        return strstr(flags, want) ? 1 : 3;
    }
    if (*m == '1') { long long bad = read_disk(x, m, TPROG, t); return bad < 0 ? 7 : bad ? 3 : 1; }
    size_t n = 64 << 20, bad = 0;
    unsigned *block = malloc(n);
    long long begun = ms();
    for (int pass = 0; block && pass < 4 && !x->abort; pass++) {
        unsigned seed = 2463534242u + pass;
        for (size_t i = 0; i < n / 4; i++) block[i] = seed = seed * 1664525u + 1013904223u;
        seed = 2463534242u + pass;
        for (size_t i = 0; i < n / 4; i++) bad += block[i] != (seed = seed * 1664525u + 1013904223u);
        ev(x, TPROG, m, "0", t, "", (sprintf(want, "\"%d\"", (pass + 1) * 25), want));
        /* The passes take the test's estimated time, as the real test's do: a scan can be watched and cancelled. */
        while (!x->abort && ms() - begun < k->ms * (pass + 1) / 4) usleep(10000);
    }
    free(block);
    return block && !bad ? 1 : 3;
}
/* The more telling of two results: 7 (not executed) tells less than a pass. */
static int worse(int a, int b) { return (a == 7 ? 0 : a) >= (b == 7 ? 0 : b) ? a : b; }
static void *execute(void *arg) {
    static char log[1 << 16];
    static const char *name[] = { "", "SUCCESS", "", "FAILURE", "", "ABORTED", "", "NOT_EXECUTED" },
                      *sum[] = { "", "PASSED", "", "FAILED", "", "CANCELED", "", "NOT_APPLICABLE" };
    I *x = arg;
    char id[128], dev[128], tid[128], code[16], t0[64], t1[64], now[64], buf[256], bios[128], model[128], mtm[128], serial[128],
         wired[32], radio[32];
    time_t start = time(NULL);
    int all = 7, n = 0;
    ev(x, EXSTART, "", "", "", "", "\"\"");
    for (const char *m = first(get(x->set, "modules")); m; m = next(m)) {
        int mres = 7;
        str(get(m, "Id"), id);
        ev(x, x->tool ? GSTART : DSTART, id, "", "", "", "\"\"");
        n += sprintf(log + n, "%s{\"name\":\"%s\",\"diagnostics\":[", n ? "," : "", str(get(m, "Name"), buf));
        for (const char *d = first(get(m, "Devices")); d; d = next(d)) {
            time_t dstart = time(NULL);
            int dres = 7;
            str(get(d, "Id"), dev);
            if (x->tool) {
                for (const char *t = first(get(d, "Tools")); t; t = next(t)) {
                    str(get(t, "Id"), tid);
                    snprintf(buf, sizeof buf, "\"%s\"", str(get(d, "Name"), now));
                    ev(x, OSTART, id, dev, tid, "DeviceTypes", buf);
                    ev(x, OMSG, id, dev, tid, "StartupTimestamp", (sprintf(buf, "\"%s\"", stamp(time(NULL), "%a, %d %b %y %H:%M:%S UTC", now)), buf));
                    long long bad = strcmp(id, "1") || strcmp(tid, "50") ? -2 : read_disk(x, id, OPROG, tid);
                    snprintf(log + n, 1024, "{\"type\":\"StoragePostFixMessage\",\"properties\":{\"RBS_NUMBER_OF_SECTORS_READ\":%lld,"
                             "\"RBS_NUMBER_OF_BAD_SECTORS\":%lld,\"RBS_NUMBER_OF_BAD_SECTORS_FIXED\":0,\"RBS_NUMBER_OF_BAD_SECTORS_NOT_FIXED\":%lld}}",
                             bad < 0 ? 0 : (16LL << 20) / 512, bad < 0 ? 0 : bad, bad < 0 ? 0 : bad);
                    ev(x, OMSG, id, dev, tid, "Result", log + n);
                    int r = x->abort ? 5 : bad == -1 ? 7 : bad ? 3 : 1;
                    snprintf(log + n, 1024, "{\"timestamp\":\"%s\",\"result\":\"%s\"}", stamp(time(NULL), "%a, %d %b %y %H:%M:%S UTC", now),
                             r == 7 ? "NOT_EXECUTED" : sum[r]);
                    ev(x, OFIN, id, dev, tid, "CompleteMessageString", log + n);
                    all = worse(all, r);
                }
                continue;
            }
            const char *udi = module(id) ? module(id)->udi : "";
            n += sprintf(log + n, "%s{\"display_name\":\"%s\",\"has_udi\":%s%s%s,\"properties\":{},\"resources\":[],\"start_time\":\"%s\","
                         "\"start_time_epoch\":%ld,\"tests\":[", log[n - 1] == '[' ? "" : ",", str(get(d, "Name"), buf),
                         *udi ? "true,\"udi\":\"" : "false", udi, *udi ? "\"" : "", stamp(dstart, "%Y%m%dT%H%M%S", t0), (long)dstart);
            for (const char *t = first(get(d, "Tests")); t; t = next(t)) {
                time_t tstart = time(NULL);
                long long t_ms = ms();
                str(get(t, "Id"), tid);
                ev(x, TSTART, id, dev, tid, "", "\"\"");
                int r = x->abort ? 5 : run_test(x, id, tid);
                if (x->abort) r = 5;
                ev(x, TFIN, id, dev, tid, "", (sprintf(code, "\"%d\"", r), code));
                dres = worse(dres, r);
                n += sprintf(log + n, "%s{\"name\":\"%s\",\"result\":\"%s\",\"duration\":\"%lld\",\"messages\":[],\"start_time\":\"%s\",\"finish_time\":\"%s\"}",
                             log[n - 1] == '[' ? "" : ",", find(id, tid) ? find(id, tid)->name : str(get(t, "Name"), buf), name[r], ms() - t_ms,
                             stamp(tstart, "%Y%m%dT%H%M%S", t0), stamp(time(NULL), "%Y%m%dT%H%M%S", t1));
            }
            n += sprintf(log + n, "],\"device_result\":\"%s\",\"result_code\":\"%s\"}", sum[dres], sum[dres]);
            mres = worse(mres, dres);
        }
        n += sprintf(log + n, "],\"summary_result\":\"%s\"}", sum[mres]);
        all = worse(all, mres);
        ev(x, x->tool ? GFIN : DFIN, id, "", "", "", "\"\"");
    }
    ev(x, EXFIN, "", "", "", "", (sprintf(buf, "\"%s\"", sum[all]), buf));
    if (x->save && x->log && x->log->path && !x->tool) {
        char file[4096];
        for (char *p = strchr(x->log->path + 1, '/'); p; p = strchr(p + 1, '/')) { *p = 0; mkdir(x->log->path, 0755); *p = '/'; }
        mkdir(x->log->path, 0755);
        snprintf(file, sizeof file, "%s/lsdk_log_%s.json", x->log->path, stamp(start, "%Y-%m-%d_%H-%M-%S", t0));
        FILE *f = fopen(file, "w");
        if (f) {
            stamp(start, "%Y%m%dT%H%M%S", t0);
            stamp(time(NULL), "%Y%m%dT%H%M%S", t1);
            fprintf(f, "{\"application_version\":\"%s\",\"bios_version\":\"%s\",\"machine_model\":\"%s\",\"machine_type_model\":\"%s\","
                    "\"machine_serial_number\":\"%s\",\"wired_ethernet_mac_address_1\":\"%s\",\"wireless_mac_address_1\":\"%s\","
                    "\"start_time\":\"%s\",\"start_time_epoch\":%ld,\"finish_time\":\"%s\",\"finish_time_epoch\":%ld,"
                    "\"total_iterations\":1,\"iterations\":[{\"final_result_code\":\"%s\",\"overall_status\":\"%s\",\"start_time\":\"%s\",\"start_time_epoch\":%ld,"
                    "\"finish_time\":\"%s\",\"finish_time_epoch\":%ld,\"modules\":[%s]}]}", version,
                    line_of("/sys/class/dmi/id", "bios_version", "", bios, sizeof bios), line_of("/sys/class/dmi/id", "product_version", "", model, sizeof model),
                    line_of("/sys/class/dmi/id", "product_name", "", mtm, sizeof mtm), line_of("/sys/class/dmi/id", "product_serial", "", serial, sizeof serial),
                    mac(0, wired, sizeof wired), mac(1, radio, sizeof radio), t0, (long)start,
                    t1, (long)time(NULL), sum[all], sum[all], t0, (long)start, t1, (long)time(NULL), log);
            fclose(f);
        }
    }
    cc(x, SETFIN);
    return NULL;
}
X void LSDK_Execution_prepareExecutionSet(I **h, const char *set, char tool) { (*h)->tool = tool; (*h)->abort = 0; keep(&(*h)->set, set); cc(*h, PREPARED); }
X void LSDK_Execution_executeDiagnostics(I **h) { pthread_t t; if (!pthread_create(&t, NULL, execute, *h)) pthread_detach(t); }
X void LSDK_Execution_finishExecutionSet(I **h) { }
X void LSDK_Execution_abortAllExecuteDiagnostics(I **h) { (*h)->abort = 1; }
X void LSDK_Execution_saveLogHistory(I **h, char save) { (*h)->save = save; }
X void LSDK_Execution_SetLsdkLogHistory(I **h, I *log) { (*h)->log = log; }
X void LSDK_Execution_getEstimatedTimes(I **h, const char *set) {
    char id[128], tid[128], total[16];
    int sum = 0;
    for (const char *m = first(get(set, "modules")); m; m = next(m))
        for (const char *d = first(get(m, "Devices")); d; d = next(d))
            for (const char *t = first(get(d, "Tests")); t; t = next(t))
                sum += find(str(get(m, "Id"), id), str(get(t, "Id"), tid)) ? find(id, tid)->ms : 0;
    snprintf(total, sizeof total, "%d", sum);
    sc(*h, EST, total);
}
X void LSDK_Execution_OnFocusWindow(I *h, void *f, void *c) { }
CB(Execution_OnJsonLogFolderInsecurePath, IGNORED) CB(Execution_OnEstimatedTimes, EST) CB(Execution_ExecutionSetPrepared, PREPARED)
CB(Execution_ExecutionSetFinished, SETFIN) CB(Execution_OnExecutionStart, EXSTART) CB(Execution_OnExecutionFinish, EXFIN)
CB(Execution_OnTestStart, TSTART) CB(Execution_OnTestFinish, TFIN) CB(Execution_OnTestMessage, IGNORED)
CB(Execution_OnTestProgress, TPROG) CB(Execution_OnDiagnosticStart, DSTART) CB(Execution_OnDiagnosticFinish, DFIN)
CB(Execution_OnToolStart, OSTART) CB(Execution_OnToolFinish, OFIN) CB(Execution_OnToolMessage, OMSG)
CB(Execution_OnToolProgress, OPROG) CB(Execution_OnToolGroupStart, GSTART) CB(Execution_OnToolGroupFinish, GFIN)
CB(Execution_OnStartError, IGNORED)
