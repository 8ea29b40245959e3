namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A watched registry value changed: the key's path and the value's new data.
    /// </summary>
    public class RegistryChangeEventArgs
    {
        public string KeyPath { get; set; }

        public string ValueName { get; set; }

        public string OldValue { get; set; }

        public string NewValue { get; set; }

        /// <summary>
        /// Whether the key is watched in the registry's 32-bit view.
        /// </summary>
        public bool Is32BitView { get; set; }
    }
}
