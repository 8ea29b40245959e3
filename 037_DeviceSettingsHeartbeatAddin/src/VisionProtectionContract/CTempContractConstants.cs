
namespace VisionProtectionContract
{
    public class CTempContractConstants
    {
        private static CTempContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetSettings { get; private set; }
        public string VarColorEffects { get; private set; }
        public string VarColorTemperature { get; private set; }
        public string VarCustomModeCT { get; private set; }
        public string VarECMSwitch { get; private set; }
        public string VarEyeModeState { get; private set; }
        public string VarOsVersion { get; private set; }
        public string VarScheduleMode { get; private set; }

        public static CTempContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new CTempContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.VisionProtection";
                        _contractConstants.CommandNameGetSettings = "Get-Settings";
                        _contractConstants.VarColorEffects = "ColorEffects";
                        _contractConstants.VarColorTemperature = "ColorTemperature";
                        _contractConstants.VarCustomModeCT = "CustomModeCT";
                        _contractConstants.VarECMSwitch = "ECMSwitch";
                        _contractConstants.VarEyeModeState = "EyeModeState";
                        _contractConstants.VarOsVersion = "OsVersion";
                        _contractConstants.VarScheduleMode = "ScheduleMode";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
