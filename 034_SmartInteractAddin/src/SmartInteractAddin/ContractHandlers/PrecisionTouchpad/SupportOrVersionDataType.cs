namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    /// <summary>
    /// The "datatype" argument of the BIOS WMI method EVRITRA_UTILITY_DATA.GetIfSupportOrVersion. The first
    /// commit does not give the number; 1 is assumed.
    /// </summary>
    public enum SupportOrVersionDataType
    {
        OSBitType = 1
    }
}
