namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    /// <summary>
    /// Virtual-key codes sent for the touchpad toggle (Ctrl+Win+F24).
    /// </summary>
    public enum VKey : ushort
    {
        VK_CONTROL = 0x11,
        VK_LWIN = 0x5B,
        VK_F24 = 0x87
    }
}
