namespace Common.Model.AddinManifest.Ludp
{
    /// <summary>
    /// Where the metrics switches live: the group-policy one and the user's own one, both named by
    /// the cloud settings.
    /// </summary>
    public class LudpSettings
    {
        public PrivacyOption ADPolicy { get; set; }

        public PrivacyOption UserPreference { get; set; }
    }
}
