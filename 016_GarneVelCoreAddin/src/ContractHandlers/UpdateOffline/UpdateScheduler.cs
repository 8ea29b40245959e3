using GarneVel.CoreAddin.ContractHandlers.UpdateOffline.Utilities;

namespace GarneVel.CoreAddin.ContractHandlers.UpdateOffline
{
    /// <summary>
    /// The weekly pass: checks the UI folders and points each client's link at its latest valid
    /// folder.
    /// </summary>
    public static class UpdateScheduler
    {
        public static void Trigger()
        {
            WebAppValidator.ValidateAllFoldersForInstalledClients();
            LinkFileHelper.InitLinkFiles();
        }
    }
}
