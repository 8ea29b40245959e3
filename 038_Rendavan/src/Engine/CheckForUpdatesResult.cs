namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Last check-for-updates result, kept in the session task list (UpateTaskListInfo) so a
    /// later status request can return it.
    /// </summary>
    public class CheckForUpdatesResult
    {
        public string Status { get; set; }

        public UpdateInformation[] UpdateInfo { get; set; }
    }
}
