namespace Common.Model.AddinManifest.Ludp
{
    /// <summary>
    /// A registry value that switches metrics: the key (Container), the value name (Item) and the
    /// texts that mean enabled and disabled.
    /// </summary>
    public class PrivacyOption
    {
        public string Container { get; set; }

        public string Item { get; set; }

        public string EnabledValue { get; set; }

        public string DisabledValue { get; set; }

        /// <summary>
        /// An option can be read only when it names a key, a value and both of its texts.
        /// </summary>
        public bool Valid()
        {
            return !string.IsNullOrEmpty(Container) && !string.IsNullOrEmpty(Item) &&
                   !string.IsNullOrEmpty(EnabledValue) && !string.IsNullOrEmpty(DisabledValue);
        }
    }
}
