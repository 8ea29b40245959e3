/* Native stand-in for 004's frame-rate engine SmartFps.dll (x64 and x86): the two exports the
 * add-in calls (its LZPluginMethodCall import is never called). LZPluginInit answers an engine
 * that is present. se_plugin_action keeps the members of the JSON it was last given (the add-in
 * sends {"status":<AIChipStatusState>} with "SetFpsStatus") as the engine's state
 * and answers {"error_code":0,<state>} in the caller's reply buffer of 1024 characters (as the
 * add-in passes it), cut to fit. */
#include <stdio.h>
#include <string.h>

static char state[1024];

int LZPluginInit(void) { return 1; }

int se_plugin_action(const char *method, const char *param, char *response)
{
    const char *b = param ? strchr(param, '{') : 0, *e = param ? strrchr(param, '}') : 0;
    if (b && e > b + 1 && (size_t)(e - b) < sizeof state) {
        memcpy(state, b + 1, e - b - 1);
        state[e - b - 1] = 0;
    }
    if (response) {
        char reply[sizeof state + 20];
        strcpy(reply, *state ? "{\"error_code\":0," : "{\"error_code\":0");
        strcat(strcat(reply, state), "}");
        snprintf(response, 1024, "%s", reply);
    }
    return 0;
}
