
namespace HeartbeatMetrics.Model.HotkeyOSD
{
    public enum OSDType
    {
        CapsLk,
        NumLk
    }
}
