/* Native stand-in for 004's adaptive-display engine SEAdaptiveDisplay.dll (x64 and x86): the
 * exports the add-in calls. It plays a panel that is present, with adaptive display, auto
 * brightness and colour temperature all available. The add-in sets nothing here, so the
 * callback it registers is kept but has no change to be told of. */
typedef void (*ad_cb)(const void *data, int len);

static ad_cb callback;

void InitPlugin(void) {}
int GetAbility(void) { return 1; }
int GetAutoBrightnessAbility(void) { return 1; }
int GetColorTempAbility(void) { return 1; }
void RegisterCallback(ad_cb cb) { callback = cb; }
