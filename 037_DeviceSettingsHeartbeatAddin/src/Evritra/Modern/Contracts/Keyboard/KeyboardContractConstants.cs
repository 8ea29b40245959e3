
namespace Evritra.Modern.Contracts.Keyboard
{
    public class KeyboardContractConstants
    {
        private static KeyboardContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetBacklight { get; private set; }
        public string CommandNameGetFnLockStatus { get; private set; }
        public string CommandNameGetPrimeKey { get; private set; }
        public string ValueFnLockStatus { get; private set; }
        public string ValueKeyboardBacklightLevel { get; private set; }
        public string ValueKeyboardBacklightStatus { get; private set; }
        public string ValuePrimeKey { get; private set; }

        public static KeyboardContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new KeyboardContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.Keyboard";
                        _contractConstants.CommandNameGetBacklight = "Get-KeyboardBacklight";
                        _contractConstants.CommandNameGetFnLockStatus = "Get-FnLockStatus";
                        _contractConstants.CommandNameGetPrimeKey = "Get-PrimeKey";
                        _contractConstants.ValueFnLockStatus = "FnLockStatus";
                        _contractConstants.ValueKeyboardBacklightLevel = "KeyboardBacklightLevel";
                        _contractConstants.ValueKeyboardBacklightStatus = "KeyboardBacklightStatus";
                        _contractConstants.ValuePrimeKey = "PrimeKey";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
