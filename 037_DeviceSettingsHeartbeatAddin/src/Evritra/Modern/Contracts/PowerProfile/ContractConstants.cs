
namespace Evritra.Modern.Contracts.PowerProfile
{
    public class ContractConstants
    {
        private static ContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetAllPowerPlans { get; private set; }
        public string CommandNameGetPowerAgenda { get; private set; }
        public string CommandNameGetUSBChargingMode { get; private set; }

        public static ContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new ContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.PowerProfile";
                        _contractConstants.CommandNameGetAllPowerPlans = "Get-AllPowerPlans";
                        _contractConstants.CommandNameGetPowerAgenda = "Get-PowerAgenda";
                        _contractConstants.CommandNameGetUSBChargingMode = "Get-USBChargingMode";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
