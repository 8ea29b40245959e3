/* Native stand-in for 004's light-mode engine Luminous.dll (x64 and x86): the three exports the
 * add-in calls. It plays an engine that is present: PluginMethodCall answers "GetAbility" with 1,
 * keeps the mode of "SetLightMode" ({"mode":<n>}) and answers 0 (done), and answers the kept mode
 * to "GetLightMode"; any other method, or a SetLightMode without a mode, answers -1. The add-in
 * registers no callback with this engine, so there is none to call. Windows BOOLs are ints here. */
#include <stdlib.h>
#include <string.h>

static int mode;

int PluginInit(void) { return 1; }
int PluginUnInit(void) { return 1; }

int PluginMethodCall(const char *method, const char *in_param)
{
    const char *m;
    char *end;
    long v;
    if (!method) return -1;
    if (!strcmp(method, "GetAbility")) return 1;
    if (!strcmp(method, "GetLightMode")) return mode;
    if (strcmp(method, "SetLightMode") || !in_param || !(m = strstr(in_param, "\"mode\"")) || !(m = strchr(m, ':')))
        return -1;
    v = strtol(m + 1, &end, 10);
    if (end == m + 1) return -1;
    mode = (int)v;
    return 0;
}
