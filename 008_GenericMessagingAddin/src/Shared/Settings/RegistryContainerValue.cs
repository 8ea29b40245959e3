namespace GenericMessagingAddin.Shared.Settings
{
    /// <summary>
    /// A registry value as read; DWORD values and numeric strings read as integers.
    /// </summary>
    public class RegistryContainerValue : IContainerValue
    {
        private readonly object _value;

        public RegistryContainerValue(object value)
        {
            _value = value;
        }

        public int? GetValueAsInt()
        {
            if (_value is int i)
            {
                return i;
            }
            return int.TryParse(_value?.ToString(), out int parsed) ? parsed : (int?)null;
        }
    }
}
