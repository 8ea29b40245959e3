// Part of the stand-in for the human-presence sensor client (see HumanPresenceDetection.cs).
namespace SmartSenseHsaRpcClient
{
    public enum SensorType
    {
        NotSupport, Approach, LeavingAware, CVDSP
    }
}
