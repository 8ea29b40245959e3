namespace SESmartBoostAddin
{
    /// <summary>
    /// Contract String
    /// </summary>
    public class ContractConstants
    {
        /// <summary>
        /// Contract Name
        /// </summary>
        public const string ContractName = @"Vantage.SESmartBoostAddin";

        /// <summary>
        /// GetAbility
        /// </summary>
        public const string GetAbility = @"GetAbility";

        /// <summary>
        /// Get Performance State
        /// </summary>
        public const string GetPerformanceState = @"GetPerformanceState";

        /// <summary>
        /// Set Performance State
        /// </summary>
        public const string SetPerformanceState = @"SetPerformanceState";

        /// <summary>
        /// Get BatterylifeState
        /// </summary>
        public const string GetBatterylifeState = @"GetBatterylifeState";

        /// <summary>
        /// Set BatterylifeState
        /// </summary>
        public const string SetBatterylifeState = @"SetBatterylifeState";

        /// <summary>
        /// Get BatterylifeAppState
        /// </summary>
        public const string GetBatterylifeAppState = @"GetBatterylifeAppState";

        /// <summary>
        /// Set BatterylifeAppState
        /// </summary>
        public const string SetBatterylifeAppState = @"SetBatterylifeAppState";

        /// <summary>
        /// Get PerformanceAppState
        /// </summary>
        public const string GetPerformanceAppState = @"GetPerformanceAppState";

        /// <summary>
        /// Set PerformanceAppState
        /// </summary>
        public const string SetPerformanceAppState = @"SetPerformanceAppState";

        /// <summary>
        /// GetAppList
        /// </summary>
        public const string GetAppList = @"GetAppList";
    }
}
