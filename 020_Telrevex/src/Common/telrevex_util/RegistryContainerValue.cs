namespace Common.telrevex_util
{
    /// <summary>
    /// One value of a registry container.
    /// </summary>
    public class RegistryContainerValue : IContainerValue
    {
        private readonly string name;
        private readonly object value;

        public RegistryContainerValue(string name, object value)
        {
            this.name = name;
            this.value = value;
        }

        public string GetName()
        {
            return this.name;
        }

        public string GetValueAsString()
        {
            return this.value?.ToString();
        }

        public int? GetValueAsInt()
        {
            if (this.value is int i)
                return i;
            return int.TryParse(GetValueAsString(), out int parsed) ? parsed : (int?)null;
        }

        public bool? GetValueAsBool()
        {
            int? number = GetValueAsInt();
            if (number.HasValue)
                return number.Value != 0;
            return bool.TryParse(GetValueAsString(), out bool parsed) ? parsed : (bool?)null;
        }
    }
}
