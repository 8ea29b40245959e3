
namespace Evritra.Modern.Contracts.Keyboard
{
    public enum BacklightLevelType
    {
        Off,
        Low,
        High,
        Auto
    }
}
