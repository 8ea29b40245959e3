namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Get-AvailableUpdates.
    /// </summary>
    public class UpdateInformationRequest
    {
        public string Language { get; set; }
    }
}
