// Part of the stand-in for the human-presence sensor client (see HumanPresenceDetection.cs).
namespace SmartSenseHsaRpcClient
{
    [System.Flags]
    public enum HPDCapability
    {
        None = 0, Approach = 1, Leave = 2, Book = 4
    }
}
