namespace SecurityCenterContract.DataTypes
{
    /// <summary>
    /// Enum return Launch Status
    /// </summary>
    public enum LaunchAppStatus
    {
        /// <summary>
        /// Failed
        /// </summary>
        Failed = 1,

        /// <summary>
        /// Success
        /// </summary>
        Success = 0
    }
}
