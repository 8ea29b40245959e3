
namespace Evritra.Modern.Contracts.SmartSense
{
    public class SmartSenseContractConstants
    {
        private static SmartSenseContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetSmartSenseSetting { get; private set; }
        public string CommnadGetCapabilityes { get; private set; }
        public string szAutoKeyboardBacklightControl { get; private set; }
        public string szBrowsingMode { get; private set; }
        public string szBrowsingModeTime { get; private set; }
        public string szWalkingMode { get; private set; }

        public static SmartSenseContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new SmartSenseContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.SmartSense";
                        _contractConstants.CommandNameGetSmartSenseSetting = "Get-SmartSenseSetting";
                        _contractConstants.CommnadGetCapabilityes = "Get-Capability";
                        _contractConstants.szAutoKeyboardBacklightControl = "AutoKeyboardBacklightControl";
                        _contractConstants.szBrowsingMode = "BrowsingMode";
                        _contractConstants.szBrowsingModeTime = "BrowsingModeTime";
                        _contractConstants.szWalkingMode = "WalkingMode";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
