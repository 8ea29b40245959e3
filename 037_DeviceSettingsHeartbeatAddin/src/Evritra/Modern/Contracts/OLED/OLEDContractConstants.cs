
namespace Evritra.Modern.Contracts.OLED
{
    public class OLEDContractConstants
    {
        private static OLEDContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetDisplaySettings { get; private set; }

        public static OLEDContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new OLEDContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.OLED";
                        _contractConstants.CommandNameGetDisplaySettings = "Get-DisplaySettings";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
