/* Native stand-in for ACM.dll (012, 031), Windows' Auto Colour Management of the panel: a panel
 * that has it and is on the white list, on a Windows that is 24H2 or later; the ACM state is kept
 * and each change is told to the registered event callback. Windows BOOLs are ints here. */
typedef void (*acm_cb)(int state);
static acm_cb callback;
static int acm;
int GetAbility(void) { return 1; }
int GetWhiteListStatus(void) { return 1; }
unsigned long long GetIs24H2OrLater(void) { return 1; }
int RegisterACMEventCallback(acm_cb cb) { callback = cb; return 1; }
int GetACMStatus(void) { return acm; }
void SetACMStatus(int state)
{
    int changed = acm != !!state;
    acm = !!state;
    if (changed && callback) callback(acm);
}
