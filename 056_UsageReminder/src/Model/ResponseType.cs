namespace UsageReminder.Model
{
    /// <summary>
    /// Enum of all Response types
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// A final result.
        /// </summary>
        Result,
        /// <summary>
        /// Progress information.
        /// </summary>
        Progress
    }
}
