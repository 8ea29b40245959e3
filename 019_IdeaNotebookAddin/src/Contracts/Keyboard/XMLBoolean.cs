namespace Evritra.Modern.Contracts.Keyboard
{
    public enum XMLBoolean
    {
        False,
        True
    }
}
