namespace MultimediaAddin.ContractHandlers.AppScenario
{
    /// <summary>
    /// Why the app scenario features are put back: the add-in exits or the companion app is removed.
    /// </summary>
    public enum FNMode
    {
        AddinExit = 0,
        AppUninstall = 1
    }
}
