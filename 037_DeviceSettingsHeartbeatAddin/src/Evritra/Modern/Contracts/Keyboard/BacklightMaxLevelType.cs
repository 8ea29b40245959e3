
namespace Evritra.Modern.Contracts.Keyboard
{
    public enum BacklightMaxLevelType
    {
        NoCapability,
        OneLevel,
        TwoLevel,
        Auto
    }
}
