namespace Evritra.Modern.Contracts.Keyboard
{
    public enum PrimeKeyType
    {
        Normal,
        ToFn
    }
}
