namespace SecurityCenterContract.DataTypes
{
    /// <summary>
    /// Define constant values that represent the product protection feature.
    /// </summary>
    public enum ProtectStatus
    {
        /// <summary>
        /// No protection state.
        /// </summary>
        NA = 0,

        /// <summary>
        /// Protection is on.
        /// </summary>
        On = 1,

        /// <summary>
        /// Protection is off.
        /// </summary>
        Off = 2,

        /// <summary>
        /// Protection is temporarily off.
        /// </summary>
        Snoozed = 3,

        /// <summary>
        /// Protection license is expire.
        /// </summary>
        Expired = 4
    }
}
