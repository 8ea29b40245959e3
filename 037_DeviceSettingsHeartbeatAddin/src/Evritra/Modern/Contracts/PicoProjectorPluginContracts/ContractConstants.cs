
namespace Evritra.Modern.Contracts.PicoProjectorPluginContracts
{
    public class ContractConstants
    {
        private static ContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetPicoProjectorAllSettings { get; private set; }

        public static ContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new ContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.PicoProjector";
                        _contractConstants.CommandNameGetPicoProjectorAllSettings = "Get-PicoProjectorAllSettings";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
