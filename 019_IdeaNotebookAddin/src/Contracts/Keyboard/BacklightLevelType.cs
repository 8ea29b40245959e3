namespace Evritra.Modern.Contracts.Keyboard
{
    public enum BacklightLevelType
    {
        NotSupported,
        Dim,
        Bright,
        Medium,
        High
    }
}
