/* Stand-in for GestureInner.dll, the gesture and privacy-protection engine that 034_SmartInteractAddin
   calls through SmartGestureWrapper. It plays a machine whose touchpad, touchscreen and ToF sensor are
   present (every ability answers 1, every call 0 = MESSAGE_OK). The camera shutter is open (1) and
   is reported to the registered shutter callback when its notification is activated. The gesture
   metrics and privacy-alert callbacks are kept; they would fire on a user's gesture or a second face,
   which this machine has no sensor to see. */
typedef void (*int_cb)(int);
typedef void (*void_cb)(void);

static int_cb metrics_cb, shutter_cb;
static void_cb alert_cb;
static int shutter = 1;

int GI_RegistCallBack(int_cb f) { metrics_cb = f; return 0; }
int GI_StartListen(void) { return 0; }
int GI_CloseListen(void) { return 0; }
int GI_SettingControl(int type, int val) { return type >= 1 && type <= 3 && (val == 0 || val == 1) ? 0 : -1; }
int GI_GetTouchAbility(int *pad, int *panel) { *pad = *panel = 1; return 0; }
int GI_GetTofAbility(int *tof) { *tof = 1; return 0; }
void GI_UninitTof(void) { }

int PP_RegistPrivacyAlertCallBack(void_cb f) { alert_cb = f; return 0; }
int PP_RegistCVShutterCallBack(int_cb f) { shutter_cb = f; return 0; }
int PP_ActivateCVShutterCallback(void) { if (!shutter_cb) return -1; shutter_cb(shutter); return 0; }
int PP_DeactivateCVShutterCallback(void) { return 0; }
int PP_InitializeAndGetPrivacyProtectionAbility(int *pp) { *pp = 1; return 0; }
int PP_GetPrivacyProtectionAbility(int *pp) { *pp = 1; return 0; }
int PP_SetAntiPeepingFusionActive(int value) { return value == 0 || value == 1 ? 0 : -1; }
int PP_SetPrivacyAlertStatus(int status) { return status >= 0 && status <= 3 ? 0 : -1; }
int PP_SetPrivacyAlertSnooze(int value) { return value == 0 || value == 1 ? 0 : -1; }
int PP_SetPrivateLoginStatus(int value) { return value == 0 || value == 1 ? 0 : -1; }
int PP_GetCVShutterStatus(void) { return shutter; }
int PP_UninitPrivacyProtectionFusion(void) { return 0; }
