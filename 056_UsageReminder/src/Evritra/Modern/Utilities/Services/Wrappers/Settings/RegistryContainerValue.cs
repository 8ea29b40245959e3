using System;
using System.Globalization;

namespace Evritra.Modern.Utilities.Services.Wrappers.Settings
{
    /// <summary>
    /// A registry value read from a container; numbers and lists are given back as text.
    /// </summary>
    public class RegistryContainerValue : IContainerValue
    {
        private readonly string _name;
        private readonly object _value;

        public RegistryContainerValue(string name, object value)
        {
            _name = name;
            _value = value;
        }

        public string GetName()
        {
            return _name;
        }

        public string GetValueAsString()
        {
            if (_value is string[] lines)
            {
                return string.Join(Environment.NewLine, lines);
            }

            return Convert.ToString(_value, CultureInfo.InvariantCulture);
        }
    }
}
