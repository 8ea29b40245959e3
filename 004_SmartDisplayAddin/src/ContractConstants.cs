/*
 * Holds string constants only: one contract name, the command strings used with it, then
 * light-mode and smart-antenna command strings. There is no logic, only compile-time values.
 */
namespace SmartDisplayAddin
{
    public class ContractConstants
    {
        public const string ContractName = "Vantage.SmartEnginePerformance";

        public const string GetAbility = "GetAbility";

        public const string GetOCState = "GetOCState";

        public const string SetOCState = "SetOCState";

        public const string GetOCParam = "GetOCParam";

        public const string SetSRState = "SetSRState";

        public const string GetSRState = "GetSRState";

        public const string GetSupportXPower = "GetSupportXPower";

        public const string GetITSPowerMode = "GetITSPowerMode";
        public const string GetIsSMBMachine = "GetIsSMBMachine";


        /// <summary>
        /// Unlike the plain command strings above, these values use a dotted prefix and a hyphen,
        /// so the text must match exactly as written.
        /// </summary>
        public const string LuminousSetLtMode = "Luminous.Set-LightMode";

        public const string LuminousGetLtMode = "Luminous.Get-LightMode";

        // SmartAntenna contracts
        public const string GetSmartAntennaAbility = "Get-SmartAntennaAbility";
        public const string GetSmartAntennaStatus = "Get-SmartAntennaStatus";
        public const string SetSmartAntennaStatus = "Set-SmartAntennaStatus";
        public const string SetSmartAntennaMonitor = "Set-SmartAntennaMonitor";
        public const string TestSmartAntennaStatus = "Test-SmartAntennaStatus";
    }
}
