namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A scheduled task of the add-in fired.
    /// </summary>
    public class ScheduleEventArgs
    {
        /// <summary>
        /// The name of the task that fired.
        /// </summary>
        public string TaskName { get; set; }
    }
}
