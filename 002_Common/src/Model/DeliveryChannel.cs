namespace Common.Model
{
    /// <summary>
    /// Distributing Channel indicator
    /// </summary>
    internal enum DeliveryChannel
    {
        /// <summary>
        /// The numeric values may be stored or compared, so existing numbers must not be
        /// renumbered.
        /// </summary>
        Preload = 0, // Delivered with LVP or factory image
        NonPreload = 1, // Delivered with LVS/AU
    }
}
