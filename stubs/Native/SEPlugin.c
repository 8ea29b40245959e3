/* Native stand-in for the smart-engine plug-ins that the add-ins reach through
 * se_plugin_init / se_plugin_action / se_plugin_new / se_plugin_delete:
 * SEAdaptiveRefreshRatePlugin, SECameraPlugin, SESmartAntenna, SESuperResolutionPlugin64 (004),
 * SENoiseCancellingPlugin64, SERecordingPlugin, EarphoneTWS (011), SEAttentionPlugin64 (012),
 * SESmartBoostPlugin64 (018), SEScenePlugin64 (054); also for the other exports of those DLLs
 * (antenna and super resolution) and for 004's keyboard lighting engine LuminousNB.dll, which
 * speaks the same JSON through VTPluginMethodCall. One library per part, mapped from each name.
 * It plays an engine that is present: "ability" answers 1 with the features' state under "items";
 * every other action merges the members of its JSON data (nested objects flattened) into the
 * engine's state and answers {"error_code":0,<state>}; a module starts with its features off
 * (below). An action that changes the state is told to the callback of each module it concerns
 * (named by the data, or owning a changed value) as module "F0006", action <module or its event>,
 * data {"cmd":<action>,"error_code":0,<state>}. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <pthread.h>

typedef int (*se_cb)(const char *module, const char *action, const char *data, char *resp, int len);
typedef void (*str_cb)(const char *s);

#define MAX 128
static char key[MAX][64], *val[MAX], mod[16][16];
static se_cb cbs[16];
static int nkeys, nmods;
static time_t rec_begin;
static int changed, touched[MAX], ntouched;
static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

/* Each module's features as a present device starts them (abilities on, states off), and the
 * action name its change notices carry. */
static const char *seeds[][3] = {
    {"F2004", "{\"F2004\":0}", 0},
    {"F2006", "{\"F20061\":0}", 0},
    {"F4006", "{\"microphone_mode\":0,\"speaker_mode\":0,\"mhraw_mode\":0,\"hearset_mode\":0,"
              "\"is_support_shared_mode\":1,\"issupport_spacial\":1,\"voiceid_mode\":0,\"voiceid_enabled\":1,"
              "\"vendorid\":0,\"vendor_id\":0,\"mic_page_enable\":true,\"is_mic_mode_voiceID\":false,"
              "\"is_mic_set_voiceID\":false,\"tws_mic_voiceID_ui_status\":0,\"seconds\":0}", 0},
    {"F4010", "{\"status\":1,\"delay\":5,\"available\":1}", "AttentionEvent"},
    {"F5016", "{\"F501601\":0,\"performance_state\":0,\"batterylife_state\":0,"
              "\"performance_app_list\":[],\"batterylife_app_list\":[]}", 0},
};

static const char *ws(const char *p) { while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n') p++; return p; }

/* End of the JSON value at p. */
static const char *value_end(const char *p)
{
    int depth = 0, str = 0;
    for (; *p; p++) {
        if (str) {
            if (*p == '\\' && p[1]) p++;
            else if (*p == '"' && (str = 0, !depth)) return p + 1;
        } else if (*p == '"') str = 1;
        else if (*p == '{' || *p == '[') depth++;
        else if (*p == '}' || *p == ']') { if (!depth) return p; if (!--depth) return p + 1; }
        else if (!depth && (*p == ',' || *p == ' ' || *p == '\r' || *p == '\n')) return p;
    }
    return p;
}

static void put(const char *k, size_t kl, const char *v, size_t vl)
{
    int i = 0;
    if (kl >= sizeof key[0]) return;
    while (i < nkeys && (strlen(key[i]) != kl || strncmp(key[i], k, kl))) i++;
    if (i == MAX) return;
    if (i == nkeys && ++nkeys) { memcpy(key[i], k, kl); key[i][kl] = 0; }
    touched[ntouched++ % MAX] = i;
    free(val[i]);
    val[i] = strndup(v, vl);
}

/* Merges the members of the JSON object at p into the state; returns how many. */
static int merge(const char *p)
{
    int n = 0;
    if (!p || *(p = ws(p)) != '{') return 0;
    for (p = ws(p + 1); *p == '"'; p = ws(p + 1)) {
        const char *k = p + 1, *ke = strchr(k, '"'), *v, *e;
        if (!ke || *(v = ws(ws(ke + 1) + 1)) == 0) break;
        e = value_end(v);
        if (*v == '{') n += merge(v);
        else { put(k, ke - k, v, e - v); n++; }
        if (*(p = ws(e)) != ',') break;
    }
    return n;
}

static const char **seed_of(const char *m)
{
    static const char *none[3] = {"", "", 0};
    for (size_t i = 0; i < sizeof seeds / sizeof seeds[0]; i++)
        if (!strcmp(seeds[i][0], m)) return seeds[i];
    return none;
}

static void seed(const char *m) { merge(seed_of(m)[1]); }

/* Whether a change concerns module m: the data names it, or a key it changed is one of m's. */
static int concerns(const char *m, const char *data)
{
    char q[72];
    snprintf(q, sizeof q, "\"%s\"", m);
    if (data && strstr(data, q)) return 1;
    for (int i = 0; i < ntouched && i < MAX; i++) {
        snprintf(q, sizeof q, "\"%s\":", key[touched[i]]);
        if (strstr(seed_of(m)[1], q)) return 1;
    }
    return 0;
}

/* The state as JSON members, after the given head. */
static char *state(const char *head, const char *tail)
{
    size_t len = strlen(head) + strlen(tail) + 2;
    for (int i = 0; i < nkeys; i++) len += strlen(key[i]) + strlen(val[i]) + 4;
    char *s = malloc(len), *q = s + sprintf(s, "%s", head);
    for (int i = 0; i < nkeys; i++)
        q += sprintf(q, "%s\"%s\":%s", (i || head[strlen(head) - 1] != '{') ? "," : "", key[i], val[i]);
    strcpy(q, tail);
    return s;
}

int se_plugin_init(const char *module, se_cb cb)
{
    pthread_mutex_lock(&lock);
    if (nmods < 16 && module) {
        snprintf(mod[nmods], sizeof mod[0], "%s", module);
        cbs[nmods++] = cb;
        seed(module);
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

char *se_plugin_new(int length) { return calloc(1, length > 0 ? length : 1); }

int se_plugin_delete(void *buff) { free(buff); return 0; }

static char *act(const char *action, const char *data)
{
    char head[128];
    const char *m = nmods ? mod[nmods - 1] : "";
    if (!strcmp(action, "ability")) {
        snprintf(head, sizeof head, "{\"ability\":1,\"error_code\":0,\"id\":\"%s\",\"items\":{", m);
        return state(head, "}}");
    }
    if (!strcmp(action, "uninstall_resetsetting")) {
        for (int i = 0; i < nkeys; i++) free(val[i]), val[i] = 0;
        nkeys = 0;
        for (int i = 0; i < nmods; i++) seed(mod[i]);
    }
    ntouched = 0;
    if (!strcmp(action, "begin_record_voiceid")) rec_begin = time(0);
    if (!strcmp(action, "stop_record_voiceid")) {
        char secs[24];
        put("seconds", 7, secs, snprintf(secs, sizeof secs, "%ld", rec_begin ? (long)(time(0) - rec_begin) : 0L));
    }
    changed = merge(data) || !strcmp(action, "stop_record_voiceid");
    for (int i = 0; changed && i < nmods; i++)
        if (concerns(mod[i], data)) {
            const char *ev = seed_of(mod[i])[2] ? seed_of(mod[i])[2] : mod[i];
            char resp[4096] = "";
            snprintf(head, sizeof head, "{\"cmd\":\"%s\",\"error_code\":0", action);
            char *note = state(head, "}");
            if (cbs[i]) cbs[i]("F0006", ev, note, resp, sizeof resp);
            free(note);
        }
    return state("{\"error_code\":0", "}");
}

int se_plugin_action(const char *action, const char *data, char **response)
{
    pthread_mutex_lock(&lock);
    char *r = act(action ? action : "", data);
    pthread_mutex_unlock(&lock);
    if (response) *response = r; else free(r);
    return 0;
}

/* SESmartAntenna.dll: the antenna's own calls. The signals are this machine's Wi-Fi link quality
 * (/proc/net/wireless), 0 without Wi-Fi. */
static int sa_status;
int GetAbility(void) { return 1; }
int SARegisterLogCallback(str_cb cb) { return 0; }
int log_init(void *cb) { return 0; }
int SetSmartAntennaStatus(int status) { sa_status = status; return 0; }
int GetSmartAntennaStatus(int *status, int *mode, int *s1, int *s2, int *s3, int *s4)
{
    char line[256];
    float q = 0;
    FILE *f = fopen("/proc/net/wireless", "r");
    for (int i = 0; f && fgets(line, sizeof line, f); i++)
        if (i == 2) sscanf(line, "%*s %*s %f", &q);
    if (f) fclose(f);
    *status = sa_status;
    *mode = 0;
    *s1 = *s2 = *s3 = *s4 = (int)q;
    return 0;
}

/* SESuperResolutionPlugin64.dll: a state kept, told to the registered callback on each change. */
typedef void (*sr_cb)(const char *data, int len);
static sr_cb sr_callback;
static int sr_state;
void InitPlugin(void) {}
void RegisterCallback(sr_cb cb) { sr_callback = cb; }
int SWRegisterLogCallback(str_cb cb) { return 0; }
int GetSRState(void) { return sr_state; }
void SetSRState(int mode)
{
    char s[16];
    sr_state = mode;
    if (sr_callback) sr_callback(s, snprintf(s, sizeof s, "%d", mode));
}

/* LuminousNB.dll: methods over the same state; a "Get-..." or other method answers the state. */
typedef void (*vt_cb)(const char *notify, const char *data);
static vt_cb vt_callback;
int VTPluginInit(vt_cb cb) { vt_callback = cb; merge("{\"light_effect\":1}"); return 1; }
int VTPluginUnInit(void) { vt_callback = 0; return 1; }
void FreeBuffer(void *p) { free(p); }
int VTPluginMethodCall(const char *method, const char *in, char **data, int *size)
{
    pthread_mutex_lock(&lock);
    *data = act(method ? method : "", in);
    pthread_mutex_unlock(&lock);
    *size = (int)strlen(*data);
    if (changed && vt_callback) vt_callback(method, *data);
    return 0;
}
