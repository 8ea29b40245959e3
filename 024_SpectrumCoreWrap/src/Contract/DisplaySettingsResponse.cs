namespace Spectrum.Contract
{
    public class DisplaySettingsResponse
    {
        public SettingList List { get; set; }
    }
}
