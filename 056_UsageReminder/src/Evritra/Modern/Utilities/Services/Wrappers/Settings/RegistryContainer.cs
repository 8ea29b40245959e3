using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Evritra.Modern.Utilities.Services.Wrappers.Settings
{
    /// <summary>
    /// One registry key as a container; the key is opened for each call.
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

        private RegistryKey Open(bool writable)
        {
            return string.IsNullOrEmpty(_subPath) ? _hive : _hive.OpenSubKey(_subPath, writable);
        }

        private string ChildPath(string name)
        {
            return string.IsNullOrEmpty(_subPath) ? name : _subPath + "\\" + name;
        }

        public IEnumerable<IContainerValue> GetValues(bool includeSubContainers)
        {
            var values = new List<IContainerValue>();
            RegistryKey key = Open(false);
            if (key == null)
            {
                return values;
            }

            values.AddRange(key.GetValueNames().Select(n => (IContainerValue)new RegistryContainerValue(n, key.GetValue(n))));
            if (includeSubContainers)
            {
                foreach (string name in key.GetSubKeyNames())
                {
                    values.AddRange(GetSubContainer(name)?.GetValues(true) ?? Enumerable.Empty<IContainerValue>());
                }
            }

            return values;
        }

        public IContainerValue GetValue(string name)
        {
            object value = Open(false)?.GetValue(name);
            return value == null ? null : new RegistryContainerValue(name, value);
        }

        public bool SetValue(string name, string value)
        {
            RegistryKey key = Open(true);
            if (key == null)
            {
                return false;
            }

            key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
            return true;
        }

        public IEnumerable<string> GetSubContainerNames()
        {
            return Open(false)?.GetSubKeyNames() ?? new string[0];
        }

        public IContainer GetSubContainer(string name)
        {
            using (RegistryKey key = _hive.OpenSubKey(ChildPath(name)))
            {
                return key == null ? null : new RegistryContainer(_hive, ChildPath(name));
            }
        }

        public bool CreateSubContainer(string name)
        {
            using (RegistryKey key = _hive.CreateSubKey(ChildPath(name)))
            {
                return key != null;
            }
        }
    }
}
