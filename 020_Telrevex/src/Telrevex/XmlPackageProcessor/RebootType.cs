namespace Telrevex.XmlPackageProcessor
{
    public enum RebootType
    {
        NoRebootRequired = 0,
        RebootForced = 1,
        Reserved = 2,
        RebootRequested = 3,
        PowerOffForced = 4,
        RebootDelayed = 5
    }
}
