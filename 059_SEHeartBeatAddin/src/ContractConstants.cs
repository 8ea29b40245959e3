/*
 * Defines the contract name and command string for heartbeat metrics.
 */
namespace SEHeartBeatAddin
{
    public class ContractConstants
    {
        public const string ContractName = "SystemManagement.SEMetrics";
        public const string GetSEHeartBeatMetrics = "Get-SEHeartBeatMetrics";
    }
}
