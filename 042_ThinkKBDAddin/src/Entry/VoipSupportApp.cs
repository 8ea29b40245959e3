/*
 * VOIP_APP_MAX is 2, the count of app values starting at 0, and VOIP_NO_APP is -1.
 */
namespace ThinkKBDAddin.Entry
{
    public enum VoipSupportApp
    {
        VOIP_NO_APP = -1,
        VOIP_APP_SKYPE_2016 = 0,
        VOIP_APP_TEAMS,
        VOIP_APP_MAX,
    }
}
