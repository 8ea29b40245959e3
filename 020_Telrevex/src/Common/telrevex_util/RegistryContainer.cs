using Microsoft.Win32;

namespace Common.telrevex_util
{
    /// <summary>
    /// A registry key loaded by IContainerSystem.LoadContainer; its values are read by name.
    /// </summary>
    public class RegistryContainer : IContainer
    {
        private readonly RegistryKey key;

        public RegistryContainer(RegistryKey key)
        {
            this.key = key;
        }

        /// <summary>
        /// The value of that name, or null when the key has none.
        /// </summary>
        public IContainerValue GetValue(string valueName)
        {
            object value = this.key.GetValue(valueName);
            return value == null ? null : new RegistryContainerValue(valueName, value);
        }
    }
}
