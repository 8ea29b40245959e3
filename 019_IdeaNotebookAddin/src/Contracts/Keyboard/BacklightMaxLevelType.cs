namespace Evritra.Modern.Contracts.Keyboard
{
    public enum BacklightMaxLevelType
    {
        NoCapability,
        OnOff,
        DimLowBright,
        DimLowMediumHigh
    }
}
