namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    /// <summary>
    /// The bit of GetIfSupportOrVersion's "Data" that reports a precision touchpad. The first commit does not
    /// give the number; bit 0 is assumed.
    /// </summary>
    public enum DoesSupportPrecisionTouchPadBit : uint
    {
        BitTouchPad = 0x1
    }
}
