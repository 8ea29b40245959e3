
namespace DeviceSettingsHeartbeatAddin.Toast
{
    public enum MessageSourceType
    {
        Manual = 0,
        UPE = 1,
        CMS = 2,
        SLRecs = 3,
        AITrail = 4
    }
}
