namespace Evritra.Modern.Contracts.BatteryManagement
{
    public class ContractConstants
    {
        private static ContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetCapability { get; private set; }
        public string CommandNameGetBatteryStatus { get; private set; }
        public string CommandNameGetBatteryChargeMode { get; private set; }
        public string CommandNameGetBatteryChargeModeOnSystemChange { get; private set; }
        public string CommandNameSetBatteryChargeMode { get; private set; }
        public string CommandNameGetBatteryTemporaryMode { get; private set; }
        public string CommandNameGetBatteryNightChargeMode { get; private set; }
        public string CommandNameSetBatteryNightChargeMode { get; private set; }
        public string CommandNameSetNeverPopNightChargeToast { get; private set; }
        public string CommandNameGetCapabilityMetrics { get; private set; }

        public static ContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new ContractConstants();
                    _contractConstants.ContractName = "SystemManagement.BatteryMgmt";
                    _contractConstants.CommandNameGetCapability = "Get-Capability";
                    _contractConstants.CommandNameGetBatteryStatus = "Get-BatteryStatus";
                    _contractConstants.CommandNameGetBatteryChargeMode = "Get-BatteryChargeMode";
                    _contractConstants.CommandNameGetBatteryChargeModeOnSystemChange = "Get-BatteryChargeModeOnSystemChange";
                    _contractConstants.CommandNameSetBatteryChargeMode = "Set-BatteryChargeMode";
                    _contractConstants.CommandNameGetBatteryTemporaryMode = "Get-BatteryTemporaryMode";
                    _contractConstants.CommandNameGetBatteryNightChargeMode = "Get-BatteryNightChargeMode";
                    _contractConstants.CommandNameSetBatteryNightChargeMode = "Set-BatteryNightChargeMode";
                    _contractConstants.CommandNameSetNeverPopNightChargeToast = "Set-NeverPopNightChargeToast";
                    _contractConstants.CommandNameGetCapabilityMetrics = "Get-CapabilityMetrics";
                }

                return _contractConstants;
            }
        }
    }
}
