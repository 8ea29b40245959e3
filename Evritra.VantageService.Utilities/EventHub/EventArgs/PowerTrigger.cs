namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// The power broadcast or power setting change that raised the event.
    /// </summary>
    public enum PowerTrigger
    {
        PowerStatusChange,
        PbtApmStatusChange,
        Suspended,
        ResumeAutomatic,
        UserPresent,
        PowerPersonalityChange,
        PowSettingQsIdleExit,
        WmPowerSettingChange,
        WmPowerSettingSleep,
        WmPowerSettingWakeUp
    }
}
