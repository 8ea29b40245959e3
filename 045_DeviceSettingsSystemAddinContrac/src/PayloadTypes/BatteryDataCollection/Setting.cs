namespace DeviceSettingsSystemAddin.PayloadTypes.BatteryDataCollection
{
    /// <summary>
    /// One battery reading; Source tells the reader which collector produced it.
    /// </summary>
    public class Setting
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Source { get; set; }
    }
}
