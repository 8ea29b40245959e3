/* Native stand-in for the smart-engine plug-ins that the add-ins reach through
 * se_plugin_init / se_plugin_action / se_plugin_new / se_plugin_delete:
 * SEAdaptiveRefreshRatePlugin, SECameraPlugin, SESmartAntenna, SESuperResolutionPlugin64 (004),
 * SENoiseCancellingPlugin64, SERecordingPlugin, EarphoneTWS (011), SEAttentionPlugin64 (012),
 * SESmartBoostPlugin64 (018), SEScenePlugin64 (054); also for the other exports of those DLLs
 * (antenna and super resolution) and for 004's keyboard lighting engine LuminousNB.dll, which
 * speaks the same JSON through VTPluginMethodCall. It is built once per DLL, as lib<DLL name>.so,
 * and each DLL's name is mapped to its own library, so each plug-in keeps its module's state apart.
 * It plays an engine that is present: "ability" answers 1 with the module's state under "items"
 * (the camera's as a JSON string under "item"); every other action merges the members of its JSON
 * data (nested objects flattened, a value that the module names otherwise kept under its own name)
 * into the state and answers {"error_code":0,<state>}; a module starts with its features off
 * (below). The scene module's status follows its mode: chgtype 2 in smart mode (scene_mode 2),
 * else 1; stype the scene in use, the predicted one in smart mode. An action that changes the
 * state is told to the module's callback (when the data names the module, or a changed value is
 * one of its own) as module "F0006", action <module or its event>, data
 * {"cmd":<action>,"error_code":0,<state>}. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <pthread.h>

typedef int (*se_cb)(const char *module, const char *action, const char *data, char *resp, int len);
typedef void (*str_cb)(const char *s);

#define MAX 128
static char key[MAX][64], *val[MAX], mod[16];
static se_cb cb;
static int nkeys;
static time_t rec_begin;
static int changed, touched[MAX], ntouched;
static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

/* Each module's features as a present device starts them (abilities on, states off), the action
 * name its change notices carry, the member that its ability answer nests the state under (else
 * "items"; "item" holds it as a JSON string), and its own names for values that setters name
 * otherwise (",setter's=own,"). */
struct module { const char *id, *seed, *event, *item, *names; };
static const struct module modules[] = {
    {"F2004", "{\"F2004\":0}"},
    {"F2006", "{\"F20061\":1}", 0, "item"},
    {"F4006", "{\"microphone_mode\":0,\"speaker_mode\":0,\"mhraw_mode\":0,\"hearset_mode\":0,"
              "\"is_support_shared_mode\":1,\"issupport_spacial\":1,\"voiceid_mode\":0,\"voiceid_enabled\":1,"
              "\"vendorid\":0,\"vendor_id\":0,\"mic_page_enable\":true,\"is_mic_mode_voiceID\":false,"
              "\"is_mic_set_voiceID\":false,\"tws_mic_voiceID_ui_status\":0,\"seconds\":0}", 0, 0,
              ",speaker_status=speaker_mode,enhance=mhraw_mode,F40061=microphone_mode,F40062=speaker_mode,"},
    {"F4010", "{\"status\":1,\"delay\":5,\"available\":1}", "AttentionEvent"},
    {"F5016", "{\"F501601\":0,\"performance_state\":0,\"batterylife_state\":0,"
              "\"performance_app_list\":[],\"batterylife_app_list\":[]}"},
    {"F0900", "{\"scene_mode\":3,\"scene_predict\":3}"},
};

static const struct module *module(void)
{
    static const struct module none = {"", "", 0, 0, ""};
    for (size_t i = 0; i < sizeof modules / sizeof modules[0]; i++)
        if (!strcmp(modules[i].id, mod)) return &modules[i];
    return &none;
}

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

/* Keeps v under the name k, or under the module's own name for it. */
static void put(const char *k, size_t kl, const char *v, size_t vl)
{
    int i = 0;
    char q[72];
    const char *own = module()->names;
    if (kl >= sizeof key[0]) return;
    snprintf(q, sizeof q, ",%.*s=", (int)kl, k);
    if (own && (own = strstr(own, q))) k = own + strlen(q), kl = strcspn(k, ",");
    while (i < nkeys && (strlen(key[i]) != kl || strncmp(key[i], k, kl))) i++;
    if (i == MAX) return;
    if (i == nkeys && ++nkeys) { memcpy(key[i], k, kl); key[i][kl] = 0; }
    touched[ntouched++ % MAX] = i;
    free(val[i]);
    val[i] = strndup(v, vl);
}

static const char *get(const char *k)
{
    for (int i = 0; i < nkeys; i++)
        if (!strcmp(key[i], k)) return val[i];
    return 0;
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

/* The scene module's status: chgtype 2 in smart mode (scene_mode 2), else 1; stype the scene in
 * use, the predicted one in smart mode. */
static void scene_status(void)
{
    const char *m = get("scene_mode"), *p = get("scene_predict");
    if (strcmp(mod, "F0900") || !m || !p) return;
    int smart = atoi(m + (*m == '"')) == 2;
    put("chgtype", 7, smart ? "2" : "1", 1);
    put("stype", 5, smart ? p : m, strlen(smart ? p : m));
}

static void seed(void) { merge(module()->seed); scene_status(); }

/* Whether a change concerns the module: the data names it, or a key it changed is one of its own. */
static int concerns(const char *data)
{
    char q[72];
    snprintf(q, sizeof q, "\"%s\"", mod);
    if (data && strstr(data, q)) return 1;
    for (int i = 0; i < ntouched && i < MAX; i++) {
        snprintf(q, sizeof q, "\"%s\":", key[touched[i]]);
        if (strstr(module()->seed, q)) return 1;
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

/* Writes s at q as a JSON string (dropping the layout's control characters); returns its end. */
static char *quote(char *q, const char *s)
{
    *q++ = '"';
    for (; *s; s++)
        if ((unsigned char)*s >= ' ') { if (*s == '"' || *s == '\\') *q++ = '\\'; *q++ = *s; }
    strcpy(q, "\"");
    return q + 1;
}

int se_plugin_init(const char *id, se_cb callback)
{
    pthread_mutex_lock(&lock);
    if (id && !*mod) {
        snprintf(mod, sizeof mod, "%s", id);
        seed();
    }
    cb = callback;
    pthread_mutex_unlock(&lock);
    return 0;
}

char *se_plugin_new(int length) { return calloc(1, length > 0 ? length : 1); }

int se_plugin_delete(void *buff) { free(buff); return 0; }

static char *act(const char *action, const char *data)
{
    char head[128];
    const struct module *m = module();
    if (!strcmp(action, "ability")) {
        char *items = state("{", "}"), *r = malloc(2 * strlen(items) + sizeof head), *q;
        q = r + sprintf(r, "{\"ability\":1,\"error_code\":0,\"id\":\"%s\",\"%s\":", mod, m->item ? m->item : "items");
        strcpy(m->item ? quote(q, items) : stpcpy(q, items), "}");
        free(items);
        return r;
    }
    if (!strcmp(action, "uninstall_resetsetting")) {
        for (int i = 0; i < nkeys; i++) free(val[i]), val[i] = 0;
        nkeys = 0;
        seed();
    }
    ntouched = 0;
    if (!strcmp(action, "begin_record_voiceid")) rec_begin = time(0);
    if (!strcmp(action, "stop_record_voiceid")) {
        char secs[24];
        put("seconds", 7, secs, snprintf(secs, sizeof secs, "%ld", rec_begin ? (long)(time(0) - rec_begin) : 0L));
    }
    changed = merge(data) || !strcmp(action, "stop_record_voiceid");
    scene_status();
    if (changed && cb && concerns(data)) {
        char resp[4096] = "";
        snprintf(head, sizeof head, "{\"cmd\":\"%s\",\"error_code\":0", action);
        char *note = state(head, "}");
        cb("F0006", m->event ? m->event : mod, note, resp, sizeof resp);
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
