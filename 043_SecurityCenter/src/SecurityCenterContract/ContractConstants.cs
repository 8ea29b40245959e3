/*
 * The contract name and command identifiers are const strings, so their values are compiled into
 * consuming assemblies; changing one requires rebuilding those assemblies.
 */
namespace SecurityCenterContract
{
    public class ContractConstants
    {
        public const string SecurityCenterContractName = "SystemInformation.SecurityCenter";
        public const string GetSecurityInformationCommandName = "Get-SecurityInformation";
        public const string LaunchDashlaneAppCommandName = "Launch-DashlaneApp";
        public const string LaunchQuickSettingsCommandName = "Launch-QuickSettings";
        public const string LaunchUACControlCommandName = "Launch-UACControl";
        public const string LaunchBitLockerControlCommandName = "Launch-BitLockerControl";
        public const string DoMcAfeeActionsCommandName = "Do-McAfeeActions";
    }
}
