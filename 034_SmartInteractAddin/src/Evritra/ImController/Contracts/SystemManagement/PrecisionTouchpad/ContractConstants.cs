/*
 * Holds the contract and command name strings for precision touchpad requests: get, set and
 * system-change reads under ContractName, and a support query under the separate
 * ContractNameSupport contract.
 */
using System.Timers;
namespace Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad
{
    public class ContractConstants
    {
        public const string ContractName = "SystemManagement.PrecisionTouchPad";

        public const string GetSettings = "Get-PrecisionTouchPad";
        public const string SetSettings = "Set-PrecisionTouchPad";

        public const string GetSettingsSystemChange = "Get-PrecisionTouchPadOnSystemChange";

        public const string ContractNameSupport = "SystemManagement.WMI";
        public const string GetSupport = "Get-PrecisionTouchPadSupport";
    }
}
