namespace SmartDisplayAddin
{
    /// <summary>
    /// Request names for the wireless add-in, under the contract name below.
    /// </summary>
    public class SmartWirelessContract
    {
        /// <summary>
        /// Each constant must match the request string the UI sends, so renaming a value breaks the
        /// caller.
        /// </summary>
        public const string ContractName2 = "Vantage.SmartWireless";

        /// <summary>
        /// Get the Wifi recovery mode is on or off.
        /// </summary>
        public const string GetRecoveryStatus = "Get-RecoveryStatus";

        /// <summary>
        /// Set the Wifi recovery mode.
        /// </summary>
        public const string SetRecoveryStatus = "Set-RecoveryStatus";

        /// <summary>
        /// Do the revoke action
        /// </summary>
        public const string DoRevokeAction = "Do-RevokeAction";

        /// <summary>
        /// Start do diagnose and fix.
        /// </summary>
        public const string DoDiagnoseAndFix = "Do-DiagnoseAndFix";

        /// <summary>
        /// Get diagnose and fix status.
        /// </summary>
        public const string GetDiagnoseAndFixStatus = "Get-DiagnoseAndFixStatus";

        /// <summary>
        /// Start-GameTool
        /// </summary>
        public const string StartGameTool = "Start-GameTool";

        /// <summary>
        /// Get the WiFi switch is on or off.
        /// </summary>
        public const string GetSwitchStatus = "Get-SwitchStatus";

        /// <summary>
        /// Set the WiFi switch status.
        /// </summary>
        public const string SetSwitchStatus = "Set-SwitchStatus";

        /// <summary>
        /// Set enable or disable wifi switch.
        /// </summary>
        public const string SetEnableSwitch = "Set-EnableSwitch";

        /// <summary>
        /// Get the WiFi quality.
        /// </summary>
        public const string GetWifiQuality = "Get-WifiQuality";
    }
}
