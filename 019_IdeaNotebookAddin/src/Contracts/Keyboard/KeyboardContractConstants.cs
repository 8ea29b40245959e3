namespace Evritra.Modern.Contracts.Keyboard
{
    public class KeyboardContractConstants
    {
        private static KeyboardContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetCapabilities { get; private set; }
        public string CommandNameGetAllSettings { get; private set; }
        public string CommandNameGetAllSettingsOnSystemChange { get; private set; }
        public string CommandNameGetBacklight { get; private set; }
        public string CommandNameGetBacklightOnSystemChange { get; private set; }
        public string CommandNameSetBacklight { get; private set; }
        public string CommandNameSetBacklightReserve { get; private set; }
        public string CommandNameSetBacklightAutoDim { get; private set; }
        public string CommandNameGetPrimeKey { get; private set; }
        public string CommandNameGetFnLockStatus { get; private set; }
        public string CommandNameGetFnLockStatusOnSystemChange { get; private set; }
        public string CommandNameSetFnLockStatus { get; private set; }
        public string ValueFnLockStatus { get; private set; }
        public string ValueIntermediateDuration { get; private set; }
        public string ValueIsCVDSP { get; private set; }
        public string ValueKeyboardBacklightAutoDimCapability { get; private set; }
        public string ValueKeyboardBacklightAutoDimStatus { get; private set; }
        public string ValueKeyboardBacklightControl { get; private set; }
        public string ValueKeyboardBacklightLevel { get; private set; }
        public string ValueKeyboardBacklightReserve { get; private set; }
        public string ValueKeyboardBacklightStatus { get; private set; }
        public string ValuePrimeKey { get; private set; }

        public static KeyboardContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new KeyboardContractConstants();
                    _contractConstants.ContractName = "SystemManagement.Keyboard";
                    _contractConstants.CommandNameGetCapabilities = "Get-Capabilities";
                    _contractConstants.CommandNameGetAllSettings = "Get-AllSettings";
                    _contractConstants.CommandNameGetAllSettingsOnSystemChange = "Get-AllSettingsOnSystemChange";
                    _contractConstants.CommandNameGetBacklight = "Get-KeyboardBacklight";
                    _contractConstants.CommandNameGetBacklightOnSystemChange = "Get-KeyboardBacklightOnSystemChange";
                    _contractConstants.CommandNameSetBacklight = "Set-KeyboardBacklight";
                    _contractConstants.CommandNameSetBacklightReserve = "Set-KeyboardBacklightReserve";
                    _contractConstants.CommandNameSetBacklightAutoDim = "Set-KeyboardBacklightAutoDim";
                    _contractConstants.CommandNameGetPrimeKey = "Get-PrimeKey";
                    _contractConstants.CommandNameGetFnLockStatus = "Get-FnLockStatus";
                    _contractConstants.CommandNameGetFnLockStatusOnSystemChange = "Get-FnLockStatusOnSystemChange";
                    _contractConstants.CommandNameSetFnLockStatus = "Set-FnLockStatus";
                    _contractConstants.ValueFnLockStatus = "FnLockStatus";
                    _contractConstants.ValueIntermediateDuration = "IntermediateDuration";
                    _contractConstants.ValueIsCVDSP = "IsCVDSP";
                    _contractConstants.ValueKeyboardBacklightAutoDimCapability = "KeyboardBacklightAutoDimCapability";
                    _contractConstants.ValueKeyboardBacklightAutoDimStatus = "KeyboardBacklightAutoDimStatus";
                    _contractConstants.ValueKeyboardBacklightControl = "KeyboardBacklightControl";
                    _contractConstants.ValueKeyboardBacklightLevel = "KeyboardBacklightLevel";
                    _contractConstants.ValueKeyboardBacklightReserve = "KeyboardBacklightReserve";
                    _contractConstants.ValueKeyboardBacklightStatus = "KeyboardBacklightStatus";
                    _contractConstants.ValuePrimeKey = "PrimeKey";
                }

                return _contractConstants;
            }
        }
    }
}
