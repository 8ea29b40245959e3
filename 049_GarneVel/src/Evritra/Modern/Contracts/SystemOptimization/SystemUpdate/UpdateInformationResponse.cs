namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-AvailableUpdates: the status code and the updates found.
    /// </summary>
    public class UpdateInformationResponse
    {
        public string Status { get; set; }
        public UpdateInformation[] UpdateInfo { get; set; }
    }
}
