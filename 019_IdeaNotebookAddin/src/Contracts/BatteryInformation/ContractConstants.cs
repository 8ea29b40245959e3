namespace Evritra.Modern.Contracts.BatteryInformation
{
    public class ContractConstants
    {
        private static ContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetCapability { get; private set; }
        public string CommandNameGetBatteryInformation { get; private set; }

        public static ContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new ContractConstants();
                    _contractConstants.ContractName = "SystemInformation.Battery";
                    _contractConstants.CommandNameGetCapability = "Get-Capability";
                    _contractConstants.CommandNameGetBatteryInformation = "Get-BatteryInformation";
                }

                return _contractConstants;
            }
        }
    }
}
