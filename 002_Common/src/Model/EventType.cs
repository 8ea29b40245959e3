namespace Common.Model
{
    /// <summary>
    /// Event type used to choose different pre-processing logic.
    /// (append/change events by server with this field)
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// The handler's allow-list check treats values 2 to 4 as enforced, so the order of these
        /// values matters.
        /// </summary>
        NormalEvent = 0,
        ImmediateEvent = 1,
        EnforcedEvent = 2,
        EnforcedAutoTrimPiiEvent = 3,
        FullPackageEvent = 4,
    }
}
