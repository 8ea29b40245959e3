/* Native stand-in for TconSDK.dll (012): the panel's timing controller, with every feature the
 * callers read (dynamic overdrive, beyond vision, colour management, gamut switch with P3, sRGB
 * and Adobe gamuts, shadow boost, display mode). Each Set keeps its value for the matching Get;
 * 0 answers success. */
typedef unsigned long long u64;
static u64 od, gamut, shadow, mode;
static int vision;
u64 Init(u64 *ability, int inWhiteList) { *ability = 1 | 2 | 4 | 8 | 16 | 32 | 256 | 512 | 1024; return 0; }
int Uninit(void) { return 1; }
u64 GetDynamicOD(u64 *v) { *v = od; return 0; }
u64 SetDynamicOD(u64 v) { od = v; return 0; }
u64 GetGamutType(u64 *v) { *v = gamut; return 0; }
u64 SetGamutType(u64 v) { gamut = v; return 0; }
u64 GetShadowBoost(u64 *v) { *v = shadow; return 0; }
u64 SetShadowBoost(u64 v) { shadow = v; return 0; }
u64 GetBeyondVision(int *v) { *v = vision; return 0; }
u64 SetBeyondVision(int v) { vision = !!v; return 0; }
u64 GetDisplayMode(u64 *v) { *v = mode; return 0; }
u64 SetDisplayMode(u64 v) { mode = v; return 0; }
