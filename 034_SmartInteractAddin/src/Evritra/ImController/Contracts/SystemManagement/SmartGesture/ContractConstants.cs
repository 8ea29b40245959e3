/*
 * Holds the contract name and the get-all and set command strings for smart gesture requests.
 */
using System.Timers;
namespace Evritra.ImController.Contracts.SystemManagement.SmartGesture
{
    public class ContractConstants
    {
        public const string ContractName = "SystemManagement.SmartGesture";

        public const string GetSettings = "Get-AllSettings";
        public const string SetSettings = "Set-Settings";
    }
}
