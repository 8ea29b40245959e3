namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    /// <summary>
    /// The bit of GetIfSupportOrVersion's "Data" that reports a precision touchpad. Bit 0 is
    /// assumed, and PrecisionTouchpadResponder treats any Data of 1 or more as support.
    /// </summary>
    public enum DoesSupportPrecisionTouchPadBit : uint
    {
        BitTouchPad = 0x1
    }
}
