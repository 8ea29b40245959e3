
namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public class KBDManagerContractConstants
    {
        private static KBDManagerContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetCapabilities { get; private set; }
        public string CommandNameGetKBDManagerSettings { get; private set; }
        public string FnCtrlSwap { get; private set; }
        public string FnLock { get; private set; }
        public string FnStickKey { get; private set; }
        public string KeyboardMap { get; private set; }
        public string PrimaryFunction { get; private set; }
        public string Select { get; private set; }
        public string UserDefinedKey { get; private set; }
        public string UserDefinedKeyActionType { get; private set; }
        public string UserDefinedKeyType { get; private set; }

        public static KBDManagerContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new KBDManagerContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.KBDManager";
                        _contractConstants.CommandNameGetCapabilities = "Get-Capabilities";
                        _contractConstants.CommandNameGetKBDManagerSettings = "Get-KBDManagerSettings";
                        _contractConstants.FnCtrlSwap = "FnCtrlSwap";
                        _contractConstants.FnLock = "FnLock";
                        _contractConstants.FnStickKey = "FnStickKey";
                        _contractConstants.KeyboardMap = "KeyboardMap";
                        _contractConstants.PrimaryFunction = "PrimaryFunction";
                        _contractConstants.Select = "Select";
                        _contractConstants.UserDefinedKey = "UserDefinedKey";
                        _contractConstants.UserDefinedKeyActionType = "UserDefinedKeyActionType";
                        _contractConstants.UserDefinedKeyType = "UserDefinedKeyType";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
