// Part of the stand-in for the human-presence sensor client (see HumanPresenceDetection.cs).
namespace SmartSenseHsaRpcClient
{
    [System.Flags]
    public enum YogaModeType
    {
        None = 0,
        Clamshell = 1,
        Tablet = 2,
        Tent = 4,
        Pad = 8
    }
}
