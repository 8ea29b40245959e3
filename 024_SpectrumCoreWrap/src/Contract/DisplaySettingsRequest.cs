namespace Spectrum.Contract
{
    public class DisplaySettingsRequest
    {
        public SettingList List { get; set; }
    }
}
