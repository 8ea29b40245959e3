
namespace Evritra.Modern.Contracts.WiFiSecurity
{
    public class ContractConstants
    {
        private static ContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetState { get; private set; }

        public static ContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new ContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.WiFiSecurity";
                        _contractConstants.CommandNameGetState = "Get-State";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
