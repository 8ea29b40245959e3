namespace Evritra.Modern.Contracts.AppScenario
{
    /// <summary>
    /// Contract and command names of the app scenario feature.
    /// </summary>
    public static class AppScenarioContractConstants
    {
        public static class Get
        {
            public const string EvritraAppScenarioPluginContractName = "SystemManagement.AppScenario";
            public const string CommandNameGetFeatureStatus = "Get-FeatureStatus";
            public const string CommandNameSetFeatureStatus = "Set-FeatureStatus";
        }
    }
}
