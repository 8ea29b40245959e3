namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Names of the System Update contract, its commands and the data types of its answers.
    /// </summary>
    public static class ContractConstants
    {
        public const string ContractName = "SystemUpdate";

        public static class Get
        {
            public const string CommandNameSetIgnoredUpdates = "Set-IgnoredUpdates";
            public const string CommandNameGetIgnoredUpdates = "Get-IgnoredUpdates";
            public const string CommandNameDoUnloadPlugin = "Do-UnloadPlugin";
            public const string CommandNameCommonDownloadAndInstall = "Do-CommonDownloadAndInstall";
            public const string CommandNameDeleteHisotryItems = "Delete-HistoryItems";
            public const string CommandNameInsertHistoryItems = "Insert-HistoryItems";
            public const string DataTypeSearchProgress = "SearchProgress";
            public const string DataTypeDownloadProgress = "DownloadProgress";
        }
    }
}
