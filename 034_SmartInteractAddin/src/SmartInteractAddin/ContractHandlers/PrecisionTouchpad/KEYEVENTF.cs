namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    /// <summary>
    /// KEYBDINPUT.dwFlags values.
    /// </summary>
    public enum KEYEVENTF : uint
    {
        KEYEVENTF_EXTENDEDKEY = 0x0001,
        KEYEVENTF_KEYUP = 0x0002
    }
}
