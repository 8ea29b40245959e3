namespace Evritra.Modern.Contracts.Power
{
    [System.Flags]
    public enum SupportedMmcModeType
    {
        None = 0x0,
        Hardware = 0x1,
        DispatcherTargetMode = 0x2
    }
}
