namespace WidgetShared
{
    /// <summary>
    /// Setting keys, contract names and commands that the widget add-in and the widget host share.
    /// The setting keys name values in the add-in's per-user and machine-wide settings.
    /// </summary>
    public static class AddinConstant
    {
        // Per-user settings.
        public const string WidgetHostStatuskey = "WidgetHostStatus";
        public const string WidgetCurrentEntry = "WidgetCurrentEntry";
        public const string StartUpKey = "StartUp";
        public const string LastTriggerUpdateTimeKey = "LastTriggerUpdateTime";
        // Vantage's theme mode ("system", "dark" or "light") from its last theme-changed event.
        public const string VantageThemeModeKey = "VantageThemeMode";

        // Machine-wide setting: JSON {"users":[...]} of the users who start the widget at logon.
        public const string StartUpUsersKey = "StartUpUsers";

        // Entry the host opens when none was recorded for the user.
        public const string DefaultEntry = "containerwidget";

        // Contracts the add-in sends to the running host, and the host-control commands.
        public const string ContractForHostControl = "WidgetHost.Control";
        public const string ContractForCustomerEvent = "WidgetHost.CustomerEvent";
        public const string QuitKey = "Quit";
        public const string ReloadUIKey = "ReloadUI";

        // Key that the TriggerRegisterSpecificEvent commands require in their payload.
        public const string TriggerRegisterSpecificEventkey = "WidgetHostTriggerRegisterSpecificEvent";
    }
}
