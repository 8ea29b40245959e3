namespace SecurityCenter
{
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Defines constant values that represent the product status
    /// </summary>
    public enum WSC_SECURITY_PRODUCT_STATE
    {
        /// <summary>
        /// Product is on.
        /// </summary>
        WSC_SECURITY_PRODUCT_STATE_ON = 0,
        /// <summary>
        /// The product is currently off.
        /// </summary>
        WSC_SECURITY_PRODUCT_STATE_OFF = 1,
        /// <summary>
        /// The product is snoozed - meaning temporarily off.
        /// </summary>
        WSC_SECURITY_PRODUCT_STATE_SNOOZED = 2,
        /// <summary>
        /// The product has expired.
        /// </summary>
        WSC_SECURITY_PRODUCT_STATE_EXPIRED = 3
    }
}
