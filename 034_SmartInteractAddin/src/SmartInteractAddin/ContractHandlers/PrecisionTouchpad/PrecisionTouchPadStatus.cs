namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    /// <summary>
    /// Touchpad status as read from the registry value "Enabled" (0 or 1); STATUS_FAILED when it can't be read.
    /// </summary>
    public enum PrecisionTouchPadStatus
    {
        STATUS_FAILED = -1,
        STATUS_DISABLED = 0,
        STATUS_ENABLED = 1
    }
}
