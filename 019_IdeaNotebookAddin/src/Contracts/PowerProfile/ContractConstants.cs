namespace Evritra.Modern.Contracts.PowerProfile
{
    public class ContractConstants
    {
        private static ContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetCapability { get; private set; }
        public string CommandNameGetPowerPlan { get; private set; }
        public string CommandNameGetUsbChargingMode { get; private set; }
        public string CommandNameGetUsbChargingModeOnSystemChange { get; private set; }
        public string CommandNameSetUsbChargingMode { get; private set; }

        public static ContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new ContractConstants();
                    _contractConstants.ContractName = "SystemManagement.PowerProfile";
                    _contractConstants.CommandNameGetCapability = "Get-Capability";
                    _contractConstants.CommandNameGetPowerPlan = "Get-PowerPlan";
                    _contractConstants.CommandNameGetUsbChargingMode = "Get-USBChargingMode";
                    _contractConstants.CommandNameGetUsbChargingModeOnSystemChange = "Get-USBChargingModeOnSystemChange";
                    _contractConstants.CommandNameSetUsbChargingMode = "Set-USBChargingMode";
                }

                return _contractConstants;
            }
        }
    }
}
