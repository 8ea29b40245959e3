namespace IdeaNotebookAddin
{
    /// <summary>
    /// The VPC events a caller can wait for; each value indexes the monitor's list of registered
    /// event names, and the last one is the count of that list.
    /// </summary>
    public enum SelnotraVpcEventMonitorType
    {
        KeyboardBacklightStatus,
        KeyboardFnLockStatus,
        TouchpadStatus,
        BatteryOverTemp,
        AdapterStatus,
        BatteryChargingMode,
        SelnotraVpcEventMonitorTypeMaxCount
    }
}
