
namespace HeartbeatMetrics.Model.HotkeyOSD
{
    public enum OSDStatusType
    {
        NotSupported,
        On,
        Off
    }
}
