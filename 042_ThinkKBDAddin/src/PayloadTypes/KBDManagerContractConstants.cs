namespace ThinkKBDAddin.PayloadTypes
{
    /// <summary>
    /// Contract and command names of the keyboard manager, and the setting keys its payloads carry.
    /// The contract name and the Get-* commands are the ones its RPC callers send.
    /// </summary>
    public class KBDManagerContractConstants
    {
        private static KBDManagerContractConstants _contractConstants = null;

        public enum KBDVersion
        {
            KB_CS_16,
            KB_CS_20,
            KB_CS_24,
            KB_CS_20_E_Shutter,
            KB_CS_20_Z13Z16,
            KB_CS_MAX
        }

        public string ContractName { get; private set; }
        public string CommandNameGetCapabilities { get; private set; }
        public string CommandNameGetKBDManagerSettings { get; private set; }
        public string CommandNameSetKBDManagerSettings { get; private set; }
        public string CommandNameSetKBDManagerSettingsLong { get; private set; }
        public string CommandNameDeleteUserDefinedKeyApplication { get; private set; }
        public string CommandNameRestartMachine { get; private set; }
        public string CommandNameInitialize { get; private set; }
        public string CommandNameStartSpecialKeyMonitor { get; private set; }
        public string CommandNameEndSpecialKeyMonitor { get; private set; }
        public string CommandNamePrivacyGetCapabilities { get; private set; }
        public string CommandNameGetPrivacyGuardSettings { get; private set; }
        public string CommandNameSetPrivacyGuardSettings { get; private set; }
        public string CommandNameGetHotkeyVOIPSettings { get; private set; }
        public string CommandNameSetHotkeyVOIPSettings { get; private set; }
        public string CommandNameGetF4MuteKeyCapability { get; private set; }
        public string CommandNameGetF4MuteKeyStatus { get; private set; }
        public string CommandNameSetF4MuteKeyStatus { get; private set; }

        public string PrimaryFunction { get; private set; }
        public string FnStickKey { get; private set; }
        public string FnLock { get; private set; }
        public string FnCtrlSwap { get; private set; }
        public string FnAsCtrl { get; private set; }
        public string KeyboardMap { get; private set; }
        public string UserDefinedKey { get; private set; }
        public string UserDefinedKeyType { get; private set; }
        public string UserDefinedKeyActionType { get; private set; }
        public string Type { get; private set; }
        public string Select { get; private set; }
        public string Deselect { get; private set; }
        public string PrivacyGuard { get; private set; }
        public string PrivacyGuardOnPassword { get; private set; }
        public string FileID { get; private set; }

        public static KBDManagerContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new KBDManagerContractConstants
                    {
                        ContractName = "SystemManagement.KBDManager",
                        CommandNameGetCapabilities = "Get-Capabilities",
                        CommandNameGetKBDManagerSettings = "Get-KBDManagerSettings",
                        CommandNameSetKBDManagerSettings = "Set-KBDManagerSettings",
                        CommandNameSetKBDManagerSettingsLong = "Set-KBDManagerSettingsLong",
                        CommandNameDeleteUserDefinedKeyApplication = "Delete-UserDefinedKeyApplication",
                        CommandNameRestartMachine = "Restart-Machine",
                        CommandNameInitialize = "Initialize",
                        CommandNameStartSpecialKeyMonitor = "Start-SpecialKeyMonitor",
                        CommandNameEndSpecialKeyMonitor = "End-SpecialKeyMonitor",
                        CommandNamePrivacyGetCapabilities = "Get-PrivacyGuardCapabilities",
                        CommandNameGetPrivacyGuardSettings = "Get-PrivacyGuardSettings",
                        CommandNameSetPrivacyGuardSettings = "Set-PrivacyGuardSettings",
                        CommandNameGetHotkeyVOIPSettings = "Get-HotkeyVOIPSettings",
                        CommandNameSetHotkeyVOIPSettings = "Set-HotkeyVOIPSettings",
                        CommandNameGetF4MuteKeyCapability = "Get-F4MuteKeyCapability",
                        CommandNameGetF4MuteKeyStatus = "Get-F4MuteKeyStatus",
                        CommandNameSetF4MuteKeyStatus = "Set-F4MuteKeyStatus",
                        PrimaryFunction = "PrimaryFunction",
                        FnStickKey = "FnStickKey",
                        FnLock = "FnLock",
                        FnCtrlSwap = "FnCtrlSwap",
                        FnAsCtrl = "FnAsCtrl",
                        KeyboardMap = "KeyboardMap",
                        UserDefinedKey = "UserDefinedKey",
                        UserDefinedKeyType = "UserDefinedKeyType",
                        UserDefinedKeyActionType = "UserDefinedKeyActionType",
                        Type = "Type",
                        Select = "Select",
                        Deselect = "Deselect",
                        PrivacyGuard = "PrivacyGuard",
                        PrivacyGuardOnPassword = "PrivacyGuardOnPassword",
                        FileID = "FileID",
                    };
                }

                return _contractConstants;
            }
        }
    }
}
