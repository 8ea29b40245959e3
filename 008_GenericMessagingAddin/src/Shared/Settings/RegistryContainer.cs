using Microsoft.Win32;

namespace GenericMessagingAddin.Shared.Settings
{
    /// <summary>
    /// A registry key; each call opens the key again, so the container holds no handle.
    /// </summary>
    public class RegistryContainer : IContainer
    {
        private readonly RegistryKey _hive;
        private readonly string _subPath;

        public RegistryContainer(RegistryKey hive, string subPath)
        {
            _hive = hive;
            _subPath = subPath;
        }

        public IContainerValue GetValue(string name)
        {
            using (RegistryKey key = _hive.OpenSubKey(_subPath))
            {
                object value = key?.GetValue(name);
                return value == null ? null : new RegistryContainerValue(value);
            }
        }

        public void SetValue(string name, int value, RegistryKind kind)
        {
            using (RegistryKey key = _hive.CreateSubKey(_subPath))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }
    }
}
