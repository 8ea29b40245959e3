/*
 * Holds the contract name and the command names a request must carry. The request dispatcher keys
 * its handler table on these strings, so changing a value changes what callers must send.
 */
namespace SmartScenarioAddin
{
    public class ContractConstants
    {
        public const string ContractName = "Vantage.SmartScenarioAddin";
        public const string GetAbility = "GetAbility";
        public const string GetSceneStatus = "GetSceneStatus";
        public const string SetSceneMode = "SetSceneMode";
        public const string ResetScene = "ResetScene";
        public const string RecogPause = "RecogPause";
        public const string RecogRestore = "RecogRestore";
        public const string GetCurrentProfile = "GetCurrentProfile";
        public const string AutomationTest = "AutomationTest";
        public const string UninstallReset = "UninstallReset";
        public const string CloseTips = "CloseTips";
        public const string SetDispatch = "SetDispatch";
    }
}
