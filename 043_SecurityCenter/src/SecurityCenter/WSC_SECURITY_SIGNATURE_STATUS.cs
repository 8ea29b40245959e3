namespace SecurityCenter
{
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Defines constant values that represent the product signature status
    /// </summary>
    public enum WSC_SECURITY_SIGNATURE_STATUS
    {
        /// <summary>
        /// Product signatures are out of date.
        /// </summary>
        WSC_SECURITY_PRODUCT_OUT_OF_DATE = 0,
        /// <summary>
        /// Product signatures are up to date.
        /// </summary>
        WSC_SECURITY_PRODUCT_UP_TO_DATE = 1,
    }
}
