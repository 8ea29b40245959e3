
namespace Evritra.Modern.Contracts.Display
{
    public class DisplayContractConstants
    {
        private static DisplayContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetSettings { get; private set; }
        public string CommnadGetCapabilityes { get; private set; }
        public string ValBrightnessLevelOnLockScreen { get; private set; }
        public string ValDisplayPortSwitch { get; private set; }

        public static DisplayContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new DisplayContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.Display";
                        _contractConstants.CommandNameGetSettings = "Get-DisplaySettings";
                        _contractConstants.CommnadGetCapabilityes = "Get-Capability";
                        _contractConstants.ValBrightnessLevelOnLockScreen = "BrightnessLevelOnLockScreen";
                        _contractConstants.ValDisplayPortSwitch = "DisplayPortSwitch";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
