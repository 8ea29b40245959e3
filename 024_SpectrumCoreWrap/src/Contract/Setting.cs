namespace Spectrum.Contract
{
    /// <summary>
    /// One OLED feature's setting, every field a string: key is the feature name (TaskbarDimmer...),
    /// enabled "True"/"False", timer in seconds, trigger a trigger name (None, KeyMouseIdle...).
    /// </summary>
    public class Setting
    {
        public string key { get; set; }

        public string value { get; set; }

        public string enabled { get; set; }

        public string timer { get; set; }

        public string trigger { get; set; }

        public string errorCode { get; set; }
    }
}
