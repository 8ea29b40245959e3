namespace UsageReminder.Model
{
    /// <summary>
    /// persistent file on disk
    /// would be updated leveraging JSON
    /// </summary>
    public class AppState
    {
        /// <summary>
        /// last time app launched
        /// </summary>
        public string DateOfLastRun { get; set; }
        /// <summary>
        /// last time sweeptakes enrolled
        /// </summary>
        public string DateOfLastSweepstakesEnroll { get; set; }
    }
}
